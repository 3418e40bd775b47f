/*
 * Carries no data, so each created asset is only a distinct object reference.
 */
using UnityEngine;

[CreateAssetMenu(menuName="New Label")]
public class Label: ScriptableObject
{
}
