/*
 * Small generic helpers; Swap exchanges two variables through references.
 */
using UnityEngine;

public static class Misc
{
  public static void Swap<T>(ref T a, ref T b)
  {
    T temp = a;a = b;b = temp;
  }
}
