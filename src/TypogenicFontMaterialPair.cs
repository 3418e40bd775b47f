/*
 * Asset that pairs a TypogenicFont with a Material.
 */
using UnityEngine;

[CreateAssetMenu()]
public class TypogenicFontMaterialPair: ScriptableObject
{
  public TypogenicFont font;
  public Material mat;
}
