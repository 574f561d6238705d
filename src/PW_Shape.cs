using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One coloured shape of a page: the pixels of its fill, its outline and triangles in pixels of
/// the page picture (saved in the page's .dat file), and the GameObject built from them.
/// </summary>
[System.Serializable]
public class PW_Shape
{
	/// <summary>
	/// BLUE..MARIO are the rows and columns of LevelConfig.blocHitAction, so they stay 0..4. The
	/// picture processing takes every value below WHITE as a colour.
	/// </summary>
	public enum SHAPE_TYPE
	{
		BLUE,
		RED,
		GREEN,
		BLACK,
		MARIO,
		WHITE,
		STEP,
		ALL,
		COUNT,
		INVALID
	}

	public enum SHAPE_ACTION
	{
		NONE,
		TRANSLATE,
		ROTATE,
		VIBRATE
	}

	// thickness of the shape toward the camera (GrowMeshes scales it from 0 to 1)
	const float DEPTH = 2f;
	// the mask lies just above the page picture, inside the shape when the shape is at rest
	const float MASK_DEPTH = 0.01f;
	// pixels between two points of the smoothed outline
	const float SMOOTH_STEP = 3f;
	// pixels of a cell of the grid that the triangulation sorts the outline into
	const float GRID_CELL = 8f;

	const float TRANSLATE_AMPLITUDE = 20f;	// world units
	const float TRANSLATE_SPEED = 1f;		// radians per second
	const float ROTATE_SPEED = 45f;			// degrees per second
	const float VIBRATE_AMPLITUDE = 1f;
	const float VIBRATE_SPEED = 40f;

	// Moore neighbours, clockwise from the west
	static readonly int[] DIR_X = { -1, -1, 0, 1, 1, 1, 0, -1 };
	static readonly int[] DIR_Y = { 0, 1, 1, 1, 0, -1, -1, -1 };

	public SHAPE_TYPE type;
	public SHAPE_ACTION action;
	/// <summary>
	/// Direction of the action: above 0 a translation or vibration goes along x and a rotation
	/// turns counter-clockwise; otherwise along y and clockwise.
	/// </summary>
	public float value1;

	public int nbPoints;
	// size of the page picture the pixels come from
	public int width;
	public int height;
	/// <summary>
	/// Outline in pixels, counter-clockwise once triangulated.
	/// </summary>
	public List<Vector2Serializer> surfacePt;
	/// <summary>
	/// Indices into surfacePt, three a triangle, clockwise as Unity wants a face seen from the
	/// camera.
	/// </summary>
	public int[] triangles;

	[System.NonSerialized]
	public GameObject gameObject;
	[System.NonSerialized]
	public GameObject maskGameObject;
	[System.NonSerialized]
	public Texture2D backgroundTexture;

	// the fill (only while the picture is processed)
	[System.NonSerialized]
	HashSet<int> points;
	[System.NonSerialized]
	int xMin, xMax, yMin, yMax;

	// rest pose, kept while an action moves the shape
	[System.NonSerialized]
	bool moving;
	[System.NonSerialized]
	float actionTime;
	[System.NonSerialized]
	Vector3 restPosition;
	[System.NonSerialized]
	Quaternion restRotation;

	public PW_Shape (SHAPE_TYPE _type)
	{
		type = _type;
		action = SHAPE_ACTION.NONE;
		value1 = 1;
		nbPoints = 0;
		surfacePt = new List<Vector2Serializer> ();
		triangles = new int[0];
		points = new HashSet<int> ();
	}

	public PW_Shape (Vector2 seed, SHAPE_TYPE _type, Texture2D background) : this(_type)
	{
		backgroundTexture = background;
		xMin = xMax = (int)seed.x;
		yMin = yMax = (int)seed.y;
	}

	// ***********************************************************************
	// fill
	// ***********************************************************************
	public void AddPoint (Point2D point)
	{
		int x = point.x;
		int y = point.y;
		points.Add (x + y * 65536);
		nbPoints++;

		xMin = Mathf.Min (xMin, x);
		xMax = Mathf.Max (xMax, x);
		yMin = Mathf.Min (yMin, y);
		yMax = Mathf.Max (yMax, y);
	}

	// true when the pixel was added to this fill
	public bool Contains (Point2D point)
	{
		return points.Contains (point.x + point.y * 65536);
	}

	// ***********************************************************************
	// outline
	// ***********************************************************************

	/// <summary>
	/// Outline of the pixels that the processing gave to this shape, traced in a window around
	/// the fill. The pixels are first grown by one (a 3x3 square each), which joins the parts
	/// that the fill bridged over gaps of up to two pixels; then the border of the part holding
	/// the lowest pixel of the leftmost column is followed clockwise (Moore neighbours). Holes
	/// are not kept: the outline is the outer border.
	/// </summary>
	public void ConcaveHullWindowed (PW_LevelProcessing processing)
	{
		width = processing.width;
		height = processing.height;
		surfacePt = new List<Vector2Serializer> ();

		// window: the fill's box, one pixel more each side for the growth and one empty
		int ox = xMin - 2;
		int oy = yMin - 2;
		int w = xMax - xMin + 5;
		int h = yMax - yMin + 5;
		bool[,] inside = new bool[w, h];
		for (int x = xMin; x <= xMax; x++) {
			for (int y = yMin; y <= yMax; y++) {
				if (processing.background [x, y].shape != this)
					continue;
				for (int i = -1; i <= 1; i++)
					for (int j = -1; j <= 1; j++)
						inside [x - ox + i, y - oy + j] = true;
			}
		}

		int sx = -1, sy = -1;
		for (int x = 0; x < w && sx < 0; x++) {
			for (int y = 0; y < h; y++) {
				if (inside [x, y]) {
					sx = x;
					sy = y;
					break;
				}
			}
		}
		if (sx < 0)
			return;

		// The start's west neighbour is outside. The trace stops when it leaves the start toward
		// the same pixel as the first time (a start touched twice is passed through).
		int cx = sx, cy = sy, back = 0;
		int firstX = -1, firstY = -1;
		int guard = 4 * w * h;
		while (guard-- > 0) {
			int nx = -1, ny = -1, nextBack = 0;
			for (int n = 1; n <= 8; n++) {
				int k = (back + n) % 8;
				if (inside [cx + DIR_X [k], cy + DIR_Y [k]]) {
					nx = cx + DIR_X [k];
					ny = cy + DIR_Y [k];
					// the neighbour looked at just before is outside: the next search starts there
					int k0 = (k + 7) % 8;
					nextBack = Direction (cx + DIR_X [k0] - nx, cy + DIR_Y [k0] - ny);
					break;
				}
			}
			if (nx < 0) { // a lone pixel
				surfacePt.Add (new Vector2Serializer (cx + ox, cy + oy));
				break;
			}
			if (cx == sx && cy == sy) {
				if (firstX >= 0 && nx == firstX && ny == firstY)
					break;
				if (firstX < 0) {
					firstX = nx;
					firstY = ny;
				}
			}
			surfacePt.Add (new Vector2Serializer (cx + ox, cy + oy));
			cx = nx;
			cy = ny;
			back = nextBack;
		}
	}

	static int Direction (int dx, int dy)
	{
		for (int k = 0; k < 8; k++)
			if (DIR_X [k] == dx && DIR_Y [k] == dy)
				return k;
		return 0;
	}

	/// <summary>
	/// Evens the pixel steps of the outline (mean of 5 points) and puts a point every SMOOTH_STEP
	/// pixels along it, so small specks end with few points and are dropped by the processing.
	/// </summary>
	public void Smooth ()
	{
		int count = surfacePt.Count;
		if (count < 3)
			return;

		Vector2[] mean = new Vector2[count];
		for (int i = 0; i < count; i++) {
			Vector2 sum = Vector2.zero;
			for (int k = -2; k <= 2; k++) {
				Vector2Serializer p = surfacePt [(i + k + count) % count];
				sum += new Vector2 (p.x, p.y);
			}
			mean [i] = sum / 5f;
		}

		List<Vector2Serializer> result = new List<Vector2Serializer> ();
		float length = 0;
		float next = 0;
		for (int i = 0; i < count; i++) {
			Vector2 a = mean [i];
			Vector2 b = mean [(i + 1) % count];
			float segment = Vector2.Distance (a, b);
			if (segment <= 0)
				continue;
			while (next < length + segment) {
				Vector2 p = Vector2.Lerp (a, b, (next - length) / segment);
				result.Add (new Vector2Serializer (p.x, p.y));
				next += SMOOTH_STEP;
			}
			length += segment;
		}
		surfacePt = result;
	}

	/// <summary>
	/// Ear clipping of the outline. A vertex on a straight line is dropped without a triangle;
	/// when no ear is left (an outline that crosses itself) the current vertex is cut anyway.
	/// The vertices sit in a grid of GRID_CELL pixels, so an ear is checked against the vertices
	/// near it only.
	/// </summary>
	public void Triangulate ()
	{
		List<int> result = new List<int> ();
		int n = surfacePt.Count;
		if (n < 3) {
			triangles = result.ToArray ();
			return;
		}

		float area = 0;
		for (int i = 0; i < n; i++) {
			Vector2Serializer a = surfacePt [i];
			Vector2Serializer b = surfacePt [(i + 1) % n];
			area += a.x * b.y - b.x * a.y;
		}
		if (area < 0)
			surfacePt.Reverse ();

		Vector2[] pt = new Vector2[n];
		int[] prev = new int[n];
		int[] next = new int[n];
		bool[] removed = new bool[n];
		float left = float.MaxValue, bottom = float.MaxValue, right = float.MinValue, top = float.MinValue;
		for (int i = 0; i < n; i++) {
			pt [i] = new Vector2 (surfacePt [i].x, surfacePt [i].y);
			prev [i] = (i + n - 1) % n;
			next [i] = (i + 1) % n;
			left = Mathf.Min (left, pt [i].x);
			right = Mathf.Max (right, pt [i].x);
			bottom = Mathf.Min (bottom, pt [i].y);
			top = Mathf.Max (top, pt [i].y);
		}
		int columns = (int)((right - left) / GRID_CELL) + 1;
		int rows = (int)((top - bottom) / GRID_CELL) + 1;
		List<int>[] grid = new List<int>[columns * rows];
		for (int i = 0; i < n; i++) {
			int cell = (int)((pt [i].x - left) / GRID_CELL) + (int)((pt [i].y - bottom) / GRID_CELL) * columns;
			if (grid [cell] == null)
				grid [cell] = new List<int> ();
			grid [cell].Add (i);
		}

		int remaining = n;
		int current = 0;
		int tries = 0;
		while (remaining > 3) {
			int ia = prev [current];
			int ib = current;
			int ic = next [current];
			float cross = Cross (pt [ia], pt [ib], pt [ic]);

			bool ear;
			if (cross == 0)
				ear = true;
			else if (cross > 0 && !AnyInside (pt, prev, next, removed, grid, columns, left, bottom, ia, ib, ic))
				ear = true;
			else
				ear = tries >= remaining;

			if (!ear) {
				current = next [current];
				tries++;
				continue;
			}
			if (cross != 0) {
				result.Add (ia);
				result.Add (ic);
				result.Add (ib);
			}
			removed [ib] = true;
			next [ia] = ic;
			prev [ic] = ia;
			remaining--;
			current = ic;
			tries = 0;
		}
		if (Cross (pt [prev [current]], pt [current], pt [next [current]]) != 0) {
			result.Add (prev [current]);
			result.Add (next [current]);
			result.Add (current);
		}
		triangles = result.ToArray ();
	}

	static float Cross (Vector2 a, Vector2 b, Vector2 c)
	{
		return (b.x - a.x) * (c.y - b.y) - (b.y - a.y) * (c.x - b.x);
	}

	// only a reflex vertex of the outline can lie in an ear
	static bool AnyInside (Vector2[] pt, int[] prev, int[] next, bool[] removed, List<int>[] grid, int columns, float left, float bottom, int ia, int ib, int ic)
	{
		Vector2 a = pt [ia], b = pt [ib], c = pt [ic];
		int x0 = (int)((Mathf.Min (a.x, Mathf.Min (b.x, c.x)) - left) / GRID_CELL);
		int x1 = (int)((Mathf.Max (a.x, Mathf.Max (b.x, c.x)) - left) / GRID_CELL);
		int y0 = (int)((Mathf.Min (a.y, Mathf.Min (b.y, c.y)) - bottom) / GRID_CELL);
		int y1 = (int)((Mathf.Max (a.y, Mathf.Max (b.y, c.y)) - bottom) / GRID_CELL);
		for (int gx = x0; gx <= x1; gx++) {
			for (int gy = y0; gy <= y1; gy++) {
				List<int> cell = grid [gx + gy * columns];
				if (cell == null)
					continue;
				foreach (int j in cell) {
					if (removed [j] || j == ia || j == ib || j == ic)
						continue;
					Vector2 p = pt [j];
					if (p == a || p == b || p == c)
						continue;
					if (Cross (pt [prev [j]], p, pt [next [j]]) > 0)
						continue;
					if (Cross (a, b, p) >= 0 && Cross (b, c, p) >= 0 && Cross (c, a, p) >= 0)
						return true;
				}
			}
		}
		return false;
	}

	// ***********************************************************************
	// GameObject
	// ***********************************************************************

	/// <summary>
	/// Builds the shape's GameObject at its place on a page centred on the origin (the caller
	/// moves it to the page): a mesh of the triangles (with sides toward the camera when volume),
	/// textured from the page picture, the collider asked for, and a ShapeAction, left disabled
	/// until ActivatePhysics. With mask, a white copy of the face lies on the page picture under
	/// the shape, to hide the drawn pixels when the shape moves away.
	/// PW_Page.PAGE_SIZE world units are the picture's width.
	/// </summary>
	public void GenerateMesh (bool volume, COLLISION_TYPE collisionType, bool mask)
	{
		Clear ();

		int n = surfacePt.Count;
		float ratio = PW_Page.PAGE_SIZE / width;

		// the centre of the outline's box is the pivot of the rotation
		float left = float.MaxValue, right = float.MinValue, bottom = float.MaxValue, top = float.MinValue;
		for (int i = 0; i < n; i++) {
			left = Mathf.Min (left, surfacePt [i].x);
			right = Mathf.Max (right, surfacePt [i].x);
			bottom = Mathf.Min (bottom, surfacePt [i].y);
			top = Mathf.Max (top, surfacePt [i].y);
		}
		// pixel x covers [x, x+1] of the picture
		float cx = (left + right) * 0.5f + 0.5f;
		float cy = (bottom + top) * 0.5f + 0.5f;

		Vector2[] outline = new Vector2[n];
		Vector3[] vertices = new Vector3[volume ? 2 * n : n];
		Vector2[] uv = new Vector2[vertices.Length];
		Vector3[] maskVertices = new Vector3[n];
		for (int i = 0; i < n; i++) {
			float px = surfacePt [i].x + 0.5f;
			float py = surfacePt [i].y + 0.5f;
			outline [i] = new Vector2 ((px - cx) * ratio, (py - cy) * ratio);
			vertices [i] = new Vector3 (outline [i].x, outline [i].y, volume ? -DEPTH : 0);
			uv [i] = new Vector2 (px / width, py / height);
			maskVertices [i] = new Vector3 (outline [i].x, outline [i].y, -MASK_DEPTH);
			if (volume) {
				vertices [n + i] = new Vector3 (outline [i].x, outline [i].y, 0);
				uv [n + i] = uv [i];
			}
		}

		int[] meshTriangles = new int[triangles.Length + (volume ? 6 * n : 0)];
		triangles.CopyTo (meshTriangles, 0);
		if (volume) {
			// the sides, facing out of the counter-clockwise outline
			for (int i = 0; i < n; i++) {
				int j = (i + 1) % n;
				int k = triangles.Length + 6 * i;
				meshTriangles [k] = i;
				meshTriangles [k + 1] = j;
				meshTriangles [k + 2] = n + j;
				meshTriangles [k + 3] = i;
				meshTriangles [k + 4] = n + j;
				meshTriangles [k + 5] = n + i;
			}
		}

		Mesh mesh = new Mesh ();
		mesh.vertices = vertices;
		mesh.uv = uv;
		mesh.triangles = meshTriangles;
		mesh.RecalculateNormals ();
		mesh.RecalculateBounds ();

		Vector3 position = new Vector3 ((cx - width * 0.5f) * ratio, (cy - height * 0.5f) * ratio, 0);

		gameObject = new GameObject (type.ToString ());
		gameObject.transform.position = position;
		gameObject.AddComponent<MeshFilter> ().mesh = mesh;
		MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer> ();
		meshRenderer.material = new Material (Shader.Find ("Legacy Shaders/Diffuse"));
		meshRenderer.material.mainTexture = backgroundTexture;
		meshRenderer.material.color = Color.white;

		switch (collisionType) {
		case COLLISION_TYPE.COL_2D_POLYGON:
			gameObject.AddComponent<PolygonCollider2D> ().points = outline;
			break;
		case COLLISION_TYPE.COL_2D_EDGE:
			Vector2[] edge = new Vector2[n + 1];
			outline.CopyTo (edge, 0);
			edge [n] = outline [0];
			gameObject.AddComponent<EdgeCollider2D> ().points = edge;
			break;
		case COLLISION_TYPE.COL_3D:
			gameObject.AddComponent<MeshCollider> ().sharedMesh = mesh;
			break;
		}

		ShapeAction shapeAction = gameObject.AddComponent<ShapeAction> ();
		shapeAction.shape = this;
		shapeAction.enabled = false;

		if (mask) {
			Mesh maskMesh = new Mesh ();
			maskMesh.vertices = maskVertices;
			maskMesh.triangles = triangles;
			maskMesh.RecalculateNormals ();
			maskMesh.RecalculateBounds ();

			maskGameObject = new GameObject ("MASK");
			maskGameObject.transform.position = position;
			maskGameObject.AddComponent<MeshFilter> ().mesh = maskMesh;
			MeshRenderer maskRenderer = maskGameObject.AddComponent<MeshRenderer> ();
			maskRenderer.material = new Material (Shader.Find ("Unlit/Color"));
			maskRenderer.material.color = Color.white;
			// the editor picks a shape by its mask too
			if (collisionType == COLLISION_TYPE.COL_3D)
				maskGameObject.AddComponent<MeshCollider> ().sharedMesh = maskMesh;
		}
	}

	public Color GetColor ()
	{
		switch (type) {
		case SHAPE_TYPE.BLUE:
			return new Color (0, 0, 1);
		case SHAPE_TYPE.RED:
			return new Color (1, 0, 0);
		case SHAPE_TYPE.GREEN:
			return new Color (0, 1, 0);
		case SHAPE_TYPE.BLACK:
			return new Color (0, 0, 0);
		case SHAPE_TYPE.MARIO:
			return new Color (1, 1, 0);
		case SHAPE_TYPE.STEP:
			return new Color (0.5f, 0.5f, 0.5f);
		}
		return new Color (1, 1, 1);
	}

	/// <summary>
	/// Destroys the shape's GameObject and mask; the outline stays, so GenerateMesh can build them
	/// again.
	/// </summary>
	public void Clear ()
	{
		if (gameObject != null)
			GameObject.Destroy (gameObject);
		gameObject = null;
		if (maskGameObject != null)
			GameObject.Destroy (maskGameObject);
		maskGameObject = null;
		moving = false;
		actionTime = 0;
	}

	// ***********************************************************************
	// actions
	// ***********************************************************************

	/// <summary>
	/// Choosing the action the shape already has turns its direction round (value1 changes sign);
	/// another action starts with value1 = 1. The shape goes back to rest first. mask shows the
	/// mask (true when the page shows the picture under the shape).
	/// </summary>
	public void SetAction (SHAPE_ACTION _action, bool mask)
	{
		ResetAction ();
		if (_action == action && _action != SHAPE_ACTION.NONE) {
			value1 = -value1;
		} else {
			action = _action;
			value1 = 1;
		}
		if (maskGameObject != null)
			maskGameObject.SetActive (mask);
	}

	public void ResetAction ()
	{
		if (moving && gameObject != null) {
			gameObject.transform.localPosition = restPosition;
			gameObject.transform.localRotation = restRotation;
		}
		moving = false;
		actionTime = 0;
	}

	/// <summary>
	/// One frame of the action, from the rest pose taken at the first frame. A shape that fell
	/// (a Rigidbody2D that is not kinematic) belongs to the physics and is left alone.
	/// </summary>
	public void DoAction ()
	{
		if (gameObject == null || action == SHAPE_ACTION.NONE)
			return;
		Rigidbody2D body = gameObject.GetComponent<Rigidbody2D> ();
		if (body != null && !body.isKinematic)
			return;

		Transform t = gameObject.transform;
		if (!moving) {
			restPosition = t.localPosition;
			restRotation = t.localRotation;
			actionTime = 0;
			moving = true;
		}
		actionTime += Time.deltaTime;

		Vector3 axis = value1 > 0 ? Vector3.right : Vector3.up;
		switch (action) {
		case SHAPE_ACTION.TRANSLATE:
			t.localPosition = restPosition + axis * (TRANSLATE_AMPLITUDE * Mathf.Sin (TRANSLATE_SPEED * actionTime));
			break;
		case SHAPE_ACTION.ROTATE:
			t.localRotation = restRotation * Quaternion.Euler (0, 0, (value1 > 0 ? 1 : -1) * ROTATE_SPEED * actionTime);
			break;
		case SHAPE_ACTION.VIBRATE:
			t.localPosition = restPosition + axis * (VIBRATE_AMPLITUDE * Mathf.Sin (VIBRATE_SPEED * actionTime));
			break;
		}
	}

	/// <summary>
	/// Play starts: the ShapeAction gets its level and runs. A shape that moves by itself gets a
	/// kinematic Rigidbody2D; a blue shape gets its body from ShapeAction when it is woken.
	/// </summary>
	public void ActivatePhysics (PW_Level level)
	{
		if (gameObject == null)
			return;

		ShapeAction shapeAction = gameObject.GetComponent<ShapeAction> ();
		if (shapeAction != null) {
			shapeAction.shape = this;
			shapeAction.level = level;
			shapeAction.enabled = true;
		}

		if (action != SHAPE_ACTION.NONE && type != SHAPE_TYPE.BLUE && gameObject.GetComponent<Rigidbody2D> () == null) {
			Rigidbody2D body = gameObject.AddComponent<Rigidbody2D> ();
			body.isKinematic = true;
		}
	}
}
