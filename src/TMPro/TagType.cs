namespace TMPro
{
    /// <summary>
    /// Type of XML or Rich Text used in the Text.
    /// </summary>
    public enum TagType
    {
        /// <summary>
        /// No XML or Rich Text Tags used.
        /// </summary>
        None,

        /// <summary>
        /// Numeric tag value.
        /// </summary>
        NumericalValue = 1,

        /// <summary>
        /// String tag value.
        /// </summary>
        StringValue = 2,

        /// <summary>
        /// The tag is a color value.
        /// </summary>
        ColorValue = 4
    }

}
