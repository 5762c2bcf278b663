/*
 * A roaming action button drawn as a UI Image. Its tint and its tooltip text depend on whether
 * SetState marked it available. Focus shows the tooltip with the available or the unavailable key.
 * On an available button, Focus also scales it up, previews the time cost from GetBlockCost on the
 * timeline for the Taxi scene and plays a focus sound. LoseFocus hides the tooltip; on an
 * available button it also fades the colour back, scales down and cancels that preview. Awake must
 * run before SetState, because SetState writes to the cached Image.
 */
using DG.Tweening;

namespace NC.Roaming.UI
{
    [UnityEngine.RequireComponent(typeof(UnityEngine.UI.Image))]
    public class RoamingActionButton : UnityEngine.MonoBehaviour
    {
        [UnityEngine.SerializeField]
        private string _key;

        [UnityEngine.SerializeField]
        private string _not_available_key;

        [UnityEngine.SerializeField]
        private Roaming.UI.RoamingActionPopUp _tooltip;

        private UnityEngine.UI.Image _image;

        private bool _active;
        
        private NC.Music.SoundProperties _sound_props;

        /// <summary>
        /// Optional cost supplier. When it is set, Focus passes its value to PreviewConsume and
        /// LoseFocus calls CancelPreview; when it is null, neither timeline call is made.
        /// </summary>
        public System.Func<float> GetBlockCost;

        public bool is_available {
            get {
                return this._active;
            }
        }

        private void Awake()
        {
            this._image = this.GetComponent<UnityEngine.UI.Image>();
            this._sound_props = Configurator.instance.game_props.sound_props;
        }

        public void SetState(bool enabled)
        {
            this._active = enabled;
            this._image.color = this.GetStateColor();
        }

        public void Focus()
        {
            // The tooltip is shown in both states; only the key changes, so an unavailable button
            // still explains itself.
            this._tooltip.SetData(this._active ? this._key : this._not_available_key);
            this._tooltip.Show();
            if (this._active)
            {
                UIAnimations.ScaleUp(this.transform, UnityEngine.Vector3.one);
                if (this.GetBlockCost != null)
                {
                    NC.Timeline.TimelineManager.instance.PreviewConsume(this.GetBlockCost(), NC.Save.ENightScene.Taxi);
                }
                // The focus sound is skipped when the configured event reference is null or empty.
                if (!string.IsNullOrEmpty(this._sound_props.roaming_button_focus_sfx))
                {
                    NC.Music.MusicManager.instance.PlayEventRef(this._sound_props.roaming_button_focus_sfx);
                }
            }
        }

        public void LoseFocus()
        {
            this._tooltip.Hide();
            if (this._active)
            {
                // DOKill stops any colour tween still running on the image before the new
                // half-second fade starts, so two fades never fight over the colour.
                this._image.DOKill();
                this._image.DOColor(this.GetStateColor(), 0.5f).SetEase(DG.Tweening.Ease.OutQuart);
                UIAnimations.ScaleDown(this.transform, UnityEngine.Vector3.one);
                if (this.GetBlockCost != null)
                {
                    NC.Timeline.TimelineManager.instance.CancelPreview();
                }
            }
        }

        private UnityEngine.Color GetStateColor()
        {
            if (this._active)
            {
                return UnityEngine.Color.white;
            }
            else
            {
                // Lerp at 0.69 from white to black gives each RGB channel 1 - 0.69 = 0.31 with
                // alpha left at 1, a dark grey for unavailable buttons.
                return UnityEngine.Color.Lerp(UnityEngine.Color.white, UnityEngine.Color.black, 0.69f);
            }
        }
    }
}
