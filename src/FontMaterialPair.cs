/*
 * Asset that pairs a Font with a Material.
 */
using UnityEngine;

[CreateAssetMenu()]
public class FontMaterialPair: ScriptableObject
{
  public Font font;
  public Material mat;
}
