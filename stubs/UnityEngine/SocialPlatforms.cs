// Stand-in for UnityEngine.SocialPlatforms: the user profile that social platforms hand out.
namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string id { get; }
        string userName { get; }
    }
}
