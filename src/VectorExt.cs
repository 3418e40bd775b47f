/*
 * Swizzle helpers for Unity vectors: each name lists the source components that fill the result in
 * order, and an underscore marks the slot taken by the extra argument. The Dot overloads wrap
 * Unity's static Dot so it can be called on a vector.
 */
using UnityEngine;

public static class VectorExt
{
	public static Vector2 yx(this Vector2 v2)
	{
		return new Vector2(v2.y, v2.x);
	}

	/// <summary>
	/// Drops y: (1,2,3).xz() is (1,3).
	/// </summary>
	public static Vector2 xz(this Vector3 v3)
	{
		return new Vector2(v3.x, v3.z);
	}

	public static Vector2 xy(this Vector3 v3)
	{
		return new Vector2(v3.x, v3.y);
	}

	public static Vector2 xy(this Vector4 v4)
	{
		return new Vector2(v4.x, v4.y);
	}

	public static Vector2 yz(this Vector4 v4)
	{
		return new Vector2(v4.y, v4.z);
	}

	public static Vector2 zw(this Vector4 v4)
	{
		return new Vector2(v4.z, v4.w);
	}

	public static Vector3 xzy(this Vector3 v3)
	{
		return new Vector3(v3.x, v3.z, v3.y);
	}

	public static Vector3 yxz(this Vector3 v3)
	{
		return new Vector3(v3.y, v3.x, v3.z);
	}

	public static Vector3 yzx(this Vector3 v3)
	{
		return new Vector3(v3.y, v3.z, v3.x);
	}

	public static Vector3 zxy(this Vector3 v3)
	{
		return new Vector3(v3.z, v3.x, v3.y);
	}

	public static Vector3 zyx(this Vector3 v3)
	{
		return new Vector3(v3.z, v3.y, v3.x);
	}

	public static Vector3 xyz(this Vector4 v4)
	{
		return new Vector3(v4.x, v4.y, v4.z);
	}

	public static Vector3 yzw(this Vector4 v4)
	{
		return new Vector3(v4.y, v4.z, v4.w);
	}

	/// <summary>
	/// Example: (1,2).xy_(3) gives (1,2,3), _xy gives (3,1,2), and x_y gives (1,3,2).
	/// </summary>
	public static Vector3 xy_(this Vector2 v2, float a)
	{
		return new Vector3(v2.x, v2.y, a);
	}

	public static Vector3 _xy(this Vector2 v2, float a)
	{
		return new Vector3(a, v2.x, v2.y);
	}

	public static Vector3 x_y(this Vector2 v2, float a)
	{
		return new Vector3(v2.x, a, v2.y);
	}

	/// <summary>
	/// Drops v3's z and puts a in its place: (1,2,9).xy_(5) is (1,2,5).
	/// </summary>
	public static Vector3 xy_(this Vector3 v3, float a)
	{
		return new Vector3(v3.x, v3.y, a);
	}

	public static Vector3 x_z(this Vector3 v3, float a)
	{
		return new Vector3(v3.x, a, v3.z);
	}

	public static Vector3 _yz(this Vector3 v3, float a)
	{
		return new Vector3(a, v3.y, v3.z);
	}

	/// <summary>
	/// Widens to four components: (1,2,3)._xyz(0) is (0,1,2,3), while xyz_ puts a last.
	/// </summary>
	public static Vector4 _xyz(this Vector3 v3, float a)
	{
		return new Vector4(a, v3.x, v3.y, v3.z);
	}

	public static Vector4 xyz_(this Vector3 v3, float a)
	{
		return new Vector4(v3.x, v3.y, v3.z, a);
	}

	/// <summary>
	/// The second vector fills the first two slots: (1,2).__xy((7,8)) is (7,8,1,2), while xy__
	/// keeps (1,2) first.
	/// </summary>
	public static Vector4 __xy(this Vector2 xy, Vector2 __)
	{
		return new Vector4(__.x, __.y, xy.x, xy.y);
	}

	public static Vector4 xy__(this Vector2 xy, Vector2 __)
	{
		return new Vector4(xy.x, xy.y, __.x, __.y);
	}

	public static float Dot(this Vector2 v2, Vector2 other)
	{
		return Vector2.Dot(v2, other);
	}

	public static float Dot(this Vector3 v3, Vector3 other)
	{
		return Vector3.Dot(v3, other);
	}

	public static float Dot(this Vector4 v4, Vector4 other)
	{
		return Vector4.Dot(v4, other);
	}
}
