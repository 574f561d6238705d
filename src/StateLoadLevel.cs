/*
 * Loading screen between a level's detail and play screens. Init loads the level's data; if the
 * data is already loaded but holds no shapes, it erases the local file and goes to the main menu.
 * FixedUpdate then steps through one stage per call: it shows progress, clears leftover objects
 * once progress reaches 1, generates meshes on the next step, and switches to StatePlayLevel once
 * the meshes report loaded. Escape returns to the screen matching the level's type.
 */
using UnityEngine;
using UnityEngine.UI;

public class StateLoadLevel : StateProcess
{
	public RawImage downloadImageLevel ;
	public Text downloadText ;
	
	public Text textLevelTitle;
	public Transform loadingIcon ;

	private bool debug ;

	bool generateMeshesRequest ;
	bool generateMeshesRequestDone ;

	PW_Level level ;

	public override void Init()
	{
		level = (PW_Level)extra;
		if ( level == null )
		{
			Debug.LogError( "Level.Generate: Null level extra" );
			return ;
		}
		
		// Vérifie si les donnees sont presentes et pas égales a  zero
		if ( level.IsLoaded() == false )
		{
			level.LoadData() ;
		}
		else
		{
			int nbShapes = 0;
			foreach (PW_Page page in level.pages)
			{
				if (page.pageData != null)
				{
					// Shapes are counted over pages that have data.
					nbShapes += page.pageData.shapes.Count;
				}
			}

			if (nbShapes == 0)
			{
				level.EraseLocalFile();
				Process.SetState( typeof(StateMainMenu) ) ; 
				return ;
			}
		}

		downloadImageLevel.texture = level.thumb;
		downloadText.text = "0%" ;

		generateMeshesRequest = false ;
		generateMeshesRequestDone = false ;

		textLevelTitle.text = level.name ;
	}

	public void FixedUpdate()
	{
		// Progress is shown as a percentage; for example, 0.45 shows "45%".
		downloadText.text = level.progress.ToString("0%");

		if ( level.progress >= 1.0f && generateMeshesRequest == false  )
		{
			if ( debug == true ){ Debug.Log( "generateMeshesRequest" ) ; }

			int i = 0 ;
			GameObject gobj = null ;
			// Destroys root objects named 0, 1, 2 and so on, stopping at the first missing index.
			while( (gobj = GameObject.Find( "/" + i )) != null )
			{
				Destroy( gobj ) ;
				i++ ;
			}

			generateMeshesRequest = true ;
		}
		else if ( generateMeshesRequest == true && generateMeshesRequestDone == false )
		{
			if ( debug == true ){ Debug.Log("generateMeshesRequestDone" ) ; }
			generateMeshesRequestDone = true;

			// Runs one fixed step after the cleanup.
			level.GenerateMeshes( COLLISION_TYPE.COL_2D_POLYGON ) ;
		}
		else if ( generateMeshesRequestDone == true && level.IsMeshesLoaded() == true )
		{
			if ( debug == true ){ Debug.Log("generateMeshesRequestDone" ) ; }

			Process.SetState( typeof(StatePlayLevel), level, extra2 ) ;
		}
		else
		{
			// The icon turns 2 degrees per fixed step while no stage fires.
			loadingIcon.Rotate( Vector3.forward, 2 ) ;
		}
	}

	public void Update()
	{
		if ( Input.GetKeyDown(KeyCode.Escape) )
		{
			OnClickClose() ;
		}		
	}

	public override void Exit()
	{
	}

	public void OnClickClose()
	{
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_05_MENU_BACKWARD);
		// Local levels go to the local list, unrated ones to the unrated screen, and others back
		// to the detail screen.
		if ( level.type == LIST_LEVEL_TYPE.LOCAL )
		{
			Process.SetState( typeof(StateListLevelsLocal) );
		}
		else if ( level.type == LIST_LEVEL_TYPE.UNRATED )
		{
			Process.SetState( typeof(StateUnratedLevel), level, false );
		}
		else 
		{
			Process.SetState( typeof(StateDetailLevel), level );
		}
	}
}
