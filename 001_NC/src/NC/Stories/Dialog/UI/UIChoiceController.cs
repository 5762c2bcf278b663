/*
 * Drives an Animator for a list of dialog choice displays. Start subscribes to each display's
 * selection event, and any selection fires the Disappear trigger, while Appear fires the Appear
 * trigger. The two Sync methods take a choice index and make that one display appear or disappear.
 */
using Prompter.Runtime;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NC.Stories.Dialog.UI
{
    [RequireComponent(typeof(Animator))]
    public class UIChoiceController : MonoBehaviour
    {
        [SerializeField]
        private List<StoriesChoiceDisplay> _choices;

        Animator _animator;
        void Start()
        {
            _animator = GetComponent<Animator>();

            for(int i = 0; i < _choices.Count; i++)
            {
                _choices[i].OnSelection += OnSelection;
            }
        }

        /// <summary>
        /// An index outside the list, or a display whose has_choice is false, is ignored, so an
        /// index past the last configured choice does nothing.
        /// </summary>
        public void SyncAppeareance(int choice_id)
        {
            if(choice_id >= 0 && choice_id < _choices.Count)
            {
                var choice = _choices[choice_id];
                if(choice.has_choice)
                {
                    choice.Appear();
                }
            }
        }

        public void SyncDisappeareance(int choice_id)
        {
            if (choice_id >= 0 && choice_id < _choices.Count)
            {
                var choice = _choices[choice_id];
                if (choice.has_choice)
                {
                    choice.Disappear();
                }
            }
        }

        public void Appear()
        {
            _animator.SetTrigger("Appear");
        }

        private void OnSelection(ChoiceSection choice)
        {
            _animator.SetTrigger("Disappear");
        }
    }
}
