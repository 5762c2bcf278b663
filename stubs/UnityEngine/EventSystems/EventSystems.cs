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
			if (current == this) current = null;
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			currentSelectedGameObject = selected;
		}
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
	}

	public abstract class PointerInputModule : BaseInputModule { }

	public class StandaloneInputModule : PointerInputModule { }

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
}
