// Part of the stand-in for the Unity engine: Input (one simulated finger, also seen as mouse button 0, and keys), Touch, TouchPhase, KeyCode.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	/// <summary>State is set between frames by the Simulate calls and seen by the next frame; at the
	/// end of a frame Began/Moved become Stationary, Ended goes away and key presses end.</summary>
	public sealed class Input
	{
		static bool touching;
		static Touch touch;
		static Vector3 mouse = Vector3.zero;
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		/// <summary>A phone held upright.</summary>
		public static Vector3 acceleration
		{
			get { return new Vector3(0f, -1f, 0f); }
		}

		/// <summary>The finger is at screenPos in that phase (Began for a new touch, Moved for a drag).</summary>
		public static void SimulateTouch(Vector2 screenPos, TouchPhase phase)
		{
			Vector2 delta = touching ? screenPos - touch.position : Vector2.zero;
			touching = true;
			touch = new Touch();
			touch.fingerId = 0;
			touch.position = screenPos;
			touch.deltaPosition = delta;
			touch.phase = phase;
			mouse = new Vector3(screenPos.x, screenPos.y, 0f);
		}

		/// <summary>The finger is lifted: phase Ended for one frame, then no touch.</summary>
		public static void SimulateRelease()
		{
			if (!touching)
				return;
			Touch t = touch;
			t.phase = TouchPhase.Ended;
			t.deltaPosition = Vector2.zero;
			touch = t;
		}

		/// <summary>GetKeyDown(key) is true during the next frame only.</summary>
		public static void SimulateKeyDown(KeyCode key)
		{
			keysDown.Add(key);
		}

		internal static void EndFrame()
		{
			if (touching)
			{
				Touch t = touch;
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
					touching = false;
				else
				{
					t.phase = TouchPhase.Stationary;
					t.deltaPosition = Vector2.zero;
					touch = t;
				}
			}
			keysDown.Clear();
		}

		internal static void Reset()
		{
			touching = false;
			touch = new Touch();
			mouse = Vector3.zero;
			keysDown.Clear();
		}

		public static int touchCount
		{
			get { return touching ? 1 : 0; }
		}

		public static Touch[] touches
		{
			get { return touching ? new Touch[] { touch } : new Touch[0]; }
		}

		public static Touch GetTouch(int index)
		{
			return touches[index];
		}

		public static Vector3 mousePosition
		{
			get { return mouse; }
		}

		public static bool GetMouseButton(int button)
		{
			return button == 0 && touching && touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return keysDown.Contains(key);
		}
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Alpha0 = 48,
		Alpha1 = 49,
		Alpha2 = 50,
		Alpha3 = 51,
		Alpha4 = 52,
		Alpha5 = 53,
		Alpha6 = 54,
		Alpha7 = 55,
		Alpha8 = 56,
		Alpha9 = 57,
		A = 97,
		B = 98,
		C = 99,
		D = 100,
		E = 101,
		F = 102,
		G = 103,
		H = 104,
		I = 105,
		J = 106,
		K = 107,
		L = 108,
		M = 109,
		N = 110,
		O = 111,
		P = 112,
		Q = 113,
		R = 114,
		S = 115,
		T = 116,
		U = 117,
		V = 118,
		W = 119,
		X = 120,
		Y = 121,
		Z = 122,
		Delete = 127,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		Home = 278,
		End = 279,
		PageUp = 280,
		PageDown = 281,
		Menu = 319,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325
	}
}
