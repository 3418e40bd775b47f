/*
 * Asset holding localization entries, each a key with subtitle lines that name a wav file and time
 * offset, plus the directories in wwiseSearchDirs. MAX equals the count of languages listed before
 * it.
 */
using System;
using UnityEngine;

public class TempLocData: ScriptableObject
{
  public enum LocLanguage: int
  {
    English = 0,
    MAX     = 1
  }
  [Serializable]
  public class SubtitleElement
  {
    public string wavFile;
    public float timeOffset;
  }
  [Serializable]
  public class LocElement
  {
    public string key;
    public SubtitleElement[] subtitles;
  }
  
  public string[] wwiseSearchDirs;
  public LocElement[] locData;  
}
