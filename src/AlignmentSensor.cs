/*
 * Turns the output object on only while two transforms face roughly the same way. Each frame it
 * compares their forward vectors by dot product against a cosine that is computed from a full cone
 * angle after deserialization.
 */
using UnityEngine;

[AddComponentMenu("Uber/Sensor/AlignmentSensor")]
public class AlignmentSensor : MonoBehaviour, ISerializationCallbackReceiver 
{
	public Transform inputForward;
	public Transform inputOther;
	public GameObject output;

	public float forwardThreshold = 30f;

	private float _cookedForwardThreshold;
	private float _facing;

	private void OnDisable ()
	{
		if( output != null ) output.SetActive( false, this );
	}

	private void Update ()
	{
		// When Unwrap gives null, this component's own transform is used instead, so two unset
		// inputs give a dot of 1.
		inputForward = inputForward.Unwrap() ?? transform;
		inputOther = inputOther.Unwrap() ?? transform;
		if( inputForward != null && inputOther != null ) {
			_facing = Vector3.Dot(inputForward.forward, inputOther.forward);
			output.SetActive( _facing > _cookedForwardThreshold, this );
		}
		else if( output != null ) {
			output.SetActive( false, this );
		}
	}

	void ISerializationCallbackReceiver.OnBeforeSerialize ()
	{
	}

	void ISerializationCallbackReceiver.OnAfterDeserialize ()
	{
		// The threshold is a full cone, so half of it is the allowed angle off-axis: 30 gives
		// cos(15°) ≈ 0.966, and 360 clamps to 180, which gives -1.
		_cookedForwardThreshold = Mathf.Cos( Mathf.Clamp( forwardThreshold/2f, 0f,180f ) * Mathf.Deg2Rad );
	}
}
