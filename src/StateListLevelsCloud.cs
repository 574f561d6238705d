/*
 * Shows a paged list of online levels as a draggable strip of three six-cell pages (previous,
 * current, next) that snaps back to the centre page. Init reads the list type and either a page or
 * a search string from the state's extra values, draws the locally cached list with Refresh, then
 * starts a cloud fetch as a coroutine. Result methods such as OnGetListLevelsCloudResult re-sort
 * and redraw. Refresh fills every cell through SetCellule. FixedUpdate updates progress bars on
 * the centre page, eases the strip toward a snap point and turns a finished swipe into OnClickNext
 * or OnClickPrevious. All of these share page, nbRandom and cloudListLevels.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class StateListLevelsCloud : StateProcess
{
	const int NB_LEVEL_BY_PAGE = 6;

	/// <summary>
	/// Holds three pages of cells, so Refresh indexes it from 0 to 17 and needs at least 18
	/// entries.
	/// </summary>
	public GameObject[] levelBox;

	public GameObject buttonLeft;
	public GameObject buttonRight;
	public GameObject buttonReload;
	public GameObject dialog_BestOf;

	public RectTransform scrolling;
	public Button button_News;
	public Button button_Best;

	/// <summary>
	/// Init turns NONE and UNTESTED into CLOUD_FAVORITES. The News and Best-of actions swap between
	/// the plain and TOP variants of the easy, normal and hard lists.
	/// </summary>
	LIST_LEVEL_TYPE levelsType = LIST_LEVEL_TYPE.NONE;
	/// <summary>
	/// Zero-based page index; the pager shows page + 1. It is capped at (levels + nbRandom) / 6.
	/// </summary>
	public int page = 0;
	/// <summary>
	/// Is 1 for the easy, normal and hard lists, which put a Random cell before the first level,
	/// and 0 otherwise. List index i is shown at global slot i + nbRandom.
	/// </summary>
	int nbRandom = 0;
	public string search;

	public Sprite spriteButtonSelect;
	public Sprite spriteButtonUnselect;
	public Sprite spriteModeKillBlue;
	public Sprite spriteModeEscape;
	public Texture2D texture2DRandom;

	PW_ListLevels cloudListLevels = null;
	public PW_ListLevels.SORT_BY sortBy = PW_ListLevels.SORT_BY.CREATE_DATE;

	public Text textPager;

	public GameObject go_Bandeau;

	public Text text_All;
	public Text text_1month;
	public Text text_3months;
	/// <summary>
	/// Index into pageSnap: 1 is the centre page, 0 the previous page, 2 the next.
	/// </summary>
	public int currentScrollPage = 0;
	/// <summary>
	/// Strip x positions for the previous, current and next page. The strip is reset to pageSnap[1]
	/// after each page change, so the current page stays centred.
	/// </summary>
	readonly float[] pageSnap = new float [] { 1500.0f, 0.0f, -1500.0f };

	public override void Init ()
	{
		// Without extra the list type is unknown, so the state goes back to the main menu. extra
		// is unboxed to int first, then cast to the enum.
		if (extra != null) {
			levelsType = (LIST_LEVEL_TYPE)(int)extra;
		} else {
			Process.SetState (typeof(StateMainMenu));
			return;
		}
		
		// extra2 carries the search text for SEARCH lists and a starting page for the others.
		if (levelsType == LIST_LEVEL_TYPE.SEARCH) {
			if (extra2 != null) {
				search = extra2 as string;
			}
		} else {
			if (extra2 != null) {
				page = (int)extra2;
			}
		}

		if (levelsType == LIST_LEVEL_TYPE.UNTESTED ||
		    levelsType == LIST_LEVEL_TYPE.NONE) {
				levelsType = LIST_LEVEL_TYPE.CLOUD_FAVORITES;
		}
 
		cloudListLevels = Data.instance.LoadListLevels (levelsType, false);
		if (cloudListLevels != null) {

			// This cap ignores the Random cell, because nbRandom is only set later in Refresh.
			// With 13 levels, page is held at 2, and Refresh checks it again with nbRandom
			// included.
			if (page >= cloudListLevels.GetNumberOfLevels () / NB_LEVEL_BY_PAGE) {
				page = cloudListLevels.GetNumberOfLevels () / NB_LEVEL_BY_PAGE;
			}
		}

		buttonReload.SetActive (Game.IsDebugMode);
		// Favorites and search results have no News/Best switch, so those buttons are hidden.
		if (levelsType == LIST_LEVEL_TYPE.CLOUD_FAVORITES ||
		    levelsType == LIST_LEVEL_TYPE.SEARCH) {
			button_News.gameObject.SetActive (false);
			button_Best.gameObject.SetActive (false);
		} else {
			button_News.gameObject.SetActive (true);
			button_Best.gameObject.SetActive (true);
		}

		go_Bandeau.transform.localScale = Vector3.one;
		// iTween.ScaleFrom animates from (0,1,0) to the unit scale set just above, over one
		// second. The scale is reset first so that a repeated Init ends at full size.
		iTween.ScaleFrom (go_Bandeau, Vector3.up, 1.0f);

		dialog_BestOf.SetActive (false);
		// The cached list is drawn before the fetch below is started.
		Refresh ();

		if (levelsType == LIST_LEVEL_TYPE.SEARCH) {
			Game.instance.StartCoroutine (GoogleCloudInterface.instance.GetListLevelsSearch (search));
		} else {
			Game.instance.StartCoroutine (GoogleCloudInterface.instance.GetListLevelsCloud (levelsType, page, false));
		}

		text_All.text = Local.Get ("ALL");
		text_1month.text = Local.Get ("1 month");
		text_3months.text = Local.Get ("3 months");

		GameFlowService.instance.ShowStats (-1);
	}


	void Update ()
	{
		// Unity also reports the Android back button as Escape, so both leave the list the same
		// way the close button does.
		if (Input.GetKeyDown (KeyCode.Escape)) {
			OnClickClose ();
		}
	}
	
	void FixedUpdate ()
	{
		// With no list there are no cells to update and nothing to snap.
		if (cloudListLevels == null) {
			return;
		}

		// Same cap as Refresh uses: with a Random cell and 11 levels, (11 + 1) / 6 = 2.
		if (page > (cloudListLevels.GetNumberOfLevels () + nbRandom) / NB_LEVEL_BY_PAGE) {
			page = (cloudListLevels.GetNumberOfLevels () + nbRandom) / NB_LEVEL_BY_PAGE;
		}

		// Only the centre page, cells 6 to 11, gets progress bars. With page 2, firstLevel is 6
		// and the loop covers global slots 12 to 17.
		int firstLevel = page * NB_LEVEL_BY_PAGE - NB_LEVEL_BY_PAGE;
		for (int n=NB_LEVEL_BY_PAGE; n<2*NB_LEVEL_BY_PAGE; n++) {
			int numLevel = firstLevel + n;
			if (numLevel >= 0 && numLevel < cloudListLevels.GetNumberOfLevels() + nbRandom) {
				PW_Level level = null;
				GameObject cellule = levelBox [n];
				if (cellule != null) {
					Transform progressBoxTransform = cellule.transform.FindChild ("progress");
					if (progressBoxTransform != null) {
						// As in Refresh, indices under nbRandom are the Random cell, which has no
						// progress bar; level n sits at list index n - nbRandom.
						if (numLevel >= nbRandom) {
	                        level = cloudListLevels.GetLevel(numLevel - nbRandom);
	                        // Progress below 1 scales the bar's width to that fraction, so 0.4
	                        // gives 40%. A finished level hides the bar.
	                        if (level.progress < 1) {
				                progressBoxTransform.localScale = new Vector3 (level.progress ,1, 1);
							} else {
				                progressBoxTransform.localScale = Vector3.zero;
				            }
						} else {
							progressBoxTransform.localScale = Vector3.zero;
						}
					}
				}
            }
        }

		// While InputInterface.Clic() returns true, the snapping below is skipped and the strip is
		// not pulled toward a snap point.
		if (InputInterface.Clic ()) {
			return;
		}

		// Thresholds sit a tenth of the way from the centre to each neighbour, at x = -150 and x =
		// 150. Past -150 the strip heads for the next page only if page is below the cap. Past 150
		// it heads for the previous page only if page is above 0. Otherwise it returns to the
		// centre.
		if (scrolling.anchoredPosition.x < (pageSnap [1] * 9 + pageSnap [2]) / 10 &&
		    page < (cloudListLevels.GetNumberOfLevels () + nbRandom) / NB_LEVEL_BY_PAGE) {
			currentScrollPage = 2;
		} else if (scrolling.anchoredPosition.x > (pageSnap [1] * 9 + pageSnap [0]) / 10 &&
		           page > 0) {
			currentScrollPage = 0;
		} else {
			currentScrollPage = 1;
		}

		// Moves 20% of the remaining distance each fixed step: going from x = -1000 toward -1500,
		// d is -100, then -80, and so on.
		float d = (pageSnap [currentScrollPage] - scrolling.anchoredPosition.x) * 0.2f;
		scrolling.anchoredPosition = new Vector3 (scrolling.anchoredPosition.x + d, scrolling.anchoredPosition.y);

		// The move counts as finished once a step is under 2 units, which means within 10 units of
		// the target. Then the page index changes, the strip jumps back to the centre and Refresh
		// redraws, so the new current page sits where the neighbour had arrived.
		if (Mathf.Abs (d) < 2) {
			if (currentScrollPage == 2) {
				OnClickNext ();
				scrolling.anchoredPosition = new Vector3 (pageSnap [1], scrolling.anchoredPosition.y);
				currentScrollPage = 1;
				Refresh ();
			} 
			if (currentScrollPage == 0) {
				OnClickPrevious ();
				scrolling.anchoredPosition = new Vector3 (pageSnap [1], scrolling.anchoredPosition.y);
				currentScrollPage = 1;
				Refresh ();
			}
		}
	}

	public override void Exit ()
	{
	}

	public void OnClickNext ()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);

		if (cloudListLevels == null) {
			return;
		}
		// The next page is requested from the cloud before the cap below is applied. Search lists
		// start no fetch here.
		page++;

		if (levelsType != LIST_LEVEL_TYPE.SEARCH) {
			Game.instance.StartCoroutine (GoogleCloudInterface.instance.GetListLevelsCloud (levelsType, page, false));
		}
		
		if (page > (cloudListLevels.GetNumberOfLevels()+nbRandom)/NB_LEVEL_BY_PAGE) {
			page = (cloudListLevels.GetNumberOfLevels()+nbRandom)/NB_LEVEL_BY_PAGE;
		}

		Refresh ();
	}

	public void OnClickSelectNews ()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_02_JUMP_1);
		
		// Each TOP list maps back to its plain list; any other type is kept as it is.
		switch(levelsType) {
		case LIST_LEVEL_TYPE.CLOUD_TOP_EASY:
			levelsType = LIST_LEVEL_TYPE.CLOUD_EASY;
			break;
		case LIST_LEVEL_TYPE.CLOUD_TOP_NORMAL:
			levelsType = LIST_LEVEL_TYPE.CLOUD_NORMAL;
			break;
		case LIST_LEVEL_TYPE.CLOUD_TOP_HARD:
			levelsType = LIST_LEVEL_TYPE.CLOUD_HARD;
			break;
		}
		cloudListLevels = Data.instance.LoadListLevels (levelsType, false);
		// The page is reset before the redraw, so the cells and the pager show the first page.
		page = 0;
		Refresh ();
		
		// Asks for page 0 to match the page reset above.
		Game.instance.StartCoroutine (GoogleCloudInterface.instance.GetListLevelsCloud (levelsType, 0, false));
	}
	
	public void OnClickSelectBest ()
	{
		// Only opens the delay dialog; the list changes in OnClickBestOfDelay.
		dialog_BestOf.SetActive (true);
		Game.Punch (dialog_BestOf);
	}
	
	public void OnClickSelectFavorites ()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_02_JUMP_1);

		sortBy = PW_ListLevels.SORT_BY.FAVORITES;
		RefreshListLevels ();
	}
	
	public virtual void OnClickSortBy ()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_02_JUMP_1);

		// Steps to the next sort value and wraps to 0 after the last value before COUNT.
		int v = (int)sortBy;
		v++;
		v %= (int)PW_ListLevels.SORT_BY.COUNT;
		sortBy = (PW_ListLevels.SORT_BY)v;
		// Refresh re-sorts through Sort, which chooses the order from levelsType.
		Refresh ();
	}
	
	public void OnClickPrevious ()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);

		// No fetch is started here; the earlier page comes from the list already held.
		page--;
		if (page < 0) {
			page = 0;
		}
		Refresh ();
	}
	
	public void OnClickClose ()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);
	
		// Favorites and untested lists return to the play menu; every other list returns to the
		// catalog.
		switch(levelsType) {
		case LIST_LEVEL_TYPE.CLOUD_FAVORITES:
		case LIST_LEVEL_TYPE.UNTESTED:
				Process.SetState (typeof(StatePlayMenu));
				break;
		default:
				Process.SetState (typeof(StatePlayCatalog));
				break;
		}
	}

	public void OnGetListLevelsCloudResult (PWEvent evt)
	{
		if (evt.success) {
			// The list is sorted here. RefreshListLevels then reads the list from Data again and
			// redraws.
			Sort ();
			RefreshListLevels ();
		} else {
			Debug.LogError ("OnGetParseListLevelsResult Failed");
		}
	}
	
	public void OnUpdateRemovedLevelResult (PWEvent evt)
	{
		if (evt.success) {
			RefreshListLevels ();
		} else {
			Debug.LogError ("Error retrieving files from cloud");
		}
	}
	
	void RefreshListLevels ()
	{
		// A null result leaves cloudListLevels null, so Refresh and FixedUpdate do nothing until a
		// list is set again.
		cloudListLevels = Data.instance.FindListLevels (levelsType);
		if (cloudListLevels == null) {
			return;
		}

		Refresh ();
	}
	
	void Refresh ()
	{
		if (cloudListLevels == null) {
			return;
		}

		// Only the easy, normal and hard lists get the Random cell, at global slot 0.
		switch (levelsType) {
		case LIST_LEVEL_TYPE.CLOUD_EASY:
		case LIST_LEVEL_TYPE.CLOUD_NORMAL:
		case LIST_LEVEL_TYPE.CLOUD_HARD:
				nbRandom = 1;
				break;
		default:
				nbRandom = 0;
				break;
		}
		
		if (page > (cloudListLevels.GetNumberOfLevels()+nbRandom)/NB_LEVEL_BY_PAGE) {
			page = (cloudListLevels.GetNumberOfLevels()+nbRandom)/NB_LEVEL_BY_PAGE;
		}

		Sort ();

		// Fills three pages of cells starting at (page - 1) * 6. Example: page 0, nbRandom 1, 10
		// levels. Slots -6 to -1 are hidden, slot 0 is Random, slots 1 to 10 show levels 0 to 9,
		// and slot 11 is hidden.
		int firstLevel = (page-1) * NB_LEVEL_BY_PAGE;
		for (int n=0; n<NB_LEVEL_BY_PAGE*3; n++) {
			int numLevel = firstLevel + n;
			if (numLevel >= 0 && numLevel < cloudListLevels.GetNumberOfLevels()+nbRandom) {
				PW_Level level = null;
				GameObject cellule = levelBox [n];
				// A null level tells SetCellule to draw the Random cell.
				if (numLevel >= nbRandom) {
					level = cloudListLevels.GetLevel (numLevel-nbRandom);
				}
				SetCellule (cellule, level);
			} else {
				levelBox [n].SetActive (false);
			}
		}
		
		// The right arrow is shown on every page, including the last.
		buttonLeft.SetActive (page != 0);
		buttonRight.SetActive (true);

		string s = "PAGE";
		switch(cloudListLevels.levelType) {
		case LIST_LEVEL_TYPE.CLOUD_EASY:
				s = Local.Get("EASY");
				break;
		case LIST_LEVEL_TYPE.CLOUD_TOP_EASY:
				s = "♥ "+Local.Get("EASY");
				break;
		case LIST_LEVEL_TYPE.CLOUD_NORMAL:
				s = Local.Get("MEDIUM");
				break;
		case LIST_LEVEL_TYPE.CLOUD_TOP_NORMAL:
				s = "♥ "+Local.Get("MEDIUM");
				break;
		case LIST_LEVEL_TYPE.CLOUD_HARD:
				s = Local.Get("HARD");
				break;
		case LIST_LEVEL_TYPE.CLOUD_TOP_HARD:
				s = "♥ "+Local.Get("HARD");
				break;
		case LIST_LEVEL_TYPE.UNTESTED:
				s = "UNTESTED";
				break;
		case LIST_LEVEL_TYPE.CLOUD_FAVORITES:
				s = Local.Get("FAVORITES");
				break;
		case LIST_LEVEL_TYPE.CLOUD_TOP:
				s = Local.Get("TOP");
				break;
		}
		// Shows the label and the one-based page. Page 0 of the easy list shows the localized EASY
		// followed by 1. TOP lists get a heart before the label, and types not named here keep
		// PAGE.
		textPager.text = s + " " + (1+page).ToString ();
	}
	
	void SetCellule (GameObject cellule, PW_Level level)
	{
		// Re-shows cells that Refresh may have hidden earlier.
		cellule.SetActive (true);

		Image background = cellule.GetComponent<Image> ();
		if (background != null) {
			// Blue marks the Random cell and levels whose IsInCache is true; green marks the rest.
			if(level == null || level.IsInCache () == true) {
				background.color = Game.instance.PW_Blue;
			} else {
				background.color = Game.instance.PW_Green;
			}
		}

		RawImage image = cellule.GetComponentInChildren<RawImage> ();
		if (image != null) {
			if(level == null) {
				image.texture = texture2DRandom;

			} else {
					    
				// Uses the first page's background texture when it is present. Otherwise the level
				// is asked to load a thumbnail into this image.
				PW_Page page = level.GetFirstPage();
				if(page != null && 
				   page.pageData != null && 
				   page.pageData.textureBackground != null) {
					image.texture = page.pageData.textureBackground;
				} else {
					level.LoadThumb(image);
				}
			}
		}
		
		Transform progressBoxTransform = cellule.transform.FindChild ("progress");
		if (progressBoxTransform != null) {
			// Progress is hidden on every cell here; FixedUpdate then sets it on the centre page.
			progressBoxTransform.localScale = Vector3.zero;
		}
	
		Transform pagesBoxTransform = cellule.transform.FindChild ("nbpages");
		if (pagesBoxTransform != null) {
			// The page-count badge appears only for levels with more than one page, for example
			// x3.
			if(level != null && level.GetNumberOfPages () > 1) {
				pagesBoxTransform.gameObject.SetActive (true);
				Text t = pagesBoxTransform.GetComponentInChildren<Text> ();
				t.text ="x"+ level.GetNumberOfPages ();
			} else {
				pagesBoxTransform.gameObject.SetActive (false);
			}
		}

		Transform checkBoxTransform = cellule.transform.FindChild ("check");
		if (checkBoxTransform != null) {
			if(level != null) {
				checkBoxTransform.gameObject.SetActive (ScoreInterface.instance.IsWin (level));
			} else {
				checkBoxTransform.gameObject.SetActive (false);
			}
		}
		
		Transform modeBoxTransform = cellule.transform.FindChild("mode");
		if(modeBoxTransform != null) {
			if(level == null) {
				modeBoxTransform.gameObject.SetActive(false);
			} else {
				switch(level.config.mode) {
				case LEVEL_MODE.MARIO_KILL_ALL_BLUE:
					modeBoxTransform.gameObject.SetActive(true);
					modeBoxTransform.GetComponent<Image>().sprite = spriteModeKillBlue;
					break;
				case LEVEL_MODE.MARIO_LEAVE_SHEET:
					modeBoxTransform.gameObject.SetActive(true);
					modeBoxTransform.GetComponent<Image>().sprite = spriteModeEscape;
					break;
				default:
					modeBoxTransform.gameObject.SetActive(false);
					break;
				}
			}
		}
		
		Transform maskBoxTransform = cellule.transform.FindChild ("mask");
		if (maskBoxTransform != null) {
			Image bg = maskBoxTransform.GetComponent<Image> ();
			Color color = new Color (0.5f, 0.5f, 0.5f, 0.7f);
			// The mask is grey by default, dark blue-green once the best score is above 0, and red
			// for a rejected level, which overrides the score colour. Alpha is forced to 0.7
			// afterwards because Color built from three values is opaque.
			if(level != null && level.myBestScore > 0) {
				color = new Color(0.1f, 0.3f, 0.4f);
			}
			if(level != null && level.status == PW_Level.STATUS.REJECTED) {
				color = Game.instance.PW_Red;
			}
			color.a = 0.7f;
			bg.color = color;
			
			Transform titleBoxTransform = maskBoxTransform.FindChild ("title");
			Text t = titleBoxTransform.GetComponent<Text> ();
			if(t != null) {
				if(level == null) {
					t.text = Local.Get("Random");
				} else {
					t.text = level.name;
				}
			}
	
			Transform textRunsTransform = maskBoxTransform.transform.FindChild ("Runs");
			if(textRunsTransform != null) {
				// Runs and likes are hidden for the Random cell and for counts below 1.
				if(level == null || level.runs < 1) {
					textRunsTransform.gameObject.SetActive(false);
				} else {
					textRunsTransform.gameObject.SetActive(true);
					Text t1 = textRunsTransform.GetComponentInChildren<Text> ();
					if(t1 != null) {
						t1.text = level.runs.ToString();
					}
				}
			}
			Transform textLikesTransform = maskBoxTransform.transform.FindChild ("Likes");
			if(textLikesTransform != null) {
				if(level == null || level.likes < 1) {
					textLikesTransform.gameObject.SetActive(false);
				} else {
					textLikesTransform.gameObject.SetActive(true);
					Text t1 = textLikesTransform.GetComponentInChildren<Text> ();
					if(t1 != null) {
						t1.text =level.likes.ToString();
					}
				}
			}
		}
	}
	
	private void OnClickLevel (int nbLevel)
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_06_MENU_FORWARD);

		if (cloudListLevels == null) {
			return;
		}
		// Maps a cell index on the current page to a list index. Page 1, cell 2 with a Random cell
		// gives 6 + 2 - 1 = 7. Only page 0, cell 0 with a Random cell gives -1, the Random cell.
		int numLevel = page * NB_LEVEL_BY_PAGE + nbLevel - nbRandom;
		if (numLevel == -1) {
			LoadRandomLevel ();
		} else {
			PW_Level level = cloudListLevels.GetLevel (numLevel);
                	
			// A level with no pages is not opened; the current page is fetched again instead.
			if(level.GetNumberOfPages() > 0) {
				Process.SetState (typeof(StateDetailLevel), level, levelsType);
			} else {
				OnClickForceReload();
			}
		}
	}

	private void LoadRandomLevel ()
	{
		// Requests a random level of the shown list's type.
		Game.instance.StartCoroutine (GoogleCloudInterface.instance.GetRandomLevel (cloudListLevels.levelType));
	}
	
	public void GetRandomLevelResult (PWEvent evt)
	{
		// On failure nothing happens and the list stays on screen.
		if (evt.success) {
			PW_Level level = evt.param1 as PW_Level;
			Process.SetState (typeof(StateLoadLevel), level);
		}
	}

	public void OnClickForceReload ()
	{
		// Same fetch as in Init and OnClickNext, but it passes true as the last argument where
		// every other fetch here passes false.
		Game.instance.StartCoroutine (GoogleCloudInterface.instance.GetListLevelsCloud (levelsType, page, true));
	}

	void OnGUI ()
	{
		// Debug overlay only: the level count and the list type, in black at y 215 and 230.
		if(Game.instance != null && Game.IsDebugMode) {
		
			GUIStyle guiStyle = new GUIStyle ();
			guiStyle.normal.textColor = Color.black;
			
			if (cloudListLevels != null) {
				int y = 200;
				y += 15;
				GUI.Label (Game.MyRect (10, y, 500, 50), "NbLevels = " + cloudListLevels.GetNumberOfLevels (), guiStyle);
				y += 15;
				GUI.Label (Game.MyRect (10, y, 500, 50), "Type = " + levelsType, guiStyle);
			}
		}
	}

    void Sort ()
    {
        // The order depends only on the list type. TOP lists sort by likes, untested by reverse
        // creation date, favorites by update date, and the rest by creation date.
        switch (levelsType) {
        case LIST_LEVEL_TYPE.CLOUD_TOP:
        case LIST_LEVEL_TYPE.CLOUD_TOP_EASY:
        case LIST_LEVEL_TYPE.CLOUD_TOP_NORMAL:
        case LIST_LEVEL_TYPE.CLOUD_TOP_HARD:
            cloudListLevels.Sort (PW_ListLevels.SORT_BY.LIKE);
            break;
        case LIST_LEVEL_TYPE.UNTESTED:
            cloudListLevels.Sort (PW_ListLevels.SORT_BY.REVERSE_CREATE_DATE);
            break;
        case LIST_LEVEL_TYPE.CLOUD_FAVORITES:
            cloudListLevels.Sort (PW_ListLevels.SORT_BY.UPDATE_DATE);
            break;
        default:
            cloudListLevels.Sort (PW_ListLevels.SORT_BY.CREATE_DATE);
            break;
        }
    }
	
	public void GetListLevelsSearchResult (PWEvent evt)
	{
		if (evt.success) {
			// A successful search replaces the shown list and stores it in Data. A failed search
			// returns to the catalog.
			cloudListLevels = evt.param1 as PW_ListLevels;
			Data.instance.SetListLevels (cloudListLevels);
			Refresh ();
		} else {
			Process.SetState (typeof(StatePlayCatalog));
		}
	}

	public void OnClickBestOfDelay (string delay)
	{
		GoogleCloudInterface.BEST_OF_DELAY bestOfDelay;
		// The delay arrives as "all", "3" or "1"; any other value falls back to three months.
		switch(delay) {
		case "all":
				bestOfDelay = GoogleCloudInterface.BEST_OF_DELAY.ALL_TIME;
				break;
		case "3":
				bestOfDelay = GoogleCloudInterface.BEST_OF_DELAY.THREE_MONTHS;
				break;
		case "1":
				bestOfDelay = GoogleCloudInterface.BEST_OF_DELAY.ONE_MONTH;
			break;
		default:
			bestOfDelay = GoogleCloudInterface.BEST_OF_DELAY.THREE_MONTHS;
			break;
		}

		GoogleAnalytics.LogEvent ("BestOf", bestOfDelay.ToString (), string.Empty);
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_02_JUMP_1);
				
		// Plain easy, normal and hard lists switch to their TOP variants. A list that is already
		// TOP is kept, so picking again only changes the delay.
		switch(levelsType) {
		case LIST_LEVEL_TYPE.CLOUD_EASY:
				levelsType = LIST_LEVEL_TYPE.CLOUD_TOP_EASY;
				break;
		case LIST_LEVEL_TYPE.CLOUD_NORMAL:
				levelsType = LIST_LEVEL_TYPE.CLOUD_TOP_NORMAL;
				break;
		case LIST_LEVEL_TYPE.CLOUD_HARD:
				levelsType = LIST_LEVEL_TYPE.CLOUD_TOP_HARD;
				break;
		}

		cloudListLevels = Data.instance.LoadListLevels (levelsType, false);
		page = 0;
		Refresh ();
		
		dialog_BestOf.SetActive (false);
		// The dialog is closed, then the TOP list is fetched with the chosen delay.
		Game.instance.StartCoroutine (GoogleCloudInterface.instance.GetListLevelsTop (levelsType, bestOfDelay, false));
	}
}
