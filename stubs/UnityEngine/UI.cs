// Stand-in for the Unity engine's UI (uGUI): Canvas, Text, Image, Button, Toggle and InputField hold
// what scripts set; the host clicks a button with onClick.Invoke() and flips a toggle by setting isOn.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine {
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum HorizontalWrapMode { Wrap, Overflow }

	[RequireComponent(typeof(RectTransform))]
	public class Canvas : Behaviour {
		public float scaleFactor = 1f;
	}
}

namespace UnityEngine.EventSystems {
	[RequireComponent(typeof(RectTransform))]
	public class UIBehaviour : MonoBehaviour {
		public bool IsDestroyed() { return destroyed; }
	}
}

namespace UnityEngine.UI {
	public class Graphic : UIBehaviour {
		public Color color = Color.white;
	}

	public class Text : Graphic {
		public string text = "";
		public TextAnchor alignment = TextAnchor.UpperLeft;
		public HorizontalWrapMode horizontalOverflow;
	}

	public class Image : Graphic {
		public Sprite sprite;
	}

	public class Button : UIBehaviour {
		public UnityEvent onClick = new UnityEvent();
	}

	public class Toggle : UIBehaviour {
		[SerializeField] bool m_IsOn = true;
		public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

		/// <summary>Setting a different value invokes onValueChanged with it.</summary>
		public bool isOn {
			get { return m_IsOn; }
			set { if (m_IsOn != value) { m_IsOn = value; onValueChanged.Invoke(value); } }
		}
	}

	public class InputField : UIBehaviour {
		public string text = "";
	}
}
