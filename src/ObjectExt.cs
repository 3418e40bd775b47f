/*
 * Null tests for Unity objects that tell a real null reference apart from one whose native object
 * is destroyed.
 */
using System;
using UnityEngine;

public static class ObjectExt
{
	public static T Unwrap<T>(this T obj) where T : UnityEngine.Object
	{
		// Turns a destroyed object into a true null, so the C# ?? and ?. operators, which bypass
		// Unity's == overload, treat it as absent.
		return (obj != null) ? obj : null;
	}

	public static bool IsDestroyed(this UnityEngine.Object obj)
	{
		return (obj == null) && !ReferenceEquals(obj, null);
	}

	public static bool IsNull(this UnityEngine.Object obj)
	{
		return ReferenceEquals(obj, null);
	}
}
