using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A musical note to appear on the spectrum.
/// </summary>
[AddComponentMenu("Uber/Song/Note")]
public class Note : MonoBehaviour
{
  [System.Serializable]
  public struct RandomMotor
  {
    public NoteBaseMotor motor;
    public float weight;
  }
  /// <summary>
  /// Status of the note in it's life as it becomes active (onscreen) then
  /// decays (offscreen) and eventually destroys itself.
  /// </summary>
  public enum NoteStatus
  {
    Inactive,
    Active,
    Warmup,
    Hot,
    Hit,
    Perfect,
    Miss,
  }
  /// <summary>
  /// Motor that controls the presentation of the note on-screen.
  /// If omitted, one will be chosen from the set of possible Random Motors.
  /// </summary>
  public NoteBaseMotor motor;
  /// <summary>
  /// Used to initialize any random motors that appear. Not used if a concrete motor
  /// has been assigned.
  /// </summary>
  public List<RandomMotor> randomMotor = new List<RandomMotor>();
  /// <summary>
  /// When the driving player comes around to the appropriate rhythm beat,
  /// this note wants to have been hit.
  /// </summary>
  public float hitBeat;
  /// <summary>
  /// Event coloring, etc
  /// </summary>
  public string ExtraString;
  /// <summary>
  /// Whether we have determined any random motors.
  /// </summary>
  bool _randomInitialized;
  /// <summary>
  /// The sum of the weights of all the random motors.
  /// Determined lazily.
  /// </summary>
  float? _totalRandomWeight;
  /// <summary>
  /// The current effective motor.
  /// Determined lazily.
  /// </summary>
  NoteBaseMotor _activeMotor;
  /// <summary>
  /// The accumulated beat value of all SongLoops that contain this note.
  /// </summary>
  float? _absoluteBeat;
  /// <summary>
  /// The status of the note in it's life.
  /// </summary>
  NoteStatus _status = NoteStatus.Inactive;
  
  /// <summary>
  /// Note the status of the note in it's life.
  /// </summary>
  public NoteStatus status
  {
    get { return _status; }
    set
    {
      if(_status != value)
      {
        _status = value;
        if(_activeMotor != null)
          _activeMotor.NoteStatusChanged(this);
      }
    }
  }
  /// <summary>
  /// Indicates whether the note has been hit.
  /// </summary>
  public bool isHit { get { return _status == NoteStatus.Hit || _status == NoteStatus.Perfect; } }
  /// <summary>
  /// The performance beat length of all outer loops combined with this note's hitBeat.
  /// This is the note's equivalent of Conductor.currentBeat, which is not accurate
  /// during the song-building sequence.
  /// </summary>
  public float absoluteBeat
  {
    get
    {
      if(!_absoluteBeat.HasValue)
      {
        // This is cached on first read, so changing hitBeat or the parent loops afterwards does
        // not update it. With no SongSegment ancestor the offset is 0; for example, a segment at
        // beat 16 with a hitBeat of 2 gives 18.
        _absoluteBeat = (Walk.Lineage<SongSegment>(gameObject).FirstOrDefault()?.absoluteBeat ?? 0f) + hitBeat;
      }
      return _absoluteBeat.GetValueOrDefault();
    }
  }
  
  void OnEnable()
  {
    // If no motor is assigned and the random list is empty, ChooseRandomMotor returns null and the
    // Register call throws.
    _activeMotor = motor.Unwrap() ?? ChooseRandomMotor();
    _activeMotor.Register(this);
    // A status already set before enabling, such as Hit, is kept rather than reset to Active.
    if(status == NoteStatus.Inactive)
      status = NoteStatus.Active;
  }
  void OnDisable()
  {
    // The status is changed while the motor is still set, so the motor is told about the switch to
    // Inactive before Forget.
    status = NoteStatus.Inactive;
    _activeMotor.Forget(this);
    _activeMotor = null;
  }

  /// <summary>
  /// Chooses a motor from the list of random motors.
  /// </summary>
  NoteBaseMotor ChooseRandomMotor()
  {
    if(randomMotor.Count == 0) return null;
    if(!_randomInitialized) InitRandomMotors();
    // Weights are summed only once, so any edits to randomMotor later on do not change the total.
    float t = 0f, s = Random.Range(0f, _totalRandomWeight.Value);
    int i = 0;
    // The loop stops before the last entry, so the last motor is chosen whenever the running sum
    // never reaches s. For example, with weights 1 and 3 and s = 2.5, the second motor is picked.
    for(; i + 1 < randomMotor.Count; ++i)
    {
      RandomMotor m = randomMotor[i];
      t += m.weight;
      if(t >= s) break;
    }
    return randomMotor[i].motor;
  }
  /// <summary>
  /// Computes the running sum of the random motors' weights.
  /// </summary>
  void InitRandomMotors()
  {
    _totalRandomWeight = 0f;
    foreach(RandomMotor m in randomMotor)
      _totalRandomWeight += m.weight;
    _randomInitialized = true;
  }
}
