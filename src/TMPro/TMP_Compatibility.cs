/*
 * Declares text option enums and small plain structs that record index ranges, hash codes and
 * vertical metrics for tags, pages and sprites. The structs are value types with public fields and
 * no behavior.
 */
using UnityEngine.Serialization;


namespace TMPro
{
    /// <summary>
    /// Each enum starts at zero, so default values are Overflow, Render, Character, Percentage,
    /// MaskOff and Pixels.
    /// </summary>
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page }
    public enum TextRenderFlags { Render, DontRender, GetPreferredSizes }
    public enum TextureMappingOptions { Character, Line, Paragraph, MatchAspect }
    public enum MaskingOffsetMode { Percentage, Pixel }
    public enum MaskingTypes { MaskOff, MaskHard, MaskSoft }
    public enum TagUnits { Pixels, FontUnits, Percentage }

    /// <summary>
    /// Structure which contains the attributes of each XML tag.
    /// </summary>
    public struct TagAttribute
    {        
        /// <summary>
        /// Start index and length give the tag as a range of positions, and hashCode is stored next
        /// to them.
        /// </summary>
        public int startIndex;
        public int length;
        public int hashCode;
    }


    /// <summary>
    /// Separates character elements from sprite elements; Character is the default.
    /// </summary>
    public enum TMP_TextElementType { Character, Sprite }

    /// <summary>
    /// Information about the Page.
    /// </summary>
    public struct TMP_PageInfo
    {
        /// <summary>
        /// The two character indexes bound the page, and the three floats give its vertical
        /// metrics.
        /// </summary>
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public float ascender;
        public float baseLine;
        public float descender;
    }

    public struct TMP_SpriteInfo
    {
        /// <summary>
        /// Ties a sprite index to a character index and a vertex index.
        /// </summary>
        public int spriteIndex;
        public int characterIndex;
        public int vertexIndex;
    }

    public struct XML_TagAttribute
    {
        /// <summary>
        /// The value is given by a start index, a decimal index and a length, with hashes kept for
        /// both name and value.
        /// </summary>
        public int nameHashCode;
        public int valueStartIndex;
        public int valueDecimalIndex;
        public int valueLength;
        public int valueHashCode;
    }
}
