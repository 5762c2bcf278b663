/*
 * Builds one test button per driver animation clip at startup, and plays that clip on the car's
 * driver animation manager when the button is clicked. Clips whose names end in "_rev" become a
 * small red "R" button attached to the button of the clip created just before them, using the same
 * layout steps as CharacterTester.
 */
using NC.Car;
using NC.Music;
using NC.Passengers;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace NC.Test
{
    public class DriverTester : MonoBehaviour
    {
        [SerializeField] Transform _animbuttons_parent = null;
        [SerializeField] GameObject _driver_anim_button_prefab = null;

        private List<AnimationClip> _animations = null;

        private void Start()
        {
            UpdateAnimationList();
        }

        /// <summary>
        /// Returns null when the car has no driver animation manager.
        /// </summary>
        private List<AnimationClip> GetDriverAnimationClips()
        {
            List<AnimationClip> anim_list = null;
            // Get Driver Instance
            DriverAnimationManager instance = CarManager.instance.driver_anim_manager;
            if (instance != null)
            {
                anim_list = instance.GetAnimationClips();
            }
            return anim_list;
        }

        /// <summary>
        /// Runs once from Start and does not clear existing buttons. A missing driver manager only
        /// logs an error, and no buttons are built.
        /// </summary>
        private void UpdateAnimationList()
        {
            DriverAnimationManager instance = CarManager.instance.driver_anim_manager;
            if (instance != null)
            {
                _animations = GetDriverAnimationClips();

                GameObject anim_button_gb = null;
                // All buttons share the manager's main animator.
                Animator driver_animator = instance.GetMainAnimator();

                Regex rx_reverse_animation = new Regex(".+_rev$");
                foreach (var anim in _animations)
                {
                    anim_button_gb = Instantiate(_driver_anim_button_prefab, _animbuttons_parent);
                    CharacterAnimButton anim_button = anim_button_gb.GetComponent<CharacterAnimButton>();
                    if (rx_reverse_animation.IsMatch(anim.name))
                    {
                        // The new button is the last child, so childCount - 2 is the element
                        // created for the previous clip; a "_rev" clip needs such an element
                        // before it.
                        Transform verticalGroup = _animbuttons_parent.GetChild(_animbuttons_parent.childCount - 2);
                        GameObject header = new GameObject();
                        header.transform.SetParent(_animbuttons_parent);
                        RectTransform header_rt = header.AddComponent<RectTransform>();
                        // The previous element moves into a new empty header appended at the end
                        // of the list and is stretched to fill it. The reverse button is then
                        // placed on its right edge, 30 units wide.
                        verticalGroup.SetParent(header.transform);
                        verticalGroup.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 0f);
                        verticalGroup.GetComponent<RectTransform>().anchorMax = new Vector2(1f, 1f);
                        verticalGroup.GetComponent<RectTransform>().offsetMax = Vector2.zero;
                        verticalGroup.GetComponent<RectTransform>().offsetMin = Vector2.zero;
                        anim_button_gb.transform.SetParent(verticalGroup.transform);
                        anim_button_gb.GetComponent<RectTransform>().anchorMin = new Vector2(1f, 0f);
                        anim_button_gb.GetComponent<RectTransform>().anchorMax = new Vector2(1f, 1f);
                        anim_button_gb.GetComponent<RectTransform>().offsetMin = Vector2.zero;
                        anim_button_gb.GetComponent<RectTransform>().offsetMax = new Vector2(30f, 0f);
                        header_rt.offsetMin = Vector2.zero;
                        header_rt.offsetMax = Vector2.zero;

                        anim_button.SetAnimationContent(anim.name, "R", driver_animator);
                        anim_button.GetComponent<Image>().color = Color.red;
                    }
                    else
                    {
                        // Regular buttons keep the prefab's image colour, unlike the per-animator
                        // tints in CharacterTester.
                        anim_button.SetAnimationContent(anim.name, anim.name, driver_animator);
                    }
                    anim_button.OnAnimationTriggered += OnAnimationTriggered;
                }
            }
            else
            {
                Debug.LogError("Driver game object couldn't be found.");
            }
        }

        /// <summary>
        /// Looks up the driver manager again at click time and does nothing if it is gone.
        /// </summary>
        private void OnAnimationTriggered(string animation_name)
        {
            DriverAnimationManager instance = CarManager.instance.driver_anim_manager;
            if (instance == null)
            {
                return;
            }
            instance.PlayAnimation(animation_name);
        }
    }
}
