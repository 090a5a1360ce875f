// Stands in for the studio framework's input manager: turns the OnDrag gesture message into its Drag event.
using System;

namespace ElmeNex.Core
{
    public class GeneraInputManager : PersistentSingleton<GeneraInputManager>
    {
        public event Action<InputEventArgs> Drag;

        void OnDrag(DragGesture gesture)
        {
            Drag?.Invoke(new InputEventArgs(gesture));
        }
    }
}
