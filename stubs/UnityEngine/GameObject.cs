// Part of the stand-in for the Unity engine: GameObject (components, activation, SendMessage, Find, blank answers).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// GameObject keeps its Transform first in its component list and swaps in a RectTransform when
	/// asked for one. It builds components by reflection: it adds the types RequireComponent names,
	/// then fills blank fields for the game's types and on blank objects, then applies the
	/// beforeAwake values. MonoBehaviours of scene objects are then registered with EngineLoop,
	/// which sends Awake and OnEnable only while the object is active. Lookups skip destroyed
	/// components, and Find and SendMessage see only objects active in the hierarchy.
	/// </summary>
	public enum SendMessageOptions
	{
		RequireReceiver = 0,
		DontRequireReceiver = 1
	}

	public sealed class GameObject : Object
	{
		internal List<Component> components = new List<Component>();
		Transform m_Transform;
		bool m_ActiveSelf = true;
		// Activity last seen by the engine, to send OnEnable/OnDisable when it changes.
		internal bool wasActive = true;
		// A prefab: not in the scene, its components never run, Instantiate makes scene copies of it.
		internal bool isAsset;

		/// <summary>A placeholder from the blank scene: it answers lookups with blanks.</summary>
		public bool isBlank;

		public string tag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			m_Transform = new Transform();
			m_Transform.go = this;
			components.Add(m_Transform);
			EngineLoop.RegisterObject(this);
		}

		/// <summary>A prefab asset: its components get no Awake/Start/Update and Find does not see it;
		/// Instantiate of it makes a scene object whose components then Awake.</summary>
		public static GameObject CreateAsset(string name)
		{
			GameObject go = new GameObject(name);
			go.isAsset = true;
			return go;
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		internal bool InScene
		{
			get
			{
				Transform t = m_Transform;
				while (t.parentTransform != null)
					t = t.parentTransform;
				return !t.go.isAsset;
			}
		}

		public bool activeSelf
		{
			get { return m_ActiveSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				if (!m_ActiveSelf)
					return false;
				Transform p = m_Transform.parentTransform;
				return p == null || p.go.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
				return;
			m_ActiveSelf = value;
			EngineLoop.UpdateActivation(this);
		}

		internal void SetActiveSilently(bool value)
		{
			m_ActiveSelf = value;
		}

		// ----------------------------------------------------------------- components

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			return AddComponent(componentType, null);
		}

		/// <summary>Adds a component: fills its blank fields, runs beforeAwake (the scene's serialized
		/// values), then Awake and OnEnable when the object is active in the scene.</summary>
		public Component AddComponent(Type type, Action<Component> beforeAwake)
		{
			if (type == typeof(Transform))
				return m_Transform;
			if (typeof(RectTransform).IsAssignableFrom(type))
				return MakeRectTransform();

			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type needed in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if (needed != null && GetComponentNoBlank(needed) == null)
						AddComponent(needed);
				}
			}

			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = this;
			components.Add(c);
			c.OnAdded();

			if (isBlank || type.Assembly != typeof(GameObject).Assembly)
				BlankScene.Fill(c);
			if (beforeAwake != null)
				beforeAwake(c);

			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && InScene)
			{
				EngineLoop.RegisterBehaviour(mb);
				if (activeInHierarchy)
					EngineLoop.AwakeAndEnable(mb);
			}
			return c;
		}

		internal RectTransform MakeRectTransform()
		{
			RectTransform rt = m_Transform as RectTransform;
			if (rt != null)
				return rt;
			Transform old = m_Transform;
			rt = new RectTransform();
			rt.go = this;
			rt.ReplaceTransform(old);
			m_Transform = rt;
			components[0] = rt;
			old.destroyed = true;
			return rt;
		}

		internal Component GetComponentNoBlank(Type type)
		{
			for (int i = 0; i < components.Count; i++)
			{
				Component c = components[i];
				if (!c.destroyed && type.IsInstanceOfType(c))
					return c;
			}
			return null;
		}

		// A blank answers with a new component of the asked type.
		Component AddBlankAnswer(Type type)
		{
			Type concrete = BlankScene.ConcreteType(type);
			if (concrete == null || destroyed)
				return null;
			return AddComponent(concrete);
		}

		public Component GetComponent(Type type)
		{
			Component c = GetComponentNoBlank(type);
			// A blank object adds and returns a new component of the asked type (a Collider as a
			// BoxCollider, a Renderer as a MeshRenderer), where Unity would return null.
			if (c == null && isBlank)
				c = AddBlankAnswer(type);
			return c;
		}

		public T GetComponent<T>()
		{
			Component c = GetComponent(typeof(T));
			if ((object)c == null)
				return default(T);
			return (T)(object)c;
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> found = new List<Component>();
			foreach (Component c in components)
			{
				if (!c.destroyed && type.IsInstanceOfType(c))
					found.Add(c);
			}
			Array array = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++)
				array.SetValue(found[i], i);
			return (Component[])array;
		}

		public T[] GetComponents<T>()
		{
			return (T[])(object)GetComponents(typeof(T));
		}

		internal void CollectInChildren(Type type, bool includeInactive, List<Component> found, bool firstOnly)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			foreach (Component c in components)
			{
				if (!c.destroyed && type.IsInstanceOfType(c))
				{
					found.Add(c);
					if (firstOnly)
						return;
				}
			}
			foreach (Transform child in m_Transform.children.ToArray())
			{
				child.go.CollectInChildren(type, includeInactive, found, firstOnly);
				if (firstOnly && found.Count > 0)
					return;
			}
		}

		public Component GetComponentInChildren(Type type)
		{
			return GetComponentInChildren(type, false);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(type, includeInactive, found, true);
			if (found.Count > 0)
				return found[0];
			// Here too a blank adds a component to itself, where Unity gives null when nothing in
			// the tree matches.
			if (isBlank)
				return GetComponentNoBlank(type) ?? AddBlankAnswer(type);
			return null;
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			Component c = GetComponentInChildren(typeof(T), includeInactive);
			if ((object)c == null)
				return default(T);
			return (T)(object)c;
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(type, includeInactive, found, false);
			Array array = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++)
				array.SetValue(found[i], i);
			return (Component[])array;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return (T[])(object)GetComponentsInChildren(typeof(T), includeInactive);
		}

		// ----------------------------------------------------------------- messages

		public void SendMessage(string methodName)
		{
			SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, object value)
		{
			SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			SendMessage(methodName, null, options);
		}

		/// <summary>Calls the named method (any visibility, with or without the value) on every
		/// MonoBehaviour of this object. Inactive objects get no messages.</summary>
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			if (activeInHierarchy)
			{
				foreach (Component c in components.ToArray())
				{
					MonoBehaviour mb = c as MonoBehaviour;
					if (mb == null)
						continue;
					if (EngineLoop.CallMessage(mb, methodName, value))
						received = true;
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// ----------------------------------------------------------------- finding

		/// <summary>An active scene object by name; a name with '/' is a path ("/Root/Child" from a root).</summary>
		public static GameObject Find(string name)
		{
			if (name == null)
				return null;
			if (name.IndexOf('/') >= 0)
			{
				bool rootOnly = name.StartsWith("/");
				string path = rootOnly ? name.Substring(1) : name;
				int slash = path.IndexOf('/');
				string first = slash < 0 ? path : path.Substring(0, slash);
				string rest = slash < 0 ? null : path.Substring(slash + 1);
				foreach (GameObject go in EngineLoop.AllObjects())
				{
					if (go.name != first || (rootOnly && go.transform.parentTransform != null))
						continue;
					GameObject target = go;
					if (rest != null)
					{
						Transform t = go.transform.FindNoBlank(rest);
						target = t == null ? null : t.go;
					}
					if (target != null && target.activeInHierarchy)
						return target;
				}
				return null;
			}
			foreach (GameObject go in EngineLoop.AllObjects())
			{
				if (go.name == name && go.activeInHierarchy)
					return go;
			}
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			// A tag that is not defined just finds nothing here, whereas Unity throws for it.
			foreach (GameObject go in EngineLoop.AllObjects())
			{
				if (go.tag == tag && go.activeInHierarchy)
					return go;
			}
			return null;
		}
	}
}
