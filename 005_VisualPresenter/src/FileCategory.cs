namespace VisualPresenter {
    /// <summary>
    /// Groups saved archive files by kind; Unknown is last, so its value changes if a category is
    /// added before it.
    /// </summary>
    public enum FileCategory
    {
        /// <summary>
        /// Image files, formats includes Bitmap(BMP), PNG, JPEG.
        /// </summary>
        Image,

        /// <summary>
        /// Video files, currently only MP4.
        /// </summary>
        Video,

        /// <summary>
        /// Document files, currently only PDF.
        /// </summary>
        Document,

        /// <summary>
        /// Unknown or unrecognized type.
        /// </summary>
        Unknown,
    }
}
