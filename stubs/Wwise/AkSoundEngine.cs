// Stand-in for Wwise's AkSoundEngine: plays no sound, runs each posted music event's clock (see AkHost).
using UnityEngine;

public static class AkSoundEngine
{
    /// <summary>Starts the event on the object and returns its playing id. An event the host gave
    /// a tempo (AkHost.SetMusic) then sends the asked-for beat, bar, cue and marker callbacks from
    /// the following frames on.</summary>
    public static uint PostEvent(uint in_eventID, GameObject in_gameObjectID, uint in_uFlags,
        AkCallbackManager.EventCallback in_pfnCallback, object in_pCookie)
    {
        return AkHost.Post(null, in_eventID, in_gameObjectID, in_uFlags, in_pfnCallback, in_pCookie);
    }

    /// <summary>Records a sound event by name (AkHost.posted) and returns its playing id.</summary>
    public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID)
    {
        return AkHost.Post(in_pszEventName, 0, in_gameObjectID, 0, null, null);
    }

    /// <summary>Stop, Pause, Resume or Break the event's instances on the object (every object
    /// when null); a playing id of 0 means all of its instances.</summary>
    public static void ExecuteActionOnEvent(uint in_eventID, AkActionOnEventType in_ActionType,
        GameObject in_gameObjectID, int in_uTransitionDuration, AkCurveInterpolation in_eFadeCurve,
        uint in_PlayingID)
    {
        AkHost.Act(in_eventID, in_ActionType, in_gameObjectID, in_PlayingID);
    }

    public static void StopAll()
    {
        AkHost.StopAll();
    }
}
