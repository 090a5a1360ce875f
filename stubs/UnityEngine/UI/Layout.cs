// Stands in for Unity UI's layout components and UnityEngine.RectOffset: settings kept, no layout computed.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// This stub never moves or sizes any child, unlike Unity's layout groups, which arrange their
    /// children when layout is rebuilt.
    /// </summary>
    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
    }

    public class HorizontalLayoutGroup : LayoutGroup
    {
        public float spacing;
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize = new Vector2(100f, 100f);
        public Vector2 spacing;
        public int constraintCount = 2;
    }

    public class LayoutElement : UIBehaviour
    {
        public float preferredHeight = -1f;
    }

    public class AspectRatioFitter : UIBehaviour
    {
        public float aspectRatio = 1f;
    }
}
