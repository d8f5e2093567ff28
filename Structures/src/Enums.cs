/*
 * Declares enumerations for content kinds, movie media kinds and RSS layout modes.
 */
namespace Structures
{
    public enum ContentTypes
    {
        Undefined = 0,
        RSS = 1,
        Capture = 2,
        Movie = 3,
        Empty = 4
    }

    public enum MovieTypes
    {
        Video = 0,
        /// <summary>
        /// Implicit numbering makes Image 1, WebLink 2 and Empty 3.
        /// </summary>
        Image, 
        WebLink,
        Empty
    }

    public enum RssPosition
    {
        Auto = 0,
        Horizontal = 1,
        Vertical = 2
    }
}
