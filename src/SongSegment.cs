/*
 * Places a segment on an absolute beat by adding its baseBeat to the absolute beat of the first
 * SongSegment from Walk.Lineage.
 */
using UnityEngine;

[AddComponentMenu("Uber/Song/SongSegment")]
public class SongSegment : MonoBehaviour {

    public float baseBeat;
    public string SegmentName;

    float? _absoluteBeat;
    public float absoluteBeat {
        get {
            // Computed on first read and then cached. With a parent at 16 and a baseBeat of 4 the
            // result is 20, and later changes to baseBeat are not seen.
            if (!_absoluteBeat.HasValue) {
                var parent = Walk.Lineage<SongSegment>(gameObject).FirstOrDefault();
                _absoluteBeat = (parent?.absoluteBeat ?? 0f) + baseBeat;
            }

            return _absoluteBeat.Value;
        }
    }

}
