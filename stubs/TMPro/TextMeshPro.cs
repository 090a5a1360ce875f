// Stands in for TextMesh Pro's text components: TMP_Text, TextMeshProUGUI and TextMeshPro keep their text.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        public string text = "";
        public bool enableWordWrapping = true;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : TMP_Text
    {
    }
}
