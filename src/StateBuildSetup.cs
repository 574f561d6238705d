/*
 * Runs the level editor screen for one level, which arrives as the state's extra argument. Init
 * fills in a default name and author, builds the meshes and clones the current player as a start
 * marker with its physics removed, then sets up the camera, drawers and lock badges. Each frame,
 * Update reads touches through the STATE machine to drag the marker, drag pages or pan and pinch
 * the camera, and selects shapes by raycast. All of that is skipped while dialogFunction is not
 * NORMAL. FixedUpdate waits for loading, eases the zoom, tints the shapes and slides the drawers.
 * Button handlers either change the level in place or save it and pass it to another state through
 * Process.SetState.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class StateBuildSetup : StateProcess
{
	/// <summary>
	/// Touch modes for Update. Only NORMAL starts raycasts. Each other mode lasts while its
	/// expected touch count holds, then falls back to NORMAL.
	/// </summary>
	public enum STATE {NORMAL = 0, MOVING_PLAYER=1, MOVING_PAGE, MOVING_BACKGROUND, EDIT_SHAPE};
	/// <summary>
	/// Any value other than NORMAL makes Update show overlayClose and return before handling input.
	/// ZOOM_MODE is the only one that keeps the start marker visible.
	/// </summary>
	public enum DIALOG_FUNCTION {NORMAL = 0, REMOVE_PAGE, BACKSCREEN_PAGE, EDIT_PAGE, COLOR_PICKER, COLOR_PICKER_LEVEL, SELECT_MODE, ZOOM_MODE};

	[System.Serializable]
	public class Drawer
	{
		public RectTransform rectTransform;
		/// <summary>
		/// Zero puts the panel at source and one puts it at dest. Update checks this against 0.2 to
		/// tell whether the size and back drawers are mostly closed.
		/// </summary>
		public float value;
		/// <summary>
		/// Captured in Init from the panel's current anchored position: x for drawerMenu, y for the
		/// other two. Exit snaps the panel back to it.
		/// </summary>
		public float source;
		public float dest;
		/// <summary>
		/// The magnitude is the step per FixedUpdate and the sign is the direction. Handlers flip
		/// the sign to toggle a drawer.
		/// </summary>
		public float pas = 0.1f;

		/// <summary>
		/// Keeps the speed and forces a positive sign, so value climbs toward dest.
		/// </summary>
		public void Open()
		{
			pas = Mathf.Abs(pas);
		}

		/// <summary>
		/// Forces a negative sign, so value falls back toward source and clamps at 0.
		/// </summary>
		public void Close()
		{
			pas = -Mathf.Abs(pas);
		}
	}

	private bool debug = false;
	private PW_Level level;
	public Sprite[] spriteIconVoid;
	/// <summary>
	/// Holds the backscreen selector buttons so InitBackScreenScroll can destroy them before it
	/// builds the list again.
	/// </summary>
	private List<GameObject> selectorList = new List<GameObject>();
	
	public GameObject addButton;
	public GameObject testButton;
	public GameObject backgroundButton;

	/// <summary>
	/// A clone of the current player that marks level.startPosition. UpdateStartPosition creates it
	/// and Exit destroys it.
	/// </summary>
	private GameObject startingPoint;
	/// <summary>
	/// The clone's own x scale before zoom. The displayed scale is this value times the zoom, for
	/// example 2 × 0.5 = 1.
	/// </summary>
	private float startingPointScale;
	public GameObject image_Loading;
	public GameObject overlayClose;
	public GameObject messageBoxYesNo;
	public GameObject messageBoxEdit;
	
	public GameObject imageLockVibrate;
	public GameObject imageLockRotate;
	public GameObject imageLockTranslate;
	public GameObject imageLockDraw;
	public GameObject imageLockColor;

	public GameObject imageNewVibrate;
	public GameObject imageNewRotate;
	public GameObject imageNewTranslate;
	public GameObject imageNewDraw;
	public GameObject imageNewColor;

	public Image imageTranslate;
	public Image imageRotate;
	public Image imageVibrate;
	public Image imageStop;
	public RectTransform backscreenScrollContent;
	public GameObject backscreenPrefab;
	public GameObject mBox_SelectMode;
	public Image imageMode_Up;

	public InputField inputFieldTitle;
	public Text inputFieldTitleDuplicated;
	public Text text_dialog;
	public Text text_dialogEdit;
	public Text text_destoyBlue;
	public Text text_escape;
	/// <summary>
	/// The target that FixedUpdate eases level.zoom toward. It is set from the zoom slider.
	/// </summary>
	private float zoomDestination;
	
	/// <summary>
	/// -1 means no page is selected. Raycast hits set it, and each handler that uses it
	/// range-checks it against level.pages.
	/// </summary>
	private int selectedPage = -1;
	/// <summary>
	/// The page whose backscreen the picker and the backscreen buttons change. It is null while the
	/// level colour is being edited.
	/// </summary>
	private PW_Page pageBackscreen;

	public Slider colorPickerSliderR;
	public Slider colorPickerSliderG;
	public Slider colorPickerSliderB;
	public Image colorPickerImage;
	public GameObject colorPickerGameObject;
	public GameObject dialog_choiceShapeAction;
	/// <summary>
	/// Index of the page that contains the start marker, or -1. MOVING_PAGE uses it to carry the
	/// marker along with that page.
	/// </summary>
	private int playerInPage = -1;
	/// <summary>
	/// Time.time when the shape action dialog was last closed. Update ignores shape taps for 0.5 s
	/// after it so the closing tap does not select again.
	/// </summary>
	private float timeCloseAction;

	private STATE state;
	private DIALOG_FUNCTION dialogFunction;
	public Drawer drawerSize;
	public Drawer drawerMenu;
	public Drawer drawerBack;
	private Camera mainCamera;
	public Slider sliderZoom;
	public Text sliderText;
	private PW_Shape selectedShape;
	public Text modeDestroyTxt;
	public Text modeLeaveTxt;

	public override void Init()
	{
		// The level comes from the argument given to SetState. A null extra falls to the check
		// below and returns to the main menu.
		level = (PW_Level)extra;
		timeCloseAction = 0;
		if(level == null)
		{
			Debug.LogError("NULL extra Level");
			Process.SetState(typeof(StateMainMenu));
			return;
		}
		if(debug)
			Debug.Log("Init()");

		text_destoyBlue.text = Local.Get("DESTROY THE BLUE");
		text_escape.text = Local.Get("ESCAPE");
		Process.instance.backgroundCadre.SetActive(true);
		Process.instance.background.SetActive(false);
		Process.instance.backgroundWhite.SetActive(false);
		colorPickerGameObject.SetActive(false);
		messageBoxYesNo.SetActive(false);
		messageBoxEdit.SetActive(false);
		mBox_SelectMode.SetActive(false);
		dialog_choiceShapeAction.SetActive(false);
		// The author is overwritten on every entry with the signed-in user's identity.
		level.author.ID = Game.instance.gameData.user.ID ;
		level.author.name = Game.instance.gameData.user.name;
		level.author.country = Game.instance.gameData.user.country;
		level.author.year = Game.instance.gameData.user.year;

		// Achievement
		if(PlayerPrefs.HasKey("OwnLevel") == false)
		{
			// Writing the key means the achievement unlock is attempted only on the first entry to
			// the editor.
			PlayerPrefs.SetInt("OwnLevel", 0);
			AuthenticateInterface.instance.UnlockAchievment("ACHIEVEMENT_ID_PLACEHOLDER");
		}
		
		// Tries "World <author> #1", "#2" and so on until no local level has that name. If #1 and
		// #2 exist, the level becomes #3, because index++ hands out the old value and then
		// increments.
		if(level.name == null || level.name == string.Empty)
		{
			int index = 1;
			PW_ListLevels listlevels = Data.instance.LoadListLevels(LIST_LEVEL_TYPE.LOCAL, false);	
			string _name = null;
			do
			{
				_name = "World " + level.author.name + " #" + index++;
			} while(listlevels.FindLevelByName(_name) != null);
			level.name = _name;
		}
		
		// A level with no pages cannot be edited, so control goes back to the main menu.
		if(level.pages.Count == 0)
		{
			Debug.LogError("Level not loaded");
			Process.SetState(typeof(StateMainMenu));
			return ;
		}

		
		// A false result means meshes are still loading. FixedUpdate then shows the spinner until
		// level.progress reaches 1.
		if(level.GenerateMeshes(COLLISION_TYPE.COL_3D) == false)
			Debug.Log("Loading in progress");

		mainCamera = Game.instance.mainCamera3D;
		mainCamera.orthographic = true;
		mainCamera.backgroundColor = level.color.GetColor();

		// The slider and zoomDestination both start at the saved zoom, so FixedUpdate does not
		// animate a change on entry.
		sliderZoom.value = level.zoom;
		zoomDestination = level.zoom;
		// Must follow the zoom setup, because the marker's scale is multiplied by level.zoom.
		UpdateStartPosition();

		selectedPage = -1;
		selectedShape = null;
		
		// Center Camera for edition
		CenterCamera(false);
		level.ColliderOnSreen();

		Refresh();
		
		CameraZoom.instance.lockOut = false;
		CameraZoom.instance.SetLevel(level);
		
		// Drawer Menu
		drawerMenu.source = drawerMenu.rectTransform.anchoredPosition.x;
		drawerSize.source = drawerSize.rectTransform.anchoredPosition.y;
		drawerBack.source = drawerBack.rectTransform.anchoredPosition.y;

		// Shows each page's edit handle. OnClickPlay hides these before play.
		foreach(PW_Page page in level.pages)
		{
			if(page.gameObject == null)
				continue;
			Transform removeButton = page.gameObject.transform.FindChild("edit");
			if(removeButton != null)
				removeButton.gameObject.SetActive(true);
		}
		// With no blue shapes the level is forced into leave mode. OnClickNextMode applies the
		// same rule.
		if(level.GetNumberOfShape(PW_Shape.SHAPE_TYPE.BLUE) == 0)
			level.config = new LevelConfig(LEVEL_MODE.MARIO_LEAVE_SHEET);

		// Enables the marker's MoveButton child. A raycast hit on it starts MOVING_PLAYER.
		Transform moveButton =  startingPoint.transform.FindChild("MoveButton");
		moveButton.gameObject.SetActive(true);
		
		image_Loading.SetActive(false);

		inputFieldTitleDuplicated.text = level.name;
		inputFieldTitle.text = level.name;
		state = STATE.NORMAL;
		if(modeDestroyTxt != null)
			modeDestroyTxt.text = Local.Get("DESTROY THE BLUE");
		if(modeLeaveTxt != null)
			modeLeaveTxt.text = Local.Get("ESCAPE");
		GameFlowService.instance.ShowStats(-1);
		RefreshLock();
	}

	/// <summary>
	/// Does the same for each of rotate, translate, vibrate, draw and colour. A locked tool shows
	/// its lock badge. An unlocked tool shows its "new" badge until a PlayerPrefs key named after
	/// the flow exists, and the tool handlers write that key. Within this class only HasKey is
	/// checked, never the stored value.
	/// </summary>
	private void RefreshLock()
	{
		if(GameFlowService.instance.IsUnlocked(FLOW.ROTATE))
		{
			imageNewRotate.SetActive(!PlayerPrefs.HasKey(FLOW.ROTATE.ToString()));
			imageLockRotate.SetActive(false);
		}
		else
		{
			imageNewRotate.gameObject.SetActive(false);
			imageLockRotate.SetActive(true);
		}
		if(GameFlowService.instance.IsUnlocked(FLOW.TRANSLATE))
		{
			imageNewTranslate.SetActive(!PlayerPrefs.HasKey(FLOW.TRANSLATE.ToString()));
			imageLockTranslate.SetActive(false);
		}
		else
		{
			imageNewTranslate.gameObject.SetActive(false);
			imageLockTranslate.SetActive(true);
		}

		if(GameFlowService.instance.IsUnlocked(FLOW.VIBRATE))
		{
			imageNewVibrate.SetActive(!PlayerPrefs.HasKey(FLOW.VIBRATE.ToString()));
			imageLockVibrate.SetActive(false);
		}
		else
		{
			imageNewVibrate.gameObject.SetActive(false);
			imageLockVibrate.SetActive(true);
		}

		if(GameFlowService.instance.IsUnlocked(FLOW.DRAW))
		{
			imageNewDraw.SetActive(!PlayerPrefs.HasKey(FLOW.DRAW.ToString()));
			imageLockDraw.SetActive(false);
		}
		else
		{
			imageNewDraw.gameObject.SetActive(false);
			imageLockDraw.SetActive(true);
		}

		if(GameFlowService.instance.IsUnlocked(FLOW.COLOR))
		{
			imageNewColor.SetActive(!PlayerPrefs.HasKey(FLOW.COLOR.ToString()));
			imageLockColor.SetActive(false);
		}
		else
		{
			imageNewColor.gameObject.SetActive(false);
			imageLockColor.SetActive(true);
		}

		// Rebuilds the backscreen list as well, so its badges follow the same unlock state.
		InitBackScreenScroll();
	}

	/// <summary>
	/// With onPlayer true, the camera goes to the marker pushed 190 units back on z and takes
	/// level.zoom as its target zoom. Otherwise CameraZoom centres on the whole level.
	/// </summary>
	private void CenterCamera(bool onPlayer)
	{
		if(debug)
			Debug.Log("CenterCamera(" + onPlayer + ")");
		if(onPlayer)
		{
			if(startingPoint != null)
			{
				CameraZoom.instance.SetPosition(startingPoint.transform.position + Vector3.back * 190);
			}
			CameraZoom.instance.SetDestZoom(level.zoom);
		}
		else
		{
			CameraZoom.instance.CenterCamera(level);
		}
	}

	/// <summary>
	/// Replaces the marker. It destroys the old one, clones the current player's object whatever
	/// the mode, strips its controller and rigidbodies so it stays still, then scales and places it
	/// at level.startPosition.
	/// </summary>
	private void UpdateStartPosition()
	{
		if(debug)
			Debug.Log("UpdateStartPosition()");

		Destroy(startingPoint);
		switch(level.config.mode)
		{
		case LEVEL_MODE.MARIO_LEAVE_SHEET:
		case LEVEL_MODE.MARIO_KILL_ALL_BLUE:
			startingPoint = (GameObject)Object.Instantiate(PlayerInterface.instance.FindCurrentPlayer().gameObject);
			break;
		case LEVEL_MODE.BALL_ESCAPE:
		case LEVEL_MODE.BALL_TOUCH_ONE_BLUE:
			startingPoint = (GameObject)Object.Instantiate(PlayerInterface.instance.FindCurrentPlayer().gameObject);
			break;
		default:
			startingPoint = (GameObject)Object.Instantiate(PlayerInterface.instance.FindCurrentPlayer().gameObject);
			break;
		}

		// Reads the clone's base scale before the zoom is applied, so later rescales in
		// OnSliderChange do not compound.
		startingPointScale = startingPoint.transform.localScale.x;
		startingPoint.transform.localScale = Vector3.one * startingPointScale * level.zoom;
		
		
		PlayerControl playerControl = startingPoint.GetComponent<PlayerControl>();
		if(playerControl != null)
		{
			// Clears any speech bubble before the controller is removed.
			playerControl.ShowBulle(BULLE_TYPE.NONE, string.Empty);
			Destroy(playerControl);
		}
		if(startingPoint.GetComponent<Rigidbody2D>() != null)
		Destroy(startingPoint.GetComponent<Rigidbody2D>());
		if(startingPoint.GetComponent<Rigidbody>() != null)
			Destroy(startingPoint.GetComponent<Rigidbody>());
		
		// A z of -4 puts the marker nearer the camera than the pages, which sit at z 0.
		startingPoint.transform.position = new Vector3(level.startPosition.x, level.startPosition.y, -4.0f);
		playerInPage = GetPlayerPage();
	}

	/// <summary>
	/// Baseline for the MOVING_BACKGROUND gesture. It resets whenever the touch count, the
	/// projection or the CameraZoom state changes, so the first frame of a gesture only records
	/// positions and does not jump.
	/// </summary>
	private int previousNbTouch;
	private bool previousOrthographic = true;
	private float previousDistance = -1;
	Vector2 previousMean = Vector2.zero;
	
	public void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape))
			OnClickClose();
		// The request flag is consumed once, and the badges are rebuilt.
		if(GameFlowService.instance.refreshRequest)
		{
			GameFlowService.instance.refreshRequest = false;
			RefreshLock();
		}

		// While a dialog is open the overlay catches taps and the marker is hidden. Returning here
		// skips dragging, raycasts and the shape pulse.
		if(dialogFunction != DIALOG_FUNCTION.NORMAL)
		{
			// Disable All
			overlayClose.SetActive(true);
			if(startingPoint != null && dialogFunction != DIALOG_FUNCTION.ZOOM_MODE)
				startingPoint.SetActive(false);
			return ;
		}
		
		if(startingPoint != null)
			startingPoint.SetActive(true);
		overlayClose.SetActive(false);
		
		switch(state)
		{
		case STATE.MOVING_PLAYER:
			// Projects the previous and current finger positions to world space and moves the
			// marker by the difference, so it follows the finger. Any touch count other than 1
			// ends the drag.
			if(InputInterface.touchCount() == 1)
			{
				Vector3 deltaPosition = mainCamera.ScreenToWorldPoint(InputInterface.position() - InputInterface.deltaPosition()) - mainCamera.ScreenToWorldPoint(InputInterface.position());
				startingPoint.transform.Translate(-deltaPosition);
				level.startPosition = new Vector2Serializer(startingPoint.transform.position.x, startingPoint.transform.position.y);
				level.runs = 0;
				playerInPage = GetPlayerPage();
			}
			else
			{
				state = STATE.NORMAL;
			}
			break;

		case STATE.MOVING_PAGE:
			if(InputInterface.touchCount() == 1)
			{
				// The screen points get a depth equal to the camera's distance from z 0, so
				// ScreenToWorldPoint lands on the page plane. With the camera at z -190 the depth
				// is 190. The world delta is added to the page, and also to the marker when the
				// marker lies on this page.
				PW_Page page = level.pages[selectedPage];
				if(page != null && page.gameObject != null)
				{
					Vector3 pressPosition = InputInterface.position() - InputInterface.deltaPosition();
					Vector3 newPosition = InputInterface.position();
					pressPosition.z = -mainCamera.transform.position.z;
					newPosition.z = -mainCamera.transform.position.z;
					
					pressPosition = mainCamera.ScreenToWorldPoint(pressPosition);
					newPosition = mainCamera.ScreenToWorldPoint(newPosition);	
					Vector3 deltaPosition = newPosition - pressPosition;
					page.position.x += deltaPosition.x;
					page.position.y += deltaPosition.y;
					page.gameObject.transform.position = new Vector3(page.position.x, page.position.y, 0);
					if(playerInPage == selectedPage)
					{
						startingPoint.transform.Translate(deltaPosition);
						level.startPosition = new Vector2Serializer(startingPoint.transform.position.x, startingPoint.transform.position.y);
					}
					level.runs = 0;
					level.likes = 0;
				}
			}
			else if(InputInterface.touchCount() == 2)
			{
				state = STATE.MOVING_BACKGROUND;
			}
			else
			{
				state = STATE.NORMAL;
			}
			break;

		case STATE.MOVING_BACKGROUND:
			// Works on the mean of all touches. After the baseline frame, the camera moves by
			// previous mean minus current mean, which keeps the grabbed world point under the
			// fingers. A growing pinch distance zooms: a 20-unit increase calls
			// ForceTranslateZoom(-0.3). Lifting every finger restores both states to NORMAL.
			if(InputInterface.touchCount() >= 1)
			{
				Camera _mainCamera = CameraZoom.instance.GetComponent<Camera>();
				Vector3 newPosition = InputInterface.positionMean();
				newPosition.z = -CameraZoom.instance.transform.position.z;
				Vector2 mean = _mainCamera.ScreenToWorldPoint(newPosition);
				float distance = InputInterface.DistanceTwoPoints(_mainCamera);
				if(CameraZoom.instance.state != CameraZoom.STATUS.MOVING || previousNbTouch != InputInterface.touchCount() || previousOrthographic != _mainCamera.orthographic) 
				{
					previousOrthographic = _mainCamera.orthographic;
					previousMean = mean;
					previousNbTouch = InputInterface.touchCount();
					previousDistance = distance;
				}
				else
				{
					float zoom = 0;
					if(distance > 0 && previousDistance > 0)
					{
						zoom = distance - previousDistance;
					}
					CameraZoom.instance.ForcedTranslate(new Vector3(previousMean.x - mean.x, previousMean.y-mean.y, zoom));
					CameraZoom.instance.ForceTranslateZoom(-zoom*0.015f);
					previousMean = _mainCamera.ScreenToWorldPoint(newPosition);
					previousDistance = InputInterface.DistanceTwoPoints(_mainCamera);
				}
				CameraZoom.instance.state = CameraZoom.STATUS.MOVING;
			}
			else
			{
				CameraZoom.instance.state = CameraZoom.STATUS.NORMAL;
				state = STATE.NORMAL;
			}
			break;

		case STATE.NORMAL:
			// A single tap with no shape selected is raycast up to 2000 units. The hit object's
			// name or tag picks the action.
			if(InputInterface.touchCount() == 1 &&  selectedShape == null)
			{
				Ray ray = UnityEngine.Camera.main.ScreenPointToRay(InputInterface.position());
				RaycastHit hit;
				if (Physics.Raycast(ray, out hit, 2000))
				{
					if(debug)
						Debug.Log("Click on");
					if(hit.transform.name == "edit")
					{
						if(debug)
							Debug.Log ("EDIT");
						AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
						level.runs = 0;
						// The edit handle is a child of the page object, so the page is found
						// through its parent.
						selectedPage = FindPageIndex(hit.transform.parent.gameObject);
						dialogFunction = DIALOG_FUNCTION.EDIT_PAGE;
						text_dialogEdit.text = Local.Get("Edit this page?");
						messageBoxEdit.SetActive(true);
						Game.Punch(messageBoxEdit);
					}
					else if(hit.transform.name == "close")
					{
						if(debug)
							Debug.Log ("CLOSE");
						// The close handle only selects the page and asks for confirmation.
						// Removal happens in OnClickYes.
						selectedPage = FindPageIndex(hit.transform.parent.gameObject);
						OnClickDelete();
					}
					else if (hit.transform.name == "MoveButton")
					{
						if(debug)
							Debug.Log ("MOVE");
						level.runs = 0;
						state = STATE.MOVING_PLAYER;
					}
					else if(hit.transform.gameObject.tag == "page")
					{
						if(debug)
							Debug.Log ("PAGE");
						// A page can be dragged only when there is more than one page. With a
						// single page, touching it pans the background, unless the size or back
						// drawer is more than 20% open.
						if(level.pages.Count > 1)
						{
							selectedPage = FindPageIndex(hit.transform.gameObject);
							if(selectedPage >= 0 && selectedPage < level.pages.Count)
							{
								level.runs = 0;
								state = STATE.MOVING_PAGE;
							}
						}
						else if (drawerSize.value < 0.2f && drawerBack.value < 0.2f)
						{
							state = STATE.MOVING_BACKGROUND; 
						}
					}
					else if(selectedShape == null && Time.time - timeCloseAction > 0.5f)
					{
						if(debug)
							Debug.Log ("HIT 2D detected");
						// Any other hit is matched against each shape's body or mask on every
						// page, and the first match becomes the selection.
						for(int i = 0; i < level.pages.Count; ++i)
						{
							PW_Page page = level.pages[i];
							if(page == null || page.pageData == null)
								continue;
							foreach(PW_Shape shape in page.pageData.shapes)
							{
								if(shape.gameObject == hit.transform.gameObject || shape.maskGameObject == hit.transform.gameObject)
								{
									if(debug)
										Debug.Log ("SHAPE " + shape.gameObject.name);
									if(selectedShape != null && selectedShape.gameObject != null)
										selectedShape.ResetAction();
									selectedPage = i;
									selectedShape = shape;
									RefreshActionColor();
									break;
								}
							}
							if(selectedShape != null)
								break;
						}
					}
				}
				else if (drawerSize.pas < 0f)
				{
					// A tap that hits nothing, while the size drawer is closing, pans the
					// background only in the middle three quarters of the screen. With a width of
					// 800 that is x between 100 and 700.
					if(Screen.width/8 < InputInterface.position().x)
					if(Screen.width*7f/8f > InputInterface.position().x)
					{
						state = STATE.MOVING_BACKGROUND; 
					}
					
				}
			}
			break;
		}

		// While a shape is selected, the action dialog opens once and the shape pulses. The offset
		// (sin(20t)+1)*1.5 runs from 0 to 3, so after clamping each channel swings between its own
		// value and 1. DoAction previews the chosen motion every frame.
		if(selectedShape != null && selectedShape.gameObject != null)
		{
			if(!dialog_choiceShapeAction.activeInHierarchy)
			{
				dialog_choiceShapeAction.SetActive(true);
				Game.Punch(dialog_choiceShapeAction);
				RefreshActionColor();
			}
			Color color = selectedShape.GetColor();
			float offset = (Mathf.Sin(20.0f * Time.time) + 1.0f) * 1.5f;
			color.r = Mathf.Clamp01(color.r + offset);
			color.g = Mathf.Clamp01(color.g + offset);
			color.b = Mathf.Clamp01(color.b + offset);

			selectedShape.gameObject.GetComponent<Renderer>().material.color = new Color(color.r, color.g, color.b, color.a);
			selectedShape.DoAction();
		}
		else
			dialog_choiceShapeAction.SetActive(false);
	}

	/// <summary>
	/// Only opens the confirmation. OnClickYes performs the removal under REMOVE_PAGE, using the
	/// selectedPage set before this call.
	/// </summary>
	public void OnClickDelete()
	{
		level.runs = 0;
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		dialogFunction = DIALOG_FUNCTION.REMOVE_PAGE;
		text_dialog.text = Local.Get("Remove this page?");
		messageBoxYesNo.SetActive(true);
		Game.Punch(messageBoxYesNo);
	}

	/// <summary>
	/// Lights the button of the shape's current action in orange and the rest in dark blue. NONE
	/// lights the stop button.
	/// </summary>
	private void RefreshActionColor()
	{
		if(debug)
			Debug.Log("RefreshActionColor()");
		if(selectedShape != null)
		{
			imageTranslate.color = selectedShape.action == PW_Shape.SHAPE_ACTION.TRANSLATE ? Game.instance.PW_Orange : Game.instance.PW_DarkBlue;
			imageRotate.color = selectedShape.action == PW_Shape.SHAPE_ACTION.ROTATE ? Game.instance.PW_Orange : Game.instance.PW_DarkBlue;
			imageVibrate.color = selectedShape.action == PW_Shape.SHAPE_ACTION.VIBRATE ? Game.instance.PW_Orange : Game.instance.PW_DarkBlue;
			imageStop.color = selectedShape.action == PW_Shape.SHAPE_ACTION.NONE ? Game.instance.PW_Orange : Game.instance.PW_DarkBlue;
		}
	}
	
	void FixedUpdate()
	{
		// While loading, the spinner turns 2 degrees per fixed step and nothing else runs.
		if(level.progress < 1.0f)
		{
			Debug.Log("level.progress="+level.progress);
			image_Loading.SetActive(true);
			image_Loading.transform.Rotate(Vector3.forward, 2);
			return ;
		}
		if(image_Loading.activeInHierarchy)
		{
			// On the first step after loading ends with the spinner still shown, the state is set
			// again with the same level so Init runs against finished meshes.
			Process.SetState(typeof(StateBuildSetup), level);
			return ;
		}

		// A slow pulse between 0 and 3. While any shape is selected the offset is fixed at 1, so
		// every channel clamps to 1: 0.2 + 1 becomes 1.
		float offset = (Mathf.Sin(2 * Time.time) + 1.0f) * 1.5f;
		if(level != null)
		{
			if(Mathf.Abs(zoomDestination - level.zoom) > 0.05f)
			{
				// Moves 1/50 of the remaining gap on each step and stops within 0.05. From 1
				// toward 2 the next value is (2 + 49)/50 = 1.02.
				level.zoom = (zoomDestination + level.zoom * 49.0f) / 50;
				CameraZoom.instance.SetDestZoom(level.zoom);
			}

			foreach(PW_Page page in level.pages)
			{
				if(page.pageData == null || page.pageData.shapes == null)
					continue;
				foreach(PW_Shape shape in page.pageData.shapes)
				{
					if(shape.gameObject != null)
                    {
                        Color color = shape.GetColor();
                        if (selectedShape != null)
                            offset = 1.0f;
                        color.r = Mathf.Clamp01(color.r + offset);
                        color.g = Mathf.Clamp01(color.g + offset);
                        color.b = Mathf.Clamp01(color.b + offset);

                        shape.gameObject.GetComponent<Renderer>().material.color = new Color(color.r, color.g, color.b, color.a);
                    }
                }
			}
		}

		// Advances each drawer by its pas and repositions it along its axis: x for the menu, y for
		// size and back.
		drawerMenu.value = Mathf.Clamp01(drawerMenu.value + drawerMenu.pas);
		drawerSize.value = Mathf.Clamp01(drawerSize.value + drawerSize.pas);
		drawerBack.value = Mathf.Clamp01(drawerBack.value + drawerBack.pas);
		drawerMenu.rectTransform.anchoredPosition = new Vector2(Mathf.Lerp(drawerMenu.source, drawerMenu.dest, drawerMenu.value), drawerMenu.rectTransform.anchoredPosition.y);
		drawerSize.rectTransform.anchoredPosition = new Vector2(drawerSize.rectTransform.anchoredPosition.x, Mathf.Lerp(drawerSize.source, drawerSize.dest, drawerSize.value));
		drawerBack.rectTransform.anchoredPosition = new Vector2(drawerBack.rectTransform.anchoredPosition.x, Mathf.Lerp(drawerBack.source, drawerBack.dest, drawerBack.value));
	}

	/// <summary>
	/// Closes any open picker or confirmation and restores the shared backgrounds. It snaps the
	/// drawers to source with a negative pas so they start closed next time, destroys the marker,
	/// and disables the page colliders that GetPlayerPage turned on. CameraZoom is released and
	/// locked.
	/// </summary>
	public override void Exit()
	{
		inputFieldTitle.text = string.Empty;
		if(dialogFunction == StateBuildSetup.DIALOG_FUNCTION.COLOR_PICKER)
			colorPickerGameObject.SetActive(false);
		if(dialogFunction == StateBuildSetup.DIALOG_FUNCTION.REMOVE_PAGE || dialogFunction == StateBuildSetup.DIALOG_FUNCTION.EDIT_PAGE)
			OnClickNo();
		
		Process.instance.backgroundCadre.SetActive(false);
		Process.instance.background.SetActive(true);
		drawerMenu.rectTransform.anchoredPosition = new Vector2(drawerMenu.source, drawerMenu.rectTransform.anchoredPosition.y);
		drawerSize.rectTransform.anchoredPosition = new Vector2(drawerSize.rectTransform.anchoredPosition.x, drawerSize.source);
		drawerBack.rectTransform.anchoredPosition = new Vector2(drawerBack.rectTransform.anchoredPosition.x, drawerBack.source);
		drawerMenu.Close();
		drawerSize.Close();
		drawerBack.Close();
		
		if(startingPoint != null)
			Destroy(startingPoint);
		if(level != null)
			foreach(PW_Page page in level.pages)
				if(page.gameObject != null && page.gameObject.GetComponent<Collider>() != null)
					page.gameObject.GetComponent<Collider>().enabled = false;
		CameraZoom.instance.SetLevel(null);
		CameraZoom.instance.lockOut = true;
		
		GameFlowService.instance.ShowStats(-1);
		dialogFunction = DIALOG_FUNCTION.NORMAL;
	}

	/// <summary>
	/// Shows the icon of the current mode. spriteIconVoid needs at least two entries: index 0 for
	/// leave, 1 for kill all blue. Other modes leave the sprite as it is.
	/// </summary>
	public void Refresh()
	{
		switch(level.config.mode)
		{
		case LEVEL_MODE.MARIO_KILL_ALL_BLUE:
			imageMode_Up.sprite = spriteIconVoid[1];
			break;
			
		case LEVEL_MODE.MARIO_LEAVE_SHEET:
			imageMode_Up.sprite = spriteIconVoid[0];
			break;
			
		default:
			break;		
		}
	}

	/// <summary>
	/// Saves first, then hides each page's close and edit handles so they do not appear during
	/// play, and switches to StatePlayLevel.
	/// </summary>
	public void OnClickPlay()
	{
		level.SaveAll();
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		foreach(PW_Page page in level.pages)
		{
			if(page.gameObject == null)
				continue;
			Transform removeButton = page.gameObject.transform.FindChild("close");
			if(removeButton != null)
				removeButton.gameObject.SetActive(false);
			Transform editButton = page.gameObject.transform.FindChild("edit");
			if(editButton != null)
				editButton.gameObject.SetActive(false);
		}
		Process.SetState(typeof(StatePlayLevel), level, typeof(StateBuildSetup));

	}

	/// <summary>
	/// Does nothing when the mode is unchanged. Otherwise it replaces the whole config with a new
	/// LevelConfig for that mode and saves.
	/// </summary>
	private void SetMode(LEVEL_MODE levelMode)
	{
		if(level.config.mode != levelMode)
		{
			level.config = new LevelConfig(levelMode);
			level.runs = 0;
			level.SaveAll();

			Refresh();
		}		
	}

	/// <summary>
	/// With no blue shapes it goes straight to leave mode. Otherwise it toggles the mode selection
	/// box, and the open box blocks editing through dialogFunction.
	/// </summary>
	public void OnClickNextMode()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		if(level.GetNumberOfShape(PW_Shape.SHAPE_TYPE.BLUE) == 0)
		{
			SetMode(LEVEL_MODE.MARIO_LEAVE_SHEET);
		}
		else if(mBox_SelectMode.activeInHierarchy)
		{
			mBox_SelectMode.SetActive(false);
			dialogFunction = DIALOG_FUNCTION.NORMAL;
		}
		else
		{	
			dialogFunction = DIALOG_FUNCTION.SELECT_MODE;
			mBox_SelectMode.SetActive(true);
			Game.Punch(mBox_SelectMode);
		}
	}
	
	public void OnModeDestroy()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		SetMode(LEVEL_MODE.MARIO_KILL_ALL_BLUE);
		dialogFunction = DIALOG_FUNCTION.NORMAL;
		mBox_SelectMode.SetActive(false);
	}

	public void OnModeLeave()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		SetMode(LEVEL_MODE.MARIO_LEAVE_SHEET);
		dialogFunction = DIALOG_FUNCTION.NORMAL;
		mBox_SelectMode.SetActive(false);
	}

	/// <summary>
	/// Takes the title from the input field and sets both createdAt and updatedAt to now on every
	/// save. It then writes the level and the local level list.
	/// </summary>
	private void Save()
	{
		level.name = inputFieldTitle.text;
		level.createdAt = System.DateTime.Now ;
		level.updatedAt = System.DateTime.Now ;

		level.SaveAll();
		// Save Local
		Data.instance.AddNewLevel(level, LIST_LEVEL_TYPE.LOCAL);
		Data.instance.Save(LIST_LEVEL_TYPE.LOCAL);		
	}

	/// <summary>
	/// Meshes are cleared before saving and leaving for the publish state.
	/// </summary>
	public void OnClickPublish()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		level.ClearMeshes();
		Save();
		Process.SetState(typeof(StateBuildPublish), level);
	}

	/// <summary>
	/// Also reached from the Escape key in Update. It saves and returns to the local level list.
	/// </summary>
	public void OnClickClose()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);
		level.ClearMeshes();
		Save();
		Process.SetState(typeof(StateListLevelsLocal), LIST_LEVEL_TYPE.LOCAL);
	}

	public void OnSliderChange()
	{
		level.runs = 0;
		// The percentage is truncated by the int cast: 0.755 shows "75%". The marker rescales at
		// once from the slider, while level.zoom eases toward zoomDestination in FixedUpdate.
		sliderText.text = ((int)(sliderZoom.value * 100)).ToString() + "%";
		
		zoomDestination = sliderZoom.value;
		if(startingPoint != null)
			startingPoint.transform.localScale = Vector3.one * startingPointScale * sliderZoom.value;
		CenterCamera(true);
	}

	
	/// <summary>
	/// Saves and clears the level data, then hands a Scenario with the level but no page to the
	/// source selection state.
	/// </summary>
	public void OnClickAddPage()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		level.ClearMeshes();
		Save();
		level.runs = 0;
		level.ClearData();
		Scenario scenario = new Scenario();
		scenario.level = level;
		Process.SetState(typeof(StateBuildSelectSource), scenario);
	}

	/// <summary>
	/// Out-of-range indices are ignored. After removal, one page or fewer calls ColliderOnSreen, as
	/// Init does, and CameraZoom is given the level again.
	/// </summary>
	public void RemovePage(int pageIndex)
	{
		level.runs = 0;
		if(pageIndex >= 0 && pageIndex < level.GetNumberOfPages())
		{
			level.RemovePage(pageIndex);
			selectedPage = -1;
			if(level.GetNumberOfPages() <= 1)
				level.ColliderOnSreen();
			CameraZoom.instance.SetLevel(level);
		}
	}

	/// <summary>
	/// Toggles the menu drawer, and closes the size drawer if it was opening.
	/// </summary>
	public void OnClickDrawerMenu()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_02_JUMP_1);
		drawerMenu.pas = - drawerMenu.pas;
		if(drawerSize.pas > 0)
			drawerSize.pas =  - drawerSize.pas;
	}

	/// <summary>
	/// ZOOM_MODE blocks editing input but keeps the marker visible. The size drawer toggles only
	/// while the back drawer is closing.
	/// </summary>
	public void OnClickDrawerSize()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_02_JUMP_1);
		dialogFunction = DIALOG_FUNCTION.ZOOM_MODE;
		if(drawerBack.pas < 0)
			drawerSize.pas =  - drawerSize.pas;
	}

	/// <summary>
	/// Returns the first page whose collider bounds strictly contain the marker's x and y, or -1.
	/// It enables each collider it reaches, and Exit disables them again. Pages without an object
	/// or a collider are skipped.
	/// </summary>
	private int GetPlayerPage()
	{
		if(startingPoint == null)
			return -1;
		Vector2 playerPosition = startingPoint.transform.position;
		for(int i = 0; i < level.GetNumberOfPages(); ++i)
		{
			PW_Page page = level.pages[i];
			if(page.gameObject == null)
				continue;
			Collider collider = page.gameObject.GetComponent<Collider>();
			if(collider != null)
				collider.enabled = true;
			else
				continue;
			Bounds bounds = collider.bounds;
			if(bounds.min.x < playerPosition.x && bounds.max.x > playerPosition.x)
			{
				if(bounds.min.y < playerPosition.y && bounds.max.y > playerPosition.y)
				{
					return i;
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// Compares references, so only a page's root object matches. Anything else gives -1.
	/// </summary>
	private int FindPageIndex(GameObject _gameObject)
	{
		for(int i = 0; i < level.GetNumberOfPages(); ++i)
		{
			PW_Page page = level.pages[i];
			if(page.gameObject == _gameObject)
			{
				return i;
			}
		}
		return -1;
	}

	private bool showLabel = false;
	private float scroll = 0;
	/// <summary>
	/// Draws only in debug mode. "Detail" toggles a scrollable dump of the level. The + and -
	/// buttons move scroll by 20 and return before drawing that frame. Scroll is clamped at 0, and
	/// + moves the text up because it is drawn at 10 - scroll.
	/// </summary>
	void OnGUI()
	{
		if(Game.IsDebugMode)
		{
			GUI.Label(Game.MyRectP(0,0.35f,0.15f,0.05f), "selectedPage=" + selectedPage);
			if(GUI.Button(Game.MyRectP(0,0.3f,0.15f,0.05f), "Detail"))
			{
				showLabel = !showLabel;
			}
			else if(showLabel)
			{
				if(GUI.Button(Game.MyRectP(0,0.2f,0.15f,0.05f), "+"))
				{
					scroll += 20;
					return;
				}
				if(GUI.Button(Game.MyRectP(0,0.25f,0.15f,0.05f), "-"))
				{
					scroll-=20;
					return;
				}
				if(scroll<0)
					scroll = 0;

				GUI.contentColor = Color.black;
				GUI.DrawTexture(Game.MyRect(15,5,780,470), Game.instance.textureWhite);
				GUI.Label(Game.MyRect(20,10-scroll,780,1000), level.ToString());
			}
		}
	}

	/// <summary>
	/// Only REMOVE_PAGE acts: it removes the page, regenerates the thumbnail and saves. When one
	/// page remains its close handle is hidden, so the last page cannot be removed. Every dialog is
	/// closed afterward, whatever the function.
	/// </summary>
	public void OnClickYes()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		switch(dialogFunction)
		{

		case DIALOG_FUNCTION.REMOVE_PAGE:
			if(selectedPage >= 0 && selectedPage < level.pages.Count)
			{
				RemovePage(selectedPage);
				level.GenerateThumb(false);
				Save();
				if(level.GetNumberOfPages() == 1)
				{
					PW_Page page = level.GetFirstPage();
					if(page.gameObject != null)
					{
						Transform removeButton = page.gameObject.transform.FindChild("close");
						if(removeButton != null)
							removeButton.gameObject.SetActive(false);
					}
				}
			}
			break;
		}
		messageBoxYesNo.SetActive(false);
		messageBoxEdit.SetActive(false);
		colorPickerGameObject.SetActive(false);
		dialogFunction = DIALOG_FUNCTION.NORMAL;
	}

	/// <summary>
	/// A locked draw tool opens the unlock dialog. Otherwise the seen key is written and, with a
	/// valid selected page, the level is saved and cleared and that page opens in the draw state.
	/// </summary>
	public void OnClickDraw()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);

		if(!GameFlowService.instance.IsUnlocked(FLOW.DRAW))
		{
			GameFlowService.instance.OpenUnlockDialog(FLOW.DRAW);
			return ;
		}
		PlayerPrefs.SetInt(FLOW.DRAW.ToString(), 123);
		if(selectedPage >= 0 && selectedPage < level.pages.Count)
		{
			level.runs = 0;
			Save();
			level.ClearData();
			Scenario scenario = new Scenario();
			scenario.level = level;
			scenario.page = level.GetPage(selectedPage);
			Process.SetState(typeof(StateDraw), scenario);
		}
		messageBoxYesNo.SetActive(false);
		messageBoxEdit.SetActive(false);
	}

	/// <summary>
	/// Keeps the previously chosen page when none is selected. It toggles the back drawer and
	/// closes the size drawer.
	/// </summary>
	public void OnClickBacksreen()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		if(selectedPage >= 0 && selectedPage < level.pages.Count)
		{
			pageBackscreen = level.GetPage(selectedPage);
		}
		dialogFunction = DIALOG_FUNCTION.BACKSCREEN_PAGE;
		drawerBack.pas = - drawerBack.pas;
		if(drawerSize.pas > 0)
			drawerSize.pas =  - drawerSize.pas;
		messageBoxEdit.SetActive(false);
	}

	/// <summary>
	/// Cancels without changing the level. Exit also calls it for a pending remove or edit
	/// confirmation.
	/// </summary>
	public void OnClickNo()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);
		dialogFunction = DIALOG_FUNCTION.NORMAL;
		messageBoxYesNo.SetActive(false);
		messageBoxEdit.SetActive(false);
		colorPickerGameObject.SetActive(false);
	}

	public void OnTitleChange()
	{
		// Mirrors the typed text into the display label. level.name is only updated on validation
		// or in Save.
		inputFieldTitleDuplicated.text = inputFieldTitle.text;

	}

	public void OnTitleValide()
	{
		level.name = inputFieldTitle.text ;
	}

	/// <summary>
	/// Each action handler writes the seen key, refreshes badges and applies the action when the
	/// tool is unlocked. Otherwise it opens the unlock dialog.
	/// </summary>
	public void OnClickSetAction_Rotate()
	{
		if(GameFlowService.instance.IsUnlocked(FLOW.ROTATE))
		{
			PlayerPrefs.SetInt(FLOW.ROTATE.ToString(), 123);
			RefreshLock();
			SetShapeAction(PW_Shape.SHAPE_ACTION.ROTATE);
		}
		else
		{
			GameFlowService.instance.OpenUnlockDialog(FLOW.ROTATE);
		}
	}

	public void OnClickSetAction_Translate()
	{
		if(GameFlowService.instance.IsUnlocked(FLOW.TRANSLATE))
		{
			PlayerPrefs.SetInt(FLOW.TRANSLATE.ToString(), 123);
			RefreshLock();
			SetShapeAction(PW_Shape.SHAPE_ACTION.TRANSLATE);
		}
		else
		{
			GameFlowService.instance.OpenUnlockDialog(FLOW.TRANSLATE);
		}
	}

	public void OnClickSetAction_Vibrate()
	{
		if(GameFlowService.instance.IsUnlocked(FLOW.VIBRATE))
		{
			PlayerPrefs.SetInt(FLOW.VIBRATE.ToString(), 123);
			RefreshLock();
			SetShapeAction(PW_Shape.SHAPE_ACTION.VIBRATE);
		}
		else
		{
			GameFlowService.instance.OpenUnlockDialog(FLOW.VIBRATE);
		}
	}
	
	/// <summary>
	/// The stop action has no lock check.
	/// </summary>
	public void OnClickSetAction_None()
	{
		SetShapeAction(PW_Shape.SHAPE_ACTION.NONE);
	}
	
	/// <summary>
	/// Stamps the close time for Update's 0.5 s guard and resets the shape. Clearing the selection
	/// hides the action dialog on the next Update.
	/// </summary>
	public void OnClickSetAction_Close()
	{
		if(selectedShape != null)
		{
			timeCloseAction = Time.time;
			if(selectedShape.gameObject != null)
				selectedShape.ResetAction();
			selectedShape = null;
		}
	}	

	/// <summary>
	/// pageBackscreen is refreshed to the selected page first. SetAction's second argument is true
	/// only when that page has no backscreen. The icons then follow the sign of value1 after
	/// SetAction: a positive translate is unrotated and anything else is turned 90°, a positive
	/// rotate is normal and anything else is mirrored.
	/// </summary>
	public void SetShapeAction(PW_Shape.SHAPE_ACTION shapeAction)
	{
		if(debug)
			Debug.Log("SetShapeAction(" + shapeAction + ")");
		if(selectedShape != null)
		{
			if(selectedPage >= 0 && selectedPage < level.pages.Count)
			{
				pageBackscreen = level.GetPage(selectedPage);
			}
			selectedShape.SetAction(shapeAction, pageBackscreen != null && pageBackscreen.backscreenType == PW_Page.BACKSCREEN_TYPE.NONE);
			RefreshActionColor();
			switch(shapeAction)
			{
			case PW_Shape.SHAPE_ACTION.TRANSLATE:
				if(selectedShape.value1 > 0)
					imageTranslate.transform.rotation = Quaternion.identity;
				else
					imageTranslate.transform.rotation = Quaternion.Euler(Vector3.forward*90);
			break;

			case PW_Shape.SHAPE_ACTION.ROTATE:
				if(selectedShape.value1 > 0)
					imageRotate.transform.localScale = Vector3.one;
				else
					imageRotate.transform.localScale = new Vector3(-1,1,1);
			break;
			}
		}
	}

	/// <summary>
	/// A tap on the overlay dismisses every dialog and closes the size and back drawers.
	/// dialogFunction returns to NORMAL, so Update resumes input.
	/// </summary>
	public void OnClickOverlayClose()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		dialogFunction = DIALOG_FUNCTION.NORMAL;
		if(drawerSize.pas > 0)
			drawerSize.pas =  - drawerSize.pas;
		if(drawerBack.pas > 0)
			drawerBack.pas =  - drawerBack.pas;
		messageBoxEdit.SetActive(false);
		messageBoxYesNo.SetActive(false);
		mBox_SelectMode.SetActive(false);
		colorPickerGameObject.SetActive(false);
	}

	/// <summary>
	/// onLevel picks which flow must be unlocked. Level mode clears pageBackscreen so slider edits
	/// go to the level colour.
	/// </summary>
	public void OnClickColorPicker(bool onLevel)
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);
		FLOW flow;
		if(onLevel)
		{
			flow = FLOW.COLOR;
		}
		else
		{
			flow = FLOW.BS_UNI;
		}
		if(!GameFlowService.instance.IsUnlocked(flow))
		{
			GameFlowService.instance.OpenUnlockDialog(flow);
			return ;
		}
		PlayerPrefs.SetInt(flow.ToString(), 111);
		RefreshLock();

		// A second press while the page picker is open only hides the panel.
		if(dialogFunction == DIALOG_FUNCTION.COLOR_PICKER)
		{
			colorPickerGameObject.SetActive(false);
			return;
		}
		if(onLevel)
		{
			dialogFunction = DIALOG_FUNCTION.COLOR_PICKER_LEVEL;
			pageBackscreen = null;
		}
		else
		{
			dialogFunction = DIALOG_FUNCTION.COLOR_PICKER;
		}
		Color color;

		// Page mode switches the page to a plain colour at once, dropping its texture and applying
		// the stored colour, before the sliders load that colour.
		if(pageBackscreen != null)
		{
			color = pageBackscreen.backscreenColor.GetColor();
			pageBackscreen.backscreenType = PW_Page.BACKSCREEN_TYPE._UNI;
			pageBackscreen.pageData.textureBackscreen = null;
			pageBackscreen.screen.GetComponent<Renderer>().material.mainTexture = null ;
			pageBackscreen.screen.GetComponent<Renderer>().material.color = color;
		}
		else
		{
			color = level.color.GetColor();
		}
		colorPickerSliderR.value = color.r;
		colorPickerSliderG.value = color.g;
		colorPickerSliderB.value = color.b;
		colorPickerImage.color = color;
		colorPickerGameObject.SetActive(true);
		messageBoxEdit.SetActive(false);
		messageBoxYesNo.SetActive(false);
		mBox_SelectMode.SetActive(false);
		drawerBack.Close();
	}
	
	/// <summary>
	/// Builds the colour from the three sliders. In level mode it updates the level colour and the
	/// camera background. Otherwise it updates the page's screen and stored backscreen colour,
	/// which the Color32 cast quantizes to 0..255 steps.
	/// </summary>
	public void OnSliderColorChange()
	{
		colorPickerImage.color = new Color(colorPickerSliderR.value, colorPickerSliderG.value, colorPickerSliderB.value);
		if(dialogFunction == DIALOG_FUNCTION.COLOR_PICKER_LEVEL)
		{
			level.color.Set(colorPickerImage.color);
			mainCamera.backgroundColor = colorPickerImage.color;
		}
		else if(pageBackscreen != null)
		{
			pageBackscreen.screen.GetComponent<Renderer>().material.color = colorPickerImage.color ;
			pageBackscreen.backscreenColor = new PW_Color((Color32)colorPickerImage.color);
		}
	}

	/// <summary>
	/// Rebuilds the list of backscreen choices. Entry i maps to BACKSCREEN_TYPE value i, so
	/// Game.instance.backscreenList must follow the enum order.
	/// </summary>
	private void InitBackScreenScroll()
	{
		foreach(GameObject go in selectorList)
			Destroy(go);
		selectorList.Clear();
		// One slot wider than the entries: five backgrounds give 1800.
		backscreenScrollContent.sizeDelta = new Vector2((Game.instance.backscreenList.Length + 1)*300 , backscreenScrollContent.sizeDelta.y);
		for(int icount = 0; icount < Game.instance.backscreenList.Length; icount++)
		{
			// A per-iteration copy, so each click handler captures its own index rather than the
			// shared loop variable.
			int i = icount;
			
			GameObject selector = Object.Instantiate(backscreenPrefab);
			selector.transform.SetParent(backscreenScrollContent.transform);
			selector.transform.localScale = Vector3.one;
			selector.transform.localPosition = Vector3.zero;
			this.selectorList.Add(selector);
			Transform imageButtonLock = selector.transform.FindChild("ImageBSLock");
			Transform imageButtonNew = selector.transform.FindChild("ImageBSNew");
            PW_Page.BACKSCREEN_TYPE backscreenType = (PW_Page.BACKSCREEN_TYPE)i;
            // NONE has no badges. An unlocked type shows "new" until its key exists, and a locked
            // type shows the lock.
            if (backscreenType == PW_Page.BACKSCREEN_TYPE.NONE)
            {
                imageButtonLock.gameObject.SetActive(false);
                imageButtonNew.gameObject.SetActive(false);
            }
			else if(GameFlowService.instance.IsUnlocked(GameFlowService.GetFlow(backscreenType)))
			{
				imageButtonLock.gameObject.SetActive(false);
				if(PlayerPrefs.HasKey(backscreenType.ToString()))
				{
					imageButtonNew.gameObject.SetActive(false);
				}
				else
				{
					imageButtonNew.gameObject.SetActive(true);
				}
			}
			else
			{
				imageButtonNew.gameObject.SetActive(false);
				imageButtonLock.gameObject.SetActive(true);
			}
			RectTransform selRectTransform = selector.GetComponent<RectTransform>();
			// Entries sit 300 apart starting at 200: index 2 is at x 800.
			selRectTransform.anchoredPosition = new Vector3(200+ 300*i, 0);
			Image imageButton = selector.GetComponent<Image>();
            imageButton.sprite = Game.instance.backscreenList[i];
            Button buttonButton = selector.GetComponent<Button>();
			buttonButton.onClick.RemoveAllListeners();
			// A click writes the seen key and calls RefreshLock, which rebuilds this list so
			// badges update at once. NONE restores the page's background texture in white. _CUSTOM
			// goes to source selection with BACKSCREEN status. _UNI opens the page colour picker.
			// Any other type applies the entry's sprite texture.
			buttonButton.onClick.AddListener(() =>
			                                 {
				if(backscreenType == PW_Page.BACKSCREEN_TYPE.NONE || GameFlowService.instance.IsUnlocked(GameFlowService.GetFlow(backscreenType)))
				{
					PlayerPrefs.SetInt(backscreenType.ToString(), 34);
					RefreshLock();

					if(backscreenType == PW_Page.BACKSCREEN_TYPE.NONE)
                    {
						pageBackscreen.backscreenType = PW_Page.BACKSCREEN_TYPE.NONE;
						pageBackscreen.pageData.textureBackscreen = null;
						pageBackscreen.backscreenColor = PW_Color.white;
						pageBackscreen.screen.GetComponent<Renderer>().material.mainTexture = pageBackscreen.pageData.textureBackground;
						pageBackscreen.screen.GetComponent<Renderer>().material.color = Color.white;
					}
					else if(backscreenType == PW_Page.BACKSCREEN_TYPE._CUSTOM)
					{
						Scenario s = new Scenario();
						s.level = level;
						s.page = level.GetPage(selectedPage);
						s.status = Scenario.STATUS.BACKSCREEN;
						Process.SetState(typeof(StateBuildSelectSource), s);
					}
					else if(backscreenType == PW_Page.BACKSCREEN_TYPE._UNI)
					{
						OnClickColorPicker(false);
					}
					else if(pageBackscreen != null && imageButton.sprite != null)
					{
						pageBackscreen.backscreenType = backscreenType;
						pageBackscreen.pageData.textureBackscreen = null;
						pageBackscreen.backscreenColor = PW_Color.white;
						pageBackscreen.screen.GetComponent<Renderer>().material.mainTexture = imageButton.sprite.texture;
						pageBackscreen.screen.GetComponent<Renderer>().material.color = Color.white;
					}
				}
				else
				{
					GameFlowService.instance.OpenUnlockDialog(GameFlowService.GetFlow(backscreenType));
				}
			});
		}
	}

	/// <summary>
	/// A failed or empty result does nothing. Otherwise the cropper state opens with the file name.
	/// </summary>
	private void OnGetImage(bool success, string filename)
	{
		if(!success)
			return ;
		if(string.IsNullOrEmpty(filename))
		{
			Debug.LogError("Empty filename");
			return ;
		}
		Process.SetState(typeof(StateBuildCropper), filename);
	}

	/// <summary>
	/// Adds a KILL bloc to the first page.
	/// </summary>
	public void AddBlocTest()
	{
		level.GetFirstPage().AddBloc(PW_Bloc.TYPE.KILL);
	}
}
