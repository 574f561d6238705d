/*
 * Controls a body steered by device tilt. Update copies the accelerometer into Physics2D.gravity
 * scaled by 100, spins the transform to match its Rigidbody2D velocity, and flashes the mesh red
 * and white while dead. A 3D collision with a RED shape kills the player, and Restart clears any
 * 3D Rigidbody velocity.
 */
using UnityEngine;
public class PlayerControlPhysics : PlayerControl
{
    private struct PW_Input
    {
        public bool clic;		
        public bool clicDown;	
        public Vector2 position;
    }
    
    private PW_Input wpInput = new PW_Input();
    private const float appliedForceOnGround = 20;
    private const float appliedForceInAir = 1.3f;
    private const float velocityMax = 30;

    public bool doubleTouchReady = false;
    
    private Vector2 acceleration = Vector2.zero;


    void Awake()
    {
        acceleration = Vector3.zero;
        MeshRenderer meshRend = GetComponentInChildren<MeshRenderer>();
        Material material = meshRend.material;
        // Starts white, the same colour the death flash alternates with.
        material.color = Color.white;
    }

    void OnCollisionEnter(Collision collision)
    {
        ShapeAction shapeAction =(ShapeAction) collision.gameObject.GetComponent(typeof(ShapeAction));
        if (shapeAction != null)
        {
            if(shapeAction.shape.type == PW_Shape.SHAPE_TYPE.RED )
            {
                Kill();
            }
        } 
    }


	public override void Restart() 
	{
		base.Restart();
		if (GetComponent<Rigidbody>() != null)
		{
			GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 0);
		}
	}



    private void UpdateInputs()
    {
        if(Application.platform == RuntimePlatform.WindowsEditor)
        { 
            wpInput.clic = Input.GetMouseButton(0);
            wpInput.position = Input.mousePosition;
        } 
        else 
        { 
            if (Input.touchCount > 0)
            {
                Touch touch = Input.GetTouch(0);
                wpInput.clic = touch.phase == TouchPhase.Moved  || touch.phase == TouchPhase.Stationary  ;

                if (touch.phase == TouchPhase.Began)
                {
                    wpInput.clicDown = true;
                    wpInput.clic = true;
                    wpInput.position = touch.position;
                }
                else
                {
                    wpInput.clicDown = false;
                }
            }
            else
            {
                wpInput.clicDown = false;
                wpInput.clic = false;
            }
        }
    }


    void Update ()
	{
        if (dead )
        {
            MeshRenderer meshRend= GetComponentInChildren<MeshRenderer> ();
            Material material = meshRend.material;

            // Alternates every 0.15 s: red in the first half of each 0.3 s cycle, white in the
            // second.
            material.color = (Time.time % 0.3f > 0.15f )? Color.white:Color.red;
            
        }
		
		acceleration =  Input.acceleration;
	
		if(GetComponent<Rigidbody2D>() != null)
		{
			// Turns 2 degrees per unit of velocity divided by scale each frame, so a larger body
			// spins slower at the same speed.
			transform.Rotate(Vector3.down,2.0f * GetComponent<Rigidbody2D>().velocity.x /transform.localScale.x,Space.World );
			transform.Rotate(Vector3.right,2.0f * GetComponent<Rigidbody2D>().velocity.y /transform.localScale.y,Space.World );
		}


        // Gravity is global, so this tilt-driven value acts on every 2D body in the scene,
        // including shapes.
        Physics2D.gravity = 100*acceleration;
	}
}
