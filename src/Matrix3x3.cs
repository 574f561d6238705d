/*
 * Keeps a 3x3 matrix as nine fields named by row and column, multiplies a Vector3 as a column
 * vector, and composes two matrices with the usual row-times-column product.
 */
using UnityEngine;

/// <summary>
/// 3x3 matrix for the colour corrections of PW_LevelProcessing, given row by row.
/// </summary>
public class Matrix3x3 {
	public float m00, m01, m02;
	public float m10, m11, m12;
	public float m20, m21, m22;

	public Matrix3x3 (float _m00, float _m01, float _m02, float _m10, float _m11, float _m12, float _m20, float _m21, float _m22)
	{
		m00 = _m00; m01 = _m01; m02 = _m02;
		m10 = _m10; m11 = _m11; m12 = _m12;
		m20 = _m20; m21 = _m21; m22 = _m22;
	}

	public Vector3 MultiplyVector (Vector3 v)
	{
		// Each result component is one row dotted with v, so the identity matrix returns v
		// unchanged.
		return new Vector3 (m00 * v.x + m01 * v.y + m02 * v.z,
		                    m10 * v.x + m11 * v.y + m12 * v.z,
		                    m20 * v.x + m21 * v.y + m22 * v.z);
	}

	public static Matrix3x3 operator * (Matrix3x3 a, Matrix3x3 b)
	{
		// The product applies b first, then a: (a * b).MultiplyVector(v) equals
		// a.MultiplyVector(b.MultiplyVector(v)).
		return new Matrix3x3 (
			a.m00 * b.m00 + a.m01 * b.m10 + a.m02 * b.m20, a.m00 * b.m01 + a.m01 * b.m11 + a.m02 * b.m21, a.m00 * b.m02 + a.m01 * b.m12 + a.m02 * b.m22,
			a.m10 * b.m00 + a.m11 * b.m10 + a.m12 * b.m20, a.m10 * b.m01 + a.m11 * b.m11 + a.m12 * b.m21, a.m10 * b.m02 + a.m11 * b.m12 + a.m12 * b.m22,
			a.m20 * b.m00 + a.m21 * b.m10 + a.m22 * b.m20, a.m20 * b.m01 + a.m21 * b.m11 + a.m22 * b.m21, a.m20 * b.m02 + a.m21 * b.m12 + a.m22 * b.m22);
	}
}
