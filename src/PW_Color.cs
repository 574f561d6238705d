/*
 * Holds one color in five color spaces (RGB, HSV, HSL, XYZ and CIE L*a*b*), each guarded by a flag
 * that says whether its fields are current. Reading a space computes it only when its flag is
 * false, deriving it from a space that is still valid. Writing a channel first brings that space
 * up to date, then clears every other flag so the new value spreads on the next read. On top of
 * this it classifies the color into PW_Shape.SHAPE_TYPE values, measures Lab distance and converts
 * to and from "#RRGGBB" strings.
 */
using UnityEngine;

[System.Serializable]
public class PW_Color
{
	private float _r;
	private float _g;
	private float _b;

	private float _h;
	private float _s;
	private float _v;

	private float _H;
	private float _S;
	private float _L;

	private float _X;
	private float _Y;
	private float _Z;

	private float _CieL;
	private float _Ciea;
	private float _Cieb;

	/// <summary>
	/// Validity flags: a true flag means the matching fields hold the current color; a false flag
	/// makes the next read of that space recompute it.
	/// </summary>
	private bool hsv;
	private bool rgb;
	private bool hsl;
	private bool xyz;
	private bool cieLab;

	/// <summary>
	/// Black is written to RGB, HSV and HSL together, so all three flags start true and no
	/// conversion is needed until a channel is set.
	/// </summary>
	public PW_Color()
	{
		_r = 0;
		_g = 0;
		_b = 0;

		_h = 0;
		_s = 0;
		_v = 0;

		_H = 0;
		_S = 0;
		_L = 0;

		rgb = true;
		hsv = true;
		hsl = true;
		xyz = false;
		cieLab = false;
	}
	public PW_Color(Color32 color32)
	{
		_r = color32.r / 255.0f;
		_g = color32.g / 255.0f;
		_b = color32.b / 255.0f;

		rgb = true;
		hsv = false;
		hsl = false;
		xyz = false;
		cieLab = false;
	}
	public PW_Color(float r_, float g_, float b_)
	{
		_r = r_;
		_g = g_;
		_b = b_;

		rgb = true;
		hsv = false;
		hsl = false;
		xyz = false;
		cieLab = false;
	}
	public PW_Color(string hex)
	{
		Set(hex);
	}
	/// <summary>
	/// The Lab flag is not copied, so Lab is rebuilt from the copied XYZ (or RGB) the first time it
	/// is read.
	/// </summary>
	public PW_Color(PW_Color _t)
	{
		rgb = _t.rgb;
		_r = _t._r;
		_g = _t._g;
		_b = _t._b;

		hsv = _t.hsv;
		_h = _t._h;
		_s = _t._s;
		_v = _t._v;

		hsl = _t.hsl;
		_H = _t._H;
		_S = _t._S;
		_L = _t._L;
		
		xyz = _t.xyz;
		_X = _t._X;
		_Y = _t._Y;
		_Z = _t._Z;
		
		cieLab = false;
	}

	// static defautl values
	public static readonly float DEFAUTL_SAT = 0.33f;
	public static readonly float DEFAUTL_BLACK = 0.2f;
	// static colors values
	public static float precisionSaturation = DEFAUTL_SAT;
	/// <summary>
	/// These thresholds are static and mutable, so changing them alters GetShapeColor and IsColor
	/// for every instance at once.
	/// </summary>
	public static float precisionBlack = DEFAUTL_BLACK;

	public float r
	{
		get
		{
			if (rgb == false)
				ComputeRGB();
			return _r;
		}
		set
		{
			// RGB is made current before one channel is overwritten; otherwise the other two
			// channels could be stale values.
			if (rgb == false)
				ComputeRGB();
			_r = value;
			hsv = false;
			hsl = false;
			xyz = false;
			cieLab = false;
		}
	}
	public float g
	{
		get
		{
			if (rgb == false)
				ComputeRGB();
			return _g;
		}
		set
		{
			if (rgb == false)
				ComputeRGB();
			_g = value;
			hsv = false;
			hsl = false;
			xyz = false;
			cieLab = false;
		}
	}
	public float b
	{
		get
		{
			if (rgb == false)
				ComputeRGB();
			return _b;
		}
		set
		{
			if (rgb == false)
				ComputeRGB();
			_b = value;
			hsv = false;
			hsl = false;
			xyz = false;
			cieLab = false;
		}
	}
	
	public float h
	{
		get
		{
			if (hsv == false)
				ComputeHSV();
			return _h;
		}
		set
		{
			// After ComputeHSV the HSV flag is true, so only the other spaces need clearing here;
			// they are rebuilt from HSV later.
			if (hsv == false)
				ComputeHSV();
			rgb = false;
			hsl = false;
			xyz = false;
			cieLab = false;
			_h = value;
		}
	}
	public float s
	{
		get
		{
			if (hsv == false)
				ComputeHSV();
			return _s;
		}
		set
		{
			if (hsv == false)
				ComputeHSV();
			_s = value;
			rgb = false;
			hsl = false;
			xyz = false;
			cieLab = false;
		}
	}
	public float v
	{
		get
		{
			if (hsv == false)
				ComputeHSV();
			return _v;
		}
		set
		{
			if (hsv == false)
				ComputeHSV();
			_v = value;
			rgb = false;
			hsl = false;
			xyz = false;
			cieLab = false;
		}
	}

	public float H
	{
		get
		{
			if (hsl == false)
				ComputeHSL();
			return _H;
		}
		set
		{
			if (hsl == false)
				ComputeHSL();
			_H = value;
			rgb = false;
			hsv = false;
			xyz = false;
			cieLab = false;
		}
	}
	public float S
	{
		get
		{
			if (hsl == false)
				ComputeHSL();
			return _S;
		}
		set
		{
			if (hsl == false)
				ComputeHSL();
			_S = value;
			rgb = false;
			hsv = false;
			xyz = false;
			cieLab = false;
		}
	}
	public float L
	{
		get
		{
			if (hsl == false)
				ComputeHSL();
			return _L;
		}
		set
		{
			if (hsl == false)
				ComputeHSL();
			_L = value;
			rgb = false;
			hsv = false;
			xyz = false;
			cieLab = false;
		}
	}

	public float X
	{
		get
		{
			if (xyz == false)
				ComputeXYZ();
			return _X;
		}
		set
		{
			if (xyz == false)
				ComputeXYZ();
			_X = value;
			// Clearing HSV as well as RGB makes ComputeRGB take its XYZ branch on the next RGB
			// read.
			rgb = false;
			hsv = false;
			hsl = false;
			cieLab = false;
		}
	}
	public float Y
	{
		get
		{
			if (xyz == false)
				ComputeXYZ();
			return _Y;
		}
		set
		{
			if (xyz == false)
				ComputeXYZ();
			_Y = value;
			rgb = false;
			hsv = false;
			hsl = false;
			cieLab = false;
		}
	}
	public float Z
	{
		get
		{
			if (xyz == false)
				ComputeXYZ();
			return _Z;
		}
		set
		{
			if (xyz == false)
				ComputeXYZ();
			_Z = value;
			rgb = false;
			hsv = false;
			hsl = false;
			cieLab = false;
		}
	}

	/// <summary>
	/// Lab has no setters; it is always derived, through XYZ.
	/// </summary>
	public float CieL
	{
		get
		{
			if (cieLab == false)
				ComputeCieLab();
			return _CieL;
		}
	}
	public float Ciea
	{
		get
		{
			if (cieLab == false)
				ComputeCieLab();
			return _Ciea;
		}
	}
	public float Cieb
	{
		get
		{
			if (cieLab == false)
				ComputeCieLab();
			return _Cieb;
		}
	}

	public void Set(Color color)
	{
		_r = color.r;
		_g = color.g;
		_b = color.b;

		rgb = true;
		hsv = false;
		hsl = false;
		xyz = false;
		cieLab = false;
	}
	public void Set(string hex)
	{
		// Anything that is not exactly '#' followed by six characters becomes black. Six
		// characters that are not hex digits make byte.Parse throw. Example: "#FF8000" gives r =
		// 1, g = 128/255 ≈ 0.502, b = 0.
		if (hex == null || hex.Length != 7 ||
			hex[0] != '#')
		{
			SetBlack();
			return;
		}
		_r = byte.Parse (hex.Substring (1, 2), System.Globalization.NumberStyles.HexNumber) / 255.0f;
		_g = byte.Parse (hex.Substring (3, 2), System.Globalization.NumberStyles.HexNumber) / 255.0f;
		_b = byte.Parse (hex.Substring (5, 2), System.Globalization.NumberStyles.HexNumber) / 255.0f;

		rgb = true;
		hsv = false;
		hsl = false;
		xyz = false;
		cieLab = false;
	}
	
	///////////////////////////////////////
	private void ComputeHSV()
	{
		// Prefers HSL as the source because HSL shares its hue with HSV; otherwise it works from
		// RGB, computing that first if needed. Example with HSL L = 0.5, S = 1: l = 1, s = 1, so v
		// = 1 and s = 2/2 = 1.
		if (hsv == true)
			return ;
		if (hsl == true)
		{
			_h = _H;

			float l = _L;
			float s = _S;

			l *= 2;
			s *= (l <= 1) ? l : 2 - l;

			_v = (l + s) / 2;
			// l + s is zero only for black; saturation is then forced to 0, which avoids dividing
			// by zero.
			if (l + s > 0)
				_s =  (2 * s) / (l + s);
			else
				_s = 0;
		}
		else
		{
			if (rgb == false)
				ComputeRGB();
			
			float max	= Mathf.Max (_r, Mathf.Max (_g, _b));
			float min	= Mathf.Min (_r, Mathf.Min (_g, _b));
			float delta = max - min;
			
			_v = max;
			
			if (max != 0f)
				_s = delta / max;
			else
				_s = 0;
			
			// Grey, including black, has no defined hue, so it is set to 0.
			if (_s == 0)
				_h = 0;
			else
			{
				// Hue is first measured in sixths, counted from the channel that holds the
				// maximum. Example: RGB (1, 0.5, 0) gives v = 1, s = 1 and h = 0.5 / 6 ≈ 0.083.
				if (_r == max)
					_h = (_g - _b) / delta;
				else if (_g == max)
					_h = 2 + (_b - _r) / delta;
				else if (_b == max)
					_h = 4 + (_r - _g) / delta;
				
				_h /= 6;
				
				if (_h < 0)
					_h += 1;
			}
		}
		hsv = true;
	}
	private void ComputeRGB()
	{
		if (rgb == true)
			return ;
		// RGB is rebuilt through HSV unless only XYZ is valid. ComputeHSV may in turn derive HSV
		// from HSL, so HSL edits reach RGB this way.
		if (hsv == true || xyz == false)
		{
			if (hsv == false)
				ComputeHSV();
			
			float i, f, p, q, t;
			i = Mathf.Floor (_h * 6);
			f = _h * 6 - i;
			p = _v * (1 - _s);
			q = _v * (1 - f * _s);
			t = _v * (1 - (1 - f) * _s);
			
			// Taking the modulus sends h = 1 (i = 6) back to sector 0. Example: h = 0.083, s = 1,
			// v = 1 gives i = 0, f = 0.5, p = 0 and t = 0.5, which returns RGB (1, 0.5, 0).
			switch ((int) i % 6)
			{
				case 0: { _r = _v; _g = t; _b = p; break;}
				case 1: { _r = q; _g = _v; _b = p; break;}
				case 2: { _r = p; _g = _v; _b = t; break;}
				case 3: { _r = p; _g = q; _b = _v; break;}
				case 4: { _r = t; _g = p; _b = _v; break;}
				case 5: { _r = _v; _g = p; _b = q; break;}
			}
		}
		else if (xyz == true)
		{
			// The inverse of the matrix in ComputeXYZ, followed by the sRGB transfer curve
			// (exponent 1/2.4). Results are clamped because an XYZ value can fall outside the RGB
			// range.
			_r = _X *  3.2406f + _Y * -1.5372f + _Z * -0.4986f;
			_g = _X * -0.9689f + _Y *  1.8758f + _Z *  0.0415f;
			_b = _X *  0.0557f + _Y * -0.2040f + _Z *  1.0570f;
	
			if (_r > 0.0031308f)
				_r = (1.055f * Mathf.Pow (_r, 0.41666666f)) - 0.055f;
			else
				_r = (12.92f * _r);
			if (_g > 0.0031308f)
				_g = (1.055f * Mathf.Pow (_g, 0.41666666f)) - 0.055f;
			else
				_g = (12.92f * _g);
			if (_b > 0.0031308f)
				_b = (1.055f * Mathf.Pow (_b, 0.41666666f)) - 0.055f;
			else
				_b = (12.92f * _b);

			_r = Mathf.Clamp01 (_r);
			_g = Mathf.Clamp01 (_g);
			_b = Mathf.Clamp01 (_b);
		}
		rgb = true;
	}
	private void ComputeHSL()
	{
		if (hsl == true)
			return ;
		
		if (hsv == false)
			ComputeHSV();

		_H = _h;
		// Intermediate L runs from 0 to 2 and is halved at the end. Example: s = 1, v = 1 gives L
		// = 1 and S = 1, which ends as HSL (h, 1, 0.5). Black (0) and white (2) get S = 0.
		_L = (2 - _s) * _v;
		_S = _s * _v;
		if (_L > 0 && _L < 2)
			_S /= (_L <= 1) ? _L : 2 - _L;
		else
			_S = 0;

		_L /= 2;

		hsl = true;
	}
	public PW_Shape.SHAPE_TYPE GetShapeColor()
	{
		if (hsv == false)
			ComputeHSV();
		// The hue window is ±1/6, so green covers h in (0.167, 0.5) and blue covers (0.5, 0.833).
		float marge = 1.0f / 6f;
		// The order of tests matters. Light grey and white come first. Next are very dark colors,
		// then strongly saturated green and blue, then a looser dark threshold, then red. Green
		// and blue are tested again at half the saturation, a second pass that red does not get.
		if (_s < 0.25f && _v > 0.6f)// gris clair // blanc
			return PW_Shape.SHAPE_TYPE.INVALID;
		if (_v < precisionBlack)
			return PW_Shape.SHAPE_TYPE.BLACK;
		if (Mathf.Abs(_h - 0.3333f) < marge && _s > precisionSaturation) //Green
			return PW_Shape.SHAPE_TYPE.GREEN;
		if (Mathf.Abs(_h - 0.6666f) < marge && _s > precisionSaturation) //blue
			return PW_Shape.SHAPE_TYPE.BLUE;
		if (_v < precisionBlack + 0.17f)
			return PW_Shape.SHAPE_TYPE.BLACK;
		// 0.5 - |h - 0.5| is the hue's distance from 0 with wrap-around. Example: h = 0.9, s =
		// 0.5, v = 0.5 gives 0.1 < 0.167, so the result is RED.
		if ((0.5f - Mathf.Abs(_h - 0.5f)) < marge && _s > precisionSaturation) //red
			return PW_Shape.SHAPE_TYPE.RED;
		if (Mathf.Abs(_h - 0.3333f) < marge && _s > precisionSaturation * 0.5f) //Green
			return PW_Shape.SHAPE_TYPE.GREEN;
		if (Mathf.Abs(_h - 0.6666f) < marge && _s > precisionSaturation * 0.5f) //blue
			return PW_Shape.SHAPE_TYPE.BLUE;
		
		return PW_Shape.SHAPE_TYPE.INVALID;
	}

	public bool IsColor(PW_Shape.SHAPE_TYPE colorType, float _precision)
	{
		if (rgb == false)
			ComputeRGB();
		if (hsv == false)
			ComputeHSV();
		
		// Unlike GetShapeColor, this tests for the dominant RGB channel rather than the hue
		// window. Ties fail because the comparisons are strict. With the default thresholds, BLACK
		// means v < 0.35, or v < 0.55 with s < 0.4.
		switch (colorType)
		{
			case PW_Shape.SHAPE_TYPE.BLACK:
				return (_v < precisionBlack + 0.15f || (_v < precisionBlack + 0.35f && _s < 0.4f));
			case PW_Shape.SHAPE_TYPE.BLUE:
				return (_b > _r && _b > _g && _s > (precisionSaturation * 0.5f) && _v > precisionBlack - 0.1f);
			case PW_Shape.SHAPE_TYPE.GREEN:
				return (_g > _r && _g > _b && _s > (precisionSaturation * 0.5f) && _v > precisionBlack - 0.1f);
			case PW_Shape.SHAPE_TYPE.RED:
				return (_r > _b && _r > _g && _s > (precisionSaturation * 0.5f) && _v > precisionBlack - 0.1f);
		}
		return false;
	}
	
	public Color GetColor()
	{
		if (rgb == false)
			ComputeRGB();
		return new Color(_r, _g, _b);
	}
	
	
	public bool IsClose(PW_Color color)
	{
		// Uses the public properties, so both colors compute HSV if needed. Hue is compared as a
		// plain difference without wrapping around 1.
		if (Mathf.Abs(h - color.h) < 0.3f &&
			Mathf.Abs(s - color.s) < 0.2f &&
			Mathf.Abs(v - color.v) < 0.2f)
			return true;
		return false;
	}



	/// <summary>
	/// All three cheap spaces are filled directly, so reads need no conversion.
	/// </summary>
	public void SetBlack()
	{
		rgb = true;
		_r = 0;
		_g = 0;
		_b = 0;
		
		hsv = true;
		_h = 0;
		_s = 0;
		_v = 0;
		
		hsl = true;
		_H = 0;
		_S = 0;
		_L = 0;
		
		xyz = false;
		cieLab = false;
	}
	public void SetWhite()
	{
		rgb = true;
		_r = 1;
		_g = 1;
		_b = 1;
		
		hsv = true;
		_h = 0;
		_s = 0;
		_v = 1;
		
		hsl = true;
		_H = 0;
		_S = 0;
		_L = 1;
		
		xyz = false;
		cieLab = false;
	}
	
///////////////////////////////////////////
	public override string ToString()
	{
		// Only spaces whose flag is true are printed, so the output shows which values are
		// currently cached.
		return 
			(rgb == false ? string.Empty : "RGB(" + _r + ", " + _g + ", " + _b + ")") + 
				(hsv == false ? string.Empty : "HSV(" + _h + ", " + _s + ", " + _v + ")") +
				(hsl == false ? string.Empty : "HSL(" + _H + ", " + _S + ", " + _L + ")") + 
				(xyz == false ? string.Empty : "XYZ(" + _X + ", " + _Y + ", " + _Z + ")") + 
				(cieLab == false ? string.Empty : "CieLab(" + _CieL + ", " + _Ciea + ", " + _Cieb + ")");
	}
	
	public static PW_Color red
	{
		get
		{
			// Each call returns a new instance, so a caller can change the result without
			// affecting other callers.
			return new PW_Color(1, 0, 0);
		}
	}
	public static PW_Color green
	{
		get
		{
			return new PW_Color(0, 1, 0);
		}
	}
	public static PW_Color white
	{
		get
		{
			return new PW_Color(1, 1, 1);
		}
	}

	private void ComputeXYZ()
	{
		if (xyz == true)
			return ;
		
		if (rgb == false)
			ComputeRGB();

		// Undoes the sRGB transfer curve to get linear light, then applies the sRGB-to-XYZ matrix
		// for a D65 white.
		float var_R = (_r <= 0.04045f) ? ( _r / 12.92f ) : Mathf.Pow(((_r + 0.055f) / 1.055f), 2.4f);
		float var_G = (_g <= 0.04045f) ? ( _g / 12.92f ) : Mathf.Pow(((_g + 0.055f) / 1.055f), 2.4f);
		float var_B = (_b <= 0.04045f) ? ( _b / 12.92f ) : Mathf.Pow(((_b + 0.055f) / 1.055f), 2.4f);
		
		_X = (var_R * 0.4124564f) + (var_G * 0.3575761f) + (var_B * 0.1804375f);
		_Y = (var_R * 0.2126729f) + (var_G * 0.7151522f) + (var_B * 0.0721750f);
		_Z = (var_R * 0.0193339f) + (var_G * 0.1191920f) + (var_B * 0.9503041f);

		xyz = true;
	}
	private void ComputeCieLab()
	{
		if (cieLab == true)
			return ;
		
		if (xyz == false)
			ComputeXYZ();
		
		// The D65 reference white; XYZ is divided by it before the standard CIE L*a*b* formula is
		// applied.
		float X = 0.95047f;
		float Y = 1f;
		float Z = 1.08883f;
		
		float x = _X / X;
		float y = _Y / Y;
		float z = _Z / Z;
		
		float e = 0.008856452f;
		float k = 903.2963f;
		
		// At or below e the formula uses the linear segment rather than the cube root, which keeps
		// values near black finite and continuous.
		float fX = (x <= e) ? ( ( k * x + 16.0f ) / 116.0f ) : Mathf.Pow(x, 1.0f / 3.0f);
		float fY = (y <= e) ? ( ( k * y + 16.0f ) / 116.0f ) : Mathf.Pow(y, 1.0f / 3.0f);
		float fZ = (z <= e) ? ( ( k * z + 16.0f ) / 116.0f ) : Mathf.Pow(z, 1.0f / 3.0f);
		
		_CieL = ( 116.0f * fY ) - 16.0f;
		_Ciea = 500.0f * ( fX - fY );
		_Cieb = 200.0f * ( fY - fZ );

		cieLab = true;
	}

	public float DistanceWith(PW_Color color)
	{
		// Both calls return at once if Lab is already current. Note that this fills the cache of
		// the color passed in. The result is the straight Euclidean distance in Lab space.
		ComputeCieLab();
		color.ComputeCieLab();
		return Mathf.Sqrt(((_CieL - color._CieL) * (_CieL - color._CieL)) + ((_Ciea - color._Ciea) * (_Ciea - color._Ciea)) + ((_Cieb - color._Cieb) * (_Cieb - color._Cieb)));
	}

	public string ToHex()
	{
		if (rgb == false)
			ComputeRGB();
		// The cast truncates rather than rounds. Example: 0.502 × 255 = 128.01 gives 128, written
		// as "80".
		return "#" + ((byte) (r * 255)).ToString("X2") + ((byte) (g * 255)).ToString("X2") + ((byte) (b * 255)).ToString("X2");
	}
	public static string ColorToHex(Color32 color)
	{
		return "#" + color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
	}
	public static Color HexToColor(string hex)
	{
		if (hex == null || hex.Length != 7 ||
			hex[0] != '#')
			return Color.black;
		byte r = byte.Parse(hex.Substring(1,2), System.Globalization.NumberStyles.HexNumber);
		byte g = byte.Parse(hex.Substring(3,2), System.Globalization.NumberStyles.HexNumber);
		byte b = byte.Parse(hex.Substring(5,2), System.Globalization.NumberStyles.HexNumber);
		// Color32 converts implicitly to Color, so each channel arrives as byte/255 with full
		// alpha. Input that fails the format check yields black, as in Set(string).
		return new Color32(r, g, b, 255);
	}
};
