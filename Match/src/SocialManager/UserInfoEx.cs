/*
 * Adds the user id and picture URL to the remote storage user info; UpdateUserInfo copies both
 * into the social user.
 */
using Newtonsoft.Json;

namespace Match.SocialManager
{
    public class UserInfoEx : RemoteStorage.UserInfo
    {
        public string RaveId;
        public string PictureURL;
    }
}
