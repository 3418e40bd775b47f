using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Album definitions for main menu.
/// </summary>
[AddComponentMenu("Uber/Misc/Album")]
public class Album : MonoBehaviour, IAsJS<Album>
{
    /// <summary>
    /// Load/store with.
    /// </summary>
    public KnobJson knob = null;
    
    /// <summary>
    /// Catalog of songs to randomize.
    /// </summary>
    public Catalog catalog = null;
    
    /// <summary>
    /// Randomize new albums instead of reversing the catalog.
    /// </summary>
    public bool randomizeNewAlbum = true;
    
    /// <summary>
    /// Play entries in album.
    /// </summary>
    public Track[] tracks = new Track[0];
    
    /// <summary>
    /// Number of stars this album has earned.
    /// </summary>
    public int numStars
    {
        get
        {
            // An empty track list loads from the store first, so reading numStars can replace
            // tracks.
            if ((tracks?.Length ?? 0) == 0)
                Load();

            int totalRating = 0;
            foreach (var t in tracks)
            {
                // Negative ratings add nothing.
                totalRating += Mathf.Max(t.record.rating, 0);
            }
            
            // Example: seven tracks rated 2 each sum to 14, which gives 3 stars. A sum of 21 or
            // more gives 4.
            if (totalRating == 0) return 0;
            if (totalRating < 7) return 1;
            if (totalRating < 14) return 2;
            if (totalRating <= 20) return 3;
            return 4;
        }
    }

    /// <summary>
    /// Song track.
    /// </summary>
    [Serializable]
    public class Track
    {
        /// <summary>
        /// Song to play.
        /// </summary>
        public Label song;
        
        /// <summary>
        /// State of play.
        /// </summary>
        public SongRecord.Level record;
        
        /// <summary>
        /// Some difficulty.
        /// </summary>
        public int difficulty = 0;
        
        /// <summary>
        /// Was this track chosen to be played.
        /// (Not Used)
        /// </summary>
        public bool chosen = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="Album+Track"/> class.
        /// </summary>
        public Track()
        {
            record = SongRecord.Level.New();
        }
        
        /// <summary>
        /// Load from JSON.
        /// </summary>
        public static Track ReadJs(Behaviour owner, Catalog catalog, Dictionary<string, object> js)
        {
            var track = new Track();
            var songName = js.GetJS("song", "");
            track.song = catalog.GetSong(songName)?.name;

            // Unknown song names are logged and replaced with an empty Label so the rest of the
            // album still loads.
            if (track.song == null)
            {
                Debug.LogError($"Unknown song {songName} encountered", owner);
                track.song = new Label();
            }
            track.difficulty = js.GetJS("difficulty", 0);
            
            track.record.ReadJS(js);
            // chosen is stored as the integer 0 or 1.
            track.chosen = js.GetJS("chosen", 0) != 0;

            return track;
        }
        
        /// <summary>
        /// Write to JSON.
        /// </summary>
        public Dictionary<string, object> WriteJs()
        {
            // Track keys are added to the record's own dictionary, so "song", "difficulty" and
            // "chosen" share it with the record's keys.
            var js = record.WriteJS() as Dictionary<string, object>;
            js.SetJS("song", song.name);
            js.SetJS("difficulty", difficulty);
            js.SetJS("chosen", chosen ? 1 : 0);
            return js;
        }
    }

    /// <summary>
    /// Current state of the album.
    /// </summary>
    public FinishState finished = FinishState.InProgress;
    
    /// <summary>
    /// State of completion.
    /// </summary>
    public enum FinishState
    {
        InProgress = 0,
        Won = 1,
        Lost = 2
    }

    /// <summary>
    /// Generate a new album list.
    /// </summary>
    [ContextMenu("Generate New")]
    public void GenerateNew()
    {
        // There are always seven tracks: three at difficulty 0, three at 1 and one at 2.
        tracks = new Track[7];
        var availableSongs = new List<Catalog.Song>();

        for (var i = 0; i < tracks.Length; i++)
        {
            var track = new Track();

            // The pool refills whenever it runs empty, so a catalog with fewer than seven songs
            // repeats songs.
            if (availableSongs.Count == 0)
            {
                availableSongs = catalog.songs.ToList();
                if (randomizeNewAlbum) availableSongs.Randomize();
                else availableSongs.Reverse();
            }

            track.song = availableSongs.PopOrDefault().name;
            
            if (i < 3)
                track.difficulty = 0;
            else if (i < 6)
                track.difficulty = 1;
            else
                track.difficulty = 2;
            
            tracks[i] = track;
        }

        Refresh();
    }
    
    /// <summary>
    /// Refresh the album status.
    /// </summary>
    public void Refresh()
    {
        RefreshFinished();
    }

    /// <summary>
    /// Refresh whether or not the album is completed.
    /// </summary>
    private void RefreshFinished()
    {
        int count = 0;
        // finished is reset on every refresh, so this method only ever sets InProgress or Won.
        finished = FinishState.InProgress;
        
        foreach (var t in tracks)
        {
            // A track counts as done when its rating is zero or more. An empty list also counts as
            // Won.
            if (t.record.rating >= 0)
                count++;
        }

        if (finished == FinishState.InProgress && count == tracks.Length)
            finished = FinishState.Won;
    }

    /// <summary>
    /// Load the album from the store.
    /// </summary>
    [ContextMenu("Load")]
    public void Load()
    {
        knob.Read(this);
    }

    /// <summary>
    /// Write the album to the store.
    /// </summary>
    [ContextMenu("Save")]
    public void Save()
    {
        // Refreshing first makes the stored state match the current ratings.
        Refresh();
        knob.Write(this);
    }

    /// <summary>
    /// Clear the album from the store.
    /// </summary>
    [ContextMenu("Clear")]
    public void Clear()
    {
        knob.Clear();
        // Reloading after clearing makes the in-memory tracks reflect the emptied store.
        Load();
    }

    Album IAsJS<Album>.ReadJS(object js)
    {
        // Anything other than a list yields an empty album.
        var jsTracks = js as List<object>;

        if (jsTracks != null)
        {
            tracks = jsTracks.Select(obj => Track.ReadJs(this, catalog, obj as Dictionary<string, object>)).ToArray();
        }
        else
        {
            tracks = new Track[0];
        }

        Refresh();
        return this;
    }

    object IAsJS<Album>.WriteJS()
    {
        return tracks.Select(t => (object)t.WriteJs()).ToList();
    }
}
