/*
 * Static helpers that read the touch screen for positions, tap and hold tests, and two-finger
 * distance and pinch measures. Two values persist between calls: the pinch length kept by molette,
 * and the frame-to-frame movement of the first touch, which Update computes and deltaPosition
 * returns, so that value only changes while an instance of the component is active.
 */
using UnityEngine;


// InputInterface .   Last modified : 13/07/2013

public class InputInterface:MonoBehaviour
{
  private static float _previousPinch=0;
  private static Vector3? _previousPosition=null;

  private static Vector3? _deltaPosition=null;

  public static int touchCount()
  {
    return Input.touchCount;
  }

  public static Vector3 position()
  {
    if (Input.touchCount>0)
      return Input.touches [0].position;
    else
      return Vector3.zero; 
  }

  public static Vector3 positionMean()
  {
    if (Input.touchCount>1)
      return (Input.touches [0].position+Input.touches [1].position)/2.0f;
    else
      if (Input.touchCount>0)
        return Input.touches [0].position;
      else
        return Vector3.zero; 
  }



  // retourn l'appuis lorsque que le premier doigt touche l'écran
  public static bool ClicDown()
  {
    // ClicDown and ClicUp both require exactly one touch, so a second finger on screen makes them
    // return false.
    return ((Input.touchCount==1 && Input.touches [0].phase==TouchPhase.Began));
  }

  public static bool ClicUp()
  {
    return ((Input.touchCount==1 && Input.touches [0].phase==TouchPhase.Ended));
  }

  /// <summary>
  /// Unlike the overload without a zone, any touch count is accepted, and the first touch that
  /// began inside the rectangle, in screen pixels, returns true.
  /// </summary>
  public static bool ClicDown(Rect zone)
  {
    for (int i=0; i<Input.touchCount; i++)
    {
      if (Input.touches [i].phase==TouchPhase.Began && zone.Contains(Input.touches [i].position))
        return true;
    }
    return false;
  }


  // retourn l'appuis
  public static bool Clic(Rect zone)
  {
    // A touch counts as held in the Began, Moved or Stationary phase, so a touch ending this frame
    // does not.
    for (int i=0; i<Input.touchCount; i++)
    {
      if (Input.touches [i].phase==TouchPhase.Stationary ||
        Input.touches [i].phase==TouchPhase.Moved ||
        Input.touches [i].phase==TouchPhase.Began)
      {
        if (zone.Contains(Input.touches [i].position))
          return true;
      }
    }
    return false;
  }

  // retourn l'appuis
  public static bool Clic()
  {
    for (int i=0; i<Input.touchCount; i++)
    {
      if (Input.touches [i].phase==TouchPhase.Stationary ||
        Input.touches [i].phase==TouchPhase.Moved ||
        Input.touches [i].phase==TouchPhase.Began)
      {
        return true;
      }
    }
    return false;
  }

  // (il faut deux points à l'écran)
  public static bool HasTwoPoints()
  {
    // Exactly two touches, both past their Began phase, are needed; a finger just landing or
    // lifting makes it false.
    if (Input.touchCount==2)
    {
      if (Input.touches [0].phase==TouchPhase.Stationary ||
        Input.touches [0].phase==TouchPhase.Moved)
      {
        if (Input.touches [1].phase==TouchPhase.Stationary ||
          Input.touches [1].phase==TouchPhase.Moved)
        {
          return true;
        }
      }
    }
    return false;
  }

  // retourne la distance entre deux points à l'écran (s'il y en a 2)
  public static float DistanceTwoPoints(Camera camera=null)
  {
    if (Input.touchCount==2)
    {
      if (Input.touches [0].phase==TouchPhase.Stationary ||
        Input.touches [0].phase==TouchPhase.Moved)
      {
        if (Input.touches [1].phase==TouchPhase.Stationary ||
          Input.touches [1].phase==TouchPhase.Moved)
        {
          // Without a camera the result is in screen pixels; with one, both points are projected
          // at a distance from the camera equal to minus its z position, giving a distance in
          // world units.
          if (camera==null)
          {
            var p1=new Vector2(Input.touches [0].position.x, Input.touches [0].position.y);
            var p2=new Vector2(Input.touches [1].position.x, Input.touches [1].position.y);
            return Vector2.Distance(p1, p2);
          }

          var pos1=camera.ScreenToWorldPoint(new Vector3(Input.touches [0].position.x, Input.touches [0].position.y, -camera.transform.position.z));
          var pos2=camera.ScreenToWorldPoint(new Vector3(Input.touches [1].position.x, Input.touches [1].position.y, -camera.transform.position.z));

          return Vector3.Distance(pos1, pos2);
        }
      }
    }
    return -1.0f;
  }

  // retourne la deifference pour zoomer 
  public static float molette()
  {
    if (Input.touchCount==2)
    {
      if (Input.touches [0].phase==TouchPhase.Stationary ||
        Input.touches [0].phase==TouchPhase.Moved)
      {
        if (Input.touches [1].phase==TouchPhase.Stationary ||
          Input.touches [1].phase==TouchPhase.Moved)
        {
          float pinch=0.0f;
          float currentPinch=(Input.touches [0].position-Input.touches [1].position).magnitude;

          // The first frame of a pinch only records the length and returns 0; later frames return
          // 0.2 of the change, so 150 then 200 pixels gives 10.
          if (_previousPinch>0)
          {
            pinch=currentPinch-_previousPinch;
          }

          _previousPinch=currentPinch;

          return pinch*0.2f;
        }
      }
      // Resets only when two touches exist but one is not held; with any other touch count the
      // stored length is kept.
      _previousPinch=0.0f;
    }
    return 0.0f;
  }

  public static Vector3 deltaPosition()
  {
    return _deltaPosition??Vector3.zero;
  }

  /// <summary>
  /// Start this instance.
  /// </summary>
  void Start()
  {

  }

  /// <summary>
  /// Update this instance.
  /// </summary>
  void Update()
  {
    if (Input.touchCount>0)
    {
      var position=(Vector3)Input.touches [0].position;

      // The first frame of a touch only stores the position, so the delta stays null and
      // deltaPosition returns zero until the next frame.
      if (_previousPosition.HasValue)
      {
        _deltaPosition=position-_previousPosition;
      }

      _previousPosition=position;
    }
    else
    {
      _deltaPosition=null;
      _previousPosition=null;
    }
  }
}
