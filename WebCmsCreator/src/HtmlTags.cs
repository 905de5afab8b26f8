/*
 * Small string builders for HTML fragments: opening and closing tags, comments, wrapped elements,
 * anchors and images. Ids, classes and text are inserted as given, without HTML encoding, so
 * callers pass text that is already encoded where that matters. Tag and A put each part on its own
 * line.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Utility;

namespace WebCmsCreator
{
    public static class HtmlTags
    {

        public const string LINEBREAK = "<br />";
        public const string DIV = "div";
        public const string UL = "ul";

        /// <summary>
        /// An id or class that is null or only whitespace is left out. For example, OpenTag("ul",
        /// null, "a b") gives &lt;ul class="a b"&gt;.
        /// </summary>
        public static string OpenTag(string tag, string id = null, string cls = null)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<" + tag);

            if (!string.IsNullOrWhiteSpace(id))
            {
                sb.Append(" id=\"" + id + "\"");
            }

            if (!string.IsNullOrWhiteSpace(cls))
            {
                sb.Append(" class=\"" + cls + "\"");
            }

            sb.Append(">");

            return sb.ToString();
        }

        public static string CloseTag(string tag)

        {
            return $"</{tag}>";
        }

        public static string Comment(string comment)
        {
            return $"<!-- {comment} -->";
        }

        public static string Tag(string tag, string content, string id = null, string cls = null)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(OpenTag(tag, id, cls));
            sb.AppendLine(content);
            sb.AppendLine(CloseTag(tag));

            return sb.ToString();
        }

        /// <summary>
        /// Always writes class and id attributes; a null value becomes an empty string, as in
        /// class="".
        /// </summary>
        public static string A(string link, string text, string id = null, string cls = null)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine($"<a href=\"{link}\" class=\"{NullString(cls)}\" id=\"{NullString(id)}\">");
            sb.AppendLine(text);
            sb.AppendLine(CloseTag("a"));

            return sb.ToString();
        }

        public static string Img(string image, string text, string id = null, string cls = null)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine($"<img src=\"{image}\" class=\"{NullString(cls)}\" id=\"{NullString(id)}\" title=\"{NullString(text)}\" />");

            return sb.ToString();
        }

        /// <summary>
        /// Only directory separators and spaces are changed. On Windows, "my docs\a b.txt" becomes
        /// "my%20docs/a%20b.txt". A null url throws.
        /// </summary>
        public static string EncodeHref(string url)
        {
            string uri = url.Replace(Path.DirectorySeparatorChar, '/');
            uri = uri.Replace(" ", "%20");
            return uri;
        }

        public static string NullString(string s)
        {
            return (s != null) ? s : String.Empty;
        }
    }
}
