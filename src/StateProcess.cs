/*
 * Base for the game's screens. Subclasses supply Init and Exit, SetExtra hands over two payloads
 * and the previous state type, and Initialize records the start time.
 */
using UnityEngine;

public abstract class StateProcess : MonoBehaviour 
{	
	protected object extra;
	protected object extra2;
	protected float startTime;
	public System.Type previousState;
	
	protected StateProcess()
	{
	}
	
	abstract public void Exit();
	abstract public void Init();
	
	public void SetExtra(object obj, object obj2, System.Type _previousState)
	{
		extra = obj;
		extra2 = obj2;
		previousState = _previousState;
	}
	
	public void Initialize()
	{
		startTime = Time.time;
	}
}
