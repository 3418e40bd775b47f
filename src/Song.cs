/*
 * Holds song layout settings: a separation value, a context SongSegment and a flag for showing
 * labels.
 */
using UnityEngine;

[AddComponentMenu("Uber/Song/Song")]
public class Song : MonoBehaviour {

    public float separation;
    public SongSegment context;
    public bool showLabels;

}
