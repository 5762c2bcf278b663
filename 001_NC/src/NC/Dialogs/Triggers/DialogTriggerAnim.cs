/*
 * Plays passenger animations for the "anim" and "anim-link" dialog triggers; a leading "!" also
 * locks the dialog display once the animations are queued. Named links, each a list of animations,
 * are read from user data by ParseUserData and kept until Clear empties them.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

using NC.Passengers;
using NC.Dialogs.Display;

namespace NC.Dialogs.Triggers
{
    public class DialogTriggerAnim : IDialogTriggerParser
    {
        PassengerInstance _passenger_instance;
        DialogDisplay _dialog_display;

        struct sAnimLink
        {
            public string name;
            public string[] anims;
        }

        List<sAnimLink> _anim_links;

        public DialogTriggerAnim(PassengerInstance passenger_instance,
                                 DialogDisplay dialog_display)
        {
            _passenger_instance = passenger_instance;
            _dialog_display = dialog_display;

            _anim_links = new List<sAnimLink>();
        }

        public void Clear()
        {
            _anim_links = new List<sAnimLink>();
        }

        public bool Parse(NCActionTrigger trigger)
        {
            // A trigger without parameters is refused before its action is even checked.
            if (trigger.parameters == null || trigger.parameters.Length < 1)
            {
                return false;
            }

            // Only the start of the action is matched. For example, "!anim-link" gives "!" in
            // group 1 and "anim-link" in group 2, while "anim" leaves group 1 empty.
            var match = Regex.Match(trigger.action, @"^(!?)((anim)(-link)?)");
            if (!match.Success)
            {
                return false;
            }

            var lock_dialog = (match.Groups[1]).ToString() == "!";

            switch (match.Groups[2].Value)
            {
                case "anim":
                    for (int i = 0; i < trigger.parameters.Length; i++)
                    {
                        // Every parameter names one animation, and they are played in the order
                        // given.
                        _passenger_instance.PlayAnimation(trigger.parameters[i]);
                    }
                    break;

                case "anim-link":
                    // Every stored link whose name equals the first parameter plays all its
                    // animations. Stored names are lower-case with no whitespace, while the
                    // parameter is compared as it is.
                    foreach (var a in _anim_links)
                    {
                        if (a.name == trigger.parameters[0])
                        {
                            foreach (var n in a.anims)
                            {
                                _passenger_instance.PlayAnimation(n);
                            }
                        }
                    }
                    break;

                default :
                    return false;
            }

            if (lock_dialog)
            {
                 _dialog_display.Lock(_passenger_instance.GetAnimQueueCount);
            }

            return true;
        }

        public bool ParseUserData(List<string> user_data)
        {
            bool rv = false;

            for (int i = 0; i < user_data.Count; i++)
            {
                // For example, "Anim-Link: Wave -> hello, nod" becomes
                // "anim-link:wave->hello,nod", giving the name "wave" and the animations "hello"
                // and "nod".
                string data = Regex.Replace(user_data[i].ToLower(),
                                            @"\s+",
                                            string.Empty);

                var match = Regex.Match(data, @"anim-link:(.+)->(.+)");
                if (match.Success)
                {
                    var anim_link = new sAnimLink();
                    anim_link.name = (match.Groups[1]).ToString();
                    anim_link.anims = (match.Groups[2]).ToString()
                                                       .Split(new char[] { ',' });

                    if (anim_link.anims == null
                        || anim_link.anims.Length == 0)
                    {
                        continue;
                    }

                    // A name that is already stored ends the whole scan with true, so entries
                    // after it in the list are not read.
                    foreach (var a in _anim_links)
                    {
                        if (a.name.ToLower() == anim_link.name)
                        {
                           return true;
                        }
                    }

                    _anim_links.Add(anim_link);
                    rv = true;
                }
            }

            return rv;
        }
    }
}
