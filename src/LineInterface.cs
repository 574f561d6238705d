/*
 * Draws the line linking selected dots over the rendered frame: OnPostRender, which runs only on a
 * camera's object, projects each dot's world position to screen space, scales it to the 0..1 range
 * that GL.LoadOrtho expects and emits line segments with the assigned material. Awake publishes
 * the last created component as the static instance.
 */
using UnityEngine;

// LineInterface .   Last modified : 20/01/2017


public class LineInterface:MonoBehaviour
{
	//  liaison entre deux-points ?? Tirage vecteur
	public static LineInterface instance;

	public Material matLines;
	public RectTransform[] dotSelected;


	void Awake()
	{
		instance=this;	
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update()
	{
    
	}

	void OnPostRender()
	{
		if (!matLines)
		{
			Debug.LogError("Please Assign a material on the inspector");
			return;
		}

    if (dotSelected!=null && dotSelected.Length>1)
		{
			var screenPos0=(Vector2)Camera.main.WorldToScreenPoint(dotSelected[dotSelected.Length-2].gameObject.transform.position);

			screenPos0=new Vector2(screenPos0.x/Screen.width, screenPos0.y/Screen.height);

			GL.PushMatrix();
			matLines.SetPass(0);
			GL.LoadOrtho();

			GL.Begin(GL.LINES);

			// The chain starts at the second-to-last dot and visits the even-indexed dots, each
			// segment starting where the previous one ended; four copies shifted one pixel
			// diagonally widen it.
			for (var i=0; i<dotSelected.Length; i+=2)
			{
				var screenPos1=(Vector2)Camera.main.WorldToScreenPoint(dotSelected[i].gameObject.transform.position);

				screenPos1=new Vector2(screenPos1.x/Screen.width, screenPos1.y/Screen.height);

				GL.Vertex(screenPos0);
				GL.Vertex(screenPos1);

				// to have a ticker line
				var delta=new Vector2(1.0f/Screen.width, 1.0f/Screen.height);
				GL.Vertex(screenPos0+delta);
				GL.Vertex(screenPos1+delta);

				GL.Vertex(screenPos0-delta);
				GL.Vertex(screenPos1-delta);

				delta=new Vector2(-1.0f/Screen.width, 1.0f/Screen.height);
				GL.Vertex(screenPos0+delta);
				GL.Vertex(screenPos1+delta);

				GL.Vertex(screenPos0-delta);
				GL.Vertex(screenPos1-delta);

				screenPos0=screenPos1;
			}

			GL.End();
			GL.PopMatrix();
		}
	}
}
