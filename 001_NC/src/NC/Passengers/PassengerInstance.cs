/*
 * Spawns one prefab per skeleton resource path of a passenger under an anchor transform. It keeps
 * the spawned objects, their AnimationLogic and their UnitySkeleton in three lists filled in step,
 * so one index names the same character in each list. Animation, visibility and clip queries then
 * fan out over those lists. Destroy tears the instance down, after which the object and animation
 * queries return null or zero.
 */
using MM.Animation;
using MM.SkeletalSystem;
using System.Collections.Generic;
using UnityEngine;

namespace NC.Passengers
{
    public class PassengerInstance
    {
        private PassengerObject   _passenger_object;
        private Transform         _anchor;
        private List<GameObject>  _game_objects;

        private List<AnimationLogic> _anim_logics;
        private List<UnitySkeleton>  _skeletons;

        /// <summary>
        /// The car lights controller is optional; when one is given, each new skeleton is passed to
        /// it right after spawning. Empty or null paths are skipped, so the lists can be shorter
        /// than the path list.
        /// </summary>
        public PassengerInstance(PassengerObject passenger_object, Transform anchor, CarLightsController car_lights)
        {
            _passenger_object = passenger_object;
            _anchor           = anchor;
            _game_objects     = new List<GameObject>();
            _anim_logics      = new List<AnimationLogic>();
            _skeletons        = new List<UnitySkeleton>();

            //Instantiate the character and add it to the game object list when it's added
            if (_passenger_object != null && _passenger_object.skeletons != null) {
                foreach (var skeleton_path in _passenger_object.skeletons) {
                    if (string.IsNullOrEmpty(skeleton_path)) continue;

                    var prefab = Resources.Load(skeleton_path) as GameObject;
                    var skeleton = Object.Instantiate(prefab, _anchor);
                    _game_objects.Add(skeleton);

                    // GetComponent results are added even when they are null, which keeps the
                    // three lists the same length and order.
                    _anim_logics.Add(skeleton.GetComponent<AnimationLogic>());

                    var unity_skeleton = skeleton.GetComponent<UnitySkeleton>();

                    if(car_lights != null) car_lights.UpdateCharacter(unity_skeleton);
                    _skeletons.Add(unity_skeleton);
                }
            }


        }

        public List<GameObject> game_objects
        {
            get { return _game_objects; }
        }

        public GameObject GetMainGameObject()
        {
            if(_game_objects != null && _game_objects.Count != 0) {
                return _game_objects[0];
            }
            return null;
        }

        /// <summary>
        /// Returns one clip array per spawned object that has an Animator, so positions follow only
        /// those objects. With three objects where the middle one has none, index 1 holds the third
        /// object's clips. Returns null when no object qualifies.
        /// </summary>
        public AnimationClip[][] GetAnimationClips()
        {
            if (_game_objects != null && _game_objects.Count != 0) {
                var clip_list = new List<List<AnimationClip>>();

                foreach (var game_object in _game_objects) {
                    if (game_object != null) {
                        var animator = game_object.GetComponent<Animator>();
                        if (animator != null) {
                            clip_list.Add(new List<AnimationClip>(animator.runtimeAnimatorController.animationClips));
                        }
                    }
                }

                if (clip_list.Count != 0) {
                    var output = new AnimationClip[clip_list.Count][];
                    for (int i = 0; i < clip_list.Count; i++) {
                        output[i] = clip_list[i].ToArray();
                    }
                    return output;
                }

            }
            return null;
        }

        public Animator GetMainAnimator()
        {
            return GetAnimator(0);
        }

        /// <summary>
        /// An id at or past the count, or a null entry at that id, yields null.
        /// </summary>
        public Animator GetAnimator(int id = 0)
        {
            if(_game_objects != null && _game_objects.Count != 0 && id < _game_objects.Count && _game_objects[id] != null) {
                return _game_objects[id].GetComponent<Animator>();
            }
            return null;
        }

        public void PlayAnimation(string anim_name)
        {
            //We have a list with a per-character anim logic, we want to trigger the anim in all of them so we can run them simultaneously.
            if (_anim_logics == null) return;

            foreach (var anim_logic in _anim_logics) {
                anim_logic.FindAndPlayAnimation(anim_name);
            }
        }

        /// <summary>
        /// Sums the queued animation counts of every character, so zero means all queues are empty.
        /// </summary>
        public int GetAnimQueueCount()
        {
            if (_anim_logics == null) return 0;

            int res = 0;

            foreach (var anim_logic in _anim_logics) {
                res += anim_logic.EnqueuedCount();
            }

            return res;
        }

        public void Hide(int passenger_id)
        {
            for(int i = 0; i < _skeletons.Count; i++) {
                if (_skeletons[i] != null) {
                    // An index of -1 hides every skeleton. Any other value hides only the skeleton
                    // at that index, and a value out of range hides nothing.
                    if(i == passenger_id || passenger_id == -1) {
                        _skeletons[i].Hide();
                    }
                }
            }
        }

        public void Show()
        {
            foreach(var sk in _skeletons) {
                sk.Show();
            }
        }

        public void Destroy()
        {
            if (_game_objects != null) {
                foreach (var object_in_list in _game_objects) {
                    Object.Destroy(object_in_list);
                }
                _game_objects.Clear();
                _game_objects = null;
            }

            if (_anim_logics != null) {
                _anim_logics.Clear();
                _anim_logics = null;
            }

            // Asks Unity to release loaded assets that nothing references any more.
            Resources.UnloadUnusedAssets();
        }
    }
}
