/*
 * Each physics step shrinks the anchored position by a tenth, sliding the element toward its
 * anchor; pos mirrors it.
 */
using UnityEngine;

public class MoveUp : MonoBehaviour
{
    public Vector3 pos;
    public RectTransform rt;

	void Start ()
	{
		rt = GetComponent<RectTransform>();
	}
	
	void FixedUpdate ()
    {
        rt.anchoredPosition *= 0.9f;
        pos = rt.anchoredPosition;
    }
}
