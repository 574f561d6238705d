/*
 * A paint surface for drawing a level page. Init loads the page's cached image, or a scratch PNG
 * for a new page, or else starts a blank white 512x512 sheet. Update turns a held press into thick
 * line strokes, or in move mode into panning and pinch zoom of the sheet. Strokes write pixels
 * into the texture at once, and FixedUpdate uploads them only when something changed. The pixels
 * from before each stroke are kept as an undo step, up to four of them. Compute saves the PNG to
 * the chosen file and hands that file to the compute state through the scenario.
 */
using Newtonsoft.Json.Linq; 
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Boomlagoon.JSON;
using UnityEngine;
using UnityEngine.UI;



public class StateDraw : StateProcess
{
	 /// <summary>
	 /// MOVE pans and zooms the sheet instead of painting.
	 /// </summary>
	 public enum BRUSH_TYPE
	{
		BLUE, RED, GREEN, BLACK , WHITE, MOVE, COUNT
	}
	/// <summary>
	/// One undo step: a full copy of the texture's pixels, taken when a stroke starts.
	/// </summary>
	private class UndoDesc
	{
		public Color32[] buffer;
	}

	/// <summary>
	/// When true, the tool buttons log their choice.
	/// </summary>
	private bool debug = false; 
	private BRUSH_TYPE colorType;
	/// <summary>
	/// Ordered oldest first; Update caps it at four entries.
	/// </summary>
	private List<UndoDesc> undoList;
	/// <summary>
	/// Snapshot for the stroke in progress; it moves into undoList when the press ends, or
	/// OnClickUndo drops it.
	/// </summary>
	UndoDesc currentUndo;

	public RawImage rawImage_sheet;
	private Texture2D texture2D;
	public GameObject gameObject_dialogClear;
	public GameObject gameObject_dialogCompute;
	public GameObject gameObject_dialogSave;
	public GameObject gameObject_buttonUndo;
	public GameObject gameObject_zoomIn;
	public GameObject gameObject_zoomOut;

	public RectTransform rectTransform_brush;
	public RectTransform[] gameObjects_exclude;
	/// <summary>
	/// Screen rectangles of the toolbar areas, taken once in Init; a press that starts inside one
	/// does not paint.
	/// </summary>
	private Rect[] gameObjects_excludeRect;
	public Text text_clear;
	public Text text_compute;
	public Text text_save;

	/// <summary>
	/// True at the start of a stroke, so only the stroke's first point is stamped filled; every
	/// later point is stamped as an outline.
	/// </summary>
	bool beginLine = true;

	/// <summary>
	/// Whole-sheet pixel copy, used for loading and clearing; strokes write to the texture
	/// directly.
	/// </summary>
	Color32[] buffer;
	Scenario scenario;
	int width;
	int height;
	public GameObject sheet;
	/// <summary>
	/// Screen rectangle of the sheet, recomputed after every pan or zoom; touch positions are
	/// mapped to texture pixels through it.
	/// </summary>
	Rect sheetRect;

	/// <summary>
	/// Brush half-width in pixels; the half-height is five thirds of it.
	/// </summary>
	int size;
	public Slider sizeSlider;
	public Text textSlider;
	public GameObject sliderDialog;
	/// <summary>
	/// Set when a press outside the size dialog closed it, so the rest of that press neither paints
	/// nor pans; a release clears it.
	/// </summary>
	bool sliderSizeCloseRequest;

	Color color;
	/// <summary>
	/// Colour of the WHITE brush: pure white on a blank sheet, or the averaged brightest pixels of
	/// a loaded image.
	/// </summary>
	Color whitestColor = Color.white;
	public Transform buttonRed;
	public Transform buttonBlue;
	public Transform buttonBlack;
	public Transform buttonGreen;
	public Transform buttonWhite;
	public Transform buttonMove;
	public Transform selection;
	/// <summary>
	/// Set by strokes and by undo, so FixedUpdate uploads the texture once instead of after every
	/// segment.
	/// </summary>
	bool needChange = false;
	/// <summary>
	/// prev_x is -1 between presses; during a press it holds the last texture pixel when painting,
	/// or the last screen position in move mode.
	/// </summary>
	int prev_x, prev_y;
	string filename;

	/// <summary>
	/// Chooses the scratch file over the page cache for loading and saving, and decides where Close
	/// goes.
	/// </summary>
	bool newPageCreated;
	Rect rectButtonRed;

	public override void Init()
	{
		scenario = extra as Scenario;
		newPageCreated = false;

		sliderDialog.SetActive (false);
		sizeSlider.value = size;

		// A new page is created only when none is given; Close removes it again, saved or not: its
		// saved drawing stays in the scratch file, which the next new page opens.
		if (scenario.level == null)
			scenario.level = new PW_Level (LIST_LEVEL_TYPE.LOCAL);
		if (scenario.page == null) 
		{
			scenario.page = scenario.level.NewPage ();
			newPageCreated = true;
		}
			
		// Null entries are skipped, which leaves default rects at the end of the array.
		gameObjects_excludeRect = new Rect[gameObjects_exclude.Length];
		int t = 0;
		foreach (RectTransform r in gameObjects_exclude) 
		{
			if (r == null) continue;
			gameObjects_excludeRect [t++] = GetScreenRect (r);
		}

		gameObject_dialogClear.SetActive (false);
		gameObject_dialogCompute.SetActive (false);
		gameObject_dialogSave.SetActive (false);

		if (newPageCreated) 
		{
			filename = Game.instance.path + "drawing.png";
		} 
		else 
		{
			filename = scenario.page.GetImageCacheFilename ();

		}

		// A loaded image keeps its own size, because LoadImage resizes the 4x4 placeholder
		// texture.
		if (System.IO.File.Exists (filename)) 
		{
			texture2D = new Texture2D(4,4);
			byte[] bytes = System.IO.File.ReadAllBytes (filename);
			texture2D.LoadImage (bytes);
			width =texture2D.width;
			height = texture2D.height;
			buffer = texture2D.GetPixels32 ();
			// Computed only for a loaded image; a blank sheet keeps pure white.
			whitestColor = GetWhitestPoint_MeanV (buffer, width, height).GetColor ();
		}
		else
		{
			texture2D = new Texture2D(512,512);

			width = 512;
			height = 512;

			buffer = new Color32 [width*height];
			for (int i = 0; i < width * height; i++) 
				 buffer  [i] = new Color32 (255, 255, 255, 255);
			texture2D.SetPixels32 (buffer);
			texture2D.Apply ();
		}

		rawImage_sheet.texture = texture2D;

		sliderSizeCloseRequest = false;
		gameObject_zoomIn.SetActive (false);
		gameObject_zoomOut.SetActive (false);

		sheet.transform.localScale = Vector3.one;
		sheet.transform.localPosition = Vector3.zero;
		// Taken after scale and position are reset, so the first stroke maps onto an unzoomed
		// sheet.
		sheetRect = GetScreenRect (sheet.GetComponent<RectTransform> ());

		SetColor (BRUSH_TYPE.BLACK);
		GameFlowService.instance.HideStats ();
		undoList = new List<UndoDesc> ();
		currentUndo = null;
	}

	private float previousDistance = -1;

	/// <summary>
	/// Projects world corners 1 (top-left) and 3 (bottom-right) to the screen; the raw rect has a
	/// negative height, so the height is made positive and y moves down to the bottom edge,
	/// matching bottom-up screen y. Only camera or world-space canvases project through the canvas
	/// camera; overlay canvases pass null.
	/// </summary>
	static public Rect GetScreenRect(RectTransform rectTransform)
	{
		Vector3[] corners = new Vector3[4];
		Vector3[] screenPoints = new Vector3[2];

		rectTransform.GetWorldCorners (corners);

		if ((Game.instance.canvas.renderMode == RenderMode.ScreenSpaceCamera) || (Game.instance.canvas.renderMode == RenderMode.WorldSpace)) 
		{
			screenPoints [0] = RectTransformUtility.WorldToScreenPoint (Game.instance.canvas.worldCamera, corners [1]);
			screenPoints [1] = RectTransformUtility.WorldToScreenPoint (Game.instance.canvas.worldCamera, corners [3]);
		}
		else
		{
			screenPoints [0] = RectTransformUtility.WorldToScreenPoint (null, corners [1]);
			screenPoints [1] = RectTransformUtility.WorldToScreenPoint (null, corners [3]);
		}

		Rect rect = new Rect(screenPoints[0], screenPoints[1]-screenPoints[0]);
		rect.height = Mathf.Abs (rect.height);
		rect.y -= rect.height;
		return rect;
	}

	// Update is called once per frame
	public void Update() 
	{
		if (Input.GetKeyDown (KeyCode.Escape)) 
			Close (); 
		
		// A stroke's snapshot is committed on the first frame with no press, and the oldest step
		// is dropped beyond four: after a fifth stroke the list holds strokes two to five.
		if (currentUndo != null) 
		{
			if (!InputInterface.Clic ()) 
			{
				undoList.Add (currentUndo);
				currentUndo = null;
				if (undoList.Count > 4)
					undoList.RemoveAt (0);
			}
		}
		gameObject_buttonUndo.SetActive (undoList.Count > 0);

		if (colorType == BRUSH_TYPE.MOVE) 
		{
			gameObject_zoomOut.SetActive (sheet.transform.localScale.x > 1.0f);
			gameObject_zoomIn.SetActive (sheet.transform.localScale.x < 8.0f);

			// Pinch zoom scales by the ratio of finger distances, so going from 100 to 120 pixels
			// scales by 1.2; scale is then clamped to 1..8, and dropping below 1 also recentres.
			// previousDistance is -1 when there is no earlier reading.
			if (InputInterface.touchCount () == 2) 
			{
				float distance = InputInterface.DistanceTwoPoints ();
				if (distance > 0) 
				{
					if (previousDistance > 0) 
					{
						sheet.transform.localScale *= distance / previousDistance;
						sheetRect = GetScreenRect (sheet.GetComponent<RectTransform> ());
					}
					if (sheet.transform.localScale.x < 1) 
					{
						sheet.transform.localScale = Vector3.one;
						sheet.transform.localPosition = Vector3.zero;
					}

					if (sheet.transform.localScale.x > 8) 
						sheet.transform.localScale = Vector3.one * 8;

					previousDistance = distance;
				}
				else	
					previousDistance = -1;
			}
			else 
				previousDistance = -1;
				
			// Dragging converts this frame's screen movement to world space and moves the sheet by
			// it; the first frame of a press only records the position.
			if (InputInterface.Clic ()) 
			{
				if (sliderDialog.activeInHierarchy || sliderSizeCloseRequest)
				{
					Rect r = GetScreenRect (sliderDialog.GetComponent<RectTransform> ());
					if (!r.Contains (InputInterface.position ())) 
					{
						sliderDialog.SetActive (false);
						sliderSizeCloseRequest = true;
					}
					return;
				}
				if (prev_x != -1) 
				{

					Vector3 v1 = Game.instance.mainCameraGUI.ScreenToWorldPoint (InputInterface.position() - InputInterface.deltaPosition());
					Vector3 v2 = Game.instance.mainCameraGUI.ScreenToWorldPoint (InputInterface.position());
					Vector3 v3 = v1 - v2;	

					sheet.transform.Translate (-v3);
					sheetRect = GetScreenRect (sheet.GetComponent<RectTransform> ());

				}
				prev_x = (int)InputInterface.position().x;
				prev_y = (int)InputInterface.position().y;

			}
			else 
			{
				sliderSizeCloseRequest = false;
				beginLine = true; 
				prev_x = -1; 
			}
			return;
		}
			
		previousDistance = -1;
		gameObject_zoomIn.SetActive (false);
		gameObject_zoomOut.SetActive (false);
		if (InputInterface.Clic ()) 
		{
			if (sliderDialog.activeInHierarchy || sliderSizeCloseRequest)
			{
				Rect r = GetScreenRect (sliderDialog.GetComponent<RectTransform> ());
				if (!r.Contains (InputInterface.position ())) {
					sliderDialog.SetActive (false);
					sliderSizeCloseRequest = true;
				}
				return;
			}

			// Presses while a confirmation dialog is open do not paint.
			if (gameObject_dialogClear.activeInHierarchy || gameObject_dialogCompute.activeInHierarchy || gameObject_dialogSave.activeInHierarchy)
				return;

			bool found = false;
			// The toolbar check runs only at the start of a press, so a stroke begun on the sheet
			// keeps painting across toolbar areas.
			if (prev_x == -1) 
			{
				foreach (Rect rect in gameObjects_excludeRect) 
				{
					if (rect.Contains (InputInterface.position ())) 
					{
						found = true;
						break; 
					}
				}
			}
			if (!found) 
			{
				// The snapshot is taken on the press-down frame, before this stroke changes any
				// pixel.
				if (InputInterface.ClicDown ()) 
				{
					currentUndo = new UndoDesc ();
					currentUndo.buffer = texture2D.GetPixels32 ();
				}

				Vector3 v = InputInterface.position (); 

				rectTransform_brush.position = v;
				rectTransform_brush.localScale = new Vector3(size/10.0f, size/10.0f, 1);
				Vector2 pos;
				// Maps screen to texture through sheetRect: with sheetRect (100,50,400,400) and a
				// 512 texture, screen (300,250) becomes pixel (256,256).
				pos.x = (v.x - sheetRect.x) / sheetRect.width * texture2D.width;
				pos.y = (v.y - sheetRect.y) / sheetRect.height * texture2D.height;

				int x = (int)pos.x;
				int y = (int)pos.y;  

				// A segment needs two points, so the first frame of a stroke only records its
				// position.
				if (prev_x != -1) 
				{
					DrawLine (x, y, prev_x, prev_y, beginLine);
					needChange = true;
					beginLine = false; 
				}

				prev_x = x;
				prev_y = y;
			} 
			else 
			{
				// Parks the brush cursor off screen while not drawing.
				rectTransform_brush.position = new Vector3 (-100, 0, 0);
				beginLine = true;
				prev_x = -1;
			}
		} 
		else 
		{
			sliderSizeCloseRequest = false;
			rectTransform_brush.position = new Vector3 (-100, 0, 0);
			beginLine = true; 
			prev_x = -1; 
		}
	}

	/// <summary>
	/// Stamps a rectangle of half-width size and half-height size*5/3 around the point, either
	/// filled or as its border, clipped to the texture. For example, size 6 fills a 12 by 20 pixel
	/// block.
	/// </summary>
	void DrawPointInLine(int x0, int y0, Color color, bool fill)
	{
		int radius_x = size; 
		int radius_y = (size * 5)/3; 

		if (fill) 
		{
			for (int x = Mathf.Max(0, x0 - radius_x); x < Mathf.Min(texture2D.width, x0 + radius_x); x ++)
			{
				for (int y = Mathf.Max(0, y0 - radius_y); y < Mathf.Min(texture2D.height, y0 + radius_y); y ++)
				{
					texture2D.SetPixel (x, y, color);
				}
			}
		}
		else
		{
			// Border mode writes the four edges; the right and top edges sit one pixel beyond the
			// filled area.
			for (int x = Mathf.Max(0, x0 - radius_x); x < Mathf.Min(texture2D.width, x0 + radius_x); x ++)
			{
				if ((y0 - radius_y >= 0) && (y0 - radius_y < texture2D.height))
					texture2D.SetPixel (x, y0 - radius_y, color);
				if ((y0 + radius_y >= 0) && (y0 + radius_y < texture2D.height))
					texture2D.SetPixel (x, y0 + radius_y, color);
			}
			for (int y = Mathf.Max(0, y0 - radius_y); y < Mathf.Min(texture2D.height, y0 + radius_y + 1); y ++)
			{
				if ((x0 - radius_x >= 0) && (x0 - radius_x < texture2D.width))
					texture2D.SetPixel (x0 - radius_x, y, color);
				if ((x0 + radius_x >= 0) && (x0 + radius_x < texture2D.width))
					texture2D.SetPixel (x0 + radius_x, y, color);
			}
		}
	}	

	/// <summary>
	/// Bresenham stepping with doubled deltas: the major axis advances one pixel per step, and the
	/// minor axis advances when the error term is nonnegative. The end point (x1,y1) is the
	/// previous frame's position, already stamped as the previous segment's start.
	/// </summary>
	void DrawLine(int x0, int y0, int x1, int y1, bool fill)
	{
		int dy = y1 - y0;
		int dx = x1 - x0;
		int stepx, stepy;

		if (dy < 0)
		{ 
			dy = -dy;
			stepy = -1; 
		}
		else
			stepy = 1;

		if (dx < 0)
		{
			dx = -dx; 
			stepx = -1;
		}
		else 
			stepx = 1;

		// Doubling keeps the half-step start exact in integers: dx 10 and dy 4 become 20 and 8, so
		// fraction starts at 8 - 10 = -2.
		dy <<= 1;
		dx <<= 1;

		float fraction = 0;

		DrawPointInLine (x0, y0, color, fill);
		if (dx > dy) 
		{
			fraction = dy - (dx >> 1);
			// Stops while one pixel remains, so a move of zero or one pixel draws only the start
			// point.
			while (Mathf.Abs (x0 - x1) > 1)
			{
				if (fraction >= 0) 
				{
					y0 += stepy;
					fraction -= dx;
				}
				x0 += stepx;
				fraction += dy;
				DrawPointInLine (x0, y0, color, false);
			}
		} 
		else 
		{
			fraction = dx - (dy >> 1);
			while (Mathf.Abs (y0 - y1) > 1)
			{
				if (fraction >= 0) 
				{
					x0 += stepx;
					fraction -= dy;
				}
				y0 += stepy;
				fraction += dx;
				DrawPointInLine (x0, y0, color, false);
			}
		}
	}

	/// <summary>
	/// Apply is what makes SetPixel writes visible; batching it here uploads once per physics step.
	/// </summary>
	public void FixedUpdate() 
	{
		if (needChange) 
		{
			texture2D.Apply ();
			needChange = false; 
		}
	}

	public override void Exit()
	{
		// Init creates a new texture on every entry, and it is released here.
		Destroy (texture2D);
	}

	public void OnClickSave() 
	{
		AudioInterface.instance.PlayAudio (AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		gameObject_dialogSave.SetActive (true); 
	}

	public void Close()
	{
		AudioInterface.instance.PlayAudio (AUDIO_TYPE.AUDIO_06_MENU_FORWARD);

		// Leaving a new page removes it from the level; only a computed drawing becomes a page.
		if (newPageCreated) 
		{
			scenario.level.RemovePage (scenario.page);
			scenario.page = null;
			// A new page goes back to source selection; an existing page returns to its level
			// setup.
			Process.SetState (typeof(StateBuildSelectSource), scenario);
		} 
		else 
			Process.SetState (typeof(StateBuildSetup), scenario.level);
	}

	public void OnCompute()
	{
	}

	public void OnClickColorBlack()
	{
		if (debug) 
			Debug.Log ("Set Color to Color.black"); 
		SetColor (BRUSH_TYPE.BLACK);
	}

	public void OnClickColorBlue()
	{
		if (debug) 
			Debug.Log ("Set Color to Color.blue"); 
		SetColor (BRUSH_TYPE.BLUE);
	}

	public void OnClickColorRed()
	{
		if (debug) 
			Debug.Log ("Set Color to Color.red"); 
		SetColor (BRUSH_TYPE.RED);
	}

	public void OnClickColorGreen()
	{
		if (debug) 
			Debug.Log ("Set Color to Color.green"); 
		SetColor (BRUSH_TYPE.GREEN);
	}

	public void OnClickColorWhite()
	{
		if (debug) 
			Debug.Log ("Set Color to Color.whiteest " + whitestColor.ToString()); 
		SetColor (BRUSH_TYPE.WHITE);
	}

	public void OnClickMove()
	{
		if (debug) 
			Debug.Log ("Set Move "); 
		SetColor (BRUSH_TYPE.MOVE);
	}

	public void OnClickSize()
	{
		if (debug) 
			Debug.Log ("Set Color to Color.green"); 
		sliderDialog.SetActive (true); 
		Game.Punch (sliderDialog);
	}

	void Save()
	{
		byte[] bytes = texture2D.EncodeToPNG ();
		System.IO.File.WriteAllBytes (filename, bytes);
	}

	public void OnClickCompute()
	{
		AudioInterface.instance.PlayAudio (AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);
		gameObject_dialogCompute.SetActive (true); 
		Game.Punch (gameObject_dialogCompute);
	}

	public void OnClickComputeYES()
	{
		AudioInterface.instance.PlayAudio (AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);
		gameObject_dialogCompute.SetActive (false); 
		// Saving first lets the compute state read the current drawing from filename.
		Save ();
		scenario.filename = filename; 
		Process.SetState (typeof(StateBuildCompute), scenario);
	}

	public void OnClickComputeNO()
	{
		AudioInterface.instance.PlayAudio (AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);
		gameObject_dialogCompute.SetActive (false); 
	}

	public void OnClickClear()
	{
		AudioInterface.instance.PlayAudio (AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);
		gameObject_dialogClear.SetActive (true); 
		Game.Punch (gameObject_dialogClear);
	}

	public void OnClickClearYES()
	{
		AudioInterface.instance.PlayAudio (AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);
		gameObject_dialogClear.SetActive (false); 
		// Clearing pushes no undo step, so a later Undo restores the snapshot from before the last
		// stroke.
		buffer  = new Color32 [width*height];
		for (int i = 0; i < width * height; i++) 
			buffer  [i] =new Color32(255,255,255,255);
		texture2D.SetPixels32 (buffer);
		texture2D.Apply ();
	}

	public void OnClickClearNO()
	{
		AudioInterface.instance.PlayAudio (AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);
		gameObject_dialogClear.SetActive (false); 
	}

	public void OnClickSaveYES()
	{
		Save ();
		Close ();
	}

	public void OnClickSaveNO()
	{
		Close ();
	}

	public void OnClickZoomIn()
	{
		// Each click zooms by 10%, clamped to 8x.
		sheet.transform.localScale *= 1.1f;
		if (sheet.transform.localScale.x > 8.0f)
			sheet.transform.localScale = Vector3.one * 8.0f;
		sheetRect = GetScreenRect (sheet.GetComponent<RectTransform> ());
	}

	public void OnClickZoomOut()
	{
		sheet.transform.localScale *= 0.9f;
		if (sheet.transform.localScale.x < 1.0f)
		{
			sheet.transform.localScale = Vector3.one;
			sheet.transform.localPosition = Vector3.zero;
		}
		sheetRect = GetScreenRect (sheet.GetComponent<RectTransform> ());
	}

	public void OnClickUndo()
	{
		// Dropping the in-progress snapshot means it is never committed when the press ends.
		if (currentUndo != null) 
		{
			currentUndo = null;
		}

		if (undoList.Count > 0) 
		{
			UndoDesc desc = undoList [undoList.Count - 1];
			// Restores the pixels from before the latest committed stroke; FixedUpdate uploads
			// them.
			texture2D.SetPixels32 (desc.buffer);
			needChange = true;
			undoList.RemoveAt (undoList.Count - 1);
		}
	}

	/// <summary>
	/// Keeps the pixels with the highest value minus saturation in a sorted list, holding at least
	/// 10 of them or 0.005% of all pixels. A 1024x1024 image keeps 52. Their HSV values are turned
	/// back into PW_Color and averaged through its X, Y and Z properties.
	/// </summary>
	PW_Color GetWhitestPoint_MeanV( Color32[] buffer, int width, int height )
	{
		float per = 0.00005f; //0.005% des pixels les plus bright
		int max = Mathf.Max(10, (int)((width * height) * per)); 
		List<Vector3> list = new List<Vector3>();

		PW_Color col = new PW_Color(buffer[0]);
		Vector3 min = new Vector3(col.h, col.s, col.v);
		CompareColorZ comparer = new CompareColorZ();

		list.Add(min);

		for( int x = 0; x < width; x ++)
		{
			for( int y = 0; y < height; y ++)
			{
				col = new PW_Color(buffer[x + y * width]);
				Vector3 pos = new Vector3(col.h, col.s, col.v);
				min = list[0];

				// A pixel joins when it beats the weakest entry (list[0]) or while the list is not
				// full yet.
				if(pos.z - pos.y > min.z - min.y || list.Count < max)
				{
					list.Add(pos);

					list.Sort(comparer);

					// Dropping the weakest entry keeps the list at max entries.
					if(list.Count == max + 1)
					{
						list.RemoveAt(0);
					}
				}
			}
		}

		Vector3 totalpos = new Vector3(0,0,0);
		for( int i = 0; i < list.Count; i++)
		{
			PW_Color c = new PW_Color();
			c.h = list[i].x;
			c.s = list[i].y;
			c.v = list[i].z;
			totalpos += new Vector3(c.X, c.Y, c.Z);
		}

		totalpos /= (float)list.Count;

		col.X = totalpos.x;
		col.Y = totalpos.y;
		col.Z = totalpos.z;

		return new PW_Color(col);
	}

	public void OnSliderChangeStrokeSize(int value)
	{
		// Reads the slider itself rather than the argument.
		size = (int)sizeSlider.value;
		textSlider.text = sizeSlider.value.ToString();
	}

	void SetColor(BRUSH_TYPE newColorType)
	{
		colorType = newColorType;
		switch (colorType) 
		{
		// The selection marker moves onto the chosen button; MOVE leaves the last paint colour
		// unchanged.
		case BRUSH_TYPE.RED: color = Color.red; selection.position = buttonRed.position; break;
		case BRUSH_TYPE.BLUE: color = Color.blue; selection.position = buttonBlue.position; break;
		case BRUSH_TYPE.GREEN: color = Color.green; selection.position = buttonGreen.position;  break;
		case BRUSH_TYPE.BLACK: color = Color.black; selection.position = buttonBlack.position;  break;
		case BRUSH_TYPE.WHITE: color = whitestColor; selection.position = buttonWhite.position;  break;
		case BRUSH_TYPE.MOVE: selection.position = buttonMove.position;  break;
		}
	}

	public class CompareColorZ : IComparer<Vector3>
	{
		public int Compare(Vector3 x, Vector3 y)
		{
			// Scores are scaled by 1000 and truncated, so scores 0.5 and 0.4995 give (int)0.5 = 0
			// and compare equal.
			return (int)((x.z - x.y)*1000 - (y.z - y.y)*1000);
		}
	}
}
