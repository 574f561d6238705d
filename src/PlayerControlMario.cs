/*
 * Controls a platformer character. Update reads three on-screen touch zones, OnGUI draws the
 * matching buttons, and FixedUpdate turns the input flags into forces on a Rigidbody2D, picks the
 * animation name and times the speech bubble. Contacts with shapes stamp groundTime, which
 * IsGrounded treats as ground contact for 0.1 s. FixedUpdate calls Update itself when no Update
 * ran since the last physics step, so each step sees input read since the previous one. ShowBulle
 * starts a 4-second bubble that FixedUpdate blinks and then hides.
 */
using UnityEngine;

public class PlayerControlMario : PlayerControl
{
    public PLAYER_TYPE type;
    public Sprite icon;
    public int scoreRequest;
    public PLAYER_SCOPE scope= PLAYER_SCOPE.ALL;

    /// <summary>
    /// Last times each direction was not pressed; how long a direction has been held is measured
    /// from these and ramps runSpeed in FixedUpdate.
    /// </summary>
    float previousNotLeft ;
    float previousNotRight ;
    float bulleRequestTime;

    public GameObject bulle;
    public GameObject bulleExit;
    public GameObject bulleKillBlue;
    public TextMesh bulleTextMesh;

    public Transform model;

    BULLE_TYPE bulleType;
    string bulleString;

    [HideInInspector]
    float normalizedHorizontalSpeed = 0;

    public float gravity = -25f; 
    public float runSpeed = 60f; 
    public float groundDamping = 20;
    public float inAirDamping = 5f; 
    public float jumpHeight = 3f;
	string currentAnim="Stand";

	Vector2 groundNormal = Vector2.up;
	float groundForce = 1f;

	Animator _animator;
	Animation _animation;

	/// <summary>
	/// Looks for an Animator on this object first, then in its children; a legacy Animation is
	/// looked up only when neither has one, and Play then uses it.
	/// </summary>
	void Awake()
	{
		_animator = GetComponent<Animator>();
		
		if(_animator==null)
		{
			_animator = GetComponentInChildren<Animator>(); 
		}
		if(_animator == null)
		{
			_animation  = GetComponentInChildren<Animation>();
		}
	}
	

	// Phone inputs
	bool _right; 
	bool _left; 
	bool _up; 

	public Texture2D jumpTextureButton;
	Rect jumpRect;
	Rect jumpRectInvert;
	
	public Texture2D leftTextureButton;
	Rect leftRect;
	Rect leftRectInvert;
	
	public Texture2D rightTextureButton;
	Rect rightRect;
	Rect rightRectInvert;
	
	void Start() 
	{
		// The plain rects are only drawn in OnGUI, while the invert rects, with different
		// coordinates and size, are the ones Update tests for touches.
		jumpRect = Game.MyRectSq( 680, 360,100);
		jumpRectInvert = Game.MyRectSq( 660, 0,140);
		leftRect = Game.MyRectSq(20,360,100);
		leftRectInvert = Game.MyRectSq(0,0,140);
		rightRect = Game.MyRectSq(100+60,360,100);
		rightRectInvert = Game.MyRectSq(140,0,140);
		base.Start();
		// Backdates groundTime by 0.2 s, beyond IsGrounded's 0.1 s window, so the player does not
		// start out counted as grounded.
		groundTime = Time.time - 0.2f;
	}
	

	/// <summary>
	/// Entry is handled like a continuing contact, so landing counts as ground on the first contact
	/// frame.
	/// </summary>
	void OnCollisionEnter2D(Collision2D collision)
	{
		OnCollisionStay2D ( collision);
	}
	public float groundTime;
	
	void OnCollisionStay2D(Collision2D collision)
	{
		ShapeAction shapeAction = collision.collider.gameObject.GetComponent<ShapeAction >();
		
		if(shapeAction  != null)
		{
			Vector2 normal = collision.contacts[0].normal;
			// Contacts whose normal points up or sideways (y above -0.3) count as ground.
			// groundForce is the normal's y clamped to 0.7..1, so a jump off a slope with normal y
			// 0.5 gets 0.7 of the full impulse.
			if( normal.y > - 0.3f)
			{
				groundTime = Time.time ;
				groundForce = Mathf.Clamp(collision.contacts[0].normal.y,0.7f,1);
			}
		}
	}

	public int GetScoreRequest()
	{
		return scoreRequest;
	}

	public string GetAlert()
	{
		// Paid-only characters show "--" instead of a score threshold.
		if(scope == PLAYER_SCOPE.PAID_ONLY)
		{
			return "--";
		}
		else 
		{
			return "" + GetScoreRequest();
		}
	}

	bool updateDone=false;


	void Update ()
	{
		// Tells FixedUpdate that input was already read since the last physics step.
		updateDone= true;
		
		_up = InputInterface.Clic( jumpRectInvert  );
		_left = InputInterface.Clic( leftRectInvert  );
		_right = InputInterface.Clic( rightRectInvert );

		if(!_left )
		{
			previousNotLeft  = Time.time;
		}
		if(!_right )
		{
			previousNotRight  = Time.time;
		}
	}	


	void OnGUI()
	{
		
		Color myColor = new Color(0.457f , 0.617f , 0.684f );	
		
		GUI.color = _up?myColor : Color.white;
		GUI.DrawTexture(jumpRect ,jumpTextureButton );		
		GUI.color = _left ?myColor : Color.white;
		GUI.DrawTexture(leftRect,leftTextureButton );		
		GUI.color = _right ?myColor : Color.white;
		GUI.DrawTexture(rightRect,rightTextureButton );		
	}


	bool IsGrounded ()
	{
		if(Time.time - groundTime < 0.1f)
		{
			return true;
		}
		return false;
	} 


	void FixedUpdate() // Compute physic
	{
		if(!updateDone)
		{
			Update();
		}
		updateDone = false;

        Play();
		

        if (Time.time > bulleRequestTime )
        {
            if (bulle.activeInHierarchy)
            {
                bulle.SetActive(false);
            }
        }
        else
        {
            Vector3 playerScale = transform.localScale;
            // Keeps the bubble's x scale sign matching the player's after the player turns.
            if (playerScale.x*bulle.transform.localScale.x < 0 )
            {
                bulle.transform.localScale = new Vector3(-bulle.transform.localScale.x, bulle.transform.localScale.y, bulle.transform.localScale.z);
            }


            // The icon shows when the fractional part of the remaining time is above 0.3, so it is
            // visible 70% of each second; with 2.5 s left it shows, with 2.2 s left it hides.
            bool blink = ((bulleRequestTime - Time.time) % 1) > 0.3f;
            bulleExit.SetActive(bulleType == BULLE_TYPE.ESCAPE && blink );
            bulleKillBlue.SetActive(bulleType == BULLE_TYPE.KILL_BLUE && blink);

            if (bulleType == BULLE_TYPE.STRING)
            {
                bulleTextMesh.gameObject.SetActive(blink);
            }
            else
            {
                bulleTextMesh.gameObject.SetActive(false);
            }
        }

		if (dead )
        {
			
			currentAnim = "Dead";

			if(this.model!=null)
			{
				// A dead player only spins the model 30 degrees per physics step; movement is
				// skipped entirely.
				this.model.transform.Rotate(Vector3.up,30);
			}
			
			return ;
		} 

        Rigidbody2D physic =  GetComponent<Rigidbody2D>() ;

		if(physic ==null )
        {
			
			return;
		} 
		
		if ( _right  )
        {

            normalizedHorizontalSpeed = 1;

			Vector3 playerScale = transform.localScale;
			// Facing right means a positive x scale; the scale is mirrored only when it is
			// negative.
			if (playerScale.x < 0 )
            {
				transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
			}

			if(IsGrounded () )
			{
				currentAnim = "Run";
			}
			else 
			{
				currentAnim = "Jump";
			}

			// Velocity against the new direction is zeroed first, so turning is immediate instead
			// of being braked by the force.
			if(physic.velocity.x<0.0f)
			{
				physic.velocity = new Vector2(0.0f,physic.velocity.y);
			}

		}
		else if ( _left  ) 
		{
			
			normalizedHorizontalSpeed = -1;

			Vector3 playerScale = transform.localScale;
			if (playerScale.x > 0 )
			{
				transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
			}
			
			if(IsGrounded () )
			{
				currentAnim = "Run";
			}
			else 
			{
				currentAnim = "Jump";
			}
			
			if(physic.velocity.x>0.0f)
			{
				physic.velocity = new Vector2(0.0f,physic.velocity.y);
			}

		}
		else 
		{
				
			normalizedHorizontalSpeed = 0;

			if(IsGrounded () )
			{
				currentAnim = "Stand";
			}
			else 
			{
				currentAnim = "Jump";
			}

		
			 // With no direction held, horizontal velocity decays by 10% every physics step.
			 physic.velocity =  new Vector2(physic.velocity.x*0.9f,physic.velocity.y);
           

		}
		
		if ( _up)
        {
			// A grounded press at least 0.4 s after the last jump gives an impulse along
			// groundNormal. Otherwise, holding the button adds a force of 295/(0.5+3t) times zoom,
			// where t is the time since that jump: 590 at t=0 and 147.5 at t=0.5.
			if(IsGrounded () && Time.time - _upTime > 0.4f )
			{


				AudioInterface.instance.PlayAudio(AUDIO_TYPE.AUDIO_02_JUMP_1);


				physic.AddForce(groundNormal*90 * level.zoom * groundForce,ForceMode2D.Impulse);
				_upTime = Time.time;
			}
			else 
			{	
				physic.AddForce(groundNormal*295 * level.zoom/ (0.5f + 3*(Time.time-_upTime) ) );
			}
		} 

        // The push weakens as horizontal speed rises: (100 − |vx|) clamped to 0..100, times
        // zoom/14. At vx 40 and zoom 1 this is 60/14 ≈ 4.29; at 100 or more there is no push.
        float veloFactor = Mathf.Clamp (100f - Mathf.Abs(physic.velocity.x),0f,100f) * level.zoom /14f;

		if(normalizedHorizontalSpeed >0.0f)
		{
			// runSpeed ramps from 20 to 65 over the first half second a direction is held, because
			// Lerp clamps t = 2·held time to 1; at 0.25 s it is 42.5.
			runSpeed = Mathf.Lerp(20.0f,65.0f, 2.0f* (Time.time- previousNotRight));
		}
		else if (normalizedHorizontalSpeed <0.0f)
		{
			runSpeed = Mathf.Lerp(20.0f,65.0f, 2.0f* (Time.time- previousNotLeft));
		}

		// Full strength at zoom 1/3 and above, proportionally less below that.
		float factorNearToCam = Mathf.Clamp01(level.zoom  * 3);
        physic.AddForce(Vector2.right * normalizedHorizontalSpeed * runSpeed * factorNearToCam * veloFactor * 0.03f   ,ForceMode2D.Impulse );


        // Holding a direction while almost stopped (squared speed under 1) adds an upward force of
        // 800·zoom.
        if( (_left || _right) && physic.velocity.sqrMagnitude < 1.0f  )
		{
			physic.AddForce(  Vector2.up *level.zoom* 800f );
		}
		
        // When squared speed exceeds 30000·zoom, velocity is scaled by that limit over the squared
        // speed; at zoom 1 and squared speed 40000 it is multiplied by 0.75.
        if (physic.velocity.sqrMagnitude> 30000.0f * level.zoom )
        {
            physic.velocity *=30000.0f * level.zoom / physic.velocity.sqrMagnitude ;
        }
    }

    public override void Restart() 
	{
		base.Restart();

        // The Rigidbody2D is optional, so its velocity is cleared only when one is present.
        if (GetComponent<Rigidbody2D>() != null)
        {
            GetComponent<Rigidbody2D>().velocity = new Vector2(0.0f, 0.0f);
        }
    }


    public override void ShowBulle(BULLE_TYPE _bulleType,string _bulleString)
    {
        // Nothing happens without a level. NONE hides the bubble at once; any other type shows it
        // for 4 s, after which FixedUpdate hides it.
        if(level == null)
        {
            return;
        }

        bulleType = _bulleType;
        bulleString = _bulleString;

        if (_bulleType == BULLE_TYPE.NONE)
        {
            bulle.SetActive(false);
        }
        else 
        {
            bulleRequestTime = Time.time+4;
            bulle.SetActive(true);
        }
        bulleExit.SetActive(bulleType == BULLE_TYPE.ESCAPE);
        bulleKillBlue.SetActive(bulleType == BULLE_TYPE.KILL_BLUE);
        if (bulleType == BULLE_TYPE.STRING)
        {
            bulleTextMesh.gameObject.SetActive(true);
            bulleTextMesh.text = bulleString; 
        }
        else
        {
            bulleTextMesh.gameObject.SetActive(false);
        }
       
    }
	
    public bool IsNew()
    {
        // A character counts as new until a PlayerPrefs key named after its type exists.
        return !PlayerPrefs.HasKey(type.ToString());
    }

	void Play() // Do it in FixedUpdate
	{
		// With an Animator, the state is played by name. Otherwise the model is lowered to y -1
		// while jumping and to -0.46 in any other state, and the legacy clip of the same name
		// plays.
		if( _animator != null)
		{
			_animator.Play(currentAnim);
		}
		else 
		{
			if(currentAnim =="Jump")
			{
				model.transform.localPosition = new Vector3(model.transform.localPosition.x,-1,model.transform.localPosition.z );
			}
			else 
			{
				model.transform.localPosition = new Vector3(model.transform.localPosition.x,-0.46f,model.transform.localPosition.z );
			}

			_animation.Play(currentAnim);
		}
	}
}
