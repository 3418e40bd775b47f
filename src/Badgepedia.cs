/*
 * Asset that only groups named references to the game's badges, so other code can reach each badge
 * through one object. It holds no logic.
 */
using UnityEngine;

[CreateAssetMenu(menuName="Badge/BadgePedia")]
public class Badgepedia : ScriptableObject 
{
    /// <summary>
    /// Any field may be left null, and nothing here checks for that; BadgeOnPerfect, for example,
    /// skips progress when it is given no badge.
    /// </summary>
    [Tooltip("Battle all chefs, all difficulties")]
    public Badge battleAll = null;
    [Tooltip("Finish a campaign")]
    public Badge finishCampaign = null;
    [Tooltip("Max stars in a battle")]
    public Badge fullStars = null;
    [Tooltip("Wait after a match")]
    public Badge longWait = null;
    [Tooltip("Prep pieces of food")]
    public Badge lotsOfFood = null;
    [Tooltip("Max stars against all chefs, max difficulty")]
    public Badge masterChef = null;
    [Tooltip("Perfect score in a chef battle")]
    public Badge perfect = null;
    [Tooltip("Hit the spice pig a lot")]
    public Badge spiceHits = null;
    [Tooltip("Hit all the notes in phase 3")]
    public Badge tablePerfect = null;
    [Tooltip("Finish the tutorial")]
    public Badge tutorial = null;
}
