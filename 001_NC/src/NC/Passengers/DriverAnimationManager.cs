/*
 * Drives the driver's body animation through four poses (driving, looking outside, watching
 * passengers, stopped) with a small state machine. Each request first plays the reverse clips
 * needed to unwind the current pose, then the clips that enter the target pose, and then records
 * the new state. A request for the current state plays nothing and only sets the state again.
 * Animation calls go to the wrapped passenger instance and are skipped when it is null.
 */
using ELLEDEX.SkeletalSystem;
using NC.Car;
using UnityEngine;
using System.Collections.Generic;

namespace NC.Passengers
{	
    public class DriverAnimationManager
    {
        private enum driver_states
        {
            driving,
            looking_outside,
            watching_passengers,
            stopped
        }
    
        private PassengerInstance _driver_instance;
        private driver_states _current_state = driver_states.driving;

        public DriverAnimationManager(PassengerInstance driver_instance)
        {
            _driver_instance = driver_instance;
        }

        /// <summary>
        /// From watching passengers, only the mirror look is reversed, because "thinking" is
        /// already the pose underneath it.
        /// </summary>
        public void LookOutSide()
        {
            switch(_current_state)
            {
                case driver_states.watching_passengers:
                    PlayAnimation("looking_mirror_rev");
                    break;
                
                case driver_states.driving:
                case driver_states.stopped:
                    PlayAnimation("thinking");
                    break;
                    
            }

            _current_state = driver_states.looking_outside;
        }

        /// <summary>
        /// From driving or stopped, the two clips are queued in order: "thinking", then
        /// "looking_mirror" on top of it.
        /// </summary>
        public void WatchPassenger()
        {
            switch(_current_state)
            {
                case driver_states.driving:
                case driver_states.stopped:
                    PlayAnimation("thinking");
                    PlayAnimation("looking_mirror");
                    break;
                    
                case driver_states.looking_outside:
                    PlayAnimation("looking_mirror");
                    break;
                    
            }

            _current_state = driver_states.watching_passengers;
        }

        /// <summary>
        /// Example: from watching passengers, the mirror and thinking poses are reversed in that
        /// order, then the driving idle clip plays.
        /// </summary>
        public void Drive()
        {
            switch(_current_state)
            {
                case driver_states.watching_passengers:
                    PlayAnimation("looking_mirror_rev");
                    PlayAnimation("thinking_rev");
                    PlayAnimation("idle_car_rd_00_12");
                    break;
                    
                case driver_states.looking_outside:
                    PlayAnimation("thinking_rev");
                    PlayAnimation("idle_car_rd_00_12");
                    break;
                    
                case driver_states.stopped:
                    PlayAnimation("idle_car_rd_00_12");
                    break;
                    
            }

            _current_state = driver_states.driving;
        }

        /// <summary>
        /// Same unwinding as Drive, but it ends in the fixed idle clip instead of the driving one.
        /// </summary>
        public void Stop()
        {
            switch(_current_state)
            {
                case driver_states.watching_passengers:
                    PlayAnimation("looking_mirror_rev");
                    PlayAnimation("thinking_rev");
                    PlayAnimation("idle_fix_rd_00_24");
                    break;
                    
                case driver_states.looking_outside:
                    PlayAnimation("thinking_rev");
                    PlayAnimation("idle_fix_rd_00_24");
                    break;

                case driver_states.driving:
                    PlayAnimation("idle_fix_rd_00_24");
                    break;
                    
            }

            _current_state = driver_states.stopped;
        }

        

        /// <summary>
        /// Returns a new list copied from the controller's clip array. It returns null when there
        /// is no instance or no main animator.
        /// </summary>
        public List<AnimationClip> GetAnimationClips()
        {
            if(_driver_instance != null)
            {
                var animator = GetMainAnimator();
                
                if(animator != null)
                {
                    return new List<AnimationClip>(animator.runtimeAnimatorController.animationClips);
                }
            }
            
            return null;
        }

        public Animator GetMainAnimator()
        {
        
            if(_driver_instance != null)
            {
                return _driver_instance.GetMainAnimator();
            }
            
            return null;
        }

        public void PlayAnimation(string animation_name)
        {
            if(_driver_instance != null)
            {
                _driver_instance.PlayAnimation(animation_name);
            }
        }

        // Use this for destruction
        public void DestroyInstance()
        {
            // Destroys the wrapped instance. Unlike the other methods, this one does not check for
            // null.
            _driver_instance.Destroy();
        }
    }
}
