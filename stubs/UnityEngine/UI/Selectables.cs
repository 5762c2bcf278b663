// Stand-in for the Unity engine (UnityEngine.UI): selectables (Selectable, Button, Toggle, Slider, Scrollbar, Dropdown). Not the engine; it lets the scripts run outside it: they hold their values and raise their events; a slider steps and a drop-down opens its list as StandaloneInputModule tells them.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;

		public virtual void Select()
		{
			if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
		}
	}

	/// <summary>Submit (see StandaloneInputModule) clicks it; its persistent calls are copied by Instantiate.</summary>
	public class Button : Selectable, ISubmitHandler
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
		public virtual void OnSubmit(BaseEventData eventData) { if (IsActive() && interactable) onClick.Invoke(); }
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }
		[field: NonSerialized] public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

		private bool m_IsOn;
		public bool isOn
		{
			get { return m_IsOn; }
			set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); }
		}
	}

	public class Slider : Selectable
	{
		public class SliderEvent : UnityEvent<float> { }
		[field: NonSerialized] public SliderEvent onValueChanged { get; set; } = new SliderEvent();

		private float m_MinValue, m_MaxValue = 1f, m_Value;
		public bool wholeNumbers { get; set; }
		public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value); } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value); } }
		public float value { get { return m_Value; } set { Set(value); } }

		private void Set(float input)
		{
			float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
			if (wholeNumbers) v = Mathf.Round(v);
			if (v == m_Value) return;
			m_Value = v;
			onValueChanged.Invoke(v);
		}
	}

	public class Scrollbar : Selectable
	{
		public class ScrollEvent : UnityEvent<float> { }
		[field: NonSerialized] public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();

		private float m_Value;
		public float value
		{
			get { return m_Value; }
			set { float v = Mathf.Clamp01(value); if (v == m_Value) return; m_Value = v; onValueChanged.Invoke(v); }
		}
	}

	/// <summary>Submit opens its list on its option (the options come on screen); the moves go along the list, and Submit sets the value to the option reached.</summary>
	public class Dropdown : Selectable, ISubmitHandler
	{
		public class OptionData
		{
			public OptionData() { }
			public OptionData(string text) { this.text = text; }
			public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
			public string text { get; set; }
			public Sprite image { get; set; }
		}
		public class DropdownEvent : UnityEvent<int> { }

		[field: NonSerialized] public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
		public List<OptionData> options { get; set; } = new List<OptionData>();

		private int m_Value;
		/// <summary>Stand-in only: the option reached in the open list; -1 while the list is closed.</summary>
		internal int listed = -1;
		public int value
		{
			get { return m_Value; }
			set
			{
				if (options.Count == 0) return;
				int v = Mathf.Clamp(value, 0, options.Count - 1);
				if (v == m_Value) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}

		public virtual void OnSubmit(BaseEventData eventData)
		{
			if (!IsActive() || !interactable || options.Count == 0) return;
			if (listed >= 0) { int picked = listed; listed = -1; value = picked; return; }
			listed = m_Value;
			foreach (OptionData o in options) UIOutput.Shown(this, o.text);
		}

		public void RefreshShownValue() { }
		public void ClearOptions() { options.Clear(); m_Value = 0; }
		public void AddOptions(List<OptionData> added) { options.AddRange(added); }
		public void AddOptions(List<string> added) { foreach (string s in added) options.Add(new OptionData(s)); }
	}
}
