using UnityEngine;

public static class MainMenu
{
  /// <summary>
  /// The prefabs a song shows in the main menu: the icon on its level slot, the avatar and title
  /// of the selected level, and the effect spawned when it loads.
  /// </summary>
  [System.Serializable]
  public class SongConfig
  {
    public GameObject icon;
    public GameObject avatar;
    public GameObject title;
    public GameObject loadEffect;
  }
}
