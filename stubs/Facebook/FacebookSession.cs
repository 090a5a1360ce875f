// Stands in for the studio's Facebook sign-in: nobody is signed in unless a test signs a user in with friends.
using System.Collections.Generic;

public static class FacebookSession
{
    public static FacebookUser User { get; private set; }
    public static List<MobileUser> Friends { get; private set; } = new List<MobileUser>();

    // Only the tests' assembly can reach this (see stubs/Billing/Billing.cs).
    internal static void SignIn(FacebookUser user, List<MobileUser> friends)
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
