// Stand-in for the Unity engine (UnityEngine.EventSystems): event system, input modules, event data, pointer handlers. Not the engine; it lets the scripts run outside it.
using System;

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
		protected virtual void Start() { }
		public virtual bool IsActive() { return isActiveAndEnabled; }
	}

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; set; }

		public GameObject firstSelectedGameObject;
		public bool sendNavigationEvents = true;
		public GameObject currentSelectedGameObject { get; private set; }
		public BaseInputModule currentInputModule { get { return GetComponent<BaseInputModule>(); } }

		protected override void Awake()
		{
			if (current == null) current = this;
		}

		private void OnDestroy()
		{
			// Another scene's event system takes over, as in the engine.
			if (current == this) current = Array.Find(FindObjectsOfType<EventSystem>(), e => e != this);
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			currentSelectedGameObject = selected;
		}

		/// <summary>The pointer: the topmost raycast-target graphic under the input module's mouse position
		/// (rects in screen space, overlay canvases) gets pointer enter, the one it leaves pointer exit;
		/// handlers are looked up from the graphic to its parents.</summary>
		GameObject hovered;
		void Update()
		{
			if (current != this) return;
			BaseInputModule module = currentInputModule;
			if (module != null) module.Process();
			Vector2 p = module != null ? module.input.mousePosition : (Vector2)Input.mousePosition;
			GameObject hit = null;
			foreach (UI.Graphic g in FindObjectsOfType<UI.Graphic>())
			{
				RectTransform rt = g.transform as RectTransform;
				if (!g.raycastTarget || rt == null) continue;
				Rect r = rt.rect;
				Vector3 s = rt.lossyScale, c = rt.position;
				Vector3 a = c + new Vector3(r.xMin * s.x, r.yMin * s.y), b = c + new Vector3(r.xMax * s.x, r.yMax * s.y);
				// On a world-space canvas the rect is in the world, seen through the canvas's event camera.
				Canvas canvas = g.GetComponentInParent<Canvas>();
				Camera cam = canvas != null && canvas.renderMode == RenderMode.WorldSpace ? (canvas.worldCamera != null ? canvas.worldCamera : Camera.main) : null;
				if (cam != null)
				{
					a = cam.ViewportToScreenPoint(cam.WorldToViewportPoint(a));
					b = cam.ViewportToScreenPoint(cam.WorldToViewportPoint(b));
					if (a.z <= 0f) continue;
				}
				if (p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y) hit = g.gameObject;
			}
			GameObject target = Handler<IPointerEnterHandler>(hit);
			// A press of the pointer's button (for the game's module: validate) clicks what is under it.
			GameObject clicked = module != null && module.input.GetMouseButtonDown(0) ? Handler<IPointerClickHandler>(hit) : null;
			if (clicked != null) foreach (IPointerClickHandler h in clicked.GetComponents<IPointerClickHandler>()) h.OnPointerClick(new PointerEventData(this) { position = p, pointerEnter = hit });
			if (target == hovered) return;
			// As in the engine, pointerEnter is still the object left while exits are sent.
			var data = new PointerEventData(this) { position = p, pointerEnter = hovered };
			GameObject left = hovered;
			hovered = target;
			if (left != null) foreach (IPointerExitHandler h in left.GetComponents<IPointerExitHandler>()) h.OnPointerExit(data);
			data.pointerEnter = target;
			if (target != null) foreach (IPointerEnterHandler h in target.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(data);
		}

		static GameObject Handler<T>(GameObject go)
		{
			for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
				if (t.GetComponent<T>() != null) return t.gameObject;
			return null;
		}
	}

	public enum EventTriggerType { PointerEnter = 0, PointerExit = 1, PointerDown = 2, PointerUp = 3, PointerClick = 4 }

	/// <summary>Calls its entries' callbacks for the pointer events it receives.</summary>
	public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
	{
		public class TriggerEvent : Events.UnityEvent<BaseEventData> { }
		public class Entry
		{
			public EventTriggerType eventID = EventTriggerType.PointerClick;
			public TriggerEvent callback = new TriggerEvent();
		}

		public System.Collections.Generic.List<Entry> triggers = new System.Collections.Generic.List<Entry>();

		void Execute(EventTriggerType id, BaseEventData data)
		{
			foreach (Entry e in triggers.ToArray()) if (e.eventID == id) e.callback.Invoke(data);
		}
		public virtual void OnPointerEnter(PointerEventData eventData) { Execute(EventTriggerType.PointerEnter, eventData); }
		public virtual void OnPointerExit(PointerEventData eventData) { Execute(EventTriggerType.PointerExit, eventData); }
		public virtual void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
		public virtual void OnPointerUp(PointerEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }
		public virtual void OnPointerClick(PointerEventData eventData) { Execute(EventTriggerType.PointerClick, eventData); }
	}

	public class BaseInput : UIBehaviour
	{
		public virtual Vector2 mousePosition { get { return Input.mousePosition; } }
		public virtual bool touchSupported { get { return Input.touchSupported; } }
		public virtual bool GetMouseButton(int button) { return Input.GetMouseButton(button); }
		public virtual bool GetMouseButtonDown(int button) { return Input.GetMouseButtonDown(button); }
		public virtual bool GetMouseButtonUp(int button) { return Input.GetMouseButtonUp(button); }
		public virtual bool GetButtonDown(string buttonName) { return Input.GetButtonDown(buttonName); }
	}

	public abstract class BaseInputModule : UIBehaviour
	{
		protected BaseInput m_InputOverride;

		public BaseInput input
		{
			get
			{
				if (m_InputOverride != null) return m_InputOverride;
				BaseInput found = GetComponent<BaseInput>();
				return found != null ? found : gameObject.AddComponent<BaseInput>();
			}
		}

		/// <summary>Called by the event system every frame.</summary>
		public virtual void Process() { }
	}

	public abstract class PointerInputModule : BaseInputModule { }

	/// <summary>
	/// Keyboard and pad navigation, as the engine's module: with nothing selected, the event system's first selected
	/// object is; a move (the "Move Up/Down/Left/Right" actions) goes to the selected object first: left/right step a
	/// slider's value (by one for whole numbers, else by a tenth of its range), the arrows go along a drop-down's open
	/// list; otherwise they move the selection to the previous or next active, interactable selectable (nothing is laid
	/// out here: in the order they were made); Submit (the validate button) goes to the selected object's submit handlers.
	/// </summary>
	public class StandaloneInputModule : PointerInputModule
	{
		public override void Process()
		{
			EventSystem es = GetComponent<EventSystem>();
			if (es == null || !es.sendNavigationEvents) return;
			GameObject selected = es.currentSelectedGameObject;
			if (selected == null || !selected.activeInHierarchy) es.SetSelectedGameObject(selected = es.firstSelectedGameObject);
			int across = Input.WasActionPressed("Move Right") ? 1 : Input.WasActionPressed("Move Left") ? -1 : 0;
			int step = Input.WasActionPressed("Move Down") ? 1 : Input.WasActionPressed("Move Up") ? -1 : across;
			UI.Slider slider = selected != null ? selected.GetComponent<UI.Slider>() : null;
			UI.Dropdown dropdown = selected != null ? selected.GetComponent<UI.Dropdown>() : null;
			if (step != 0 && dropdown != null && dropdown.listed >= 0)
				dropdown.listed = Mathf.Clamp(dropdown.listed + step, 0, dropdown.options.Count - 1);
			else if (across != 0 && slider != null && slider.IsActive() && slider.interactable)
				slider.value += across * (slider.wholeNumbers ? 1f : (slider.maxValue - slider.minValue) * 0.1f);
			else if (step != 0)
			{
				var all = new System.Collections.Generic.List<UI.Selectable>(FindObjectsOfType<UI.Selectable>()).FindAll(s => s.enabled && s.interactable);
				int i = all.FindIndex(s => s.gameObject == selected);
				if (all.Count > 0) es.SetSelectedGameObject(all[i < 0 ? 0 : Mathf.Clamp(i + step, 0, all.Count - 1)].gameObject);
			}
			else if (selected != null && input.GetButtonDown("Submit"))
				foreach (ISubmitHandler h in selected.GetComponents<ISubmitHandler>()) h.OnSubmit(new BaseEventData(es) { selectedObject = selected });
		}
	}

	public abstract class AbstractEventData
	{
		public bool used { get; private set; }
		public void Use() { used = true; }
	}

	public class BaseEventData : AbstractEventData
	{
		public BaseEventData(EventSystem eventSystem) { currentInputModule = eventSystem != null ? eventSystem.currentInputModule : null; }
		public BaseInputModule currentInputModule { get; private set; }
		public GameObject selectedObject { get; set; }
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public InputButton button { get; set; }
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public GameObject pointerEnter { get; set; }
		public int clickCount { get; set; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
}
