using System;
using System.Collections.Generic;
using MM.Animation;
using NC.Dialogs.Display;
using NC.Dialogs.Triggers;
using NC.Passengers;
using UnityEngine;
using Xunit;

namespace NC.Tests.Faults
{
    /// <summary>"!anim" and "!anim-link" play the animation and lock the dialog until the queue has played.</summary>
    [Collection("engine")]
    public class DialogTriggerFaultTests : FaultTestBase
    {
        [Fact]
        public void LockingAnimTriggers_PlayAndLockTheDialog()
        {
            // The passenger's skeleton prefab, with a one-second "wave" clip.
            GameObject skeleton = (GameObject)Resources.Load("skeleton_waver");
            AnimationClip wave = Resources.Load<AnimationClip>("wave");
            skeleton.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { wave } };
            skeleton.AddComponent<AnimationLogic>();
            PassengerObjectScript script = ScriptableObject.CreateInstance<PassengerObjectScript>();
            script.skeletons = new[] { "skeleton_waver" };
            script.encounters = new List<PassengerEncounter>();
            PassengerInstance passenger = new PassengerInstance(new PassengerObject(script), new GameObject("anchor").transform, null);
            GameObject box = new GameObject("dialog");
            // The dialog box starts inactive before DialogDisplay is added.
            box.SetActive(false);
            DialogDisplay display = box.AddComponent<DialogDisplay>();
            DialogTriggerAnim triggers = new DialogTriggerAnim(passenger, display);
            // The link "greet" stands for two "wave" clips, so after "!anim wave" queues one clip,
            // "!anim-link greet" brings the queue to three.
            triggers.ParseUserData(new List<string> { "anim-link: greet -> wave, wave" });

            Assert.True(triggers.Parse(new NCActionTrigger { raw = "!anim wave", action = "!anim", parameters = new[] { "wave" } }));
            Assert.Equal(1, passenger.GetAnimQueueCount());
            // The trigger hands the display a lock callback; the dialog stays held while it
            // returns more than zero.
            Func<int> dialog_lock = (Func<int>)Get(display, "_lock");
            Assert.NotNull(dialog_lock);
            Assert.Equal(1, dialog_lock());

            Assert.True(triggers.Parse(new NCActionTrigger { raw = "!anim-link greet", action = "!anim-link", parameters = new[] { "greet" } }));
            Assert.Equal(3, passenger.GetAnimQueueCount());

            // The dialog waits while the queue plays: three one-second clips, then it is free.
            EngineLoop.RunFrames(60);
            Assert.True(dialog_lock() > 0);
            // Up to sixty more frames leave room past the last clip for the lock to drop to zero.
            Assert.True(EngineLoop.RunUntil(() => dialog_lock() == 0, 60));
        }
    }
}
