/*
 * Float helpers: a clamped progress fraction and an approximate equality test.
 */
using UnityEngine;

public static class MathExt
{
	public static float Progress(float now, float from, float to)
	{
		// Linear with clamping: now 15 between 10 and 20 gives 0.5, and 25 gives 1.
		return Mathf.Clamp01((now - from) / (to - from));
	}

	public static bool Similar(float a, float b, float tolerance = 0.0001f)
	{
		return ((a > b) ? (a - b) : (b - a)) < tolerance;
	}
}
