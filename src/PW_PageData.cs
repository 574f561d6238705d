using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// What a page is made of: its shapes and blocs, written with BinaryFormatter to the page's .dat
/// file (and sent as is to the server), and its pictures, which are not in the .dat: the
/// background goes to the .png beside it, the backscreen comes from its own file.
/// </summary>
[System.Serializable]
public class PW_PageData
{
	public List<PW_Shape> shapes = new List<PW_Shape> ();
	public List<PW_Bloc> blocs = new List<PW_Bloc> ();

	[System.NonSerialized]
	public PW_Page page;
	[System.NonSerialized]
	public Texture2D textureBackground;
	[System.NonSerialized]
	public Texture2D textureBackscreen;
	[System.NonSerialized]
	public Texture2D textureTemp;

	public PW_PageData (PW_Page _page)
	{
		page = _page;
	}

	// ***********************************************************************
	// files
	// ***********************************************************************

	/// <summary>
	/// Null when the file is missing or cannot be read; the caller then downloads it again.
	/// </summary>
	public static PW_PageData LoadFile (string path)
	{
		if (!File.Exists (path))
			return null;

		Stream stream = null;
		try {
			stream = File.Open (path, FileMode.Open, FileAccess.Read);
			BinaryFormatter bformatter = new BinaryFormatter ();
			PW_PageData data = (PW_PageData)bformatter.Deserialize (stream);
			stream.Close ();
			return data;
		} catch (System.Exception e) {
			Debug.LogError ("Invalid page data " + path + ": " + e.Message);
			if (stream != null)
				stream.Close ();
			return null;
		}
	}

	/// <summary>
	/// Writes folder + baseName + ".dat" and the background as folder + baseName + ".png", the
	/// names PW_Level.GetFileName gives for PAGE_DATA and PAGE_BACKGROUND.
	/// </summary>
	public bool SaveFile (string folder, string baseName)
	{
		try {
			if (!Directory.Exists (folder))
				Directory.CreateDirectory (folder);
			File.WriteAllBytes (folder + baseName + ".dat", getData ());
			if (textureBackground != null)
				File.WriteAllBytes (folder + baseName + ".png", textureBackground.EncodeToPNG ());
		} catch (System.Exception e) {
			Debug.LogError ("Cannot save " + folder + baseName + ": " + e.Message);
			return false;
		}
		return true;
	}

	/// <summary>
	/// The bytes of the .dat file.
	/// </summary>
	public byte[] getData ()
	{
		MemoryStream stream = new MemoryStream ();
		BinaryFormatter bformatter = new BinaryFormatter ();
		bformatter.Serialize (stream, this);
		return stream.ToArray ();
	}

	// ***********************************************************************
	// GameObjects
	// ***********************************************************************

	/// <summary>
	/// Makes every shape's GameObject (and mask when the page shows its picture, backscreenNone)
	/// at the page position, and the blocs'. True when something has a collider.
	/// </summary>
	public bool GenerateMeshes (Vector3 pagePosition, COLLISION_TYPE collisionType, bool backscreenNone)
	{
		bool hasCollision = false;
		foreach (PW_Shape shape in shapes) {
			if (shape == null)
				continue;
			shape.GenerateMesh (true, collisionType, backscreenNone);
			if (shape.gameObject == null)
				continue;
			shape.gameObject.transform.position += pagePosition;
			if (shape.maskGameObject != null)
				shape.maskGameObject.transform.position += pagePosition;
			// Unity sends collisions to the ShapeAction before play turns it on, so it has the level.
			shape.gameObject.GetComponent<ShapeAction> ().level = page.level;
			hasCollision = true;
		}

		foreach (PW_Bloc bloc in blocs) {
			if (bloc.GenerateMesh (page))
				hasCollision = true;
		}
		return hasCollision;
	}

	public void ActivatePhysics (PW_Level level)
	{
		foreach (PW_Shape shape in shapes) {
			if (shape != null)
				shape.ActivatePhysics (level);
		}
	}

	/// <summary>
	/// A new bloc in the middle of the page, shown at once when the page is.
	/// </summary>
	public void AddBloc (PW_Bloc.TYPE type)
	{
		PW_Bloc bloc = new PW_Bloc (type);
		bloc.position = new Vector2Serializer (page.position.x, page.position.y);
		blocs.Add (bloc);
		if (page.gameObject != null)
			bloc.GenerateMesh (page);
	}

	public int GetNumberOfShapes (PW_Shape.SHAPE_TYPE type)
	{
		int count = 0;
		foreach (PW_Shape shape in shapes) {
			if (shape != null && (type == PW_Shape.SHAPE_TYPE.ALL || shape.type == type))
				count++;
		}
		return count;
	}

	public void ClearMeshes ()
	{
		foreach (PW_Shape shape in shapes) {
			if (shape != null)
				shape.Clear ();
		}
		foreach (PW_Bloc bloc in blocs) {
			if (bloc.gameObject != null)
				GameObject.Destroy (bloc.gameObject);
			bloc.gameObject = null;
		}
	}

	public void Clear ()
	{
		ClearMeshes ();
		shapes.Clear ();
		blocs.Clear ();
		textureBackground = null;
		textureBackscreen = null;
		textureTemp = null;
	}
}
