using UnityEngine;

/// <summary>
/// A set of options, one per child, of which at most one is selected.
/// </summary>
[AddComponentMenu("Uber/UI/UIRadio")]
public class UIRadio : MonoBehaviour
{
  private int _currentOptionIndex = -1;

  /// <summary>
  /// The sibling index of the selected child, or -1 when none is selected.
  /// </summary>
  public int currentOptionIndex { get { return _currentOptionIndex; } }

  /// <summary>
  /// Selects the child at index; -1, or any index that is not a child, clears the selection.
  /// </summary>
  public void SelectOption(int index)
  {
    _currentOptionIndex = index >= 0 && index < transform.childCount ? index : -1;
  }
}
