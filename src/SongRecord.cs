/*
 * Holds one song's saved progress as a Level entry per difficulty and converts it to and from
 * JSON-style objects. A Level with rating -1 means no result, and EnsureLevel pads the array with
 * such entries.
 */
using System.Collections.Generic;
using System.Linq;

public class SongRecord: IAsJS<SongRecord>
{
	/// <summary>
	/// Grows levels so that levelIndex is valid, and returns true only if it grew. For example,
	/// length 1 with EnsureLevel(2) becomes length 3, with slots 1 and 2 from Level.New.
	/// </summary>
	public bool EnsureLevel(int levelIndex)
	{
		if (levels.Length > levelIndex)
		{
			return false;
		}

		Level[] t = new Level[levelIndex + 1];

		levels.CopyTo(t, 0);

		for (int i = levels.Length; i < t.Length; ++i)
		{
			t[i] = Level.New();
		}

		levels = t;

		return true;
	}

	[System.Serializable]
	public struct Level: IAsJS<Level>
	{
		public float score;
		public int rating;

		public static Level New()
		{
			return new Level { score = 0, rating = -1 };
		}

		public Level ReadJS(object js)
		{
			Dictionary<string, object> d = js as Dictionary<string, object>;

			// Missing keys fall back to a score of 0 and a rating of -1.
			score = d.GetJS("score", 0.0f);
			rating = d.GetJS("rating", -1);

			return this;
		}

		public object WriteJS()
		{
			Dictionary<string, object> d = new Dictionary<string, object>();

			d.SetJS("score", score, 0.0f);
			d.SetJS("rating", rating, -1);

			return d;
		}
	}

	public Level[] levels = new Level[0];

    public SongRecord ReadJS(object js)
    {
	    // Any input that is not a list leaves an empty array.
	    if (js is List<object> array)
	    {
		    levels = array.Select<object, Level>(o =>
		    {
			    // Level is a struct, so ReadJS fills this local copy and returns it.
			    Level t = default;
			    return t.ReadJS(o);
	    }).ToArray();
	    }
	    else
	    {
		    levels = new Level[0];
	    }

	    return this;
    }

    public object WriteJS()
    {
	    return levels.Select(l => l.WriteJS()).ToList();
    }
}
