using UnityEngine;

public static class QuaternionExt
{
	/// <summary>
	/// Returns q applied to (0,0,1), built from the rotation-matrix column. This holds only for a
	/// unit quaternion; identity gives (0,0,1).
	/// </summary>
	public static Vector3 Backward(this Quaternion q)
	{
		float xx = 2f * q.x;
		float yy = 2f * q.y;
		float xw = xx * q.w;
		float yw = yy * q.w;
		float xx2 = xx * q.x;
		float xz = xx * q.z;
		float yy2 = yy * q.y;
		float yz = yy * q.z;

		return new Vector3(xz + yw, yz - xw, 1.0f - (xx2 + yy2));
	}

	/// <summary>
	/// The exact negation of Backward.
	/// </summary>
	public static Vector3 Forward(this Quaternion q)
	{
		return -Backward(q);
	}

	/// <summary>
	/// Returns q applied to (1,0,0), again only for a unit quaternion. Names are reused here: xx
	/// holds 2y and xx2 holds 2xy.
	/// </summary>
	public static Vector3 Right(this Quaternion q)
	{
		float xx = 2f * q.y;
		float zz = 2f * q.z;
		float xw = xx * q.w;
		float zw = zz * q.w;
		float xx2 = xx * q.x;
		float zx = zz * q.x;
		float xx22 = xx * q.y;
		float zz2 = zz * q.z;

		return new Vector3(1.0f - (xx22 + zz2), xx2 + zw, zx - xw);
	}

	public static Vector3 Left(this Quaternion q)
	{
		return -Right(q);
	}

	/// <summary>
	/// Returns q applied to (0,1,0), only for a unit quaternion.
	/// </summary>
	public static Vector3 Up(this Quaternion q)
	{
		float xx = 2f * q.x;
		float zz = 2f * q.z;
		float xw = xx * q.w;
		float zw = zz * q.w;
		float xx2 = xx * q.x;
		float xy = xx * q.y;
		float yz = zz * q.y;
		float zz2 = zz * q.z;

		return new Vector3(xy - zw, 1.0f - (xx2 + zz2), yz + xw);
	}

	public static Vector3 Down(this Quaternion q)
	{
		return -Up(q);
	}
}
