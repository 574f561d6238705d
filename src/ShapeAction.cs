/*
 * Gives each level shape its behaviour. A shape starts asleep without a rigidbody, and each
 * collision looks up a TOUCH_ACTION in level.config.blocHitAction, indexed by this shape's type
 * and the other's (MARIO for players), then carries it out. Waking sets awakeAlarm, and Update
 * tints the shape red until the alarm passes, then adds a Rigidbody or Rigidbody2D. Killing
 * releases the shape from the level, removes its colliders and destroys the object 2 s later;
 * shapes falling below y -1000 are killed too.
 */
using UnityEngine;


public class ShapeAction : MonoBehaviour
{
    public PW_Shape shape;
    public PW_Level level;

    const int maxAge = 0;
    public bool killed = false;
    public float killedAlarm;
    public bool sleeping = false;
    /// <summary>
    /// A value of -1 means no wake is pending; Start resets it there.
    /// </summary>
    public float awakeAlarm = -1f;

    // Use this for initialization
    void Start()
    {
        awakeAlarm = -1;
        sleeping = true;
        killed = false;
        killedAlarm = 0;
    }

    // Update is called once per frame
    void Update()
    {
        if (killed == true)
        {
            // Colour channels equal the seconds left, starting at 2, so the shape dims to black
            // over its final second before being destroyed.
            transform.GetComponent<Renderer>().material.color = new Color(killedAlarm - Time.time, killedAlarm - Time.time, killedAlarm - Time.time, 1);
            if (killedAlarm < Time.time)
            {
                Destroy(gameObject);
                return;
            }
        }

        if (transform.position.y < - 1000  )
        {
            KillRequest();
        }

		// step pattern
        if (shape.type != PW_Shape.SHAPE_TYPE.STEP  || sleeping)
        {
            // Non-STEP shapes act every frame; a STEP shape acts only while still asleep.
            shape.DoAction();
        }

        if (sleeping == true)
        {
            if (awakeAlarm > 0)
            {
                // Red is 1 − 5·remaining, so it is 0.5 with 0.1 s left and reaches 1 at the alarm.
                transform.GetComponent<Renderer>().material.color = new Color(1 - 5 * (awakeAlarm - Time.time), 0, 0, 1);

                if (Time.time > awakeAlarm  )
                {
                    // awakeAlarm stays positive after waking; AWAKE_THEN_EXPLODE_ONCE reads that
                    // as "not yet exploded".
                    sleeping = false;
                    transform.GetComponent<Renderer>().material.color = new Color(1, 1, 1, 1);
                    AwakePhysic();
                }
            }
        }
    }


    void KillRequest()
    {
        // Repeated kill requests are ignored, so the sound and the level release happen once.
        if (killed == true)
        {
            return;
        }

        AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_09_COIN);
        
		// Unlinks the shape data from this object before the level releases it.
		shape.gameObject = null;

        killed = true;
        killedAlarm = Time.time + 2;

        level.ReleaseShapeRecon(shape);

        // Without colliders, the fading shape triggers no further touch actions.
        Destroy(GetComponent<Collider>());
        Destroy(GetComponent<Collider2D>());
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        GameObject OtherGameObject = collision.collider.gameObject ;

        // Only the first contact is used, and collisions reporting no contacts are ignored. A
        // shape-on-shape hit stops here, since the other shape handles its own side.
        if (collision.contacts.Length > 0)
        {
            Vector3 point = collision.contacts[0].point ;
            Vector3 normal = collision.contacts[0].normal ;

            ShapeAction shapeAction = OtherGameObject.GetComponent<ShapeAction>();
            if (shapeAction != null)
            {
                // I'm a shape , I touch... 
                PW_OnShapeCollisionEnter(shapeAction,point,normal);
                return;
            }


            PlayerControl playerControl = OtherGameObject.GetComponent<PlayerControl>();

            if (playerControl != null)
            {
                // The shape reacts with the normal as given, then the player gets the same point
                // with the normal reversed.
                PW_OnPlayerCollisionEnter(playerControl,point,normal);
                // I'm a player , I touch....
                playerControl.PW_OnCollisionEnter(this,point,-normal);
            }
        }
    }

    /// <summary>
    /// Same dispatch as the 2D handler, for shapes colliding through 3D physics.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {

        GameObject OtherGameObject = collision.collider.gameObject;

        if (collision.contacts.Length > 0)
        {
            Vector3 point = collision.contacts[0].point;
            Vector3 normal = collision.contacts[0].normal;

            ShapeAction shapeAction = OtherGameObject.GetComponent<ShapeAction>();
            if (shapeAction != null)
            {
                // I'm a shape , I touch... 
                PW_OnShapeCollisionEnter(shapeAction, point, normal);
                return;
            }


            PlayerControl playerControl = OtherGameObject.GetComponent<PlayerControl>();

            if (playerControl != null)
            {
                PW_OnPlayerCollisionEnter(playerControl, point,normal);
                // I'm a player , I touch....
                playerControl.PW_OnCollisionEnter(this,point,-normal);
            }
        }

    }

    void AwakePhysic(float delay)
    {
        // Ignored when the shape is already physical or a wake is pending, so repeated touches
        // neither restart the countdown nor replay the sound.
        if (GetComponent<Rigidbody2D>() != null || GetComponent<Rigidbody>() != null || awakeAlarm > 0)
        {
            return;
        }
        
		AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_11_ALIVE);

		awakeAlarm = Time.time + delay;


    }

    void AwakePhysic()
    {
        // MeshCollider shapes get a 3D Rigidbody held in the plane and able to spin only about Z;
        // all other shapes get a Rigidbody2D. Both use continuous collision detection.
        if (GetComponent<Rigidbody2D>() != null || GetComponent<Rigidbody>() != null)
        {
            return;
        }

        if (gameObject.GetComponent<MeshCollider>() != null)
        {
            gameObject.AddComponent(typeof(Rigidbody));
            GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezePositionZ;
            GetComponent<Rigidbody>().collisionDetectionMode = CollisionDetectionMode.Continuous;
        }
        else
        {
            gameObject.AddComponent(typeof(Rigidbody2D));
            GetComponent<Rigidbody2D>().collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        }
        GetComponent<Renderer>().material.color = Color.white;
    }

    public void PW_OnPlayerCollisionEnter( PlayerControl playerControl, Vector2 point,Vector2 normal )
    {
        if(killed)
        {
            return;
        }
        
        if(playerControl == null)
        {
            return;
        }
    

        if(shape == null)
        {
            return;
        }
       
        // Row is this shape's type, and the column is MARIO for any player.
        LevelConfig.TOUCH_ACTION touchAction = level.config.blocHitAction[(int)shape.type , (int)PW_Shape.SHAPE_TYPE.MARIO];
        DoTouchAction(touchAction, point,normal);
    }

    void PW_OnShapeCollisionEnter( ShapeAction shapeActionCollide,Vector2 point,Vector2 normal)
    {
        if (killed)
        {
            return;
        }

        if (shapeActionCollide == null)
        {
            return;
        }

        // Both shapes receive the collision, so each one looks up and runs its own side of the
        // table.
        LevelConfig.TOUCH_ACTION touchAction = level.config.blocHitAction[(int)shape.type , (int)shapeActionCollide.shape.type];
        DoTouchAction(touchAction, point, normal);
    }

    void DoTouchAction(LevelConfig.TOUCH_ACTION touchAction, Vector2 point,Vector2 normal)
    {
       
        switch (touchAction)
        {
            // Only schedules the wake after 0.1 s; nothing else happens on this touch.
            case LevelConfig.TOUCH_ACTION.AWAKE_THEN_FALL:
                if (GetComponent<Rigidbody2D>() == null)
                {
                    AwakePhysic(0.1f);
                }
                break;

            case LevelConfig.TOUCH_ACTION.AWAKE_THEN_EXPLODE_ONCE:
                if (GetComponent<Rigidbody2D>() == null)
                {
                    AwakePhysic(0.2f);
                }
                // The first touch once awake explodes it; awakeAlarm, cleared here, makes it once
                // (a player's touch comes twice, the second time with the normal reversed).
                else if (awakeAlarm > 0)
                {
                    awakeAlarm = -1;
                    goto case LevelConfig.TOUCH_ACTION.BOUNCE;
                }
                break;

            // Falls through to BOUNCE at once, but BOUNCE needs a Rigidbody2D, so touching a
            // sleeping shape only starts its wake.
            case LevelConfig.TOUCH_ACTION.AWAKE_THEN_BOUNCE:
                if (GetComponent<Rigidbody2D>() == null)
                {
                    AwakePhysic(0.1f);
                }
                goto case LevelConfig.TOUCH_ACTION.BOUNCE;

            case LevelConfig.TOUCH_ACTION.AWAKE_THEN_MOVE:
                if (GetComponent<Rigidbody2D>() == null)
                {
                    AwakePhysic(0.1f);
                }
                goto case LevelConfig.TOUCH_ACTION.MOVE;

            // Impulse along the contact normal of 180·zoom; MOVE uses only 1·zoom, a much smaller
            // nudge.
            case LevelConfig.TOUCH_ACTION.BOUNCE:
                if (GetComponent<Rigidbody2D>() != null)
                {
                    GetComponent<Rigidbody2D>().AddForce(normal * 180.0f * level.zoom, ForceMode2D.Impulse);
                }
                break;


            case LevelConfig.TOUCH_ACTION.MOVE:
                if (GetComponent<Rigidbody2D>() != null)
                {
                    GetComponent<Rigidbody2D>().AddForce(normal * level.zoom, ForceMode2D.Impulse);
                }
                break;


            // Any kind of touch can kill, depending only on the table entry.
            case LevelConfig.TOUCH_ACTION.KILL:
                KillRequest();
                break;
        }
    }
   
}
