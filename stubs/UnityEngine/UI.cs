// Stands in for the Unity UI module (UnityEngine.UI: Graphic, Text, Image, RawImage, Selectable, Button, Slider, InputField) and UnityEngine.Events (UnityEvent, UnityAction): plain holders of what the code sets; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		internal List<UnityAction> listeners = new List<UnityAction>();

		public void RemoveAllListeners() {
			listeners.Clear();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) {
			listeners.Add(call);
		}

		public void Invoke() {
			foreach (UnityAction call in listeners.ToArray())
				call();
		}
	}

	[Serializable]
	public abstract class UnityEvent<T0>
	{
		List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) {
			listeners.Add(call);
		}

		public void Invoke(T0 arg0) {
			foreach (UnityAction<T0> call in listeners.ToArray())
				call(arg0);
		}
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField]
		Color m_Color = Color.white;

		public virtual Color color {
			get { return m_Color; }
			set { m_Color = value; }
		}

		public RectTransform rectTransform {
			get { return transform as RectTransform; }
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		[SerializeField]
		string m_Text = string.Empty;

		public virtual string text {
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}
	}

	public class Image : MaskableGraphic
	{
		[SerializeField]
		Sprite m_Sprite;

		public Sprite sprite {
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}
	}

	public class RawImage : MaskableGraphic
	{
		[SerializeField]
		Texture m_Texture;

		public Texture texture {
			get { return m_Texture; }
			set { m_Texture = value; }
		}
	}

	public class Selectable : UIBehaviour
	{
		Graphic m_TargetGraphic;

		/// <summary>
		/// The Image that shows the control: its target graphic, the Image on the same object (as Unity sets it).
		/// </summary>
		public Image image {
			get {
				if (m_TargetGraphic == null)
					m_TargetGraphic = GetComponent<Image>();
				return m_TargetGraphic as Image;
			}
			set { m_TargetGraphic = value; }
		}
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick {
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}
	}

	public class Slider : Selectable
	{
		[Serializable]
		public class SliderEvent : UnityEvent<float>
		{
		}

		[SerializeField]
		float m_Value;

		SliderEvent m_OnValueChanged = new SliderEvent();

		/// <summary>
		/// What a drag calls: the listeners the scene wired.
		/// </summary>
		public SliderEvent onValueChanged {
			get { return m_OnValueChanged; }
			set { m_OnValueChanged = value; }
		}

		/// <summary>
		/// Kept as set: the scene's min and max are not here.
		/// </summary>
		public virtual float value {
			get { return m_Value; }
			set { m_Value = value; }
		}
	}

	public class InputField : Selectable
	{
		[SerializeField]
		string m_Text = string.Empty;

		public string text {
			get { return m_Text; }
			set { m_Text = value ?? string.Empty; }
		}
	}
}
