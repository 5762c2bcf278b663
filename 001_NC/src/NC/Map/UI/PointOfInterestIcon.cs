/*
 * Base map icon for a point of interest. It carries the type, node and bound object set by
 * SetPoint, scales in and out with DOTween, and turns cursor events into OnMapHovered, OnMapExit
 * and OnMapSelected. Each frame it sets the base class's _auto_update_scale to false while the
 * spawn tween plays. When the icon falls outside the map camera's view, it shows an edge arrow
 * pointing toward it. Awake reads the CarManager, MapVisualizer and Configurator singletons, so
 * they must exist before an icon is spawned.
 */
using DG.Tweening;
using NC.Music;
using UnityEngine;
using UnityEngine.Serialization;

namespace NC.Map.UI
{
  using NC.Car;
  using NC.Inputs;
  using NC.Map.Visualizer;
  using NC.UI;

	public class PointOfInterestIcon : MapAgent, ICursorEventHandler {
		public EPoIType PoI_Type { get; private set; }
		public Node node { get; protected set; }
		public object poi_object { get; protected set; }

		[FormerlySerializedAs("_thumbnail_renderer")] [SerializeField] protected SpriteRenderer _icon_renderer;
		[SerializeField] protected GameObject _arrow;
		[SerializeField] protected Sprite _arrow_link_sprite;
		[SerializeField] protected SpriteRenderer _arrow_link_sprite_renderer;
		
		[SerializeField] protected BoxCollider _box_collider;

		protected CarManager _car_mgr;

		protected Camera _map_cam;
		
		public System.Action<PointOfInterestIcon> OnMapSelected;

	    public System.Action<PointOfInterestIcon> OnMapHovered;
	    public System.Action<PointOfInterestIcon> OnMapExit;
	    
		protected bool _marked_for_deactivation = false;

		/// <summary>
		/// Target scale for Show and the hover animations, taken from the base class's zoom_scale
		/// on every zoom update.
		/// </summary>
		protected Vector3 base_scale;

		protected DG.Tweening.Tweener _spawn_tween;

		private SoundProperties _sound_properties;

		protected override void Awake() {
			base.Awake();

			_car_mgr = CarManager.instance;

			_map_cam = MapVisualizer.instance.cam_controller.camera;

			// Applied once at spawn, so base_scale matches the current zoom before the first Show.
			OnMapZoomUpdate( MapVisualizer.instance.zoom_ratio );

			_sound_properties = Configurator.instance.game_props.sound_props;
		}

		public virtual void Show( float duration ) {
			gameObject.SetActive(true);

			if ( _arrow_link_sprite_renderer != null &&
				 _arrow_link_sprite != null )
			{
				_arrow_link_sprite_renderer.sprite = _arrow_link_sprite;
			}

			if ( _spawn_tween != null ) { _spawn_tween.Kill(); }
			// Killing the running tween first keeps only one scale tween alive; the icon then
			// grows from zero to base_scale with an ease-out.
			transform.localScale = Vector3.zero;
			_spawn_tween = transform.DOScale(base_scale, duration).SetEase(Ease.OutQuart);
		}

		public virtual void Hide( float duration ) {
			// Deactivates the object only when the shrink completes. A later Show kills this
			// tween, and a killed DOTween tween skips OnComplete, so the icon stays active.
			_spawn_tween = transform.DOScale( Vector3.zero, duration ).SetEase(Ease.OutQuart).OnComplete(() => gameObject.SetActive(false));
		}

		protected override void Update() {

			_auto_update_scale = _spawn_tween == null || !_spawn_tween.IsPlaying();

			base.Update();

			Vector2 viewport_pos = _map_cam.WorldToViewportPoint(transform.position);
			// Viewport coordinates run from 0 to 1 on both axes, so any value outside that range
			// means the icon is off-screen.
			bool is_outside = viewport_pos.x < 0.0f || viewport_pos.x > 1.0f || viewport_pos.y < 0.0f || viewport_pos.y > 1.0f;
			if ( _arrow != null )
			{
				_arrow.SetActive(is_outside);

				if ( is_outside )
				{
					UpdateArrowPosition( viewport_pos, (Vector2.one * 0.5f) );
				}
			}
		}

		public virtual void ForceHide() {
			_marked_for_deactivation = true;
		}

		private void UpdateArrowPosition(Vector2 viewport_pos, Vector2 target_viewport_pos) {
			// Arrow positioning
			Vector2 vp = viewport_pos;
			Vector2 tatvp = target_viewport_pos;
			// Returning here avoids a zero denominator: equal x values would divide by zero in the
			// slope, and equal y values give a zero slope that the y-side branch divides by.
			if (tatvp.x == vp.x || vp.y == tatvp.y) { return; }

			//linear function: -----v2---------t2- ; this is image in the middle of the line
			//f(x) = ((t2 - v2) / (t1 - v1)) * x + v2 - ((t2 - v2) / (t1 - v1)) * v1;
			float a = ((tatvp.y - vp.y) / (tatvp.x - vp.x));
			// Together a and b describe the line y = a·x + b through the icon's viewport point and
			// the screen center.
			float b = vp.y - a * vp.x;
			float yn, xn;

			// which border is the end on?
			float xd = ELLEDEX.Utils.Math.ClampDiff(0f, 1f, viewport_pos.x);
			float yd = ELLEDEX.Utils.Math.ClampDiff(0f, 1f, viewport_pos.y);
			// When the x side is chosen, the arrow sits on the left or right edge and y is solved
			// from the line; otherwise it sits on the top or bottom edge and x is solved. For an
			// icon at (1.5, 0.6), a = 0.1 and b = 0.45, so the x side gives (1, 0.55).
			if (xd > yd)
			{//prefer on X side
				xn = viewport_pos.x < 0 ? 0 : 1;
				yn = (xn * a) + b;
			}
			else
			{//prefer on Y side
				yn = viewport_pos.y < 0 ? 0 : 1;
				xn = (yn - b) / a;
			}

			// set the position
			Vector3 pos = _map_cam.ViewportToWorldPoint(new Vector3(xn, yn));
			// Pins the arrow at world height 1, whatever the camera's depth.
			pos.y = 1;
			_arrow.transform.position = pos;

			// set the rotation
			float rotation = -(MM.MathUtils.AngleInDeg(target_viewport_pos, viewport_pos) - 90);
			// The pitch of 90 lays the arrow flat, and the yaw is the center-to-icon angle offset
			// by 90 and negated.
			Quaternion rotQ = Quaternion.Euler(90, rotation, 0);
			_arrow.transform.rotation = rotQ;
		}

		public virtual void SetPoint( EPoIType poi_type, object poi_object, Node node ) {
			PoI_Type = poi_type;
			this.poi_object = poi_object;
			this.node = node;
		}

		public override void OnMapZoomUpdate( float zoom_ratio ) {
			base.OnMapZoomUpdate(zoom_ratio);

			base_scale = zoom_scale;
		}

		#region Cursor methods

		/// <inheritdoc />
		public void OnCursorExit( ) {
			// Hover effects apply only when is_selectable is true; subclasses may override it, and
			// the base always returns true.
			if (is_selectable) {
				bonus_scale = 0.0f;
				UIAnimations.ScaleDown(transform, base_scale);
				if (OnMapExit != null)
					OnMapExit(this);
			}
		}

		/// <inheritdoc />
		public void OnCursorEnter() {
			if (is_selectable) {
				// If no zoom update has set base_scale yet, the current scale is used as the base.
				if ( base_scale == Vector3.zero ) {
					base_scale = transform.localScale;
				}

				bonus_scale = 0.15f;
				UIAnimations.ScaleUp(transform, base_scale);

				if ( !string.IsNullOrEmpty(_sound_properties.mapitem_hover_sfx) ) {
					MusicManager.instance.PlayEventRef(_sound_properties.mapitem_hover_sfx);
				}
					
				if ( OnMapHovered != null )
					OnMapHovered(this);
			}
		}

		/// <inheritdoc />
		public void OnCursorStay() {
		}

		/// <inheritdoc />
		public ECursorType GetCursorType() {
			return ECursorType.focused;
		}

		/// <inheritdoc />
		public virtual void OnCursorDown() {
			// The manager's handler runs within this call, before the sound plays.
			if (OnMapSelected != null)
				OnMapSelected(this);
			if (NC.Music.MusicManager.instance != null)
			{
				NC.Music.MusicManager.instance.PlayOneShot( "select_client" );
			}
			else
			{
				Debug.LogError("Music Manager is null");
			}
		}

		/// <inheritdoc />
		public void OnCursorPressed() {
		}

		/// <inheritdoc />
		public void OnCursorUp() {
		}

		public virtual void Select() {}

		public virtual void Deselect() {}

		//for the InputManager
		public GameObject GetGameObject() {
			// Unity's overloaded == makes this true for a destroyed component, so callers get null
			// instead of an exception from reading gameObject.
			if (this == null) { return null; }
			return gameObject;
		}

		#endregion

		#region Properties

		public virtual bool is_selectable {
			get {
				return true;
			}
		}

		#endregion
	}
}
