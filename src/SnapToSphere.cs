/*
 * Empty component that only adds an Uber/Debug menu entry and has no behaviour.
 */
using UnityEngine;

[AddComponentMenu("Uber/Debug/SnapToSphere")]
public class SnapToSphere : MonoBehaviour
{
}
