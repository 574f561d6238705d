// Part of the stand-in for the Unity engine: rendering holders (Shader, Material, Mesh, MeshFilter, Renderers, TextMesh, Camera, Canvas, Screen).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		Shader()
		{
		}

		/// <summary>A named holder; the same name gives the same shader.</summary>
		public static Shader Find(string name)
		{
			lock (shaders)
			{
				Shader shader;
				// Any name gives a shader here, while Unity's Shader.Find returns null for a
				// shader it cannot find.
				if (!shaders.TryGetValue(name, out shader))
				{
					shader = new Shader();
					shader.name = name;
					shaders[name] = shader;
				}
				return shader;
			}
		}
	}

	public class Material : Object
	{
		public Shader shader;
		public Color color = Color.white;
		public Texture mainTexture;
		public Material(Shader shader)
		{
			this.shader = shader;
			name = string.Empty;
		}

		public Material(Material source)
		{
			shader = source.shader;
			color = source.color;
			mainTexture = source.mainTexture;
			name = source.name;
		}

		public bool SetPass(int pass)
		{
			// Nothing is set up for drawing here, and the call only returns true.
			return true;
		}
	}

	public sealed class Mesh : Object
	{
		Vector3[] m_Vertices = new Vector3[0];
		int[] m_Triangles = new int[0];
		Vector2[] m_Uv = new Vector2[0];
		Color[] m_Colors = new Color[0];
		Vector3[] m_Normals = new Vector3[0];
		Bounds m_Bounds;

		public Mesh()
		{
		}

		// Unity hands out copies of the arrays.
		public Vector3[] vertices
		{
			get { return (Vector3[])m_Vertices.Clone(); }
			set { m_Vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		/// <summary>Setting the triangles recalculates the bounds, as in Unity.</summary>
		public int[] triangles
		{
			get { return (int[])m_Triangles.Clone(); }
			set
			{
				m_Triangles = value == null ? new int[0] : (int[])value.Clone();
				RecalculateBounds();
			}
		}

		public Vector2[] uv
		{
			get { return (Vector2[])m_Uv.Clone(); }
			set { m_Uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
		}

		public Color[] colors
		{
			get { return (Color[])m_Colors.Clone(); }
			set { m_Colors = value == null ? new Color[0] : (Color[])value.Clone(); }
		}

		public Vector3[] normals
		{
			get { return (Vector3[])m_Normals.Clone(); }
			set { m_Normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
		}

		public Bounds bounds
		{
			get { return m_Bounds; }
			set { m_Bounds = value; }
		}

		public void RecalculateBounds()
		{
			if (m_Vertices.Length == 0)
			{
				m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Vector3 min = m_Vertices[0], max = m_Vertices[0];
			foreach (Vector3 v in m_Vertices)
			{
				min = Vector3.Min(min, v);
				max = Vector3.Max(max, v);
			}
			Bounds b = new Bounds();
			b.SetMinMax(min, max);
			m_Bounds = b;
		}

		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_Vertices.Length];
			for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
			{
				int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
				Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
				n[a] += face;
				n[b] += face;
				n[c] += face;
			}
			for (int i = 0; i < n.Length; i++)
				n[i] = n[i].normalized;
			m_Normals = n;
		}

		public void Clear()
		{
			m_Vertices = new Vector3[0];
			m_Triangles = new int[0];
			m_Uv = new Vector2[0];
			m_Colors = new Color[0];
			m_Normals = new Vector3[0];
			m_Bounds = new Bounds();
		}

		// The world-space box around a local box.
		internal static Bounds TransformBounds(Transform t, Bounds local)
		{
			Vector3 mn = local.min, mx = local.max;
			Bounds result = new Bounds(t.TransformPoint(mn), Vector3.zero);
			for (int i = 1; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) != 0 ? mx.x : mn.x, (i & 2) != 0 ? mx.y : mn.y, (i & 4) != 0 ? mx.z : mn.z);
				result.Encapsulate(t.TransformPoint(corner));
			}
			return result;
		}
	}

	public sealed class MeshFilter : Component
	{
		Mesh m_Mesh;

		public Mesh sharedMesh
		{
			get { return m_Mesh; }
			set { m_Mesh = value; }
		}

		public Mesh mesh
		{
			get
			{
				// Unity gives the filter its own copy of the shared mesh the first time this is
				// read, but here the shared mesh itself comes back, and a new empty one is made
				// only when none is set.
				if (m_Mesh == null)
					m_Mesh = new Mesh();
				return m_Mesh;
			}
			set { m_Mesh = value; }
		}
	}

	public class Renderer : Component
	{
		bool m_Enabled = true;
		// Serialized as in Unity, so a blank renderer gets a blank material.
		[SerializeField]
		Material m_Material;
		// The material getter makes this renderer's own copy once, as Unity does.
		[NonSerialized]
		bool m_Instanced;

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public Material sharedMaterial
		{
			get { return m_Material; }
			set
			{
				m_Material = value;
				m_Instanced = false;
			}
		}

		public Material material
		{
			get
			{
				if (!m_Instanced)
				{
					m_Material = m_Material == null ? new Material(Shader.Find("Standard")) : new Material(m_Material);
					m_Material.name = m_Material.name + " (Instance)";
					m_Instanced = true;
				}
				return m_Material;
			}
			set
			{
				m_Material = value;
				m_Instanced = true;
			}
		}

		public Material[] materials
		{
			// Only one material is kept here, while Unity keeps one for each submesh, so a setter
			// given several keeps just the first.
			get { return new Material[] { material }; }
			set { material = value != null && value.Length > 0 ? value[0] : null; }
		}

		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}
	}

	public sealed class MeshRenderer : Renderer
	{
		public override Bounds bounds
		{
			get
			{
				MeshFilter filter = gameObject.GetComponentNoBlank(typeof(MeshFilter)) as MeshFilter;
				if (filter == null || filter.sharedMesh == null)
					return base.bounds;
				return Mesh.TransformBounds(transform, filter.sharedMesh.bounds);
			}
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite;
		public Color color = Color.white;
		public override Bounds bounds
		{
			get
			{
				if (sprite == null)
					return base.bounds;
				return Mesh.TransformBounds(transform, sprite.bounds);
			}
		}
	}

	public sealed class TextMesh : Component
	{
		public string text = string.Empty;
		public Color color = Color.white;
	}

	/// <summary>Screen/world conversions with plain orthographic or perspective math; the screen is Screen's size.</summary>
	public sealed class Camera : Behaviour
	{
		internal static readonly List<Camera> allCamerasList = new List<Camera>();

		public bool orthographic;
		public float orthographicSize = 5f;
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public Color backgroundColor = new Color(0.192156866f, 0.3019608f, 0.4745098f, 0.0196078438f);

		internal override void OnAdded()
		{
			allCamerasList.Add(this);
		}

		internal override void OnRemoved()
		{
			allCamerasList.Remove(this);
		}

		/// <summary>The first enabled camera, active in the scene, tagged "MainCamera".</summary>
		public static Camera main
		{
			get
			{
				foreach (Camera c in allCamerasList)
				{
					if (!c.destroyed && c.enabled && c.gameObject.tag == "MainCamera" && c.gameObject.activeInHierarchy && c.gameObject.InScene)
						return c;
				}
				return null;
			}
		}

		public int pixelWidth
		{
			get { return Screen.width; }
		}

		public int pixelHeight
		{
			get { return Screen.height; }
		}

		public float aspect
		{
			get { return (float)Screen.width / Screen.height; }
		}

		float TanHalfFov
		{
			get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }
		}

		/// <summary>position.z is the distance in front of the camera.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float nx = position.x / pixelWidth * 2f - 1f;
			float ny = position.y / pixelHeight * 2f - 1f;
			float d = position.z;
			Vector3 local;
			if (orthographic)
				local = new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, d);
			else
				local = new Vector3(nx * d * TanHalfFov * aspect, ny * d * TanHalfFov, d);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float nx, ny;
			if (orthographic)
			{
				nx = local.x / (orthographicSize * aspect);
				ny = local.y / orthographicSize;
			}
			else
			{
				nx = local.x / (local.z * TanHalfFov * aspect);
				ny = local.y / (local.z * TanHalfFov);
			}
			return new Vector3((nx + 1f) * 0.5f * pixelWidth, (ny + 1f) * 0.5f * pixelHeight, local.z);
		}

		/// <summary>From the near plane, along the view (orthographic) or away from the camera (perspective).</summary>
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			if (orthographic)
				return new Ray(origin, transform.forward);
			return new Ray(origin, origin - transform.position);
		}
	}

	public enum RenderMode
	{
		ScreenSpaceOverlay = 0,
		ScreenSpaceCamera = 1,
		WorldSpace = 2
	}

	public sealed class Canvas : Behaviour
	{
		public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;

		// A property, so that the blank scene leaves it empty (the scene sets the main camera there).
		public Camera worldCamera { get; set; }
	}

	/// <summary>A portrait phone screen.</summary>
	public sealed class Screen
	{
		public static int width
		{
			// The screen size is fixed here, while Unity reports the real size of the window or
			// device.
			get { return 1080; }
		}

		public static int height
		{
			get { return 1920; }
		}

		/// <summary>
		/// The value is only stored here and changes no device setting.
		/// </summary>
		public static int sleepTimeout { get; set; }
	}
}
