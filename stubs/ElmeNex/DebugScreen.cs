// Stands in for the studio framework's on-screen debug console component.
using UnityEngine;

namespace ElmeNex.Core.Console
{
    public class DebugScreen : MonoBehaviour
    {
    }
}
