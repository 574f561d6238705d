/*
 * Takes snapshots of shape and player objects and restores them by matching GameObject names, so
 * names must stay the same between Save and Load. GameObjectProfile.Save reads the transform, the
 * ShapeAction timers and any Rigidbody2D motion; its Load methods write these back and add or
 * remove the Rigidbody2D. SaveProfile.Load finds the profile for a shape and removes shapes that
 * were never saved.
 */
using System.Collections.Generic;
using UnityEngine;

public class SaveProfile 
{
	public struct GameObjectProfile
	{
		/// <summary>
		/// Save sets MOVING when a Rigidbody2D exists and SLEEPING otherwise; nothing here ever
		/// assigns DEAD.
		/// </summary>
		PROFILE_STATE state;
		public string 		name;
		
		public Vector3	 			position;
		public Quaternion 			rotation;
		
		public Vector3				velocity;
		public float				angularVelocity;
		
		public bool					killed;
		public float				killedAlarm;

		public bool					sleeping;
		public float				awakeAlarm;
		
		public void Save(GameObject gameObject)
		{
			if(gameObject == null) 
				return;
			
			name 		= gameObject.name;
			position 	= gameObject.transform.position;
			rotation	= gameObject.transform.rotation;
			
			ShapeAction shapeAction = gameObject.GetComponent<ShapeAction>();
			// These fields are only written when ShapeAction is present; otherwise they keep their
			// previous values, which are false and 0 in a new struct.
			if(shapeAction != null)
			{
				killed			= shapeAction.killed;
				killedAlarm		= shapeAction.killedAlarm;
				sleeping		= shapeAction.sleeping;
				awakeAlarm		= shapeAction.awakeAlarm;
			}
			
			Rigidbody2D rigidbody	= gameObject.GetComponent<Rigidbody2D>();
			
			if(rigidbody != null)
			{
				velocity			= rigidbody.velocity;
				angularVelocity		= rigidbody.angularVelocity;
				state 				= PROFILE_STATE.MOVING;
			}
			else
			{
				velocity			= Vector3.zero;
				angularVelocity		= 0;
				state 				= PROFILE_STATE.SLEEPING;
			}
		}
		
		public void LoadPlayer(GameObject gameObject)
		{
			if(gameObject == null) 
				return;

			gameObject.transform.position 	= position;
			gameObject.transform.rotation 	= rotation;
			// The player always gets a Rigidbody2D, even if it was saved without one. The
			// GameObject must have PlayerControlMario, or the groundTime line throws.
			Rigidbody2D rigidbody = gameObject.GetComponent<Rigidbody2D>();
			
			if(rigidbody == null) 
			{
				rigidbody = gameObject.AddComponent<Rigidbody2D>();
				rigidbody.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
			}
			rigidbody.velocity				= velocity;
			rigidbody.angularVelocity		= angularVelocity;
			
			PlayerControlMario playerControlMario	= gameObject.GetComponent<PlayerControlMario>();
			
			//evite le saut intempestif après le refresh live
			playerControlMario.groundTime = Time.time - 0.2f;
			
			
		}
		
		public void Load(PW_Shape shape, PW_Level level)
		{
			if(shape == null || shape.gameObject == null) 
				return;
				
			shape.gameObject.transform.position 	= position;
			shape.gameObject.transform.rotation 	= rotation;
			
			// The switch runs after ActivatePhysics, so the saved state decides whether the body
			// stays. ShapeAction flags are only restored for MOVING profiles.
			shape.ActivatePhysics(level);

			switch(state)
			{
				case PROFILE_STATE.SLEEPING:
				{
					Rigidbody2D rigidbody = shape.gameObject.GetComponent<Rigidbody2D>();
					// Destroy is deferred to the end of the frame, so the body is still attached
					// for the rest of this call.
					if(rigidbody != null) 
						GameObject.Destroy(rigidbody);
				}break;
				case PROFILE_STATE.MOVING:
				{
					Rigidbody2D rigidbody = shape.gameObject.GetComponent<Rigidbody2D>();
					if(rigidbody == null) 
					{
						rigidbody = shape.gameObject.AddComponent<Rigidbody2D>();
						rigidbody.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
					}
					rigidbody.velocity				= velocity;
					rigidbody.angularVelocity		= angularVelocity;

					ShapeAction shapeAction = shape.gameObject.GetComponent<ShapeAction>();
					if(shapeAction != null)
					{
						shapeAction.killed			= killed;
						shapeAction.killedAlarm		= killedAlarm;
						shapeAction.sleeping		= sleeping;
						shapeAction.awakeAlarm		= awakeAlarm;
					}
				}break;
			}
		}
		
	};
	
	public enum PROFILE_STATE{SLEEPING, MOVING, DEAD, COUNT};
	
	
	public List<GameObjectProfile>  listShapesProfile;
	public GameObjectProfile 		playerProfile;
	
	public SaveProfile()
	{
	}
	
	public bool Load(PW_Shape shape, PW_Level level)
	{
		// Uses the first profile with a matching name, then returns its killed flag. A shape with
		// no profile is destroyed and reported as killed (true). shape.gameObject and
		// listShapesProfile must not be null.
		foreach(GameObjectProfile profile in listShapesProfile)
		{
			if(profile.name == shape.gameObject.name)
			{
				profile.Load(shape, level);
				return profile.killed;
			}
		}
		
		// le GameObject n'a pas été enregistré -> suppression
		GameObject.Destroy(shape.gameObject);
		shape.gameObject = null;
		
		return true;
	}
}
