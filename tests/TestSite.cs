using System;
using System.IO;
using Utility;
using WebCmsCreator;
using Xunit;

// Lager and File2Html hold static state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WebCms.Tests
{
    /// <summary>
    /// A small site in a temp folder: definition, template and content, built the way the
    /// program builds it.
    /// </summary>
    public class TestSite
    {
        public const string Template =
            "<html><head><title>ContentTitle</title></head><body>\n<nav>Navigation</nav>\n<main>ContentBody</main>\n" +
            "<footer>PageUpdateTime|00/00/00 00:00:00</footer></body></html>";

        public string Root { get; } = Path.Combine(Path.GetTempPath(), "webcms-" + Guid.NewGuid().ToString("N"));
        public string Content => Path.Combine(Root, "content");
        public string Out => Path.Combine(Root, "out");

        public TestSite()
        {
            Directory.CreateDirectory(Content);
            File.WriteAllText(Path.Combine(Root, "template.html"), Template);
        }

        public string Write(string relativePath, string text, DateTime? date = null)
        {
            string path = Path.Combine(Content, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            if (date != null)
            {
                // Mono reports the earlier of the change and write times as the creation time.
                File.SetCreationTime(path, date.Value);
                File.SetLastWriteTime(path, date.Value);
            }
            return path;
        }

        /// <summary>
        /// Writes the definition with the extra elements and builds the site; returns the count
        /// of errors logged by the build.
        /// </summary>
        public int Build(string extraElements = "")
        {
            string definition = Path.Combine(Root, "definition.xml");
            File.WriteAllText(definition,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<WebCmsDefinition>\n" +
                "<ContentRootDir>content</ContentRootDir><OutputDir>out</OutputDir>" +
                "<TemplateHtml>template.html</TemplateHtml><LastUpdateFormat>yyyy-MM-dd</LastUpdateFormat>\n" +
                extraElements + "\n</WebCmsDefinition>");

            int errorsBefore = Lager.GetCount(LagerLevel.Error);
            WebCmsCreatorFunctions.Create(definition);
            return Lager.GetCount(LagerLevel.Error) - errorsBefore;
        }

        public string Read(string relativePath)
        {
            return File.ReadAllText(Path.Combine(Out, relativePath));
        }

        /// <summary>
        /// Asserts that the parts stand in the text in this order.
        /// </summary>
        public static void InOrder(string text, params string[] parts)
        {
            int at = 0;
            foreach (string part in parts)
            {
                int found = text.IndexOf(part, at, StringComparison.Ordinal);
                Assert.True(found >= 0, $"'{part}' not found in order in:\n{text}");
                at = found + part.Length;
            }
        }
    }
}
