// Stand-in for the Wwise Unity integration's callback and action types (values as Wwise has them).
public enum AkCallbackType
{
    AK_Marker = 0x4,
    AK_MusicSyncBeat = 0x100,
    AK_MusicSyncBar = 0x200,
    AK_MusicSyncUserCue = 0x2000,
}

public enum AkActionOnEventType
{
    AkActionOnEventType_Stop = 0,
    AkActionOnEventType_Pause = 1,
    AkActionOnEventType_Resume = 2,
}

public enum AkCurveInterpolation
{
    AkCurveInterpolation_Log3 = 0,
    AkCurveInterpolation_Linear = 4,
}

/// <summary>Timing of the music segment a music-sync callback comes from, in seconds.</summary>
public class AkSegmentInfo
{
    public float fBeatDuration;
    public float fBarDuration;
}

public static class AkCallbackManager
{
    public delegate void EventCallback(object in_cookie, AkCallbackType in_type, object in_info);

    public class AkMusicSyncCallbackInfo
    {
        public AkSegmentInfo segmentInfo;
        /// <summary>The cue's name for AK_MusicSyncUserCue, else null.</summary>
        public string pszUserCueName;
    }

    public class AkMarkerCallbackInfo
    {
        public string strLabel;
    }
}
