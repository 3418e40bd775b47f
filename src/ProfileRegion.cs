/*
 * New always returns null, which a using statement accepts, so a region does no work.
 */
using System;

internal class ProfileRegion: IDisposable
{
  void IDisposable.Dispose() {}
  public static IDisposable New(string region, UnityEngine.Object target)
    {return null;}
}
