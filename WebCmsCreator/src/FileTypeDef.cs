using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace WebCmsCreator
{
    /// <summary>
    /// Maps file extensions to a type name, and type names to the function that turns a page of
    /// that type into HTML.
    /// </summary>
    public class FileTypeDef
    {
        private Dictionary<string, string> extToFileType = new Dictionary<string, string>();
        private Dictionary<string, Func<PageData, string>> typeToGenerate = new Dictionary<string, Func<PageData, string>>();
        private Dictionary<string, Func<PageData, string>> typeToThumbnail = new Dictionary<string, Func<PageData, string>>();

        public FileTypeDef()
        {
            AddTypeDef("PLAINTEXT", new[] { ".txt" }, GenerateFromTxt);
            AddTypeDef("HTML", new[] { ".html", ".htm" }, GenerateFromHtml);
        }

        /// <summary>
        /// Registering an extension or type again replaces the earlier mapping. thumbFunction is
        /// accepted but not stored.
        /// </summary>
        public void AddTypeDef(string type, string[] extensions, Func<PageData, string> genFunction, Func<PageData, string> thumbFunction = null)

        {
            foreach (string ext in extensions)
                extToFileType[ext] = type;

            typeToGenerate[type] = genFunction;
        }

        public static string GenerateFromTxt(PageData page)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(HtmlTags.OpenTag("div", null, "text-document-display-div-class"));
            sb.AppendLine(HtmlTags.OpenTag("p", null, "text-document-display-p-class"));

            string fileToConvert = page.SrcFile;
            string[] lines = File.ReadAllLines(fileToConvert);
            List<string> outputLines = new List<string>();

            // Each line is HTML-encoded before URL matching, so '&' in a URL appears as "&amp;"
            // within the link; the URL characters take ';' for that.
            foreach (string line in lines)
            {
                string encodedStr = System.Net.WebUtility.HtmlEncode(line);

                Regex urlRx = new Regex(@"(?<Protocol>\w+):\/\/(?<Domain>[\w@][\w.:@]+)\/?[\w\.?=%&=\-@/$,;]*");
                MatchCollection matches = urlRx.Matches(encodedStr);
                string result = encodedStr;

                // Each match is replaced at its own place, last first, so no link lands inside another.
                foreach (Match match in matches.Cast<Match>().Reverse())
                {
                    result = result.Remove(match.Index, match.Length).Insert(match.Index, HtmlTags.A(match.Value, match.Value, null, "inline-text-link-class"));
                }

                outputLines.Add(result);
            }
            // Source lines are joined with <br /> inside a single paragraph; there is no break
            // after the last line.
            string contentBody = string.Join(HtmlTags.LINEBREAK + Environment.NewLine, outputLines);

            sb.AppendLine(contentBody);
            sb.AppendLine(HtmlTags.CloseTag("p"));
            sb.AppendLine(HtmlTags.CloseTag("div"));

            return sb.ToString();
        }

        /// <summary>
        /// Returns the text between the first "&lt;body&gt;" tag, with or without attributes, and
        /// "&lt;/body&gt;". Both tags are matched without regard to case; a missing tag stands
        /// for the start or the end of the file.
        /// </summary>
        public static string GenerateFromHtml(PageData page)
        {
            string content = File.ReadAllText(page.SrcFile);
            int i1 = content.IndexOf("<body", StringComparison.InvariantCultureIgnoreCase);
            i1 = i1 < 0 ? 0 : content.IndexOf('>', i1) + 1;
            int i2 = content.IndexOf("</body>", StringComparison.InvariantCultureIgnoreCase);
            if (i2 < i1)
                i2 = content.Length;

            return content.Substring(i1, i2 - i1);
        }

        /// <summary>
        /// Extensions are matched case-sensitively, so ".TXT" is not recognised.
        /// </summary>
        public string GetFileTypeByExt(string ext)
        {
            if (ext == null)
                return null;
            else if (extToFileType.ContainsKey(ext))
                return extToFileType[ext];

            return null;
        }

        public Func<PageData, string> GetGenFunc(string type)
        {
            if (type == null)
                return null;
            else if (typeToGenerate.ContainsKey(type))
                return typeToGenerate[type];

            return null;
        }

        public string[] GetSupportedExt()
        {
            return extToFileType.Keys.ToArray();
        }
    }
}
