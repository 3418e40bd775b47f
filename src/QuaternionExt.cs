/*
 * Each method computes one rotated axis of a quaternion by writing out a rotation-matrix column
 * directly, instead of multiplying a vector. The doubled components x2, y2 and z2 fold in the
 * matrix's factor of two. The results are meaningful only for unit quaternions.
 */
using UnityEngine;

public static class QuaternionExt
{
	public static Vector3 Backward(this Quaternion q)
	{
		float x2 = 2f * q.x;
		float y2 = 2f * q.y;
		float xw = x2 * q.w;
		float yw = y2 * q.w;
		float xx = x2 * q.x;
		float xz = x2 * q.z;
		float yy = y2 * q.y;
		float yz = y2 * q.z;

		// The result is q applied to (0,0,1): with the identity quaternion it is (0,0,1), and
		// Forward returns its negation, (0,0,-1).
		return new Vector3(xz + yw, yz - xw, 1.0f - (xx + yy));
	}

	public static Vector3 Forward(this Quaternion q)
	{
		return -Backward(q);
	}

	/// <summary>
	/// Returns q applied to (1,0,0), again only for a unit quaternion.
	/// </summary>
	public static Vector3 Right(this Quaternion q)
	{
		float y2 = 2f * q.y;
		float z2 = 2f * q.z;
		float yw = y2 * q.w;
		float zw = z2 * q.w;
		float xy = y2 * q.x;
		float xz = z2 * q.x;
		float yy = y2 * q.y;
		float zz = z2 * q.z;

		return new Vector3(1.0f - (yy + zz), xy + zw, xz - yw);
	}

	public static Vector3 Left(this Quaternion q)
	{
		return -Right(q);
	}

	public static Vector3 Up(this Quaternion q)
	{
		float x2 = 2f * q.x;
		float z2 = 2f * q.z;
		float xw = x2 * q.w;
		float zw = z2 * q.w;
		float xx = x2 * q.x;
		float xy = x2 * q.y;
		float yz = z2 * q.y;
		float zz = z2 * q.z;

		// The result is q applied to (0,1,0), so the identity gives (0,1,0); Down negates it.
		return new Vector3(xy - zw, 1.0f - (xx + zz), yz + xw);
	}

	public static Vector3 Down(this Quaternion q)
	{
		return -Up(q);
	}
}
