using UnityEngine;

public class ShakeMe : MonoBehaviour {

	public float speed = 25.0f ;
	public float amplitude = 5.0f ;

	// Update is called once per frame
	void Update () {
		// Rotation swings between -amplitude and +amplitude degrees around Z, driven by global
		// time.
		transform.localRotation = Quaternion.Euler( 0,0,amplitude * Mathf.Cos(speed * Time.time));
	}
}
