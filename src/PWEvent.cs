using UnityEngine;

/// <summary>
/// One message of Process.SendEvent: the handler's name, the result, and up to two values that
/// the handler casts back to what the sender put in.
/// </summary>
public class PWEvent {
	public string method;
	public bool success;
	public object param1;
	public object param2;
}
