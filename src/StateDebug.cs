/*
 * Runs level processing over every PNG in the game's path, one file after another. The compute
 * button fills a file list, and whenever no processor is active OnGUI pops the first file and
 * starts a PW_LevelProcessing on it. Every file shares one level. Update calls Compute each frame
 * and drops the processor on DONE or ERROR, which lets OnGUI start the next file. CANCEL empties
 * the list and drops the processor.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class StateDebug : StateProcess 
{	
	private PW_LevelProcessing levelProcessing = null;

	private PW_Level level =null;
	private ArrayList fileToCompute = new ArrayList(); //type string
	public StateDebug()
	{
	}

	public override void Init ()
	{
		levelProcessing = null;
		level =null;
	}


	public void Update()
	{
		
		if(levelProcessing!=null)
		{
			levelProcessing.Compute();
			// The processor waits at PARSE_COLOR_DONE for its caller to go on to the meshes.
			if(levelProcessing.step == PW_LevelProcessing.STEP.PARSE_COLOR_DONE)
				levelProcessing.step = PW_LevelProcessing.STEP.COMPUTE_MESHES;
			
			if(levelProcessing.step == PW_LevelProcessing.STEP.DONE || levelProcessing.step == PW_LevelProcessing.STEP.ERROR)
			{
				levelProcessing = null;
			}
		}
	}

	public override void Exit ()
	{

	}

	
	public void OnGUI()
	{
        // The menu shows only when no processor is running and no files are waiting.
        if (levelProcessing == null && (fileToCompute == null || fileToCompute.Count == 0))
        {
            if (GUI.Button(Game.MyRect(0, 80, 200, 40), "Compute Full Test"))
            {
                string[] files = Directory.GetFiles(Game.instance.path, "*.png");

                if (files != null)
                {

                    for (int i = 0; i < files.Length; i++)
                    {
                        fileToCompute.Add(files[i]);
                    }
                }

                // The level is created on the first press and reused for every file and for later
                // runs until Init clears it.
                if (level == null)
                {
                    level = new PW_Level(LIST_LEVEL_TYPE.NONE);

                }
            }


            if (GUI.Button(Game.MyRect(0, 400, 200, 40), "BACK"))
            {
                Process.SetState(typeof(StateMainMenu));
            }
            return;
        }

        // The next file starts here, on a GUI pass after Update has cleared the previous
        // processor.
        if (levelProcessing == null && fileToCompute.Count > 0)
        {
            string file = (string)fileToCompute[0];
            fileToCompute.RemoveAt(0);

            levelProcessing = new PW_LevelProcessing(level, null, file);

            levelProcessing.Start();
            return;
        }

        if (levelProcessing != null)
        {

            // A progress of 0.374 shows as 37%, and the bar is 500 times the progress wide, 187
            // units in that case.
            GUI.Label(Game.MyRect(80, 300, 400, 50),
                      string.Empty + ((int)(100 * levelProcessing.progress)) + "%"
                      );

            GUI.DrawTexture(Game.MyRect(150, 300, 500 * levelProcessing.progress, 50), Game.instance.textureRed);
            if (Game.IsDebugMode)
            {
                GUI.Label(Game.MyRect(200, 300, 500, 50), levelProcessing.step.ToString().ToLower());

            }


            if (GUI.Button(Game.MyRect(0, 400, 200, 40), "CANCEL"))
            {
                fileToCompute.Clear();
                levelProcessing = null;
            }
        }


        
	}

}
