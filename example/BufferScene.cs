// "BufferScene": the empty scene the overlay passes through between two single loads.
using UnityEngine;

public static class BufferScene
{
    public static void Build()
    {
        GameScene.Go("Main Camera", null, 0f, 0f, "MainCamera").AddComponent<Camera>();
        // Clears the last scene's message listeners (the permanent ones stay) and frees its assets.
        GameScene.Add<CleanMessenger>("CleanMessenger");
    }
}
