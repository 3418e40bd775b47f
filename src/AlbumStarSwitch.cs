using UnityEngine;

/// <summary>
/// Property value switch for albums.
/// </summary>
[AddComponentMenu("Uber/Misc/AlbumStarSwitch")]
class AlbumStarSwitch : MonoBehaviour
{
    public Album album = null;

    private GameObject _starChild;

    private void OnEnable()
    {
        _starChild = GetStarChild("OnEnable");
        if (_starChild == null) return;

        _starChild.SetActive(true, this);
    }

    private void OnDisable()
    {
        // The child switched on at enable is switched off, even if the star count changed since.
        if (_starChild == null) return;
        
        _starChild.SetActive(false, this);
    }

    /// <summary>
    /// The child index equals the star count, so 0 to 4 stars need five children. Too few children
    /// is logged and nothing is toggled.
    /// </summary>
    private GameObject GetStarChild(string context)
    {
        // Reading numStars may load the album from the store.
        int numStars = album.numStars;
        if (numStars < 0) return null;

        if (numStars >= transform.childCount)
        {
            Debug.LogError($"Unable to process {this}/{context}: Not enough children.", this);
            return null;
        }

        return transform.GetChild(numStars).gameObject;
    }
}
