/*
 * Abstract Unity component holding one dialog choice: SetChoice stores it before calling the
 * subclass's ApplyChoice, so ApplyChoice reads the new value, and has_choice reports whether a
 * non-null choice is held.
 */
using Prompter.Runtime;
using UnityEngine;

namespace NC.Dialogs.Display
{
    public abstract class PrompterChoiceDisplay : MonoBehaviour
    {
        public delegate void EventOnSelection( ChoiceSection choice );
        public EventOnSelection OnSelection;

        protected ChoiceSection _current_choice = null;
        public bool has_choice { get { return _current_choice != null; } }

        public void SetChoice( ChoiceSection new_choice )
        {
            _current_choice = new_choice;
            ApplyChoice();
        }

        protected abstract void ApplyChoice();
    }
}
