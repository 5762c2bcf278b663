/*
 * A desk object that reacts to cursor hover, press and release. Hovering raises OnGetFocus and
 * turns input friction on. SetFocused stores a camera point and plays a scale-up that leaves the
 * item larger and raised. Leaving the hover only requests an unfocus, which LateUpdate plays once
 * that scale-up has finished. Pressing flies the item to the stored camera point and releasing
 * sends it back to its local origin. Analyzed shrinks and destroys the object, and OnDestroy still
 * raises OnFocusLost if the item was focused.
 */
using System;
using DG.Tweening;
using NC.Inputs;
using NC.Investigation;
using NC.Music;
using NC.UI;
using Prompter;
using UnityEngine;

namespace NC.Room
{
    public class DeskItem : MonoBehaviour, ICursorEventHandler
    {
        private InvestigationClue _clue;

        public InvestigationClue clue {
            get {
                return _clue;
            }
            set {
                _clue = value;
            }
        }

        /// <summary>
        /// Raised by pointer enter and exit; OnFocusLost is also raised when the object is
        /// destroyed while focused.
        /// </summary>
        public Action<DeskItem> OnGetFocus;
        public Action<DeskItem> OnFocusLost;
        
        /// <summary>
        /// Tween handles are kept so each new animation can kill the one it would fight with.
        /// </summary>
        private Sequence _tween_focus;
        private Sequence _tween_unfocus;
        private Tweener _tween_move_to_camera;
        private Tweener _tween_rotate_to_camera;
        private Tweener _tween_y;
        private Transform _camera_point;
        
        /// <summary>
        /// True while the item is held at the camera; it guards the move and return tweens and
        /// keeps OnCursorExit from unfocusing the held item.
        /// </summary>
        private bool _is_going_to_camera;
        
        private bool _is_focus;
        public bool is_analyzed { get; private set; }
        public bool analyzable { get; set; }
        public bool interactable { get; set; }
        public bool focused {
            get {
                return _is_focus;
            }
        }

        /// <summary>
        /// Restored when the item goes back, and combined with the camera point's local rotation
        /// while it is inspected.
        /// </summary>
        public Quaternion base_rotation { get; internal set; }

        /// <summary>
        /// Both flags must be true before the shrink runs: requested comes from Unfocus, possible
        /// from the end of the focus sequence.
        /// </summary>
        private bool _unfocus_requested;
        private bool _unfocus_possible;

        private void OnDestroy()
        {
            if (_is_focus && OnFocusLost != null) {
                OnFocusLost(this);
            }
        }

        /// <summary>
        /// Unfocus is deferred to here. Example: the cursor leaves 0.2 s into the 0.5 s focus
        /// sequence, so the request waits and the shrink starts at 0.5 s. If no focus sequence has
        /// completed since the last shrink, requests keep waiting.
        /// </summary>
        private void LateUpdate()
        {
            if (_unfocus_requested && _unfocus_possible) {
                UnfocusAnimation();
            }
        }

        /// <summary>
        /// DOKill stops every tween on the transform, then each axis eases to local zero over 0.85
        /// s. Only the Y tween is kept, so focus and unfocus cancel the vertical move but let X and
        /// Z finish.
        /// </summary>
        public void MoveToDesk()
        {
            transform.DOKill();
            transform.DOLocalMoveX(0, 0.85f).SetEase(Ease.OutQuart);
            _tween_y = transform.DOLocalMoveY(0, 0.85f).SetEase(Ease.OutQuart);
            transform.DOLocalMoveZ(0, 0.85f).SetEase(Ease.OutQuart);
        }

        /// <summary>
        /// The old tweens are killed and both flags cleared so that a stale unfocus request cannot
        /// cut the pop-up short. The scale reaches 1.2 and local Y reaches 0.05 over 0.5 s, and
        /// only then can an unfocus run.
        /// </summary>
        public void SetFocused(Transform camera_point)
        {
            if (_tween_unfocus != null) {
                _tween_unfocus.Kill();
            }

            if (_tween_focus != null) {
                _tween_focus.Kill();
            }

            if (_tween_y != null) {
                _tween_y.Kill();
            }

            _unfocus_requested = false;
            _unfocus_possible = false;

            _tween_focus = DOTween.Sequence();
            _tween_focus.Append(transform.DOScale(Vector3.one * 1.2f, 0.5f).SetEase(Ease.OutQuad));
            _tween_focus.Join(transform.DOLocalMoveY(0.05f, 0.5f));
            _tween_focus.AppendCallback(() => {
                _unfocus_possible = true;
            });

            // The hover sound plays on every call.
            MusicManager.instance.PlayEventRef(Configurator.instance.game_props.sound_props.room_clue_over_sfx);
            
            _camera_point = camera_point;
        }

        public void Unfocus()
        {
            _unfocus_requested  = true;
        }

        /// <summary>
        /// Returns the scale to 1 and local Y to 0 over 0.2 s, clearing the flags first so
        /// LateUpdate fires it once.
        /// </summary>
        private void UnfocusAnimation()
        {
            _unfocus_requested = false;
            _unfocus_possible = false;

            if (_tween_unfocus != null) {
                _tween_unfocus.Kill();
            }

            if (_tween_focus != null) {
                _tween_focus.Kill();
            }

            if (_tween_y != null)
            {
                _tween_y.Kill();
            }

            _tween_unfocus = DOTween.Sequence();
            _tween_unfocus.Append(transform.DOScale(Vector3.one, 0.2f).SetEase(Ease.Linear));
            _tween_unfocus.Join(transform.DOLocalMoveY(0, 0.2f));
        }
        
        /// <summary>
        /// Friction is switched off because the hover turned it on. The focus tweens are killed so
        /// they do not fight the 0.3 s shrink, after which the object is destroyed.
        /// </summary>
        public void Analyzed()
        {
            is_analyzed = true;

            InputManager.instance.Actions.SetFriction(false);

            if (_tween_unfocus != null) {
                _tween_unfocus.Kill();
            }

            if (_tween_focus != null) {
                _tween_focus.Kill();
            }

            transform.DOScale(0, 0.3f).SetEase(Ease.OutQuad).OnComplete(() => {
                Destroy(gameObject);
            });
        }

        /// <summary>
        /// Goes to the camera point's world position but uses a local rotation built from its local
        /// rotation times base_rotation. Lock and tweens start only on the first press, while the
        /// sound plays on every press.
        /// </summary>
        private void MoveToCamera()
        {
            // si on est pas deja en train d'y aller
            if (!_is_going_to_camera)
            {
                CursorBehaviour.instance.LockCursor();
                _tween_move_to_camera.Kill();
                _tween_rotate_to_camera.Kill();
                _tween_move_to_camera = transform.DOMove(_camera_point.position, 1.2f).SetEase(Ease.OutCirc);
                _tween_rotate_to_camera = transform.DOLocalRotateQuaternion(_camera_point.localRotation * base_rotation, 1.2f).SetEase(Ease.OutCirc);
            }

            _is_going_to_camera = true;
            
            if(MusicManager.instance != null)
                MusicManager.instance.PlayOneShot("focus_paper_in");
            else {
                Debug.LogError("Music Manager is null");
            }
        }

        /// <summary>
        /// The cursor is unlocked only if the item was heading to the camera. Local zero is the
        /// desk slot that MoveToDesk also targets.
        /// </summary>
        private void MoveToInitialPos()
        {
            if (_is_going_to_camera)
            {
                CursorBehaviour.instance.UnlockCursor();
                _tween_move_to_camera.Kill();
                _tween_rotate_to_camera.Kill();
                _tween_move_to_camera = transform.DOLocalMove(Vector3.zero, 0.6f).SetEase(Ease.OutCirc);
                _tween_rotate_to_camera = transform.DOLocalRotateQuaternion(base_rotation, 0.6f).SetEase(Ease.OutCirc);
            }

            _is_going_to_camera = false;

            if(MusicManager.instance != null)
                MusicManager.instance.PlayOneShot("focus_paper_out");
            else {
                Debug.LogError("Music Manager is null");
            }
        }

        #region CursorEvents
        public GameObject GetGameObject()
        {
            // A destroyed Unity object compares equal to null, so this returns null rather than
            // throwing on gameObject.
            if (this == null) {
                return null;
            }

            return gameObject;
        }
        
        public void OnPointerEnter()
        {
            // Hover is ignored unless the room is on the desk and the pause panel is hidden.
            if (!RoomFlow.instance.is_on_desk) {
                return;
            }

            if (NC.UI.PausePanel.is_active) {
                return;
            }
            
            if (OnGetFocus != null) {
                OnGetFocus(this);
            }

            _is_focus = true;
            NC.Inputs.InputManager.instance.Actions.SetFriction(true);
        }

        public void OnPointerExit()
        {
            // Only the desk check applies here, so exit still unfocuses while paused.
            if (!RoomFlow.instance.is_on_desk) {
                return;
            }
            
            if (OnFocusLost != null) {
                OnFocusLost(this);
            }

            Unfocus();

            _is_focus = false;
            NC.Inputs.InputManager.instance.Actions.SetFriction(false);
        }

        public void OnCursorExit()
        {
            // While the item is held at the camera, the cursor leaving it does not unfocus it.
            if(!_is_going_to_camera)
                OnPointerExit();
        }

        public void OnCursorEnter()
        {
            OnPointerEnter();
        }

        public void OnCursorStay() {
        
        }

        public void OnCursorDown() {
        
        }

        public void OnCursorPressed()
        {
            if (NC.UI.PausePanel.is_active) {
                return;
            }
        
            // _camera_point stays null until SetFocused runs, so a press before any focus does
            // nothing.
            if (_camera_point != null && interactable && analyzable)
            {
                MoveToCamera();
            }
        }
        
        public void OnCursorUp()
        {
            // Guards against cursor-up arriving after Analyzed destroyed the object.
            if(this != null)
                MoveToInitialPos();
        }

        #endregion

        public ECursorType GetCursorType()
        {
            return interactable ? ECursorType.Hand : ECursorType.Default;
        }
    }
}
