// Stands in for Unity UI's Image and RawImage: they keep the sprite and draw settings they are given.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        public Sprite sprite;
        public Type type;
    }

    public class RawImage : MaskableGraphic
    {
    }
}
