// Stands in for the video ads service: it hears the game's "ShowVideo" requests and answers not watched.
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

static class VideoAds
{
#pragma warning disable CA2255
    [ModuleInitializer]
#pragma warning restore CA2255
    internal static void Listen()
    {
        Messenger.AddListener<string, Action>("ShowVideo", (placement, watched) => Debug.Log("Video " + placement + ": not watched"));
        Messenger.MarkAsPermanent("ShowVideo");
    }
}
