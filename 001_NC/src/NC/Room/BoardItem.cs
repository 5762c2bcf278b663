/*
 * Abstract board element that raises OnGetFocus or OnLostFocus on focus changes. On focus it
 * scales up with DOTween, switches the cursor type and turns input friction on; on focus loss it
 * scales back and reverses both. Every handler, Select included, does nothing unless the room is
 * on the board and the item is unlocked.
 */
using System;
using DG.Tweening;
using NC.Inputs;
using NC.Investigation;
using NC.UI;
using UnityEngine;

namespace NC.Room
{
    public abstract class BoardItem : MonoBehaviour
    {
        protected RectTransform _rect_transform;
        private Vector3 _regular_scale;

        private Tweener _tweener;

        public EBoardItemState state { get; protected set; }
        public bool locked { get; set; }
        
        public virtual bool show_popup_on_focus { get { return true; } }
        
        public Action<BoardItem> OnGetFocus;
        public Action<BoardItem> OnLostFocus;

        public RectTransform rect_transform => _rect_transform;

        public virtual Vector3 pin_position => transform.position;
        /// <summary>
        /// Subclasses can send the focus scaling to another transform.
        /// </summary>
        public virtual Transform transform_to_scale => transform;

        private void Awake()
        {
            _rect_transform = GetComponent<RectTransform>();
        }

        private void Start()
        {
            // Rest scale captured in Start. Focus tweens to 1.125 times it over 0.3 s, so 1
            // becomes 1.125, and losing focus returns to it over 0.2 s.
            _regular_scale = transform.localScale;
        }

        public virtual void GetFocus()
        {
            if (!RoomFlow.instance.is_on_board) return;
            if (locked) return;

            // Killing the previous tween lets a quick focus switch start from the current scale
            // with only one tween running.
            if (_tweener != null) _tweener.Kill();
            _tweener = transform_to_scale.DOScale(_regular_scale * 1.125f, 0.3f);

            CursorBehaviour.instance.ChangeCursorType(ECursorType.focused);
            InputManager.instance.Actions.SetFriction(true);
            
            if (OnGetFocus != null) OnGetFocus(this);
        }

        public virtual void LoseFocus()
        {
            if (!RoomFlow.instance.is_on_board) return;
            if (locked) return;

            if (_tweener != null) _tweener.Kill();
            _tweener = transform_to_scale.DOScale(_regular_scale, 0.2f);

            CursorBehaviour.instance.ChangeCursorType(ECursorType.regular);
            InputManager.instance.Actions.SetFriction(false);
            
            if (OnLostFocus != null) OnLostFocus(this);
        }

        public virtual void Select()
        {
            if (!RoomFlow.instance.is_on_board) return;
            if (locked) return;
        }
    }
}
