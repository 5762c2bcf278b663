/*
 * Shows a text over a half-transparent background with DOTween fades. Both fade in over one
 * second, hold for the inspector length, then fade out over one second, so a 3 second length shows
 * for 5 seconds in all. _is_showing blocks new calls until a fade-out ends.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace NC.Narrative
{
	public class NarrativeDisplayer : MonoBehaviour
	{
		public static NarrativeDisplayer instance { get; private set; }

		bool _is_showing;

		[SerializeField] private TextMeshProUGUI _text;
		[SerializeField] private Image		     _background;

		[Tooltip("In seconds")]
		[SerializeField] private float		 _display_length;
		public float display_length { get { return _display_length; } }

		void Awake ()
		{
			// Keeps the first instance that woke; later ones don't replace it.
			instance = instance == null ? this : instance;
		}

		void Start ()
		{
			
		}

		public void DisplayRandomNarrative ( )
		{
			if ( ! _is_showing )
			{
				Activate();
				_is_showing = true;

				_text.text = "TODO c'est tout cassé ça !";

				_background.DOFade( .75F, 1F )
						   .OnComplete( () => {
							   _background.DOFade( 0, 1F )
										  .SetDelay( _display_length )
										  .OnComplete( () => {
												_is_showing = false;
											} );
						   } );

				_text.DOFade( 1F, 1F )
					 .OnComplete( () => {
						 _text.DOFade( 0, 1F )
							  .SetDelay( _display_length )
							  .OnComplete( () => {
								  _is_showing = false;
							  } );
					 } );
			}
		}

		public void Activate ( )
		{
			_text.enabled = true;
			_background.enabled = true;

			// Zeroes alpha so the fades always start from fully transparent.
			_text.color = new Color( _text.color.r, _text.color.g, _text.color.b, 0 );
			_background.color = new Color( _background.color.r, _background.color.g, _background.color.b, 0 );
		}

		public void Deactivate ( )
		{
			_text.DOFade( 0, .2F )
				 .OnComplete( () => {
					 _text.enabled = false; } );
			_background.DOFade( 0, .2F )
					  .OnComplete( () => {
						  _background.enabled = false; } );
			// Cleared at once, not after the 0.2 second fades that then disable both components.
			_is_showing = false;
		}
	}
}
