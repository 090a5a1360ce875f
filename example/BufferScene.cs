// "BufferScene": the empty scene the overlay passes through between two single loads.
using UnityEngine;

public static class BufferScene
{
    public static void Build()
    {
        Host.Make("Main Camera", null, "MainCamera").AddComponent<Camera>();
    }
}
