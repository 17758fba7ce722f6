/*
 * Declares four file kinds; Image is zero, the enum's default value.
 */
namespace DotCamViewer
{
    public enum FileCategory
    {
        Image,
        Video,
        Document,
        Unknown,
    }
}
