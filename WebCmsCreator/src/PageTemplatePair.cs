/*
 * A settable pair made of a page string and a template string.
 */
namespace WebCmsCreator
{
    public class PageTemplatePair
    {
        public string Page { get; set; }
        public string Template { get; set; }

        public PageTemplatePair()
        {
        }
    }
}
