/*
 * A singleton MonoBehaviour that survives scene loads and holds the runtime passenger objects,
 * together with the indices for the current passenger and the current narrative dialog. Start
 * builds the passenger list from the configured passenger scripts, and the lookups by name, id and
 * availability all read that list. Narrative dialogs are compiled from text assets by the Prompter
 * parser and are served in order: GetNextDialog returns the current one, and OnNarrativeDialogOver
 * moves on to the next.
 */
using NC.Passengers;
using Prompter.Runtime;
using PrompterCompiler.Parser;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace NC
{
    public class PersistentContent : MonoBehaviour
    {
        // ==================================================== members ===============================

        int _current_passenger_idx = 0;

        List<Dialog> _narrative_dialogs;
        int _current_narrative_idx = 0;

        List<PassengerObject> _passenger_list;

        // ==================================================== accessors ===============================

        public int night_count { get; private set; }

        public static PersistentContent instance { get; private set; }

        public int current_passenger_idx
        {
            get { return _current_passenger_idx; }
        }

        // ==================================================== methods ===============================

        private void Awake()
        {
            // The first instance is kept alive across scene loads; any later one removes only this
            // component, not its GameObject.
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(this);
            }
            else
                Destroy(this);
        }

        // Use this for initialization
        void Start ()
        {
            // _passenger_list stays null until Start runs, so the lookups work only after that.
            InitPassengers();
        }
	
        // Update is called once per frame
        void Update ()
        {
		
        }


        void InitPassengers()
        {
            _passenger_list = new List<PassengerObject>();

            // Null scripts are skipped; each remaining script becomes a new PassengerObject, in
            // list order.
            foreach (PassengerObjectScript ps in Configurator.instance.game_props.passengers.available_passengers)
            {
                if (ps != null)
                {
                    PassengerObject p = new PassengerObject(ps);
                    _passenger_list.Add(p);
                }
            }
        }

        public List<PassengerObject> GetAllPassengers()
        {
            // A new list, so callers can add or remove entries without changing the stored one.
            return new List<PassengerObject>(_passenger_list);
        }

        public List<PassengerObject> GetAvailablePassengers()
        {
            List<PassengerObject> available_passengers = new List<PassengerObject>();

            foreach (var p in _passenger_list)
            {
                // Available means dialog still remains and the passenger is not already shown on
                // the map.
                if (p.has_remaining_dialog && !p.shown_on_map)
                {
                    available_passengers.Add(p);
                }
            }

            return available_passengers;
        }

        public PassengerObject GetPassengerByName(string passenger_name)
        {
            if (!string.IsNullOrEmpty(passenger_name))
            {
                // Both sides are lowercased, so "Anna" matches "anna"; the first match wins, and a
                // null or empty name returns null without scanning.
                passenger_name = passenger_name.ToLower();
                foreach (PassengerObject p in _passenger_list)
                {
                    if (p.name.ToLower() == passenger_name)
                    {
                        return p;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first passenger with that id, or null when none matches.
        /// </summary>
        public PassengerObject GetPassengerById(int passenger_id)
        {
            foreach (PassengerObject p in _passenger_list)
            {
                if (p.id == passenger_id)
                {
                    return p;
                }
            }
            return null;
        }

        void AddNarrativeContent(TextAsset text_asset)
        {
            if (text_asset != null)
            {
                PrompterParser parser = new PrompterParser();
                // The pattern tries \n before \r, so a \r\n pair splits twice: "a\r\nb" gives "a",
                // "" and "b".
                string[] lines = Regex.Split(text_asset.text, "\n|\r|\r\n");
                _narrative_dialogs.Add(parser.Compile(lines, true));
            }

        }

        public Dialog GetNextDialog()
        {
            // Reading does not advance: the same dialog comes back until OnNarrativeDialogOver is
            // called, and past the end or with no list the result is null.
            if (_narrative_dialogs != null && _current_narrative_idx < _narrative_dialogs.Count)
            {
                return _narrative_dialogs[_current_narrative_idx];
            }
            return null;
        }

        public void OnDialogOver()
        {
            // Only increments the index, with no check against the passenger count.
            _current_passenger_idx++;
        }

        public void OnNarrativeDialogOver()
        {
            _current_narrative_idx++;
        }

    }
}
