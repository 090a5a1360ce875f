// Stands in for the studio's iOS ReplayKit wrapper: screen recording is not available.
using UnityEngine;
using UnityEngine.Events;

namespace ElmeNex.Platform.iOS.ReplayKit
{
    public class ReplayKitController : MonoBehaviour
    {
        public UnityEvent OnPreviewDismissedEvent = new UnityEvent();
        public UnityEvent OnErrorRecordingEvent = new UnityEvent();

        public static bool IsAvailable()
        {
            return false;
        }

        public void StartRecording(bool useMicrophone)
        {
        }

        public void StopRecording()
        {
        }

        public void StopAndShare()
        {
        }

        public void ShareVideo()
        {
        }
    }
}
