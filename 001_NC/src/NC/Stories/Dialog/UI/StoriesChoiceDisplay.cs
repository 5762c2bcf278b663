/*
 * Handles one selectable dialog choice. It shows the choice text over a background pair picked at
 * random, drives appear, disappear and highlight states through Animator triggers, and plays an
 * optional FMOD hover sound. A click passes the current choice to OnSelection. ApplyChoice updates
 * the visuals only when has_choice is set, and each call picks a new background.
 */
using Prompter.Runtime;
using UnityEngine;
using UnityEngine.UI;
using NC.Dialogs.Display;

namespace NC.Stories.Dialog.UI
{
	[RequireComponent(typeof(Animator))]
    public class StoriesChoiceDisplay : PrompterChoiceDisplay
    {        
        [SerializeField]
		private Text 				_text_choice;
		[SerializeField]
		private Image 				_background_renderer;
		[SerializeField]
		private Image 				_highlight_renderer;

		[SerializeField]
		private ChoiceBackground[]	_backgrounds;
		private ChoiceBackground 	_current_background;

        [SerializeField]
        private Animator _animator;

		[SerializeField,FMODUnity.EventRef]
		private string 		_sfx_ref;
		private FMOD.Studio.EventInstance _sfx_instance;

		private void Start()
        {            
			// Overwrites the serialized _animator with the Animator on this object, which
			// RequireComponent guarantees is present.
			_animator = GetComponent<Animator>();

			this.ChangeBackground();

			// The sound instance is created only when an event path is set; otherwise PlayHoverSFX
			// skips playback because the default instance is not valid.
			if( !string.IsNullOrEmpty(_sfx_ref) )
			{
				_sfx_instance = FMODUnity.RuntimeManager.CreateInstance(_sfx_ref);               
            }
        }

		public void PlayHoverSFX()
		{
			if( _sfx_instance.isValid() )
			{
				_sfx_instance.start();
			}
		}

        [System.Serializable]
        private class ChoiceBackground
        {
            public Sprite 		normal;
			public Sprite 		highlighted;
        }
        
		protected override void ApplyChoice()
		{
			if( this.has_choice )
			{                
				this.ChangeBackground();
				this._text_choice.text = this._current_choice.GetText();
			}
		}

		private void ChangeBackground()
		{
			// The int Random.Range excludes its upper bound, so any index from 0 to Length-1 can
			// be picked; an empty array makes the lookup throw.
			int background_id = Random.Range( 0, _backgrounds.Length );
			this._background_renderer.sprite = this._backgrounds[background_id].normal;
			this._highlight_renderer.sprite = this._backgrounds[background_id].highlighted;
		}

        public void Appear()
		{
			_animator.SetTrigger("Appear");			
		}

		public void Disappear()
        {
			_animator.SetTrigger("Disappear");			
        }

        public void OnPointerEnter()
        {
            _animator.SetTrigger("Highlight");
        }

        public void OnPointerExit()
        {
            _animator.SetTrigger("HighlightExit");
        }

        public void OnPointerClick()
        {
            if( OnSelection != null )
            {
                OnSelection( _current_choice );
            }
        }        
    }
}
