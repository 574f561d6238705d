/*
 * Holds one serialisable level object with its start position, zoom, three free values, texture
 * and shape. Its type is persisted as a string, and the enum value is worked out from that string
 * on first access and cached.
 */
using System;

using UnityEngine;

[Serializable]
public class PW_Object
{
	/**************************************************************************/
	/*! 
		@name Enum Declaration
	*/
	/**************************************************************************/
	public enum TYPE {STATIC, ROTATE, SAVE_POINT, ENNEMI, WIN, COUNT, INVALID};

	/**************************************************************************/
	/*! 
		@name Class Variables
	*/
	/**************************************************************************/
	private string				_typeStr;
	/// <summary>
	/// Cache of the enum parsed from _typeStr. It is not serialised, so only the string survives a
	/// save.
	/// </summary>
	[NonSerialized]
	private PW_Object.TYPE				_type		= PW_Object.TYPE.INVALID;
	public	Vector2Serializer	startPosition;

	public	float				zoom;
	public	float				value1;
	public  float				value2;
	public	float				value3;

	public	Texture2D			texture;



	public PW_Shape				shape;

	
	/**************************************************************************/
	/*! 
		@name Class Methods
	*/
	/**************************************************************************/
	
	
	public PW_Object() 
	{
	}

	[System.Runtime.Serialization.OnDeserializing]
	private void OnDeserializing(System.Runtime.Serialization.StreamingContext context)
	{
		// The serializer runs no field initializer, so the cache is set unresolved here.
		_type = PW_Object.TYPE.INVALID;
	}
	
	/// <summary>
	/// Compares the string with the name of each enum value from STATIC up to COUNT, so COUNT and
	/// INVALID are never matched; unknown or null strings give INVALID.
	/// </summary>
	public static PW_Object.TYPE GetType( string typeStr )
	{
		for (PW_Object.TYPE type = PW_Object.TYPE.STATIC; type < PW_Object.TYPE.COUNT; type ++)
			if (typeStr == type.ToString())
				return type;
		return PW_Object.TYPE.INVALID;
	}
	
	public PW_Object.TYPE type
	{
		get 
		{
			// An unrecognised _typeStr leaves the cache at INVALID, so the lookup runs again on
			// every access.
			if (_type == PW_Object.TYPE.INVALID)
				_type = GetType(_typeStr);
			return _type;
		}
		set 
		{
			// Sets the string and the cache together so they cannot disagree.
			_typeStr = value.ToString();
			_type = value;
		}

	}

}
