/*
 * Lets the user mark a four-cornered region of a picture with eight draggable handles, optionally
 * give the picture quarter turns, and then warp that region into a square PNG before moving on.
 * Init loads the scenario's file into texture2D and sizes the image box. Update sends a single
 * touch either to one handle or to the whole frame, and calls LockEdges and UpdateCorner to keep
 * the shape valid and redraw its edges. Rotate starts a turn that Rotating, run each Update,
 * finishes by rewriting the pixels. OnClickCrop converts the corners into texture coordinates,
 * resamples, saves and hands the scenario to the next state.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class StateBuildCropper : StateProcess {

	/// <summary>
	/// Not assigned in this class, so it keeps its default false and the guarded log lines stay
	/// silent.
	/// </summary>
	bool debug;

	public RawImage rawImage_sheet;
	/// <summary>
	/// Even indices are the corners in the order top left, top right, bottom right, bottom left.
	/// Each odd index sits midway between its two neighbours. Update reads a handle's index from
	/// its name.
	/// </summary>
	public RectTransform[] dots = new RectTransform[8];
	Texture2D texture2D;
	Camera mainCamera;

	Scenario scenario;

	/// <summary>
	/// 0 when idle, otherwise the turn direction set by Rotate: -1 for right and 1 for left.
	/// rotatingTime holds Time.time at the start of the turn.
	/// </summary>
	int rotating = 0;
	float rotatingTime = -1;
	// Set once the picture has had a quarter turn, which lives only in texture2D.
	bool turned;

	/// <summary>
	/// Handle held by the current touch; null when no handle is held or when the whole frame is
	/// being dragged.
	/// </summary>
	RectTransform currentDot = null;	
	bool moveAll = false;
	
	/// <summary>
	/// Line k runs from corner 2k to corner 2k+2, wrapping round, so four lines close the frame.
	/// </summary>
	public RectTransform [] lines;
	
	public Material mat;

	Vector3 mousePos;
	
	public RectTransform buttonRight;
	public RectTransform buttonLeft;
	public RectTransform buttonOK;
	public RectTransform buttonBack;

	/// <summary>
	/// Screen rectangles of the buttons, cached in Init so that a touch starting on a button does
	/// not grab a handle.
	/// </summary>
	Rect rectButtonRight;
	Rect rectButtonLeft;
	Rect rectButtonOK;
	Rect rectButtonBack;

	/// <summary>
	/// While true, the corners form an axis-aligned rectangle: dragging one corner also moves the
	/// two corners that share its x and its y.
	/// </summary>
	bool squareMode = true;
	public GameObject imageSquare = null;
	public GameObject imageNSquare = null;

	public override void Init () {

		// The scenario arrives as the state's extra argument; without it there is no file to crop
		// and nothing to pass on.
		scenario = extra as Scenario;

		if(scenario == null) {
			Debug.LogError("No extra scenario");
			Process.SetState (typeof (StateMainMenu));
			return;	
		}
		
		// LoadImage replaces this placeholder's size and pixels; with an empty filename the 4x4
		// texture is shown as it is.
		texture2D = new Texture2D (4,4);
		
		if(!string.IsNullOrEmpty (scenario.filename)) {
			if (debug) Debug.Log ("Receiving "+scenario.filename);
			var bytes = System.IO.File.ReadAllBytes (scenario.filename);
			if(bytes == null) {
				Debug.LogError ("Cannot load file: "+scenario.filename);
				Process.SetState (previousState);
				return;
			}	
			texture2D.LoadImage (bytes);
		}
		
		rawImage_sheet.texture = texture2D;
		currentDot = null;
		moveAll = false;
		turned = false;
		
		mainCamera = Game.instance.mainCameraGUI;

		rawImage_sheet.transform.localRotation = Quaternion.identity;

		// Both box sizes share height 768. OnClickCrop divides by this size and Rotating lerps
		// between the same two sizes, so these values must stay in step.
		if(texture2D.height>texture2D.width)
			rawImage_sheet.rectTransform.sizeDelta = new Vector2 (576, 768);
		else
			rawImage_sheet.rectTransform.sizeDelta = new Vector2 (1024, 768);

		UpdateCorner ();

		GameFlowService.instance.HideStats ();

		rectButtonRight = StateDraw.GetScreenRect (buttonRight);
		rectButtonLeft = StateDraw.GetScreenRect (buttonLeft);
		rectButtonOK = StateDraw.GetScreenRect (buttonOK);
		rectButtonBack = StateDraw.GetScreenRect (buttonBack);

		if(debug) Debug.Log ("Init Done");
	}

	public void Update() {

		if(Input.GetKeyDown(KeyCode.Escape)) {
			Close();	
		}

		// Advances any quarter turn started by Rotate; it returns at once when no turn is running.
		Rotating ();

		imageSquare.SetActive (squareMode);
		imageNSquare.SetActive (!squareMode);

		// Only a single touch edits the frame; any other count ends the drag in the else branch
		// below.
		if(InputInterface.touchCount() == 1) {
			
			if(debug) Debug.Log ("Touching "+InputInterface.position ());
			mousePos = InputInterface.position ();
			
			var delta = InputInterface.deltaPosition ();

			// Screen positions are converted to world positions so the handles follow the finger
			// at any camera scale; delta2 is previous minus current, hence the negated Translate.
			if (moveAll) {
				var sposA = (Vector2)(mousePos - delta);
				var sposB = (Vector2)(mousePos);

				var delta2 = (Vector2)(mainCamera.ScreenToWorldPoint ((Vector3)sposA) - mainCamera.ScreenToWorldPoint ((Vector3)sposB));
				foreach(var dot in dots) {
					dot.transform.Translate (-(Vector3)delta2);
				}

				UpdateCorner ();
			} else if (currentDot == null) {

				// A new touch first checks the four buttons, so a click on one does not also move
				// the frame.
				var mousePosP = (Vector2)(mousePos);
				if(rectButtonRight.Contains (mousePosP) ||
						rectButtonLeft.Contains (mousePosP) ||
						rectButtonBack.Contains (mousePosP) ||
						rectButtonOK.Contains (mousePosP)) {
					return;
				}

				var minDist = float.MaxValue;

				
				// The nearest handle in screen pixels wins. If even that one is more than a tenth
				// of the screen width away, e.g. over 128 px on a 1280 px screen, the touch drags
				// the whole frame instead.
				foreach(var dot in dots) {
					var dist = Vector2.Distance (mousePosP, mainCamera.WorldToScreenPoint (dot.position));
					if(dist<minDist) {
						minDist = dist;
						currentDot = dot;
					}	
				}
				
				
				if(minDist > Screen.width/10f) {
					moveAll = true;
					currentDot = null;
				} else {
					moveAll = false;
				}
			} else {
				// A held handle that has not moved this frame changes nothing.
				if (delta.magnitude > 0) {

					// The text after the first four characters of the name must parse as an
					// integer, or int.Parse throws.
					var idStr = currentDot.name.Substring (4);
					var id = int.Parse (idStr);

					var corner = id%2 == 0;

					if(corner) {

						var sposA = (Vector2)(mousePos - delta);
						var sposB = (Vector2)(mousePos);

						var delta2 = (Vector2)(mainCamera.ScreenToWorldPoint ((Vector3)sposA) - mainCamera.ScreenToWorldPoint ((Vector3)sposB));

						currentDot.transform.Translate (-(Vector3)delta2);
						// Clamping happens before the square-mode alignment, so the neighbours
						// copy the already clamped position.
						LockEdges (id);

						if(squareMode) {
							// For corner 2, dot 4 takes its x and dot 0 its y; for corner 0, dot 6
							// takes x and dot 2 takes y. This keeps edges 0–6 and 2–4 vertical and
							// edges 0–2 and 6–4 horizontal.
							var dir = id != 2 && id != 6 ? -1 : 1;

							// neighbour sharing the x coordinate
							var moveToDot = dots [(id + dots.Length + 2 * dir) % dots.Length];
							moveToDot.position = 
								new Vector3 (currentDot.position.x, moveToDot.position.y);

							// neighbour sharing the y coordinate
							moveToDot = dots [(id + dots.Length - 2 * dir) % dots.Length];
							moveToDot.position =
								new Vector3 (moveToDot.position.x, currentDot.position.y);
						}

						UpdateCorner ();
					} else {
						var sposA = (Vector2)(mousePos - delta);
						var sposB = (Vector2)(mousePos);
						
						var delta2 = (Vector2)(mainCamera.ScreenToWorldPoint ((Vector3)sposA) - mainCamera.ScreenToWorldPoint ((Vector3)sposB));
						
						// base is the line ( start - end)
						var pcur = (Vector2)currentDot.position;
						var pp = (Vector2)dots[(id+4)%dots.Length].position;

						// curr runs from the opposite midpoint to the held one. t = ((curr −
						// delta2)·curr)/|curr|² is 1 plus the finger's travel along curr divided
						// by its length; with |curr| = 400 and a 40-unit drag straight outward, t
						// = 1.1.
						var curr = (pcur-pp);
						var p = Vector2.Dot (curr-delta2, curr);
						
						var t = p/curr.sqrMagnitude;

						// The two corners beside the held midpoint are scaled by t away from the
						// corners of the opposite edge, so only the held edge moves, along the
						// frame's sides. For midpoint 1, dot 0 moves along the line from 6 to 0
						// and dot 2 along the line from 4 to 2.
						var bl = (dots [(id+dots.Length-1) % dots.Length].position - dots [(id+dots.Length-3) % dots.Length].position);
						dots [(id+dots.Length-1) % dots.Length].position = bl * t + dots [(id+dots.Length-3) % dots.Length].position;

						var bt = (dots [(id+1) % dots.Length].position - dots [(id+3) % dots.Length].position);
						dots [(id+1) % dots.Length].position = bt * t + dots [(id+3) % dots.Length].position;

						// Both moved corners are clamped again. The held midpoint itself is not
						// moved here; UpdateCorner recentres it.
						LockEdges ((id+1) % dots.Length);
						LockEdges ((id-1) % dots.Length);

						UpdateCorner ();
					}
				}
			}
			
		} else {
			// Lifting the finger or adding another ends any drag, and UpdateCorner runs once on
			// release to turn the released handle white again.
			moveAll = false;

			if(currentDot != null) {
				currentDot = null;
				UpdateCorner ();
			}
		}	

	}

	/// <summary>
	/// Clamps corner nb in local space so it stays at least 128 units from the corners on the far
	/// side in each axis. The top-left x may not exceed the smaller x of the two right corners
	/// minus 128, so right corners at 400 and 380 cap it at 252. Odd values of nb change nothing.
	/// </summary>
	void LockEdges(int nb) {
		var margin = 128;

		switch(nb) {
		case 0:
			if(dots [0].localPosition.x >
				Mathf.Min (dots [2].localPosition.x , dots [4].localPosition.x) - margin)
				dots [0].localPosition = new Vector3 (Mathf.Min (dots [2].localPosition.x , dots [4].localPosition.x) - margin, dots [0].localPosition.y, 0);

			if(dots [0].localPosition.y <
				Mathf.Max (dots [4].localPosition.y , dots [6].localPosition.y) + margin)
				dots [0].localPosition = new Vector3 (dots [0].localPosition.x, Mathf.Max (dots [4].localPosition.y, dots [6].localPosition.y) + margin , 0);
			break;

		case 2:
			if(dots [2].localPosition.x <
			   Mathf.Max (dots [0].localPosition.x, dots [6].localPosition.x) + margin)
				dots [2].localPosition = new Vector3 (Mathf.Max (dots [0].localPosition.x, dots [6].localPosition.x) + margin, dots [2].localPosition.y, 0);
			
			if(dots [2].localPosition.y <
			   Mathf.Max (dots [4].localPosition.y , dots [6].localPosition.y) + margin)
				dots [2].localPosition = new Vector3 (dots [2].localPosition.x, Mathf.Max (dots [4].localPosition.y, dots [6].localPosition.y) + margin , 0);
			break;

		case 4:
			if(dots [4].localPosition.x <
				Mathf.Max (dots [0].localPosition.x , dots [6].localPosition.x) + margin)
				dots [4].localPosition = new Vector3 (Mathf.Max (dots [0].localPosition.x , dots [6].localPosition.x) + margin, dots [4].localPosition.y, 0);
			
			if(dots [4].localPosition.y >
			   Mathf.Min (dots [0].localPosition.y , dots [2].localPosition.y) - margin)
				dots [4].localPosition = new Vector3 (dots [4].localPosition.x, Mathf.Min (dots [0].localPosition.y, dots [2].localPosition.y) - margin , 0);
			break;

		case 6:
			if(dots [6].localPosition.x >
				Mathf.Min (dots [2].localPosition.x , dots [4].localPosition.x) - margin)
				dots [6].localPosition = new Vector3 (Mathf.Min (dots [2].localPosition.x , dots [4].localPosition.x) - margin, dots [6].localPosition.y, 0);

			if(dots [6].localPosition.y >
				Mathf.Min (dots [0].localPosition.y , dots [2].localPosition.y ) - margin)
				dots [6].localPosition = new Vector3 (dots [6].localPosition.x , Mathf.Min (dots [0].localPosition.y, dots [2].localPosition.y) - margin , 0);
			break;
		}

	}
	
	void UpdateCorner() {
		
		var margin = 128;

		// The image box in the handles' anchored coordinates; OnClickCrop builds it the same way
		// to turn handles into texture coordinates.
		var sourceRect = new Rect (rawImage_sheet.rectTransform.offsetMin , rawImage_sheet.rectTransform.sizeDelta);

		// Only with exactly eight handles: the first pass keeps each corner inside the box, the
		// second keeps it at least margin from the box's far sides. With a box 1024 wide, the
		// top-left x ends up between xMin and xMax − 128. The midpoints are then set to the
		// average of their corners.
		if(dots.Length == 8) {
			// Top Left
			dots[0].anchoredPosition3D = 
				new Vector2 (
					Mathf.Max (dots [0].anchoredPosition.x, sourceRect.xMin),
					Mathf.Min (dots [0].anchoredPosition.y, sourceRect.yMax));

			// Top Right
			dots[2].anchoredPosition3D = 
				new Vector2 (
					Mathf.Min (dots [2].anchoredPosition.x, sourceRect.xMax),
					Mathf.Min (dots [2].anchoredPosition.y, sourceRect.yMax));

			// Bottom Right
			dots[4].anchoredPosition3D = 
				new Vector2 (
					Mathf.Min (dots [4].anchoredPosition.x, sourceRect.xMax),
					Mathf.Max (dots [4].anchoredPosition.y, sourceRect.yMin));	

			// Bottom left
			dots[6].anchoredPosition3D = 
				new Vector2 (
					Mathf.Max (dots [6].anchoredPosition.x, sourceRect.xMin),
					Mathf.Max (dots [6].anchoredPosition.y, sourceRect.yMin));
			
			
			// Top Left
			dots[0].anchoredPosition3D = 
				new Vector2 (
					Mathf.Min (dots [0].anchoredPosition.x, sourceRect.xMax - margin),
					Mathf.Max (dots [0].anchoredPosition.y, sourceRect.yMin + margin));
				
			// Top Right
			dots[2].anchoredPosition3D = 
				new Vector2 (
					Mathf.Max (dots [2].anchoredPosition.x, sourceRect.xMin + margin),
					Mathf.Max (dots [2].anchoredPosition.y, sourceRect.yMin + margin));
			
			// Bottom Right
			dots[4].anchoredPosition3D = 
				new Vector2 (
					Mathf.Max (dots [4].anchoredPosition.x, sourceRect.xMin + margin),
					Mathf.Min (dots [4].anchoredPosition.y, sourceRect.yMax - margin));	
				
			// Bottom left
			dots[6].anchoredPosition3D = 
				new Vector2 (
					Mathf.Min (dots [6].anchoredPosition.x, sourceRect.xMax - margin),
					Mathf.Min (dots [6].anchoredPosition.y, sourceRect.yMax - margin));
	

			// Top Middle
			dots[1].anchoredPosition3D = 
				(dots[0].anchoredPosition + dots[2].anchoredPosition) / 2;
			// Right Middle
			dots[3].anchoredPosition3D = 
				(dots[2].anchoredPosition + dots[4].anchoredPosition) / 2;
			// Bottom Middle
			dots[5].anchoredPosition3D = 
				(dots[4].anchoredPosition + dots[6].anchoredPosition) / 2;
			// Left Middle
			dots[7].anchoredPosition3D = 
				(dots[6].anchoredPosition + dots[0].anchoredPosition) / 2;

		} 

		// The held handle is tinted green and all the others white.
		foreach(var dot in dots) {
			if(currentDot == dot) {
				dot.gameObject.GetComponent<Image>().color = Game.instance.PW_Green;
			} else {
				dot.gameObject.GetComponent<Image>().color = Color.white;
			}
		}

		if(lines!=null)
		for(var k = 0 ; k < lines.Length ; k++) {
			// Each line starts at corner 2k with its pivot at its left middle, is as long as the
			// gap to the next corner and 6 units thick. It is turned by the angle of (this − next)
			// plus 180 degrees, so it points toward the next corner.
			var diff = (Vector3)(dots [2*k].anchoredPosition - dots [(2*k+2)%dots.Length].anchoredPosition);
			lines [k].sizeDelta = new Vector2 (diff.magnitude, 6);
			lines [k].pivot = new Vector2 (0, 0.5f);
			lines [k].localPosition = dots [2*k].localPosition;
			var angle = Mathf.Atan2(diff.y, diff.x) * Mathf.Rad2Deg;
			lines [k].localRotation = Quaternion.Euler (0,0, angle + 180);
		}

	}

	public override void Exit () {
	}

	/// <summary>
	/// Returns to the previous state with the scenario unchanged; Escape in Update also calls this.
	/// </summary>
	public void Close() {
		
		AudioInterface.instance.PlayAudio (AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		Process.SetState(previousState,scenario);	
		
	}

	/// <summary>
	/// Switching on rebuilds a rectangle from the diagonal corners 2 and 6: dot 4 takes corner 2's
	/// x and corner 6's y, and dot 0 takes corner 6's x and corner 2's y. Switching off leaves the
	/// frame as it is.
	/// </summary>
	public void OnClickSquare() {
		squareMode = !squareMode;

		if (squareMode) {

			var Id = 2;
			var dotD = dots [Id];
			var dir = Id != 2 && Id != 6 ? -1 : 1;

			// neighbour sharing the x coordinate
			var moveToDot = dots [(Id + dots.Length + 2 * dir) % dots.Length];
			moveToDot.position = 
				new Vector3 (dotD.position.x, moveToDot.position.y);

			// neighbour sharing the y coordinate
			moveToDot = dots [(Id + dots.Length - 2 * dir) % dots.Length];
			moveToDot.position =
				new Vector3 (moveToDot.position.x, dotD.position.y);


			Id = 6;
			dotD = dots [Id];
			dir = Id != 2 && Id != 6 ? -1 : 1;

			// neighbour sharing the x coordinate
			moveToDot = dots [(Id + dots.Length + 2 * dir) % dots.Length];
			moveToDot.position = 
				new Vector3 (dotD.position.x, moveToDot.position.y);

			// neighbour sharing the y coordinate
			moveToDot = dots [(Id + dots.Length - 2 * dir) % dots.Length];
			moveToDot.position =
				new Vector3 (moveToDot.position.x, dotD.position.y);

			UpdateCorner ();
		}
	}

	public void OnClickCrop () {
		
		AudioInterface.instance.PlayAudio (AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		
		var sourceRect = new Rect (
			                 rawImage_sheet.rectTransform.offsetMin, 
			                 rawImage_sheet.rectTransform.sizeDelta);
		
		// Each corner becomes a texture coordinate: u = (x − box x) / box width, and v is flipped
		// so that 0 is the top. A box starting at −512 and 1024 wide maps x = 0 to u = 0.5.
		var dotA = (dots [0].anchoredPosition);
		var uva = new Vector2 ((dotA.x - sourceRect.x) / sourceRect.width, 1 - (dots [0].anchoredPosition.y - sourceRect.y) / sourceRect.height);
		
		var dotB = (dots [2].anchoredPosition);
		var uvb = new Vector2 ((dotB.x - sourceRect.x) / sourceRect.width, 1 - (dots [2].anchoredPosition.y - sourceRect.y) / sourceRect.height);
		
		var dotC = (dots [4].anchoredPosition);
		var uvc = new Vector2 ((dotC.x - sourceRect.x) / sourceRect.width, 1 - (dots [4].anchoredPosition.y - sourceRect.y) / sourceRect.height);
		
		var dotD = (dots [6].anchoredPosition);
		var uvd = new Vector2 ((dotD.x - sourceRect.x) / sourceRect.width, 1 - (dots[6].anchoredPosition.y - sourceRect.y) / sourceRect.height);
		
		// diff1 runs down the left edge from top left to bottom left; diff2 runs down the right
		// edge.
		var diff1 = uvd - uva;
		var diff2 = uvc - uvb;
		
		// Warping runs only when the picture was turned, or the left or right edge is not vertical,
		// not on its side of the frame or does not span the full height. Otherwise no file is
		// written, and the filename stays as it was.
		if(turned || uva.x > 0.001f || uvb.x < 0.999f ||
		   Mathf.Abs (diff1.x) > 0.001f  || 
		   Mathf.Abs (diff1.y) < 0.999f ||
		   Mathf.Abs (diff2.x) > 0.001f  || 
		   Mathf.Abs (diff2.y) < 0.999f) {
			var p = texture2D.GetPixels32 ();
			
			var width = 1024;
			var height = 1024;
			
			var pn = new Color32[width * height];
			// For each output pixel, v picks points at the same fraction down the left and right
			// edges, and u interpolates between them, stretching the four-cornered region onto the
			// square. For example, x = 0 and y = 0 sample corner uva and land in the top row.
			for (var x = 0; x < width; x++) {
				for (var y = 0; y < height; y++) {
					
					var u = (float)x / width;
					var v = (float)y / height;
					
					var proj = v * diff1 + uva;
					var proj2 = v * diff2 + uvb;
					var proj3 = (proj2 - proj) * u + proj;
					
					// The source row flips v back because GetPixels32 stores rows bottom first.
					// Samples outside the picture leave the default Color32, which is transparent
					// black.
					var xx = (int)(proj3.x * texture2D.width);
					var yy = (int)((1 - proj3.y) * texture2D.height);
					if (xx >= 0 && yy >= 0 && xx < texture2D.width && yy < texture2D.height) {
						pn [x + (height - y - 1) * width] = p [xx + yy * texture2D.width];
					}
				}
			}
			
			texture2D.Resize (width, height);
			texture2D.SetPixels32 (pn);
			texture2D.Apply ();
			
			width = 512;
			height = 512;
			
			TextureScale.Bilinear (texture2D, width, height);
			
			// Saves under a new name, e.g. "page.png" becomes "page_crop.png"; every ".png" in the
			// path is replaced.
			scenario.filename = scenario.filename.Replace (".png", "_crop.png");
			BinaryWriter bw = new BinaryWriter (new FileStream (scenario.filename, FileMode.Create));
			bw.Write (texture2D.EncodeToPNG ());
			
			bw.Close ();

		}
		
		
		// to upload or not ?
		if (Game.instance.gameData.user.role == USER_ROLE.GUEST ||
		    Game.instance.gameData.user.year == 2000 ||
		    UnityAdsInterface.skipVideoCost == 3) {
			// Uploads whatever file scenario.filename names now: the crop when one was written,
			// otherwise the loaded file.
			Game.instance.StartCoroutine (UploadFile.UploadFileCo (scenario.filename, Game.instance.gameData.user.ID));
		}


		// A backscreen scenario installs the texture on its page, clears its status and returns to
		// StateBuildSetup with the level; any other scenario goes on to StateBuildCompute.
		if (scenario.status == Scenario.STATUS.BACKSCREEN) {
			scenario.page.backscreenUrl = scenario.filename;
			scenario.page.backscreenType = PW_Page.BACKSCREEN_TYPE._CUSTOM;
			scenario.page.backscreenColor = PW_Color.white;
			scenario.page.SetBackscreen (texture2D);
			scenario.status = Scenario.STATUS.NONE;
			Process.SetState (typeof(StateBuildSetup), scenario.level);
		} else {
			Process.SetState (typeof(StateBuildCompute), scenario);
		}

	}

	void OnGUI() {
	}
	
	public void Rotate(bool right) {
		// Ignored while a turn is running. Right stores -1 and left stores 1, matching the sign of
		// the z-axis spin in Rotating.
		if (rotating == 0) {
			rotating = right?-1:1;
			rotatingTime = Time.time;
		}
	}

	public void Rotating() {

		if(rotating == 0)
			return;

		if (texture2D == null)
			return;

		// At 180 degrees per second the picture reaches a quarter turn after about 0.5 s, when the
		// pixel pass below fires.
		rawImage_sheet.transform.Rotate (Vector3.forward, Time.deltaTime * 180 * rotating);

		// The box size is lerped over the same half second with factor 2 × elapsed. A portrait box
		// grows from 576x768 toward 768x1024 and a landscape box shrinks from 1024x768 toward
		// 768x576, so the portrait test gives the same answer every frame of a turn.
		var portrait =  rawImage_sheet.rectTransform.sizeDelta.x < rawImage_sheet.rectTransform.sizeDelta.y;

		if (portrait) {
			rawImage_sheet.rectTransform.sizeDelta = new Vector2 (Mathf.Lerp(576,768,2 * (Time.time - rotatingTime)),
			                                                       Mathf.Lerp(768,1024,2 * (Time.time - rotatingTime)));
		} else {

			rawImage_sheet.rectTransform.sizeDelta = new Vector2 (Mathf.Lerp(1024,768,2 * (Time.time - rotatingTime)),
			                                                       Mathf.Lerp(768,576,2 * (Time.time - rotatingTime)));
		}

		if (Time.time - rotatingTime > .49f) {
			// For rotating > 0, pixel (x, y) moves to (height−1−y, x), a counterclockwise turn;
			// for rotating < 0 it moves to (y, width−1−x). For example, in a 4x3 picture turning
			// left, pixel (0, 0) lands at index 2 of the 3-wide result.
			var p = texture2D.GetPixels32 ();

				
			var width = texture2D.width;
			var height = texture2D.height;

			var pn = new Color32[width * height];
			for (var x = 0; x < width; x++) {
				for (var y = 0; y < height; y++) {
					if (rotating > 0)
						pn [x * height + height - y - 1] = p [x + y * width];
					else
						pn [y + (width - x - 1) * height] = p [x + y * width];
				}
			}

			rawImage_sheet.transform.localRotation = Quaternion.Euler (0, 0, 90 * rotating);

			// The box takes the other orientation's final size and the transform returns to no
			// rotation, since the turn now lives in the pixels.
			if (!portrait)
				rawImage_sheet.rectTransform.sizeDelta = new Vector2 (576, 768);
			else
				rawImage_sheet.rectTransform.sizeDelta = new Vector2 (1024, 768);


			// Resize swaps width and height before SetPixels32 so that the rotated buffer fits.
			texture2D.Resize (height, width);
			texture2D.SetPixels32 (pn);
			texture2D.Apply ();

			rawImage_sheet.transform.localRotation = Quaternion.identity;

			rotating = 0;
			turned = true;
		}
	}

}
