/*
 * Turns a page picture into coloured shape meshes through a step machine that a caller drives by
 * calling Compute again and again. Each call does one step, or one slice of a long step, and
 * returns a progress fraction. The picture is read from disk into a grid of per-pixel colour
 * records. It is white-balanced over the whole image and then in a 3 by 3 grid of zones, and its
 * saturation and brightness are stretched. A flood fill then claims non-white pixels into shapes,
 * which are hulled, smoothed and triangulated one per call, filtered, made into game objects under
 * the page and scaled in depth over about a second. The parsing flag and the parseX cursor are
 * shared by the column scan and the three per-shape loops, so those steps must run one after
 * another and never interleave.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using UnityEngine;

// Extracts the coloured shapes of a page picture and turns them into meshes
public class PW_LevelProcessing
{
		/// <summary>
		/// Steps in the order Compute moves through them. WAITING, PARSE_COLOR_DONE,
		/// WAITING_ANALYSE, FLATTEN_MESHES and SAVE have no case in Compute, so at those steps a
		/// call does nothing until someone sets step from outside (Start sets READY; a caller must
		/// set COMPUTE_MESHES after parsing).
		/// </summary>
		public enum STEP
		{
				WAITING = 0,
				READY = 1,
				LOAD_IMAGE = 2,
				CONVERT_IMAGE = 3,
				STORE_BACKGROUNG_TEXTURE,
				EXTEND_BRIGHTNESS,
				COLOR_CORRECTION,
				INIT_STRUCTURE,
				PARSE_COLOR,
				PARSE_COLOR_DONE,
				WAITING_ANALYSE,
				COMPUTE_MESHES,
				SMOOTH_MESHES,
				TRIANGULATE_MESHES,
				GENERATE_MESHES,
				FLATTEN_MESHES,
				GROW_MESHES,
				SAVE,

				DONE,
				ERROR,

				NB_STATES
		}

		/// <summary>
		/// READY tells the next incremental step to reset its cursor before starting; COMPUTE means
		/// a step is partly done and resumes at parseX.
		/// </summary>
		public enum PARSING
		{
				READY = 0,
				COMPUTE
		}
		private PARSING parsing = PARSING.READY;
		/// <summary>
		/// Cursor shared by ParseLevel, where it is a column x, and by ComputeMeshes, SmoothMeshes
		/// and TriangulateMeshes, where it is an index into newShapes.
		/// </summary>
		private int parseX = -1;
		/// <summary>
		/// Number of columns ParseLevel scans per Compute call, set to width / 100 + 1; for
		/// example, a 1000 px wide image gives 11 columns per call.
		/// </summary>
		private int stepParseX = 1;
		/// <summary>
		/// Shapes found by the current parse; they are merged into shapes only after triangulation
		/// and CleanShapes.
		/// </summary>
		private List<PW_Shape> newShapes = new List<PW_Shape> ();
		/// <summary>
		/// The constructor gives this same list object to levelData.shapes, so the page data sees
		/// every shape added here.
		/// </summary>
		private List<PW_Shape> shapes = new List<PW_Shape> ();
		private bool testMode = false;

		public string error;
		/// <summary>
		/// One shared marker placed on every white pixel, so both the column scan and the flood
		/// fill treat white pixels as already claimed.
		/// </summary>
		private PW_Shape whiteShape = new PW_Shape (PW_Shape.SHAPE_TYPE.INVALID);
		STEP _step;
		public PW_PageData levelData;

		PW_Level level;
		string filenamePicture;
		/// <summary>
		/// Per-pixel record of the working image; shape stays null until the pixel is claimed by a
		/// shape or by whiteShape.
		/// </summary>
		public class Pixel
		{
				public PW_Color color;
				public PW_Shape shape;
				public int detected;

				public Pixel (PW_Color _color)
				{
						detected = -1000;
						color = _color;
						shape = null;
				}
		}

		/// <summary>
		/// Indexed [x, y] and built by ConvertImage, while texture buffers use the flat index x + y
		/// * width.
		/// </summary>
		public Pixel[,] background;
		public int width, height;
		int sizePixels;

		public float progress;
		public bool debug;

		private PW_Page page;
		/// <summary>
		/// Width in pixels of the border that ParseLevel, Remplissage and WhitestColor never visit.
		/// </summary>
		const int margin = 5;

		Texture2D BackgroundTextureTmp;



		/// <summary>
		/// On a null level or an empty url it sets ERROR and returns before any other field is set.
		/// Otherwise it binds to the given page, or to a new one from the level, links the page
		/// data, moves the camera and leaves step at WAITING, so Start must be called before
		/// Compute does any work.
		/// </summary>
		public PW_LevelProcessing (PW_Level _level, PW_Page _page, string image_url)
		{
				if (_level == null) {
						Debug.LogError ("NULL level");
						step = STEP.ERROR;
						return;
				}
				if (image_url == null || image_url == string.Empty) {
						Debug.LogError ("No background url!");
						step = STEP.ERROR;
						return;
				}
				level = _level;
				filenamePicture = image_url;

				if (_page == null) {
						page = level.NewPage ();
				} else
						page = _page;
				
				levelData = new PW_PageData (page);
            
				levelData.shapes = shapes;
		        
				page.pageData = levelData;
				page.backgroundUrl = image_url;

				CameraZoom.instance.SetPosition (new Vector3 (page.position.x, page.position.y, -120f));
				page.InstantiateEcran (new Vector3 (page.position.x, page.position.y, -2f));

				int pos = filenamePicture.LastIndexOf ('.');
				if (pos == -1)
						pos = filenamePicture.Length;

				background = null;
				step = STEP.WAITING;
				if (debug)
						Debug.Log ("filenamePicture = " + filenamePicture);

				
		}
    

		public STEP step {
				get {
						return _step;
				}
				set {
						// Setting the value the property already holds returns early and changes
						// nothing.
						if (_step == value) {
								// pas de changement
								return;
						}
						_step = value;
				}
		}

		public void Start ()
		{
				if (debug)
						Debug.Log ("Start");
				// Resetting parsing makes the first ParseLevel call set up its column cursor and a
				// fresh newShapes list.
				step = STEP.READY;
				parsing = PARSING.READY; //pour l'analyse des formes 
		}
		/// <summary>
		/// Runs at most one step per call and returns the current progress. The steps that work
		/// over many calls (parse, hull, smooth, triangulate, grow) keep step unchanged until their
		/// method returns true.
		/// </summary>
		public float Compute ()
		{
				switch (step) {
				case STEP.READY:
						step = STEP.LOAD_IMAGE;
						progress = 0.01f;
						break;
				case STEP.LOAD_IMAGE:
						if (LoadImage ()) {
								step = STEP.CONVERT_IMAGE;
						} else {
								step = STEP.ERROR;
						}
						break;
				case STEP.CONVERT_IMAGE:
						ConvertImage ();
						step = STEP.STORE_BACKGROUNG_TEXTURE;
						break;
				case STEP.STORE_BACKGROUNG_TEXTURE:
						StoreBackgourndTexture ();
						step = STEP.EXTEND_BRIGHTNESS;
						break;

				case STEP.EXTEND_BRIGHTNESS:
						// Balances the whole image toward white first, then each of the nine zones
						// against its own whitest point.
						ExtendBalanceBlancZone(new Rect(0,0,width,height));
						BalanceBlancOctree ();
						step = STEP.COLOR_CORRECTION;
						break;
				case STEP.COLOR_CORRECTION:
						// Saturation is stretched over the whole image before brightness, and both
						// use the image's own minimum and maximum.
						ExtendBrightnessS ();
						ExtendBrightnessV(new Rect(0,0,width,height));
						step = STEP.INIT_STRUCTURE;
						break;

				case STEP.INIT_STRUCTURE:
						InitLevel ();//nettoie tout avant de commencer
						step = STEP.PARSE_COLOR;
						break;
				case STEP.PARSE_COLOR:
						if (ParseLevel (1.0f)) //effectue l'anlyse des Couleurs 
						{
								step = STEP.PARSE_COLOR_DONE;
						}	
						break;				
				case STEP.COMPUTE_MESHES:
						if (ComputeMeshes ()) //construit les géométries Faire des concavesHull sur les polygons pour metre sur le GPU 

						{
								step = STEP.SMOOTH_MESHES;
						}
						break;
				case STEP.SMOOTH_MESHES:
						if (SmoothMeshes ()) 

						{
								step = STEP.TRIANGULATE_MESHES;
						}
						break;
				case STEP.TRIANGULATE_MESHES:
						if (TriangulateMeshes ())  //faut trianguler le concaveHull 

						{
								// New shapes join shapes only here; if none survived, the run ends
								// in ERROR instead of generating nothing.
								if (newShapes.Count > 0) {//mise à jour de shapes avec les nouveax shapes 
										shapes.AddRange (newShapes);
										step = STEP.GENERATE_MESHES;
								} else {//sinon pas de shapes probleme 
										step = STEP.ERROR;
								}
						}
						break;
				case STEP.GENERATE_MESHES:
						GenerateMeshes ();
						step = STEP.GROW_MESHES;
						// Start time for GrowMeshes, which scales depth by the seconds elapsed
						// since this moment.
						growTime = Time.time;
						break;
				case STEP.GROW_MESHES:
						if (GrowMeshes ()) {
								step = STEP.DONE;
						}
						break;

				}

				return progress;
		}

		/// <summary>
		/// Any exception from reading the file is swallowed and reported as a failed load through
		/// the null bytes. The 4x4 texture is only a placeholder that LoadImage resizes to the
		/// decoded picture, and width and height are taken from the result.
		/// </summary>
		private bool LoadImage ()
		{
				if (filenamePicture == null || filenamePicture.Length == 0) {
						Debug.LogError ("invalid filename");
						return false;
				}

				byte[] bytes = null;
				try {
						bytes = File.ReadAllBytes (filenamePicture);
				} catch (Exception) {
				}
		        
				if (bytes == null) {
						error = "Failed to load " + filenamePicture;
						Debug.LogError (error);
						return false;
				}
		        
				levelData.textureBackground = new Texture2D (4, 4);
				if (!levelData.textureBackground.LoadImage (bytes)) {
						error = "Failed to decode " + filenamePicture;
						Debug.LogError (error);
						return false;
				}
		
				width = levelData.textureBackground.width;
				height = levelData.textureBackground.height;
		        
				sizePixels = width * height;
				return true;
		}


		// Store pixels in XYZ colorspace
		private void ConvertImage ()
		{

				// Unity's GetPixels32 returns rows from the bottom up, so buffer[i + j * width] is
				// pixel (i, j) with j counted from the bottom row.
				background = new Pixel[width, height]; //extraction background du niveau ( le bitmap avec la luminosité et toues les actions qui vont avec )
				Color32[] buffer = levelData.textureBackground.GetPixels32 ();
		        
				for (int i = 0; i < width; i++) {
					for (int j = 0; j < height; j++) {
						background [i, j] = new Pixel (new PW_Color (buffer [i + j * width]));
					}
				}

				// textureTemp starts as a copy of the original pixels; ApplyBackground later
				// overwrites it with the corrected colours.
				levelData.textureTemp = new Texture2D (width, height);
				levelData.textureTemp.SetPixels32 (buffer);
		}


		private void StoreBackgourndTexture(){
			// Points every shape still in the list at the background texture, then pushes the
			// current pixel colours into textureTemp and the page backscreen.
			for (int j = 0; j < shapes.Count; j++) {
				PW_Shape shape = shapes [j];
				shape.backgroundTexture = levelData.textureBackground; //on met la BitMAP dans le bitmap
			}
			ApplyBackground (); //"print" le BackgourndTexture dans l'image le buffer évoqué dans la fonction
		}

	
		/// <summary>
		/// Shifts every pixel by half of the whitest point's deviation from its own grey mean. For
		/// example, a white of (0.9, 0.8, 0.7) has a mean of 0.8, so r drops by 0.05, g stays and b
		/// rises by 0.05.
		/// </summary>
		private void ExtendCorrectColors ()//correcte couleurs 
		{
				PW_Color color = GetWhitestPoint (new Rect (0, 0, width, height));		
	        
				float avg = (color.r + color.g + color.b) / 3.0f;
				color.r = .5f * (color.r - avg);
				color.g = .5f * (color.g - avg); // n'éclairsi pas uniformemnet 
				color.b = .5f * (color.b - avg);


				for (int x = 0; x < width; x++) {
					for (int y = 0; y < height; y++) {
						background [x, y].color.r -= color.r;
						background [x, y].color.g -= color.g;
						background [x, y].color.b -= color.b;
					}
				}
		}

		/// <summary>
		/// Splits the image into 3 by 3 zones of width/3 by height/3. Integer division can leave up
		/// to two right columns and top rows outside every zone; for example, width 100 gives w =
		/// 33, so column 99 is left out.
		/// </summary>
		private void BalanceBlancOctree ()
		{
				int nx=3;
				int ny=3;
				int w=width/nx;
				int h=height/ny;
				for (int i=0; i<nx; i++) {
						for (int j=0; j<ny; j++) {
								Rect r = new Rect  (w*i, h* j, w, h);
								ExtendBalanceBlancZone (r);
						}
				}
		}

		private void ExtendCorrectColorsOctree ()
		{
				int nx=3;
				int ny=3;
				int w=width/nx;
				int h=height/ny;
				for (int i=0; i<nx; i++) {
						for (int j=0; j<ny; j++) {
								Rect r=new Rect (w*i, h* j, w, h);
								ExtendCorrectColorsOctreeZone (r);
						}
				}
		}


		/// <summary>
		/// The zone's white is the mean of its brightest, least saturated pixels. For a 1000x1000
		/// zone, 1,000,000 * 0.00005 gives 50 pixels, and at least 10 are always used.
		/// </summary>
		private PW_Color  GetWhitestPoint ( Rect zone)
		{
				return  new PW_Color  (GetWhitestPoint_MeanV (zone,0.00005f));
		}
		private PW_Color  GetWhitestPoint_SumRGB (Rect zone)
		{
				// Returns the colour with the largest r + g + b; ties keep the earliest pixel
				// scanned.
				PW_Color col, white = background [(int)zone.x, (int)zone.y].color;
				float minSum = white.r + white.g + white.b;
				float maxSum = minSum;
				for (int x = (int)zone.x; x < zone.xMax; x++) {
						for (int y = (int)zone.y; y < zone.yMax; y++) {
								col = background [x, y].color;
								float sum = col.r + col.g + col.b;
								if (sum < minSum) {
										minSum = sum;
								}
								if (sum > maxSum) {
										maxSum = sum;
										white = background [x, y].color;
								}
						}
				}
				return  new PW_Color  (white);
		}

		private PW_Color  GetWhitestPoint_BiggestV (Rect zone)
		{
				// Picks the pixel with the largest v - s, that is, bright and unsaturated; the
				// zone's first pixel wins ties.
				PW_Color col = background [(int)zone.x, (int)zone.y].color;
				float maxV = col.v - col.s; 

				PW_Color white = background [(int)zone.x, (int)zone.y].color;
				for (int x = (int)zone.x; x < zone.xMax; x++) {
						for (int y = (int)zone.y; y < zone.yMax; y++) {
								col = background [x, y].color;
								float gap = col.v - col.s;
								if (gap > maxV) {
										maxV = gap;
										white = background [x, y].color;
								}
						}
				}
				return  new PW_Color  (white);
		}


		private PW_Color  GetWhitestPoint_SumXYZ (Rect zone)
		{
				// Picks the pixel whose X, Y, Z vector has the largest squared length.
				PW_Color col, white = background [(int)zone.x, (int)zone.y].color;
				float minSum = white.X * white.X + white.Y * white.Y + white.Z * white.Z;
				float maxSum = minSum;
				for (int x = (int)zone.x; x < zone.xMax; x++) {
						for (int y = (int)zone.y; y < zone.yMax; y++) {
								col = background [x, y].color;
								float sum = col.X * col.X + col.Y * col.Y + col.Z * col.Z;
								if (sum < minSum) {
										minSum = sum;
								}
								if (sum > maxSum) {
										maxSum = sum;
										white = background [x, y].color;
								}
						}
				}
				return  new PW_Color  (white);
		}
		private PW_Color  GetWhitestPoint_MeanXYZ (Rect zone, float percent)
		{
				// Keeps a list sorted in ascending order by squared XYZ length, holding at most
				// maxpoints entries. A pixel enters the list when it beats the smallest kept entry
				// or when the list is not full yet; the smallest entry is dropped when the list
				// grows one past the limit.
				int maxpoints = (int)(zone.width*zone.height*percent);
		
				List<Vector3>  points = new List<Vector3> ();
				// The zone's first pixel is added to the list here and is visited again by the
				// loop, so it can be counted twice.
				PW_Color white = background [(int)zone.x, (int)zone.y].color, col = white;

				Vector3 min = new Vector3 (white.X, white.Y, white.Z); 
				CompareColor comparer = new CompareColor ();
		
				points.Add (min);
				for (int i=(int)zone.x; i<zone.xMax; i++) {
						for (int j=(int)zone.y; j<zone.yMax; j++) {
							
								col = background [i, j].color;
								Vector3 vis = new Vector3 (col.X, col.Y, col.Z);
								min = points [0];
								if ((vis.sqrMagnitude > min.sqrMagnitude) || (points.Count < maxpoints)) {
										points.Add (vis);
										points.Sort (comparer);
										if (points.Count == maxpoints + 1) {
												points.RemoveAt (0);
										}
								}
						}
				}
		
				Vector3 mean = Vector3.zero;
				for (int i=0; i<points.Count; i++) {
						mean += points [i];
				}
				mean /= points.Count;
				
				// The result is a copy of the last pixel visited, with only its X, Y and Z
				// replaced by the mean.
				col = new PW_Color (col);
				col.X = mean.x;
				col.Y = mean.y;
				col.Z = mean.z;
				return  new PW_Color  (col);
		}
	
		/// <summary>
		/// Same keep-the-best scheme as GetWhitestPoint_MeanXYZ, but pixels are ranked by v - s in
		/// HSV and at least 10 are kept. For example, a 300x300 zone gives 90000 * 0.00005 = 4.5,
		/// truncated to 4, so 10 pixels are kept.
		/// </summary>
		private PW_Color  GetWhitestPoint_MeanV (Rect zone, float percent)
		{
				int maxpoints = Mathf.Max (10, (int)(zone.width * zone.height * percent));
		
				List<Vector3>  points = new List<Vector3> ();
				PW_Color white = background [(int)zone.x, (int)zone.y].color, col = white;

				Vector3 min = new Vector3 (white.h, white.s, white.v); 
				CompareColorZ comparer = new CompareColorZ ();
		
				points.Add (min);
				for (int i=(int)zone.x; i<zone.xMax; i++) {
						for (int j=(int)zone.y; j<zone.yMax; j++) {
							
								col = background [i, j].color;
								Vector3 vis = new Vector3 (col.h, col.s, col.v);
								min = points [0];
								// points[0] is the kept entry with the smallest v - s, because
								// CompareColorZ sorts in ascending order.
								if (((vis.z-vis.y) > (min.z-min.y)) || (points.Count < maxpoints)) {
										points.Add (vis);
										points.Sort (comparer);
										if (points.Count == maxpoints + 1) {
												points.RemoveAt (0);
										}
								}
						}
				}
		
				Vector3 mean = Vector3.zero;
				for (int i=0; i<points.Count; i++) {
						// Each kept h, s, v triple is loaded into a fresh PW_Color and read back
						// as X, Y, Z, so the mean is taken in XYZ space.
						PW_Color pc=new PW_Color();
						pc.h=points[i].x;
						pc.s=points[i].y;
						pc.v=points[i].z;
						mean += new Vector3(pc.X,pc.Y,pc.Z);
				}
				mean /= points.Count;
					
				col = new PW_Color (col);
				col.X = mean.x;
				col.Y = mean.y;
				col.Z = mean.z;
				return  new PW_Color  (col);
		}

		private void ExtendCorrectColorsOctreeZone (Rect zone)
		{
				// Divides each pixel's X, Y and Z by the zone's whitest point, so that point maps
				// to (1, 1, 1). A zero component in the whitest point makes 1f / 0 infinite under
				// float rules.
				PW_Color col = GetWhitestPoint (zone);	
	        
				col.X = 1f / col.X;
				col.Y = 1f / col.Y;
				col.Z = 1f / col.Z;
				
				for (int x = (int)zone.x; x < zone.xMax; x++) {
						for (int y = (int)zone.y; y < zone.yMax; y++) {
								background [x, y].color.X *= col.X;
								background [x, y].color.Y *= col.Y;
								background [x, y].color.Z *= col.Z;
						}
				}				
		}
    
		private void ExtendBalanceBlancZone (Rect zone)
		{
				// Both matrices are identity, so conner reduces to a diagonal scaling of each XYZ
				// component by target / source. For example, a source X of 0.8 and a target X of
				// 0.95 give a factor of 1.1875.
				Matrix3x3 bradfordMatrix = new Matrix3x3 (1, 0, 0, 0, 1, 0, 0, 0, 1);  
				Matrix3x3 bradfordInverseMatrix = new Matrix3x3 (1, 0, 0, 0, 1, 0, 0, 0, 1); 
		
				PW_Color initWhite = GetWhitestPoint (zone);
				PW_Color targetWhite = PW_Color.white;
		
				Vector3 SourceWhite = new Vector3 (initWhite.X, initWhite.Y, initWhite.Z);
				Vector3 DesinationWhite = new Vector3 (targetWhite.X, targetWhite.Y, targetWhite.Z);
		
				Vector3 final = bradfordMatrix.MultiplyVector (DesinationWhite);
				Vector3 saida = bradfordMatrix.MultiplyVector (SourceWhite);
				Matrix3x3 matriz = new Matrix3x3 (final.x / saida.x, 0, 0, 0, final.y / saida.y, 0, 0, 0, final.z / saida.z);
				Matrix3x3 conner = bradfordInverseMatrix * matriz * bradfordMatrix;
	 
				for (int x = (int)zone.x; x < zone.xMax; x++) {
						for (int y = (int)zone.y; y < zone.yMax; y++) {
								// The corrected values are written into the colour object read
								// from the grid.
								PW_Color col = background [x, y].color;
								Vector3 cl = new Vector3 (col.X, col.Y, col.Z);
								cl = conner.MultiplyVector (cl);
								col.X = cl.x;
								col.Y = cl.y;
								col.Z = cl.z;
						}
				}           
		}

	
		public void SaveBackgroundTexture (string filename)
		{
				// Overwrites textureBackground with the current corrected colours, then writes it
				// as a PNG to Game.instance.path with filename appended directly, with no
				// separator added.
				Color[] buffer = new Color[sizePixels];
				for (int x = 0; x < width; x++) {
					for (int y = 0; y < height; y++) {
						buffer [x + y * width] = background [x, y].color.GetColor ();
					}
				}
				levelData.textureBackground.SetPixels (buffer);
				levelData.textureBackground.Apply ();
		        
				byte[] bytes = levelData.textureBackground.EncodeToPNG ();
				File.WriteAllBytes (Game.instance.path + filename, bytes);				
		}

		
		/// <summary>
		/// Linearly stretches v inside the zone and returns early when every pixel has the same v.
		/// </summary>
		private void ExtendBrightnessV (Rect zone)
		{
				float vmin = background [(int)zone.x, (int)zone.y].color.v;
				float vmax = vmin;

				for (int x = (int)zone.x; x < zone.xMax; x++) {
						for (int y = (int)zone.y; y < zone.yMax; y++) {
								float v = background [x, y].color.v;
								vmin = Mathf.Min (vmin, v);
								vmax = Mathf.Max (vmax, v);
						}
				}
					
				if (vmin == vmax) {
						Debug.Log ("MAX   min_v=" + vmin);
						return;
				}
				// A dark image keeps 1 as its top and a light one keeps 0 as its bottom. For
				// example, vmin 0.6 and vmax 0.9 become 0 and 0.9, so 0.9 maps to 1 and 0.6 maps
				// to about 0.67.
				if (vmax <0.5f) {
						vmax = 1;
				}
				if (vmin >0.5f) {
						vmin = 0;
				}
						
				for (int x = (int)zone.x; x < zone.xMax; x++) {
						for (int y = (int)zone.y; y < zone.yMax; y++) {
								background [x, y].color.v = (background [x, y].color.v - vmin) / (vmax - vmin);
						}
				}						
		}
		
		private void ExtendBrightnessS ()
		{
				// Same stretch as ExtendBrightnessV, applied to s over the whole image, but with
				// no early return when all values are equal.
				float smin = background [0, 0].color.s;
				float smax = smin;

				for (int x = 0; x < width; x++) {
						for (int y = 0; y < height; y++) {
								float s = background [x, y].color.s;
								smin = Mathf.Min (smin, s);
								smax = Mathf.Max (smax, s);
						}
				}
				if (smax <0.5f) {
						smax = 1;
				}
				if (smin >0.5f) {
						smin = 0;
				}
						
				for (int x = 0; x < width; x++) {
					for (int y = 0; y < height; y++) {
							background [x, y].color.s = (background [x, y].color.s - smin) / (smax - smin);
					}
				}
		}

		
		private void ExtendBrightnessWindow ()
		{
				// Works in 10x10 blocks starting 5 px in. Pixels close in colour to the whitest
				// colour near each block are marked red in a scratch buffer and then set to white.
				// Unmarked entries keep the default Color, so only marked pixels compare equal to
				// red.
				Color[] buffer = new Color[sizePixels];
				for (int i = 5; i < width-5; i += 10) {
						for (int j = 5; j < height-5; j += 10) {
								progress = (float)i / (float)width;
								PW_Color white = WhitestColor (i + 5, j + 5);
								for (int x = i; x < i + 10 && x < width-5; x++) {
										for (int y = j; y < j + 10 && y < height-5; y++) {
												if (white.IsClose (background [x, y].color)) {
														buffer [x + y * width] = Color.red;
												}
										}
								}
						}
				}
				
				for (int x = 0; x < width; x++) {
					for (int y = 0; y < height; y++) {
						if (buffer [x + y * width] == Color.red) {
								background[x, y].color.SetWhite ();																										
						}
					}
				}
		}

		private void ExtendBrightness4 ()
		{
				// Sets to white every pixel inside the 5 px border whose v is above 0.65 and whose
				// s is below 0.4.
				for (int x = 5; x < width-5; x++) {
						for (int y = 5; y < height-5; y++) {
								progress = (float)x / (float)width;
								if (background[x, y].color.v > 0.65f && background[x, y].color.s<0.4f)  {
										background [x, y].color.SetWhite ();
								}							
						}
				}
		}

		private void ApplyBackground ()
		{
				// With no working texture, Debug.Break pauses the editor and nothing is drawn.
				if (levelData.textureTemp == null) {
						Debug.Break ();
						return;
				}
				Color[] buffer = new Color[sizePixels];
				for (int x = 0; x < width; x++) {
					for (int y = 0; y < height; y++) {
							buffer [x + y * width] = background [x, y].color.GetColor ();							
					}
				}
				
				levelData.textureTemp.SetPixels (buffer);
				levelData.textureTemp.Apply ();

				if (page != null) {
						// A page with a _UNI backscreen gets no texture; any other type shows the
						// corrected image.
						if (page.backscreenType == PW_Page.BACKSCREEN_TYPE._UNI) { 
								page.SetBackscreen (null);
						} else {
								page.SetBackscreen (levelData.textureTemp);
						}
				}				
		}

		// N'est pas une bonne indéxation du blanc comme on pourrait penser, il faut prendre blanach le plus pure le plus intense dans le quartier 
		private PW_Color WhitestColor (int x, int y)
		{
				// Samples every fifth pixel within 60 px, clipped to the margin. It keeps the
				// brightest pixel with s below 0.15 that is brighter than the start pixel, and
				// returns the start pixel's own colour when no pixel qualifies.
				float vis = background [x, y].color.v;
				int xmax = x;
				int ymax = y;
				const int tolerance = 60;

				for (int i = Mathf.Max(margin, x - tolerance); i < x + tolerance && i < width-margin; i += 5) {
						for (int j = Mathf.Max(margin, y - tolerance); j < y + tolerance && j < height-margin; j += 5) {
								float v = background [i, j].color.v;
								float s = background [i, j].color.s;
								if ((vis < v) && s < 0.15f) {
										vis = v;
										xmax = i;
										ymax = j;
								}
						}
				}
				return background [xmax, ymax].color;
		}

		private void CheckSquare (int x, int y, int offsetX, int offsetY, Color[] buffer)
		{
				// Marks the flat buffer red where the pixel is close in colour to its neighbour at
				// the given offset, and green where it is not.
				if (x < 0 || x >= width || y < 0 || y >= height) {
						return;
				}
				if (background [x, y].color.IsClose (background [x + offsetX, y + offsetY].color)) {
						buffer [x + y * width] = Color.red;// pas trouvé 
				} else {
						buffer [x + y * width] = Color.green;// trouvé
				}
		}	

		//3 clean
		private void InitLevel ()
		{
				// clean shapes
				for(int i=0;i<shapes.Count;i++){
						// Destroys each earlier shape's game object before the list is emptied;
						// the shape marks on background pixels are not reset here.
						PW_Shape shape=shapes[i];
						UnityEngine.Object.Destroy(shape.gameObject);
				}
				shapes.Clear ();
		}



		//4 Algo final pour la détection des formes
		private bool ParseLevel (float precision)// la 1A étape précision on peut la modifier 
		{
				// On its first call it starts at the margin and opens a new newShapes list. Each
				// call scans at most stepParseX columns from left to right, and it returns true
				// only once parseX reaches width - margin.
				if (parsing == PARSING.READY) {
						parseX = margin;// pas besoin de detecter en dehors 
						parsing = PARSING.COMPUTE;
						newShapes = new List<PW_Shape> (); //toutes les shapes 
						stepParseX = width / 100 + 1;
				
				}
				int maxX = parseX + stepParseX; //au lieu de parcourir chaque ligne on peut la parcourir plus vite en décimant 
		
				while (parseX < width - margin && parseX < maxX) {
						// The scan fills progress from 0 to 0.5. For example, width 1000 and
						// parseX 500 give 500 / 990 * 0.5, about 0.25.
						progress = (float)parseX / (float)(width - 2 * margin) * 0.5f; //car a chaque fois on augmente 
						for (int y = margin; y < height - margin; y++) {//parcours les pixels 
								Point2D position = new Point2D (parseX, y);//coordonnées du pixel actuel
								Pixel bg = background [parseX, y];
								if (bg.shape == null) { //s'il n'y a pas de mesh appliqué au fond  sur lesquels on applique les mesh 

										PW_Shape.SHAPE_TYPE type = bg.color.GetShapeColor ();//juste une color 
										// A pixel counts as coloured only when its shape type's
										// enum value is below WHITE.
										if (type < PW_Shape.SHAPE_TYPE.WHITE) { //s'il n'est pas blanc 
												// A seed pixel that lies inside an earlier shape's
												// outline is filled into that shape with no new
												// vertices, so it does not start a separate shape.
												PW_Shape newShape = CheckInclusion (position, newShapes); //verif que le pixel du buffer est pas déjà dans un concave Hull 
	
												if (newShape != null) {
														Debug.Log ("One Shape in another !");	
														Remplissage (position, newShape, precision, false);
												} else { // s'il n'est pbas dedjà dans un mesh
														newShape = CreateShape (type, position); //créé la shape sur la postion donnée avec la colorType associé 
					
														//la suite accroit le shape parent
														Remplissage (position, newShape, precision, true); //on expand le mesh 
														// Shapes with 4 points or fewer are dropped, but
														// their pixels stay claimed, so later seeds cannot
														// reuse them.
														if (newShape .nbPoints > 4) {
																newShapes.Add (newShape); //pour mettre dans new shapes dont on extrait le concaveHull final 
														}
												}
										} else {// white shape 
												bg.shape = whiteShape; // on initialise le pixel 
										}
								}
						
						}
						// In test mode, textureTemp is refreshed after each column.
						if (testMode) {
								levelData.textureTemp.Apply ();
						}
						parseX++;
				}

				if (parseX < width - margin)
						return false;
				parsing = PARSING.READY;
				return true;
		
		}



		private bool ComputeMeshes ()
		{
				// Hulls one shape per call and moves progress from 0.5 to 0.75; an empty list
				// finishes at once.
				if (parsing == PARSING.READY) {
						parseX = 0;
						parsing = PARSING.COMPUTE;
				}
				if (newShapes.Count == 0) {
						parsing = PARSING.READY;
						return true;
				}
				
				PW_Shape shape = newShapes [parseX];
				shape.ConcaveHullWindowed (this); //concave Hull donc pour  a chaque fois faire rentrer les foms sur le gpu 
				progress = 0.5f + (float)(parseX) / (float)(newShapes.Count) * 0.25f;
				parseX++; //on prend un à un
				if (parseX < newShapes.Count) { //tant qu'i lreste des formes à entrer ds le gpu
						return false;
				}
				parsing = PARSING.READY;
				return true;
		}
		
		private bool SmoothMeshes ()
		{
				// Smooths one shape per call and moves progress from 0.75 to 0.8.
				if (parsing == PARSING.READY) {
						parseX = 0;
						parsing = PARSING.COMPUTE;
				}
				if (newShapes.Count == 0) {
						parsing = PARSING.READY;
						return true;
				}
		
				PW_Shape shape = newShapes [parseX]; //toutes les shapes 
				shape.Smooth ();
				progress = 0.75f + (float)(parseX) / (float)(newShapes.Count) * 0.05f;
				parseX++;
				if (parseX < newShapes.Count) {
						return false;
				}
				if(debug)
					Debug.Log ("Add " + newShapes.Count + " new shapes");
				parsing = PARSING.READY;
				return true;
		}


		private bool TriangulateMeshes ()
		{
				// Triangulates one shape per call and moves progress from 0.8 to 1.0, then filters
				// the whole list once the last shape is done.
				if (parsing == PARSING.READY) {
						parseX = 0;
						parsing = PARSING.COMPUTE;
				}
				if (newShapes.Count == 0) {
						parsing = PARSING.READY;
						return true;
				}			
		
				PW_Shape shape = newShapes [parseX];
				shape.Triangulate ();// on cut le concave object
				progress = 0.8f + (float)(parseX) / (float)(newShapes.Count) * 0.2f;
				parseX++;
				if (parseX < newShapes.Count) {
						return false;
				}
				newShapes = CleanShapes (newShapes);
				if(debug)
					Debug.Log ("Add " + newShapes.Count + " new shapes");
				parsing = PARSING.READY;
				return true;
		}
		
		
		//CHECK OVERLAP
		private PW_Shape CheckInclusion (Point2D position, List<PW_Shape> newShapes)
		{
				// Returns the first non-null shape whose Contains accepts the position, or null
				// when none does.
				for (int i = 0; i < newShapes.Count; i++) {
						PW_Shape shape = newShapes [i];
						if (shape == null)
								continue;
						if (shape.Contains (position)) {
								return shape;
						}
				}
				return null;
		}
		
		//FILL
		private int Remplissage (Vector2 position, PW_Shape shape, float precision, bool addVertex)
		{
				// Breadth-first flood fill from the seed. Each dequeued pixel checks offsets -3 to
				// +2 on both axes, clipped to the margin, and unclaimed pixels matching shape.type
				// at the given precision are claimed and queued. It returns the number of pixels
				// claimed, seed included. The local debug hides the class field and is false here.
				bool debug = false;
				Queue<Vector2> queue = new Queue<Vector2> ();
				queue.Enqueue (position);
				background [(int)position.x, (int)position.y].shape = shape;
				shape.AddPoint (new Point2D (position));
				PW_Color col = new PW_Color (background [(int)position.x, (int)position.y].color);
				PW_Color col1 = new PW_Color (col);
				Color col2 = shape.GetColor ();
				int values = 1;
		
				do {
						Vector2 ele = queue.Dequeue ();//on retourne le premier élément de la file, en le supprimant. 
						for (int i = Mathf.Max(margin,(int)ele.x -3); i < Mathf.Min(width-margin,(int)ele.x +3); i++) {
								for (int j = Mathf.Max(margin,(int)ele.y -3); j < Mathf.Min(height-margin,(int)ele.y +3); j++) {
										if (i == (int)ele.x && j == (int)ele.y) { //parcourt les pixels autour de position 
												continue;
										}
					// 2 condition pour que un pixel soit tl que on puisse etendre notre forme 
										Pixel backgroundPixel = background [i, j];
										if ((backgroundPixel.shape == null) && backgroundPixel.color.IsColor (shape.type, precision)) {
												values++;
												backgroundPixel.shape = shape;
									
												if (debug) {
														levelData.textureTemp.SetPixel (i, j, col2);
												}
												if (addVertex) {
														shape.AddPoint (new Point2D ((float)i, (float)j)); //ajoute le point à la  liste des points 
														// While the shape has fewer than 50 points, colours
														// are summed. Each time the queue length is a
														// multiple of 10, the average is reclassified and
														// the shape may switch type, which changes what
														// later pixels are tested against.
														if (shape.nbPoints < 50) {
																col.r += backgroundPixel.color.r;
																col.g += backgroundPixel.color.g;
																col.b += backgroundPixel.color.b;
															
																if ((queue.Count % 10) == 0) {
																		col1.r = col.r / shape.nbPoints;
																		col1.g = col.g / shape.nbPoints;
																		col1.b = col.b / shape.nbPoints; // edition des valeurs rgb du shape

																		PW_Shape.SHAPE_TYPE type = col1.GetShapeColor (); //choper le shapetype
																		// An INVALID classification never replaces the
																		// shape's current type.
																		if (type != shape.type && type != PW_Shape.SHAPE_TYPE.INVALID) {
																				shape.type = type; //bOn a classifié la forme
																				col2 = shape.GetColor ();//pour récupérer la color de la shape
																		}
																}
															
														}
												}
												queue.Enqueue (new Vector2 (i, j)); // on met tout ça dans la queue
										}
								}
						}
				} while (queue.Count > 0);
				if (debug) {
						levelData.textureTemp.Apply ();
				}
				return values;
		}

		
		// CREATE MESH
		private PW_Shape CreateShape (PW_Shape.SHAPE_TYPE color, Vector2 position)//juste création de la shape 
		{
				return new PW_Shape (position, color, levelData.textureBackground);
		}
				
		/// <summary>
		/// Removes in place every shape with 11 or fewer surface points; i-- keeps the index on the
		/// element that slides into the freed slot. It returns the same list it was given.
		/// </summary>
		private List<PW_Shape> CleanShapes (List<PW_Shape> newShapes)
		{           
				for (int i = 0; i < newShapes.Count; i++) {//on nettoie les shapes 
						PW_Shape shape = newShapes [i];
						if (shape.surfacePt.Count > 11) {
							continue;
						}
						// si il n'ya pas tt ça ds notre concaveshape alors on delete
						newShapes.RemoveAt (i--); 
						
				}          
				return newShapes;
		}
		
		private void GenerateMeshes ()
		{
				// Builds an edge-collider mesh for each non-null shape, puts it under the page
				// object and shifts it by the page position; the mask object follows the same move
				// when it exists.
				for (int i = 0; i < shapes.Count; i++) {//on termine en appliquant une texture à nos formes 
						PW_Shape shape = shapes [i];
						if (shape == null) {
								continue;
						}
						COLLISION_TYPE collider = COLLISION_TYPE.COL_2D_EDGE;
						shape.GenerateMesh (true, collider, false);
						if (shape.gameObject != null && page != null && page.gameObject != null) {
								shape.gameObject.transform.SetParent (page.gameObject.transform);// on transforme les shapes en game Objetcs
								shape.gameObject.transform.Translate (new Vector3 (page.position.x, page.position.y, 0));//on les adapt en fonction de la position de la page 

								if (shape.maskGameObject != null) {
										shape.maskGameObject.transform.parent = page.gameObject.transform;
										shape.maskGameObject.transform.Translate (new Vector3 (page.position.x, page.position.y, 0));
								}
						}
				}
		}	 
		

		
		/// <summary>
		/// Time.time when GENERATE_MESHES ran.
		/// </summary>
		float growTime;
		
		private bool GrowMeshes ()
		{
				// Sets each shape's z scale to the seconds elapsed, capped at 1; for example, 0.25
				// s after generation gives z = 0.25. It returns true once a full second has
				// passed, or at once when there are no shapes.
				bool stop = (shapes.Count == 0);
				float lag = (Time.time - growTime);
				if (lag >= 1.0f) {
						lag = 1f;
						stop = true;
				}
				for(int i = 0; i < shapes.Count; i++){ //sur toutes les shapes créées 
						PW_Shape shape = shapes[i];
						GameObject go = shape.gameObject;
						//NON généralisé 
						if (go != null) { //on agrendie les meshes 
								go.transform.localScale = new Vector3(go.transform.localScale.x, go.transform.localScale.y, lag);
						}
				}
				return stop;
		}

		public override string ToString ()//juste pour afficher en debug 
		{
				string str;
				// Counts shapes per type in an array indexed by type value, sized INVALID + 1;
				// only five of the counts are printed.
				int[] values=new int[(int)PW_Shape.SHAPE_TYPE.INVALID + 1];
				int i;
				PW_Shape shape;
				for(i=0;i<shapes.Count ;i++){
						shape = shapes [i];
						if (shape != null) {						
								values [(int)shape.type]++;
						}
				}
				
		    str= "FilenamePicture=" + filenamePicture + "\n";
		    str += "Nb Shapes " + (shapes.Count) + "\n";
		    
		    str += " " + PW_Shape.SHAPE_TYPE.BLACK + "=" + values [(int)PW_Shape.SHAPE_TYPE.BLACK] + "\n";
		    str += " " + PW_Shape.SHAPE_TYPE.BLUE + "=" + values [(int)PW_Shape.SHAPE_TYPE.BLUE] + "\n";
		    str += " " + PW_Shape.SHAPE_TYPE.GREEN + "=" + values [(int)PW_Shape.SHAPE_TYPE.GREEN] + "\n";
		    str += " " + PW_Shape.SHAPE_TYPE.RED + "=" + values [(int)PW_Shape.SHAPE_TYPE.RED] + "\n";
		    str += " " + PW_Shape.SHAPE_TYPE.INVALID + "=" + values [(int)PW_Shape.SHAPE_TYPE.INVALID] + "\n";
		    
		    return str;
		}
		

		
		public void DecomposeColors ()
		{
				// Color buffer
				Color[] buffer = new Color[sizePixels];
				
				// Writes six greyscale views (h, inverted s, v, H, S, L) into textureBackground
				// one after another. Each write replaces the one before, so after the call the
				// texture shows L.
				for( int i=0; i<width; i++){
					for(int j=0; j<height; j++){
						float h = background [i, j].color.h;
						buffer [i + j * width] = new Color(h,h,h);
					}
				}

				levelData.textureBackground.SetPixels (buffer);
				levelData.textureBackground.Apply ();
				
				for (int i = 0; i < width; i++) {
					for (int j = 0; j < height; j++) {
							float s =1.0f -  background [i, j].color.s;
							buffer [i + j * width] = new Color(s,s,s);
					}
				}
				
				levelData.textureBackground.SetPixels (buffer);
				levelData.textureBackground.Apply ();
				
				for (int i = 0; i < width; i++) {
					for (int j = 0; j < height; j++) {
							float v = background [i, j].color.v;
							buffer [i + j * width] = new Color(v,v,v);
					}
				}
				
				levelData.textureBackground.SetPixels (buffer);
				levelData.textureBackground.Apply ();

				for (int i = 0; i < width; i++) {
					for (int j = 0; j < height; j++) {
							float h = background [i, j].color.H;
							buffer [i + j * width] = new Color(h,h,h);
					}
				}
				
				levelData.textureBackground.SetPixels (buffer);
				levelData.textureBackground.Apply ();
				
				for (int i = 0; i < width; i++) {
					for (int j = 0; j < height; j++) {
							float s = background [i, j].color.S;
							buffer [i + j * width] = new Color(s,s,s);
					}
				}
				
				levelData.textureBackground.SetPixels (buffer);
				levelData.textureBackground.Apply ();
				
				for (int i = 0; i < width; i++) {
					for (int j = 0; j < height; j++) {
							float l = background [i, j].color.L;
							buffer [i + j * width] = new Color(l,l,l);
					}
				}
				
				levelData.textureBackground.SetPixels (buffer);
				levelData.textureBackground.Apply ();
				
				
		}

		
		public void RestartParse ()
		{
				
				// Only moves step back. ParseLevel restarts from the margin only if parsing is
				// READY, and any shape marks already on pixels still block them.
				step = STEP.PARSE_COLOR;
		}
		
		public void RemoveAllShapes ()
		{
				// Clears every pixel's shape mark; the shapes are cleared and the list emptied on
				// the first pass, so later passes only reset the marks.
				for (int i = 0; i < width; i++) {
						for (int j = 0; j < height; j++) {
								background [i, j].shape = null;
								for (int k = 0; k < shapes.Count; k++) {
										shapes [k].Clear ();					
								}
								shapes.Clear ();
						}
				}
		}

		/// <summary>
		/// Sorts in ascending order of squared length. The difference is scaled by 1000 and
		/// truncated to int, so vectors whose squared lengths differ by less than 0.001 compare
		/// equal.
		/// </summary>
		public class CompareColor : System.Collections.Generic.IComparer<Vector3>
		{
				// Methods
				public CompareColor ()
				{
				}
				
				public int Compare (Vector3 x, Vector3 y)
				{
						return (int)(x.sqrMagnitude * 1000f - y.sqrMagnitude * 1000f);
				}
		}

		/// <summary>
		/// Sorts in ascending order of z - y, which is v - s for the HSV triples in
		/// GetWhitestPoint_MeanV, with the same truncation to int after scaling by 1000.
		/// </summary>
		public class CompareColorZ : System.Collections.Generic.IComparer<Vector3>
		{
				// Methods
				public CompareColorZ ()
				{
				}
				
				public int Compare (Vector3 x, Vector3 y)
				{
						return (int)((x.z-x.y) * 1000f - (y.z-y.y) * 1000f);
				}
		}

}
