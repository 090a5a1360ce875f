// Stands in for Unity UI's Text and UnityEngine.TextGenerator: text settings kept, no glyphs laid out.
namespace UnityEngine
{
    public class TextGenerator
    {
        public int fontSizeUsedForBestFit;
    }
}

namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        string m_Text = "";
        public int fontSize = 14;
        public bool resizeTextForBestFit;
        public int resizeTextMinSize = 10;
        public int resizeTextMaxSize = 40;
        public bool supportRichText = true;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        // With nothing laid out, best fit is taken to reach its largest size.
        public TextGenerator cachedTextGenerator
        {
            get { return new TextGenerator { fontSizeUsedForBestFit = resizeTextForBestFit ? resizeTextMaxSize : fontSize }; }
        }
    }
}
