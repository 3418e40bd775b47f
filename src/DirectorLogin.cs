/*
 * On each enable, either signs out through the Director or starts a non-quiet sign-in, as the
 * logout flag chooses.
 */
using UnityEngine;

[AddComponentMenu("Uber/Director/DirectorLogin")]
class DirectorLogin : MonoBehaviour
{
    public bool logout = false;

    void OnEnable()
    {
        var director = Nexus.Get<Director>();
        if (logout)
            director.Logout();
        else
            director.Login(false);
    }
}
