using UnityEngine;

namespace NC.Map.UI
{
	[RequireComponent(typeof(SpriteRenderer))]
	public class PointOfInterestArrowIcon : MonoBehaviour
	{
		private SpriteRenderer _sprite_renderer;

		// Use this for initialization
		private void Start ()
		{
			_sprite_renderer = GetComponent<SpriteRenderer>();
		}
		
		// Update is called once per frame
		private void Update () {
			// Only orients once a sprite is assigned, keeping the arrow's up axis along world
			// forward so it stays flat to the map camera.
			if (_sprite_renderer.sprite != null) {
				transform.up = Vector3.forward;
			}
		}
	}
}
