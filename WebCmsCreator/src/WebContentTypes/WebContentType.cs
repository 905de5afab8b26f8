/*
 * Holds a single settable Name for a web content type.
 */
namespace WebCmsCreator.WebContentTypes
{
    public class WebContentType
    {
        public string Name { get; set; }
    }
}
