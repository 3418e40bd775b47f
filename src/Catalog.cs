/*
 * Asset listing songs that looks one up by its Label or by that label's name, returning null when
 * no song matches.
 */
using UnityEngine;

[CreateAssetMenu(menuName="New Catalog")]
public class Catalog : ScriptableObject 
{
	public Song[] songs = new Song[0];

    public Song GetSong(Label name) {
        foreach(var s in songs) {
            if (s.name == name) return s;
        }
        return null;
    }

    public Song GetSong(string name) {
        foreach(var s in songs) {
            // Compares the label's name string and returns the first match in array order.
            if (s.name.name == name) return s;
        }
        return null;
    }

	[System.Serializable]
	public class Song {
		public Label name;
		[Tooltip("Setup for the song in the main menu")]
		public MainMenu.SongConfig mainMenu;
		public KnobJson record;
		public Label[] levels = new Label[3];
        public string[] leaderboards = new string[3];
	}
}
