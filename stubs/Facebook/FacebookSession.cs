// Stands in for the studio's Facebook sign-in: nobody is signed in unless a caller signs a user in with friends.
using System.Collections.Generic;

public static class FacebookSession
{
    public static FacebookUser User { get; private set; }
    public static List<MobileUser> Friends { get; private set; } = new List<MobileUser>();

    public static void SignIn(FacebookUser user, List<MobileUser> friends)
    {
        User = user;
        Friends = friends;
    }

    public static void SignOut()
    {
        User = null;
        Friends = new List<MobileUser>();
    }
}
