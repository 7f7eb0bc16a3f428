namespace quaveTix.Helper
{
    /// <summary>
    /// The modes of DateFormatter.ParseDateTimeToString, named after the text they give. They are
    /// int constants, not enum members, because that method takes the mode as an int.
    /// </summary>
    public static class DateFormatType
    {
        /// <summary>
        /// The date only, e.g. "2024-03-05".
        /// </summary>
        public const int YYYY_MM_DD = DateFormatter.DT_TO_STRING_SHORT;
    }
}
