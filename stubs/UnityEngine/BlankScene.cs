// Part of the stand-in for the Unity engine: the blank scene (placeholders for the scene and prefab
// content that is not in the repository) and Instantiate's copying of object trees.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>Fills a new component's serialized fields that hold nothing with blanks, as the scene
	/// would have filled them: a child GameObject named after the field (with the component for
	/// component types), or a blank asset.</summary>
	internal static class BlankScene
	{
		/// <summary>Length of a blank array: the largest fixed count the scripts index (18 level boxes).</summary>
		internal const int ArrayLength = 18;

		static readonly Assembly engineAssembly = typeof(Object).Assembly;
		static readonly Dictionary<Type, FieldInfo[]> serializedFields = new Dictionary<Type, FieldInfo[]>();
		static readonly Dictionary<Type, bool> needsFilling = new Dictionary<Type, bool>();
		// Component and class types being filled now, to stop at cycles.
		static readonly List<Type> filling = new List<Type>();

		internal static GameObject CreateBlankChild(GameObject parent, string name)
		{
			GameObject go = new GameObject(name);
			go.isBlank = true;
			// a blank may stand for a UI element: it has its RectTransform from its making, so the
			// Transform that the code holds stays its transform
			go.MakeRectTransform();
			go.transform.SetParent(parent.transform, false);
			return go;
		}

		/// <summary>The component a blank adds when asked for this type (Unity's base types stand for
		/// their usual kind); null when none can be added.</summary>
		internal static Type ConcreteType(Type t)
		{
			if (t == typeof(Collider))
				return typeof(BoxCollider);
			if (t == typeof(Collider2D))
				return typeof(BoxCollider2D);
			if (t == typeof(Renderer))
				return typeof(MeshRenderer);
			if (!typeof(Component).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface)
				return null;
			if (t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour))
				return null;
			return t;
		}

		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized)
				return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		/// <summary>Public and [SerializeField] instance fields, the type's own and its bases'.</summary>
		internal static FieldInfo[] SerializedFields(Type type)
		{
			lock (serializedFields)
			{
				FieldInfo[] result;
				if (serializedFields.TryGetValue(type, out result))
					return result;
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (IsSerialized(f))
							list.Add(f);
					}
				}
				result = list.ToArray();
				serializedFields[type] = result;
				return result;
			}
		}

		static bool IsObjectType(Type t)
		{
			return typeof(Object).IsAssignableFrom(t);
		}

		// A [Serializable] class or struct of the game's that holds (maybe deeper) engine objects.
		static bool NeedsFilling(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsArray || IsObjectType(t))
				return false;
			if (t.Assembly == engineAssembly || t.Assembly == typeof(object).Assembly || !t.IsSerializable)
				return false;
			bool result;
			if (needsFilling.TryGetValue(t, out result))
				return result;
			needsFilling[t] = false;
			foreach (FieldInfo f in SerializedFields(t))
			{
				Type ft = f.FieldType;
				if (ft.IsArray)
					ft = ft.GetElementType();
				if (IsObjectType(ft) || NeedsFilling(ft))
				{
					result = true;
					break;
				}
			}
			needsFilling[t] = result;
			return result;
		}

		/// <summary>Fills the component's empty serialized engine-object fields with blanks.</summary>
		internal static void Fill(Component c)
		{
			Type t = c.GetType();
			filling.Add(t);
			try
			{
				FillFields(c, t, c.gameObject);
			}
			finally
			{
				filling.RemoveAt(filling.Count - 1);
			}
		}

		static void FillFields(object target, Type type, GameObject owner)
		{
			foreach (FieldInfo f in SerializedFields(type))
			{
				Type ft = f.FieldType;
				object value = f.GetValue(target);
				if (IsObjectType(ft))
				{
					if ((value as Object) == null)
					{
						Object blank = MakeBlank(ft, f.Name, owner);
						if ((object)blank != null)
							f.SetValue(target, blank);
					}
				}
				else if (ft.IsArray && ft.GetArrayRank() == 1)
				{
					Type et = ft.GetElementType();
					if (!IsObjectType(et) && !NeedsFilling(et))
						continue;
					Array array = (Array)value;
					if (array == null)
					{
						array = Array.CreateInstance(et, ArrayLength);
						f.SetValue(target, array);
					}
					for (int i = 0; i < array.Length; i++)
					{
						object element = array.GetValue(i);
						if (IsObjectType(et))
						{
							if ((element as Object) == null)
								array.SetValue(MakeBlank(et, f.Name, owner), i);
						}
						else
							array.SetValue(FillNested(element, et, owner), i);
					}
				}
				else if (NeedsFilling(ft))
				{
					f.SetValue(target, FillNested(value, ft, owner));
				}
				else if (value == null && ft.IsClass && ft.IsSerializable && ft.Assembly == engineAssembly
					&& ft.GetConstructor(Type.EmptyTypes) != null)
				{
					// the engine's serialized classes (GUIStyle...) are never missing in a scene
					f.SetValue(target, Activator.CreateInstance(ft));
				}
			}
		}

		// A [Serializable] class (made when missing) or struct, with its own fields filled.
		static object FillNested(object value, Type type, GameObject owner)
		{
			if (filling.Contains(type))
				return value;
			if (value == null)
			{
				if (type.IsValueType)
					value = Activator.CreateInstance(type);
				else if (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
					value = Activator.CreateInstance(type, true);
				else
					return null;
			}
			filling.Add(type);
			try
			{
				FillFields(value, type, owner);
			}
			finally
			{
				filling.RemoveAt(filling.Count - 1);
			}
			return value;
		}

		static Texture2D WhiteTexture(string name)
		{
			Texture2D texture = new Texture2D(1, 1);
			texture.SetPixel(0, 0, Color.white);
			texture.Apply();
			texture.name = name;
			return texture;
		}

		/// <summary>A blank for a field of that type, named after the field; null when none can be made.</summary>
		internal static Object MakeBlank(Type type, string name, GameObject owner)
		{
			if (type == typeof(GameObject) || type == typeof(Object))
				return CreateBlankChild(owner, name);
			if (typeof(Component).IsAssignableFrom(type))
			{
				Type concrete = ConcreteType(type);
				if (concrete == null || filling.Contains(concrete))
					return null;
				GameObject child = CreateBlankChild(owner, name);
				return child.AddComponent(concrete);
			}
			if (type == typeof(Texture) || type == typeof(Texture2D))
				return WhiteTexture(name);
			if (type == typeof(Sprite))
			{
				Sprite sprite = Sprite.Create(WhiteTexture(name), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
				sprite.name = name;
				return sprite;
			}
			if (type == typeof(Material))
			{
				Material material = new Material(Shader.Find("Standard"));
				material.name = name;
				return material;
			}
			if (type.IsAbstract || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
				return null;
			Object asset = (Object)Activator.CreateInstance(type, true);
			asset.name = name;
			return asset;
		}
	}

	/// <summary>Instantiate: copies an object tree with its components' fields; references to objects
	/// inside the tree point at the copies.</summary>
	internal static class SceneCloner
	{
		static readonly Assembly engineAssembly = typeof(Object).Assembly;
		static readonly object NotCopied = new object();
		static readonly Dictionary<Type, FieldInfo[]> engineFields = new Dictionary<Type, FieldInfo[]>();

		internal static Object Instantiate(Object original, bool placed, Vector3 position, Quaternion rotation)
		{
			if (original == null)
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject sourceObject = original as GameObject;
			Component sourceComponent = original as Component;
			if (sourceObject == null && sourceComponent == null)
				return original.CloneAsset();

			GameObject root = sourceObject != null ? sourceObject : sourceComponent.gameObject;
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			List<GameObject> tree = new List<GameObject>();
			EngineLoop.CollectTree(root, tree);

			foreach (GameObject g in tree)
			{
				GameObject copy = new GameObject(g == root ? g.name + "(Clone)" : g.name);
				copy.tag = g.tag;
				copy.layer = g.layer;
				copy.isBlank = g.isBlank;
				copy.SetActiveSilently(g.activeSelf);
				RectTransform rect = g.transform as RectTransform;
				if (rect != null)
					copy.MakeRectTransform();
				map[g] = copy;
				map[g.transform] = copy.transform;
			}

			foreach (GameObject g in tree)
			{
				GameObject copy = (GameObject)map[g];
				Transform t = copy.transform;
				if (g != root)
				{
					t.parentTransform = (Transform)map[g.transform.parentTransform];
					t.parentTransform.children.Add(t);
				}
				t.localRotation = g.transform.localRotation;
				t.localScale = g.transform.localScale;
				RectTransform rect = g.transform as RectTransform;
				if (rect != null)
					((RectTransform)t).CopyRectFrom(rect);
				else
					t.localPosition = g.transform.localPosition;
			}
			Transform rootCopy = ((GameObject)map[root]).transform;
			rootCopy.position = placed ? position : root.transform.position;
			rootCopy.rotation = placed ? rotation : root.transform.rotation;

			List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
			foreach (GameObject g in tree)
			{
				GameObject copy = (GameObject)map[g];
				foreach (Component c in g.components)
				{
					if (c is Transform || c.destroyed)
						continue;
					Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
					nc.go = copy;
					copy.components.Add(nc);
					map[c] = nc;
					pairs.Add(new KeyValuePair<Component, Component>(c, nc));
				}
			}
			foreach (KeyValuePair<Component, Component> p in pairs)
				p.Value.OnAdded();
			Dictionary<object, object> visited = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			foreach (KeyValuePair<Component, Component> p in pairs)
			{
				Behaviour b = p.Key as Behaviour;
				if (b != null)
					((Behaviour)p.Value).m_Enabled = b.m_Enabled;
				CopyFields(p.Key, p.Value, p.Key.GetType(), map, visited);
			}

			foreach (GameObject g in tree)
			{
				GameObject copy = (GameObject)map[g];
				copy.wasActive = copy.activeInHierarchy;
			}
			foreach (KeyValuePair<Component, Component> p in pairs)
			{
				MonoBehaviour mb = p.Value as MonoBehaviour;
				if (mb != null)
					EngineLoop.RegisterBehaviour(mb);
			}
			foreach (KeyValuePair<Component, Component> p in pairs)
			{
				MonoBehaviour mb = p.Value as MonoBehaviour;
				if (mb != null && !mb.destroyed && mb.gameObject.activeInHierarchy)
					EngineLoop.AwakeAndEnable(mb);
			}
			return (Object)map[original];
		}

		// Engine components: every field of their own (not the bookkeeping of Object/Component/Behaviour).
		static FieldInfo[] EngineFields(Type type)
		{
			lock (engineFields)
			{
				FieldInfo[] result;
				if (engineFields.TryGetValue(type, out result))
					return result;
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (!f.IsLiteral && !f.IsNotSerialized)
							list.Add(f);
					}
				}
				result = list.ToArray();
				engineFields[type] = result;
				return result;
			}
		}

		static void CopyFields(object source, object target, Type type, Dictionary<object, object> map, Dictionary<object, object> visited)
		{
			bool engine = type.Assembly == engineAssembly;
			FieldInfo[] fields = engine ? EngineFields(type) : BlankScene.SerializedFields(type);
			foreach (FieldInfo f in fields)
			{
				object value = CloneValue(f.GetValue(source), map, visited, engine && f.DeclaringType.Assembly == engineAssembly);
				if (value != NotCopied)
					f.SetValue(target, value);
			}
		}

		// Unity copies what it serializes: engine objects (remapped inside the tree), plain values,
		// arrays and lists, and [Serializable] classes and structs. Other references are shared by the
		// engine's own components and not copied for the game's.
		static object CloneValue(object value, Dictionary<object, object> map, Dictionary<object, object> visited, bool engineField)
		{
			if (value == null)
				return null;
			Object o = value as Object;
			if ((object)o != null)
			{
				object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Type t = value.GetType();
			if (t.IsPrimitive || t.IsEnum || value is string || value is decimal)
				return value;
			if (t.IsArray)
			{
				Array array = (Array)value;
				if (array.Rank != 1)
					return array.Clone();
				Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					object element = CloneValue(array.GetValue(i), map, visited, engineField);
					copy.SetValue(element == NotCopied ? null : element, i);
				}
				return copy;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList list = (IList)value;
				IList copy = (IList)Activator.CreateInstance(t);
				foreach (object element in list)
				{
					object e = CloneValue(element, map, visited, engineField);
					copy.Add(e == NotCopied ? null : e);
				}
				return copy;
			}
			bool ownSerializable = t.IsSerializable && t.Assembly != engineAssembly && t.Assembly != typeof(object).Assembly;
			if (t.IsValueType)
			{
				if (!ownSerializable)
					return value;
				object copy = RuntimeHelpers.GetObjectValue(value);
				CopyFields(value, copy, t, map, visited);
				return copy;
			}
			if (t.IsSerializable && t.Assembly != typeof(object).Assembly)
			{
				object done;
				if (visited.TryGetValue(value, out done))
					return done;
				object copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
					? Activator.CreateInstance(t, true)
					: RuntimeHelpers.GetUninitializedObject(t);
				visited[value] = copy;
				foreach (FieldInfo f in BlankScene.SerializedFields(t))
				{
					object v = CloneValue(f.GetValue(value), map, visited, false);
					if (v != NotCopied)
						f.SetValue(copy, v);
				}
				return copy;
			}
			return engineField ? value : NotCopied;
		}
	}
}
