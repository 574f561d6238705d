// Part of the stand-in for the Unity engine: plain physics. 2D bodies get gravity and move each
// fixed step; colliders whose boxes overlap get OnCollisionEnter2D/Stay2D/Exit2D with the normal of
// the nearest side. A moving body that overlaps a collider the physics does not move is put back
// out by that side (it stands on the ground); two moving bodies pass through each other.
// Physics.Raycast tests the 3D colliders' boxes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode2D
	{
		Force = 0,
		Impulse = 1
	}

	public enum CollisionDetectionMode2D
	{
		None = 0,
		Discrete = 0,
		Continuous = 1
	}

	public enum CollisionDetectionMode
	{
		Discrete = 0,
		Continuous = 1,
		ContinuousDynamic = 2
	}

	[Flags]
	public enum RigidbodyConstraints2D
	{
		None = 0,
		FreezePositionX = 1,
		FreezePositionY = 2,
		FreezeRotation = 4,
		FreezePosition = 3,
		FreezeAll = 7
	}

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezePosition = 14,
		FreezeRotation = 112,
		FreezeAll = 126
	}

	// ===================================================================== 2D

	public sealed class Rigidbody2D : Component
	{
		public Vector2 velocity;
		/// <summary>Degrees per second around z.</summary>
		public float angularVelocity;
		public float gravityScale = 1f;
		public float mass = 1f;
		public bool isKinematic;
		public bool simulated = true;
		public RigidbodyConstraints2D constraints;
		public CollisionDetectionMode2D collisionDetectionMode;

		Vector2 m_Force;

		internal override void OnAdded()
		{
			Physics2D.bodies.Add(this);
		}

		internal override void OnRemoved()
		{
			Physics2D.bodies.Remove(this);
		}

		public Vector2 position
		{
			get { return transform.position; }
			set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
		}

		/// <summary>Degrees around z.</summary>
		public float rotation
		{
			get { return transform.eulerAngles.z; }
			set
			{
				Vector3 e = transform.eulerAngles;
				transform.eulerAngles = new Vector3(e.x, e.y, value);
			}
		}

		public void AddForce(Vector2 force)
		{
			AddForce(force, ForceMode2D.Force);
		}

		/// <summary>A force acts over the next step; an impulse changes the velocity at once.</summary>
		public void AddForce(Vector2 force, ForceMode2D mode)
		{
			if (mode == ForceMode2D.Impulse)
				velocity += force / mass;
			else
				m_Force += force;
		}

		/// <summary>
		/// No drag or angular drag is applied, unlike Unity, which damps a body by both each step;
		/// here velocity and angularVelocity change only through gravity, forces, constraints and
		/// push-outs.
		/// </summary>
		internal void Step(float dt)
		{
			if (!isKinematic)
			{
				velocity += Physics2D.gravity * gravityScale * dt;
				velocity += m_Force / mass * dt;
			}
			m_Force = Vector2.zero;
			if ((constraints & RigidbodyConstraints2D.FreezePositionX) != 0)
				velocity.x = 0f;
			if ((constraints & RigidbodyConstraints2D.FreezePositionY) != 0)
				velocity.y = 0f;
			transform.position += (Vector3)(velocity * dt);
			if ((constraints & RigidbodyConstraints2D.FreezeRotation) == 0 && angularVelocity != 0f)
				transform.rotation = Quaternion.Euler(0f, 0f, angularVelocity * dt) * transform.rotation;
		}
	}

	public class Collider2D : Behaviour
	{
		public bool isTrigger;
		public Vector2 offset;

		internal override void OnAdded()
		{
			Physics2D.colliders.Add(this);
		}

		internal override void OnRemoved()
		{
			Physics2D.colliders.Remove(this);
		}

		public Rigidbody2D attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parentTransform)
				{
					Rigidbody2D body = t.gameObject.GetComponentNoBlank(typeof(Rigidbody2D)) as Rigidbody2D;
					if (body != null)
						return body;
				}
				return null;
			}
		}

		public virtual Bounds bounds
		{
			get { return new Bounds(transform.TransformPoint(offset), Vector3.zero); }
		}

		// The world box around local points.
		internal Bounds PointsBounds(IList<Vector2> points)
		{
			if (points == null || points.Count == 0)
				return new Bounds(transform.TransformPoint(offset), Vector3.zero);
			Bounds b = new Bounds(transform.TransformPoint(points[0] + offset), Vector3.zero);
			for (int i = 1; i < points.Count; i++)
				b.Encapsulate(transform.TransformPoint(points[i] + offset));
			return b;
		}
	}

	public sealed class BoxCollider2D : Collider2D
	{
		public Vector2 size = Vector2.one;

		// Sized to the sprite or mesh, as Unity does.
		internal override void OnAdded()
		{
			base.OnAdded();
			SpriteRenderer sprite = gameObject.GetComponentNoBlank(typeof(SpriteRenderer)) as SpriteRenderer;
			MeshFilter filter = gameObject.GetComponentNoBlank(typeof(MeshFilter)) as MeshFilter;
			if (sprite != null && sprite.sprite != null)
			{
				size = sprite.sprite.bounds.size;
				offset = sprite.sprite.bounds.center;
			}
			else if (filter != null && filter.sharedMesh != null)
			{
				size = filter.sharedMesh.bounds.size;
				offset = filter.sharedMesh.bounds.center;
			}
		}

		public override Bounds bounds
		{
			get
			{
				Vector2 h = size * 0.5f;
				return PointsBounds(new Vector2[] { new Vector2(-h.x, -h.y), new Vector2(-h.x, h.y), new Vector2(h.x, h.y), new Vector2(h.x, -h.y) });
			}
		}
	}

	public sealed class PolygonCollider2D : Collider2D
	{
		List<Vector2[]> paths = new List<Vector2[]>
		{
			new Vector2[] { new Vector2(-0.5f, -0.5f), new Vector2(-0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, -0.5f) }
		};

		/// <summary>Path 0; setting it leaves that one path.</summary>
		public Vector2[] points
		{
			get { return paths.Count > 0 ? (Vector2[])paths[0].Clone() : new Vector2[0]; }
			set
			{
				paths.Clear();
				paths.Add(value == null ? new Vector2[0] : (Vector2[])value.Clone());
			}
		}

		public override Bounds bounds
		{
			get
			{
				List<Vector2> all = new List<Vector2>();
				foreach (Vector2[] p in paths)
					all.AddRange(p);
				return PointsBounds(all);
			}
		}
	}

	public sealed class EdgeCollider2D : Collider2D
	{
		Vector2[] m_Points = new Vector2[] { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

		public Vector2[] points
		{
			get { return (Vector2[])m_Points.Clone(); }
			set { m_Points = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
		}

		public override Bounds bounds
		{
			get { return PointsBounds(m_Points); }
		}
	}

	public struct ContactPoint2D
	{
		public Vector2 point { get; internal set; }
		public Vector2 normal { get; internal set; }
	}

	/// <summary>As seen by the object that receives it: collider is the other one.</summary>
	public class Collision2D
	{
		public Collider2D collider { get; internal set; }
		public Collider2D otherCollider { get; internal set; }
		public Rigidbody2D rigidbody { get; internal set; }
		public ContactPoint2D[] contacts { get; internal set; }
		public Vector2 relativeVelocity { get; internal set; }

		public GameObject gameObject
		{
			get { return collider != null ? collider.gameObject : null; }
		}
	}

	public sealed class Physics2D
	{
		static readonly Vector2 DefaultGravity = new Vector2(0f, -9.81f);

		public static Vector2 gravity = DefaultGravity;

		internal static readonly List<Rigidbody2D> bodies = new List<Rigidbody2D>();
		internal static readonly List<Collider2D> colliders = new List<Collider2D>();
		static Dictionary<(int, int), KeyValuePair<Collider2D, Collider2D>> touching = new Dictionary<(int, int), KeyValuePair<Collider2D, Collider2D>>();

		internal static void Reset()
		{
			gravity = DefaultGravity;
			bodies.Clear();
			colliders.Clear();
			touching.Clear();
		}

		static bool Live(Component c)
		{
			return !c.destroyed && c.gameObject.activeInHierarchy && c.gameObject.InScene;
		}

		static bool IsDynamic(Rigidbody2D body)
		{
			// A body with simulated off counts as not dynamic here, so its colliders still act as
			// fixed ground that pushes dynamic bodies out; in Unity, turning simulated off takes
			// its colliders out of the physics as well.
			return body != null && !body.isKinematic && body.simulated;
		}

		/// <summary>One fixed step: move the bodies, then send the collision messages.</summary>
		internal static void Step(float dt)
		{
			foreach (Rigidbody2D body in bodies.ToArray())
			{
				if (Live(body) && body.simulated)
					body.Step(dt);
			}

			List<Collider2D> live = new List<Collider2D>();
			foreach (Collider2D c in colliders)
			{
				// Trigger colliders are left out of the step entirely, so no OnTriggerEnter2D,
				// OnTriggerStay2D or OnTriggerExit2D is ever sent, unlike Unity.
				if (Live(c) && c.enabled && !c.isTrigger)
					live.Add(c);
			}
			Bounds[] boxes = new Bounds[live.Count];
			Rigidbody2D[] attached = new Rigidbody2D[live.Count];
			for (int i = 0; i < live.Count; i++)
			{
				boxes[i] = live[i].bounds;
				attached[i] = live[i].attachedRigidbody;
			}

			Dictionary<(int, int), KeyValuePair<Collider2D, Collider2D>> now = new Dictionary<(int, int), KeyValuePair<Collider2D, Collider2D>>();
			for (int i = 0; i < live.Count; i++)
			{
				for (int j = i + 1; j < live.Count; j++)
				{
					Collider2D a = live[i], b = live[j];
					// Layers are never checked: Unity skips pairs whose layers are unticked in the
					// 2D layer collision matrix, but here every pair of layers can collide.
					if (a.gameObject == b.gameObject || (attached[i] != null && (object)attached[i] == (object)attached[j]))
						continue;
					if (!IsDynamic(attached[i]) && !IsDynamic(attached[j]))
						continue;
					Bounds ba = boxes[i], bb = boxes[j];
					if (ba.min.x > bb.max.x || bb.min.x > ba.max.x || ba.min.y > bb.max.y || bb.min.y > ba.max.y)
						continue;
					var key = a.instanceId < b.instanceId ? (a.instanceId, b.instanceId) : (b.instanceId, a.instanceId);
					string message = touching.ContainsKey(key) ? "OnCollisionStay2D" : "OnCollisionEnter2D";
					now[key] = new KeyValuePair<Collider2D, Collider2D>(a, b);
					Send(a, b, ba, bb, message);
					Send(b, a, bb, ba, message);
					if (!IsDynamic(attached[j]))
						PushOut(attached[i], ba, bb);
					else if (!IsDynamic(attached[i]))
						PushOut(attached[j], bb, ba);
				}
			}
			foreach (var pair in touching)
			{
				if (now.ContainsKey(pair.Key))
					continue;
				Collider2D a = pair.Value.Key, b = pair.Value.Value;
				// When either collider is destroyed, the pair ends with no OnCollisionExit2D;
				// Unity, with Physics2D.callbacksOnDisable on as by default, still sends the exit.
				if (a.destroyed || b.destroyed)
					continue;
				SendExit(a, b);
				SendExit(b, a);
			}
			touching = now;
		}

		static void Send(Collider2D self, Collider2D other, Bounds mine, Bounds theirs, string message)
		{
			if (self.destroyed || other.destroyed)
				return;
			// The normal points out of the other collider's nearest side, toward this one.
			float left = mine.max.x - theirs.min.x;
			float right = theirs.max.x - mine.min.x;
			float down = mine.max.y - theirs.min.y;
			float up = theirs.max.y - mine.min.y;
			float cx = (Mathf.Max(mine.min.x, theirs.min.x) + Mathf.Min(mine.max.x, theirs.max.x)) * 0.5f;
			float cy = (Mathf.Max(mine.min.y, theirs.min.y) + Mathf.Min(mine.max.y, theirs.max.y)) * 0.5f;
			Vector2 normal = Vector2.up;
			Vector2 point = new Vector2(cx, theirs.max.y);
			float least = up;
			if (down < least) { least = down; normal = Vector2.down; point = new Vector2(cx, theirs.min.y); }
			if (left < least) { least = left; normal = Vector2.left; point = new Vector2(theirs.min.x, cy); }
			if (right < least) { least = right; normal = Vector2.right; point = new Vector2(theirs.max.x, cy); }

			ContactPoint2D contact = new ContactPoint2D();
			contact.point = point;
			contact.normal = normal;
			Deliver(self, other, message, new ContactPoint2D[] { contact });
		}

		// Out by the nearest side of the other box, without the speed into it.
		static void PushOut(Rigidbody2D body, Bounds mine, Bounds theirs)
		{
			float left = mine.max.x - theirs.min.x;
			float right = theirs.max.x - mine.min.x;
			float down = mine.max.y - theirs.min.y;
			float up = theirs.max.y - mine.min.y;
			float least = Mathf.Min(Mathf.Min(left, right), Mathf.Min(down, up));
			Vector2 move = least == up ? new Vector2(0f, up) : least == down ? new Vector2(0f, -down) : least == left ? new Vector2(-left, 0f) : new Vector2(right, 0f);
			body.transform.position += (Vector3)move;
			if (Vector2.Dot(body.velocity, move) < 0f)
				body.velocity -= Vector2.Dot(body.velocity, move) / move.sqrMagnitude * move;
		}

		static void SendExit(Collider2D self, Collider2D other)
		{
			Deliver(self, other, "OnCollisionExit2D", new ContactPoint2D[0]);
		}

		static void Deliver(Collider2D self, Collider2D other, string message, ContactPoint2D[] contacts)
		{
			Collision2D collision = new Collision2D();
			collision.collider = other;
			collision.otherCollider = self;
			collision.rigidbody = other.attachedRigidbody;
			collision.contacts = contacts;
			Rigidbody2D own = self.attachedRigidbody;
			Vector2 mine = own != null ? own.velocity : Vector2.zero;
			Vector2 theirs = collision.rigidbody != null ? collision.rigidbody.velocity : Vector2.zero;
			collision.relativeVelocity = mine - theirs;
			// Only scripts on the collider's own GameObject get the message; Unity also sends it
			// to scripts on the GameObject of the attached Rigidbody2D when that body sits on a
			// parent.
			foreach (Component c in self.gameObject.components.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null && !mb.destroyed)
					EngineLoop.CallMessage(mb, message, collision);
			}
		}
	}

	// ===================================================================== 3D

	public sealed class PhysicMaterial : Object
	{
	}

	/// <summary>A holder: 3D bodies are not moved.</summary>
	public sealed class Rigidbody : Component
	{
		public Vector3 velocity;
		public RigidbodyConstraints constraints;
		public CollisionDetectionMode collisionDetectionMode;
	}

	public class Collider : Component
	{
		bool m_Enabled = true;

		internal override void OnAdded()
		{
			Physics.colliders.Add(this);
		}

		internal override void OnRemoved()
		{
			Physics.colliders.Remove(this);
		}

		public bool enabled
		{
			get { return m_Enabled; }
			set { m_Enabled = value; }
		}

		public virtual Bounds bounds
		{
			get { return new Bounds(transform.position, Vector3.zero); }
		}
	}

	public sealed class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		// Sized to the mesh, as Unity does.
		internal override void OnAdded()
		{
			base.OnAdded();
			MeshFilter filter = gameObject.GetComponentNoBlank(typeof(MeshFilter)) as MeshFilter;
			if (filter != null && filter.sharedMesh != null)
			{
				center = filter.sharedMesh.bounds.center;
				size = filter.sharedMesh.bounds.size;
			}
		}

		public override Bounds bounds
		{
			get { return Mesh.TransformBounds(transform, new Bounds(center, size)); }
		}
	}

	public sealed class MeshCollider : Collider
	{
		public Mesh sharedMesh;

		// Takes the mesh of the MeshFilter, as Unity does.
		internal override void OnAdded()
		{
			base.OnAdded();
			MeshFilter filter = gameObject.GetComponentNoBlank(typeof(MeshFilter)) as MeshFilter;
			if (filter != null)
				sharedMesh = filter.sharedMesh;
		}

		public override Bounds bounds
		{
			get
			{
				if (sharedMesh == null)
					return base.bounds;
				return Mesh.TransformBounds(transform, sharedMesh.bounds);
			}
		}
	}

	public struct ContactPoint
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
		public ContactPoint[] contacts { get; internal set; }

		public GameObject gameObject
		{
			get { return collider != null ? collider.gameObject : null; }
		}
	}

	public struct RaycastHit
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public float distance { get; internal set; }
		public Collider collider { get; internal set; }

		public Transform transform
		{
			get { return collider != null ? collider.transform : null; }
		}
	}

	public sealed class Physics
	{
		// Every layer but "Ignore Raycast".
		const int DefaultRaycastLayers = ~(1 << 2);

		internal static readonly List<Collider> colliders = new List<Collider>();

		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			return Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			return Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
		}

		/// <summary>The nearest enabled collider whose box the ray enters (from outside).</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			Collider best = null;
			float bestDistance = float.MaxValue;
			foreach (Collider c in colliders)
			{
				if (c.destroyed || !c.enabled || !c.gameObject.activeInHierarchy || !c.gameObject.InScene)
					continue;
				if (((1 << c.gameObject.layer) & layerMask) == 0)
					continue;
				// as in Unity, a collider the ray starts inside is not hit
				Bounds box = c.bounds;
				float d;
				if (!box.Contains(ray.origin) && box.IntersectRay(ray, out d) && d <= maxDistance && d < bestDistance)
				{
					best = c;
					bestDistance = d;
				}
			}
			if (best == null)
				return false;
			hitInfo.collider = best;
			hitInfo.distance = bestDistance;
			hitInfo.point = ray.GetPoint(bestDistance);
			// The normal is just the reversed ray direction, while Unity returns the normal of the
			// surface that was hit; the two differ whenever the ray meets a box side at a slant.
			hitInfo.normal = -ray.direction;
			return true;
		}

		internal static void Reset()
		{
			colliders.Clear();
		}
	}
}
