/*
 * Contract for objects that react to cursor hover and press events, exposing their GameObject and
 * the cursor type they want shown.
 */
using UnityEngine;

namespace NC.Inputs
{
    public interface ICursorEventHandler
    {
        void OnCursorExit();
        void OnCursorEnter();
        void OnCursorStay();

        void OnCursorDown();
        void OnCursorPressed();
        void OnCursorUp();

        GameObject GetGameObject();

        ECursorType GetCursorType();
    }
}
