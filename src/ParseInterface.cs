using UnityEngine;

/// <summary>
/// Holds no state and no behavior; only the empty constructor exists.
/// </summary>
public class ParseInterface {

	public ParseInterface() {
	} // method
} // class
