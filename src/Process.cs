/*
 * Switches the game between screen states and passes events to them. Each state is a StateProcess
 * component on a child of this singleton. SendEvent can be called from any thread: it puts a
 * PWEvent on a locked queue. Update then sends one queued event per frame, through SendMessage, to
 * every active child. SetState exits and hides the current state, finds or creates the child that
 * holds the new type, sets the white background from its tag, and then hands over the extras
 * before calling Initialize and Init. Awake must run first, because SetState reads the children of
 * instance.
 */
using UnityEngine;
using System;
using System.Collections;

public class Process : MonoBehaviour
{
	public GameObject background;
	public GameObject backgroundWhite;
	public GameObject backgroundCadre;

	/// <summary>
	/// Set in Awake. SetState reaches the children through it, so it must be set before any state
	/// change.
	/// </summary>
	public static Process instance = null;

	/// <summary>
	/// The screen now shown. It is null before the first SetState, and briefly null between the old
	/// state's Exit and the lookup of the new one.
	/// </summary>
	public static StateProcess stateProcess;
	public string stateRequest = string.Empty;
	/// <summary>
	/// Posting threads add to this list through SendEvent and the main-thread Update removes from
	/// it. Both do so while holding a lock on the list itself.
	/// </summary>
	private static ArrayList messsageList = new ArrayList();
	/// <summary>
	/// Assigned before the lookup loop, so the loop and the creation path both read the new type
	/// through the state property.
	/// </summary>
	public static System.Type _state = null;
	
	public static void SendEvent(string method, bool success)
	{
		SendEvent(method, success, null, null);
	}
	public static void SendEvent(string method, bool success, object param)
	{
		SendEvent(method, success, param, null);
	}
	/// <summary>
	/// The method name becomes the SendMessage target. A state receives the event by declaring a
	/// public method of that name that takes a PWEvent, as CountUnratedLevelResult does.
	/// </summary>
	public static void SendEvent(string method, bool success, object param1, object param2)
	{
		PWEvent pw = new PWEvent();
		pw.method = method;
		pw.success = success;
		pw.param1 = param1;
		pw.param2 = param2;
		
		lock (messsageList)
		{
			messsageList.Add(pw);
		}
	}
	/// <summary>
	/// Sends only the oldest event each frame, so three queued events take three frames. Children
	/// without a matching method ignore it, and the event is removed even if no child handled it.
	/// </summary>
	void Update()
	{
		if(messsageList.Count > 0)
		{
			lock (messsageList)
			{
				PWEvent pw = (PWEvent)messsageList[0];
				for(int i=0; i< transform.childCount; i++)
				{
					Transform transformChild = transform.GetChild(i);
					if(transformChild.gameObject.activeInHierarchy)
						transformChild.gameObject.SendMessage(pw.method, pw, SendMessageOptions.DontRequireReceiver);
				}
				messsageList.RemoveAt(0);
			}
		}
	}

	/// <summary>
	/// If the name does not resolve, SetState receives null, logs it and returns early, so the
	/// current state stays active.
	/// </summary>
	public void SetNextState(string stateName)
	{
		Type newState = System.Type.GetType(stateName);
		if (newState == null)
			Debug.LogError("Cannot find type "+stateName);
		SetState(newState, null, null);
	}

	public static void SetState(Type newState)
	{
		SetState(newState, null, null);
	}

	public static void SetState(Type newState, object extra)
	{
		SetState(newState, extra, null);
	}

	/// <summary>
	/// A null type returns before anything changes. The old state runs Exit before the new state
	/// runs Init, and the old type reaches the new state as the third argument of SetExtra.
	/// </summary>
	public static void SetState(Type newState, object extra, object extra2)
	{
		if(Game.IsDebugMode)
			Debug.Log("===================> "+newState+" <===================");

		Type oldProcessType = null;
		if (newState == null)
		{
			Debug.LogError("=> NULL STATE");
			return;
		}

		GoogleAnalytics.LogScreen(newState.ToString());
		
		// si une fenetre est active on la desactive :
		if(stateProcess != null)
		{
			oldProcessType = stateProcess.GetType();
			stateProcess.Exit();
			stateProcess.gameObject.SetActive(false);
			stateProcess = null;
		}
		
		_state = newState;
		
		// on recupere la window si elle existe deja
		for(int i=0; stateProcess == null && i<instance.transform.childCount; i++)
		{
			Transform child = instance.transform.GetChild(i);
			stateProcess = child.gameObject.GetComponent(state) as StateProcess;
		}
		
		// elle n existe pas, on la cree
		if(stateProcess == null)
		{		
			// newState must derive from StateProcess, or the cast on the AddComponent result
			// throws.
			Debug.LogWarning("Not existing state + "+state.ToString());
			
			GameObject go = new GameObject();
			go.name = state.ToString();
			go.transform.parent = instance.transform;
			stateProcess = (StateProcess)go.AddComponent(_state);
		}
		else if(!stateProcess.gameObject.activeInHierarchy)
		{
			stateProcess.gameObject.SetActive(true);
		}

		// States tagged "white" show backgroundWhite. It is only placed at (0, -90, 0) at the
		// moment it is switched on.
		if(stateProcess.gameObject.tag == "white")
		{
			if(!instance.backgroundWhite.activeInHierarchy)
			{
				instance.backgroundWhite.SetActive(true);
				instance.backgroundWhite.transform.localPosition = -Vector3.up*90;
			}

		}
		else
		{
			instance.backgroundWhite.SetActive(false);
		}
		
		// SetExtra comes first because Init in the states reads extra and extra2.
		stateProcess.SetExtra(extra, extra2, oldProcessType);
		stateProcess.Initialize();
		stateProcess.Init();
		extra = null;
	}

	public static Type state
	{
		get
		{
			return _state;
		}
	}

	/// <summary>
	/// Matches the exact type only, so a subclass of T gives null.
	/// </summary>
	public static T GetProcess<T>() where T : StateProcess
	{
		if(stateProcess.GetType() == typeof(T))
		{
			return stateProcess as T;
		}
		else
		{
			return null;
		}
	}

	public StateProcess GetProcess(Type stateType)
	{
		if(stateProcess.GetType() == (stateType))
		{
			return stateProcess;
		}
		else
			return null;
	}

	/// <summary>
	/// Local.Init runs here, before any state's Init calls Local.Get. Children not on layer 8 are
	/// centred and hidden so that none shows until SetState turns it on.
	/// </summary>
	void Awake()
	{
		if(instance != null)
		{
			Debug.LogError("Invalid singleton:!");
		}
		instance = this;

		Local.Init();
		for(int i=0; i<transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if(child.gameObject.layer != 8)
			{
				child.GetComponent<RectTransform>().localPosition = Vector3.zero;
				child.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// In debug mode, draws the current state's name in lowercase at the top-left corner.
	/// </summary>
	void OnGUI()
	{
		if(Game.IsDebugMode && stateProcess != null)
		{
			GUI.contentColor = Color.white;
			GUI.Label(new Rect(0, 0, 400, 50), stateProcess.ToString().ToLower());
		}
	}
}
