// Part of the stand-in for the Unity engine: holders for animation, sound, GL and the immediate GUI (its labels kept for the player's `screen`).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Animator : Behaviour
	{
		// The state last played.
		int m_State;

		public static int StringToHash(string name)
		{
			// FNV-1a: a fixed number per name
			uint hash = 2166136261;
			foreach (char c in name)
			{
				hash ^= c;
				hash *= 16777619;
			}
			return (int)hash;
		}

		public void Play(string stateName)
		{
			Play(StringToHash(stateName));
		}

		public void Play(int stateNameHash)
		{
			m_State = stateNameHash;
		}
	}

	public sealed class Animation : Behaviour
	{
		// The animation last played.
		string m_Playing;

		public bool Play()
		{
			m_Playing = string.Empty;
			return true;
		}

		public bool Play(string animation)
		{
			m_Playing = animation;
			return true;
		}
	}

	public sealed class AudioClip : Object
	{
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;

		public void Play()
		{
		}

		public void Stop()
		{
		}

		public void PlayOneShot(AudioClip clip)
		{
		}

		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
		}
	}

	public sealed class GL
	{
		public const int LINES = 1;

		public static void Begin(int mode)
		{
		}

		public static void End()
		{
		}

		public static void Vertex(Vector3 v)
		{
		}

		public static void LoadOrtho()
		{
		}

		public static void PushMatrix()
		{
		}

		public static void PopMatrix()
		{
		}
	}

	[Serializable]
	public sealed class GUIStyleState
	{
		public Color textColor = Color.black;
	}

	[Serializable]
	public sealed class GUIStyle
	{
		public int fontSize;
		public GUIStyleState normal = new GUIStyleState();

		public GUIStyle()
		{
		}
	}

	/// <summary>Nothing is drawn; a button is pressed when the finger is lifted inside it.</summary>
	public sealed class GUI
	{
		public static Color color = Color.white;
		public static Color contentColor = Color.white;

		public static bool Button(Rect position, string text)
		{
			return Released(position);
		}

		public static bool Button(Rect position, string text, GUIStyle style)
		{
			return Released(position);
		}

		// GUI space has y down from the top of the screen, touches y up from the bottom.
		static bool Released(Rect position)
		{
			if (Input.touchCount == 0 || Input.GetTouch(0).phase != TouchPhase.Ended)
				return false;
			Vector2 p = Input.GetTouch(0).position;
			return position.Contains(new Vector2(p.x, Screen.height - p.y));
		}

		static readonly List<string> labels = new List<string>();
		static int labelsFrame;

		/// <summary>The texts that Label drew in the last frame.</summary>
		public static List<string> shownLabels
		{
			get { return labelsFrame == EngineLoop.frameCount ? labels : new List<string>(); }
		}

		public static void Label(Rect position, string text)
		{
			if (labelsFrame != EngineLoop.frameCount)
				labels.Clear();
			labelsFrame = EngineLoop.frameCount;
			labels.Add(text);
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
			Label(position, text);
		}

		public static void DrawTexture(Rect position, Texture image)
		{
		}
	}
}
