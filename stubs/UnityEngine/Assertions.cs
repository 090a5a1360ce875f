// Stand-in for UnityEngine.Assertions (only imported by the game).
namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
