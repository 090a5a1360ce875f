/*
 * Declares an int-returning, parameterless delegate that is visible only inside its assembly.
 */
using UnityEngine;

namespace ElmeNex.Platform.iOS.ReplayKit
{
    internal delegate int internalCall();
}
