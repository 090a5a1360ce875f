// Stand-in for UnityEngine.Time, advanced by Engine.RunFrame.
using System;

namespace UnityEngine
{
    public static class Time
    {
        const float maximumDeltaTime = 1f / 3f;
        internal static double timeD, fixedTimeD, unscaledD, realtimeD;
        internal static bool inFixedStep;
        static float delta, unscaledDelta;
        public static float timeScale = 1f;
        public static float fixedDeltaTime = 0.02f;
        public static int frameCount { get; private set; }

        internal static void Advance(float frame)
        {
            frameCount++;
            unscaledDelta = frame;
            delta = Math.Min(frame, maximumDeltaTime) * timeScale;
            timeD += delta;
            unscaledD += frame;
            realtimeD += frame;
        }

        internal static void ResetAll()
        {
            timeD = fixedTimeD = unscaledD = realtimeD = 0;
            delta = unscaledDelta = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }

        public static float time
        {
            get { return inFixedStep ? (float)fixedTimeD : (float)timeD; }
        }

        public static float deltaTime
        {
            get { return inFixedStep ? fixedDeltaTime : delta; }
        }

        public static float unscaledTime
        {
            get { return (float)unscaledD; }
        }

        public static float unscaledDeltaTime
        {
            get { return unscaledDelta; }
        }

        /// <summary>
        /// This grows only by the frame lengths given to Advance, so it stays the same within a
        /// frame. Unity's realtimeSinceStartup follows the real clock and can change between two
        /// calls.
        /// </summary>
        public static float realtimeSinceStartup
        {
            get { return (float)realtimeD; }
        }
    }
}
