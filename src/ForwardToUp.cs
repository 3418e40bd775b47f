/*
 * Each frame, points this transform along basis's forward, with up's forward as its up direction.
 */
using UnityEngine;

[AddComponentMenu("Uber/Dynamics/ForwardToUp")]
public class ForwardToUp : MonoBehaviour
{
	[Tooltip("Natural forward vector")]
	public Transform basis;
	[Tooltip("Transform to use forward as an up vector")]
	public Transform up;

	private void Update() {
		transform.rotation = Quaternion.LookRotation(basis.forward, up.forward);
	}
}
