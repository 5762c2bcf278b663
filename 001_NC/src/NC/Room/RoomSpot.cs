/*
 * Base for room spots. Subclasses implement selection, focus and leave, and may override OnStart.
 * Loading is reported through the two events, and is_loading tracks whether a load is running.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace NC.Room
{
    public abstract class RoomSpot : MonoBehaviour
    {
        public Action<float> OnStartLoading;
        public Action OnClearLoading;

        public bool is_loading { get; protected set; }

        public void ClearLoading()
        {
            // Listeners run before is_loading changes, so during the call they still see the
            // previous value.
            OnClearLoading?.Invoke();
            is_loading = false;
        }

        public void StartLoading(float duration)
        {
            OnStartLoading?.Invoke(duration);
            is_loading = true;
        }

        public abstract void OnSelectionComplete();
        public abstract void SetFocused(bool is_focused);
        public abstract void OnLeave();

        public virtual void OnStart() { }
    }
}
