/*
 * Keeps one shared sound player whose on/off choice persists in PlayerPrefs; PlayAudio uses the
 * main camera's AudioSource, found in Start, and picks a clip by using the enum value as an index.
 */
using UnityEngine;

public class AudioInterface : MonoBehaviour
{ 
    public static AudioInterface instance;
    public AudioClip[] audioClipList;
    AudioSource audioSource;
	public bool audioEnable= true;


	void Awake()
	{
		if (instance != null)
		{ Debug.LogError("Not a null singleton!"); }
		
		audioEnable = PlayerPrefs.GetInt("audioEnable",1)==1;
		instance = this;
	}


	public bool SwitchAudio()
	{
		if( audioEnable)
		{
			audioEnable = false;
			PlayerPrefs.SetInt("audioEnable", 0);
		}
		else 
		{
			audioEnable  = true;

			// Turning sound on deletes the key instead of storing 1, so Awake's default of 1
			// restores it.
			if(PlayerPrefs.HasKey("audioEnable"))
			{
				PlayerPrefs.DeleteKey("audioEnable");
			}
		}

		return audioEnable ;
	}


    void Start()
	{
        audioSource = Camera.main.GetComponent<AudioSource>();
    }

	public void PlayAudio(AUDIO_TYPE audioType)
	{
        if (audioSource == null)
        { 
            return;
        }
		if (audioEnable  )
		{
            if ((int)audioType < 0 ||  (int)audioType >= audioClipList.Length )
            {
                return;
            }
            audioSource.PlayOneShot(audioClipList[(int)audioType]);
		}


	}


}
