/*
 * Page-turning directions; Never is the value the string conversions fall back to.
 */
namespace ComicReader.Core.Enum
{
    public enum PagingPattern
    {
        Never = 0,
        Left2right = 1,
        Right2left = 2,
    }
}
