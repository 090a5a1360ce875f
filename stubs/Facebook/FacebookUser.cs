// Stands in for the studio's Facebook user record, the base of MobileUser.
public class FacebookUser
{
    public string FBUserID;
    public string Name;
    public string FirstName;
    public int Score;

    protected void GetFBDataFromUser(FacebookUser other)
    {
        FBUserID = other.FBUserID;
        Name = other.Name;
        FirstName = other.FirstName;
    }
}
