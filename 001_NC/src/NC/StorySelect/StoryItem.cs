/*
 * A polaroid card on the story select board that stores a title, description, sprite and untyped
 * data, and displays them. On focus the card scales up by 1.2, switches the cursor and input
 * friction, and calls OnGetFocus; losing focus reverses this and calls OnLostFocus. FadeIn and
 * FadeOut animate a CanvasGroup, which Awake reads from the same GameObject.
 */
using NC.I18N;
using NC.Inputs;
using NC.UI;
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NC.StorySelect
{
    public class StoryItem : MonoBehaviour
    {
        [SerializeField] private RectTransform _frame;
        [SerializeField] private Image _polaroid;
        [SerializeField] private Image _profile_picture;
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private Color _completed_color;

        private CanvasGroup _canvas_group;
        private Vector3 _regular_scale;
        private Tweener _tweener;

        public string title { get; private set; }
        public string desc { get; private set; }
        public Sprite sprite { get; private set; }
        /// <summary>
        /// Untyped payload: StorySelect stores an InvestigationScript, the ints 1 or 2, or a
        /// difficulty value here and checks its type when the card is chosen.
        /// </summary>
        public object data { get; private set; }
        /// <summary>
        /// Locked only skips the zoom in GetFocus; the cursor, friction and focus callbacks still
        /// fire.
        /// </summary>
        public bool locked { get; set; }
        
        public Action<StoryItem> OnGetFocus;
        public Action<StoryItem> OnLostFocus;

        private void Awake()
        {
            _canvas_group = GetComponent<CanvasGroup>();
        }

        private void Start()
        {
            // The scale at Start is the baseline for both focus tweens: focus grows the card to
            // 1.2 times this scale, and losing focus returns it here.
            _regular_scale = transform.localScale;
        }

        public void SetData(Sprite image, string text, string description, object custom_data, float start_alpha = 0)
        {
            title = text;
            desc = description;
            sprite = image;
            data = custom_data;

            _profile_picture.sprite = image;
            _text.text = text;
            // Runs after the raw text is assigned; StorySelect passes keys such as
            // INVESTIGATION.RANDOM.TITLE as the text.
            _text.GetComponent<LocalizedText>().UpdateKeyAndTextContent();
            _polaroid.color = Color.white;

            // The default start_alpha of 0 keeps a new card invisible until FadeIn is called.
            _canvas_group.alpha = start_alpha;
        }

        public void SetCompleted()
        {
            _polaroid.color = _completed_color;
        }

        public void GetFocus()
        {
            if (!locked)
            {
                // The running scale tween is killed first so that a focus tween and a lose-focus
                // tween never act on the scale at the same time.
                if (_tweener != null)
                    _tweener.Kill();
                _tweener = transform.DOScale(_regular_scale * 1.2f, 0.3f);
            }
            CursorBehaviour.instance.ChangeCursorType(ECursorType.focused);
            InputManager.instance.Actions.SetFriction(true);

            if (OnGetFocus != null)
                OnGetFocus(this);
        }

        public void LoseFocus()
        {
            if (_tweener != null)
                _tweener.Kill();
            _tweener = transform.DOScale(_regular_scale, 0.2f);
            CursorBehaviour.instance.ChangeCursorType(ECursorType.regular);
            InputManager.instance.Actions.SetFriction(false);

            if (OnLostFocus != null)
                OnLostFocus(this);
        }

        public void FadeIn(TweenCallback callback = null)
        {
            // DOKill stops any running fade without completing it, so the OnComplete callback of
            // an interrupted fade never runs.
            _canvas_group.DOKill();

            _canvas_group.DOFade(1, 0.5f)
                .SetEase(Ease.OutQuart)
                .OnComplete(callback);
        }

        public void FadeOut(TweenCallback callback)
        {
            _canvas_group.DOKill();

            _canvas_group.DOFade(0, 0.35f)
                .SetEase(Ease.OutQuart)
                .OnComplete(callback);
        }
    }    
}
