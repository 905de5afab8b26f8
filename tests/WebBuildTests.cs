/*
 * End-to-end tests of the site build. Each test makes a fresh TestSite in a temp folder, writes
 * content files and sometimes extra definition elements, and builds through
 * WebCmsCreatorFunctions.Create. Each test then checks the build's error count and the text of the
 * output files, using substring and in-order checks. Error counts come from Lager's static
 * counters, so each test compares a before and after value. One test runs the WebBuild.exe program
 * under mono.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using Utility;
using WebCmsCreator;
using Xunit;

namespace WebCms.Tests
{
    public class WebBuildTests
    {
        [Fact]
        public void BuildsSiteFromDefinition()
        {
            var site = new TestSite();
            // Fixing the file date lets the footer show a known creation date, formatted by the
            // definition's LastUpdateFormat of yyyy-MM-dd.
            site.Write("index.txt", "Home text", new DateTime(2019, 5, 6));
            site.Write("sub/index.txt", "Sub text");
            site.Write("sub/deeper/page.txt", "Deep text");
            // A folder with no content files still gets an index.html, as the loop below checks.
            Directory.CreateDirectory(Path.Combine(site.Content, "plain"));

            // Zero means the build logged no Error-level messages. Errors from earlier tests are
            // not counted.
            Assert.Equal(0, site.Build());

            foreach (string index in new[] { "index.html", "sub/index.html", "sub/deeper/index.html", "plain/index.html" })
                Assert.True(File.Exists(Path.Combine(site.Out, index)), index);
            string home = site.Read("index.html");
            Assert.Contains("<title>Home</title>", home);
            Assert.Contains("Home text", home);
            // The footer template "PageUpdateTime|00/00/00 00:00:00" is expected to become the
            // page's date, a bar, and today's date in the same format.
            Assert.Contains("<footer>2019-05-06|" + DateTime.Now.ToString("yyyy-MM-dd") + "</footer>", home);
            // No template placeholder may survive into the page.
            foreach (string placeholder in new[] { "ContentTitle", "ContentBody", "Navigation", "PageUpdateTime", "00/00/00" })
                Assert.DoesNotContain(placeholder, home);
            // Without ShowPagesInNav, content pages stay out of the navigation bar.
            Assert.DoesNotContain("sub/deeper/page.html", home);
        }

        [Fact]
        public void TextPageEncodesLinesAndLinksWholeUrls()
        {
            var site = new TestSite();
            site.Write("notes.txt", "a < b\nsee https://example.com/a?b=1&c=2 now");

            Assert.Equal(0, site.Build());

            string page = site.Read("notes.html");
            Assert.Contains("a &lt; b<br />", page);
            // The whole URL, query included, becomes the href, with '&' encoded as "&amp;". The
            // same text is the link text, followed by "\n</a>\n now".
            TestSite.InOrder(page, "see <a href=\"https://example.com/a?b=1&amp;c=2\"", "https://example.com/a?b=1&amp;c=2\n</a>\n now");
        }

        [Fact]
        public void HtmlPageGivesItsBodyWhateverTheBodyTag()
        {
            var site = new TestSite();
            // The body tag varies: lowercase, uppercase, with an attribute, and absent.
            site.Write("lower.html", "<html><head><title>x</title></head><body><p>lower</p></body></html>");
            site.Write("upper.html", "<HTML><HEAD></HEAD><BODY><p>upper</p></BODY></HTML>");
            site.Write("attrib.html", "<html><body class=\"wide\"><p>attrib</p></body></html>");
            site.Write("bare.html", "<p>bare</p>");

            Assert.Equal(0, site.Build());

            TestSite.InOrder(site.Read("lower.html"), "<main>", "<p>lower</p>", "</main>");
            TestSite.InOrder(site.Read("upper.html"), "<main>", "<p>upper</p>", "</main>");
            // Only the body content is kept, so the source head's title does not appear.
            Assert.DoesNotContain("<title>x</title>", site.Read("lower.html"));
            TestSite.InOrder(site.Read("attrib.html"), "<main>", "<p>attrib</p>", "</main>");
            // The body tag's own attributes are dropped along with the tag.
            Assert.DoesNotContain("wide", site.Read("attrib.html"));
            TestSite.InOrder(site.Read("bare.html"), "<main>", "<p>bare</p>", "</main>");
        }

        [Fact]
        public void IndexPageListsSectionsThenPagesSortedWithDates()
        {
            var site = new TestSite();
            site.Write("index.txt", "Intro");
            site.Write("sub/index.txt", "Sub");
            site.Write("sub/deeper/index.txt", "Deeper");
            site.Write("first.txt", "1", new DateTime(2019, 1, 1));
            site.Write("third.txt", "3", new DateTime(2021, 1, 1));
            site.Write("second.txt", "2", new DateTime(2020, 1, 1));

            // Attributes for index.html sort its page list by creation date, newest first, and
            // show each page's creation date.
            Assert.Equal(0, site.Build(
                "<Attributes><DefinitionAttributes><RelativePath>index.html</RelativePath>" +
                "<Attributes>pagelist-sort-created-desc;pagelist-showcreated</Attributes></DefinitionAttributes></Attributes>"));

            // Only the text after "<main>" is checked, so links in the template's nav section
            // cannot satisfy the order checks.
            string main = site.Read("index.html").Split(new[] { "<main>" }, StringSplitOptions.None)[1];
            // Sections come before pages. The pages were written in the order first, third,
            // second, but should be listed as third (2021), second (2020), first (2019).
            TestSite.InOrder(main, "Intro", "Sections", "href=\"sub/index.html\"", "Pages",
                "href=\"third.html\"", "2021-01-01", "href=\"second.html\"", "2020-01-01", "href=\"first.html\"", "2019-01-01");
            // Only direct subfolders are listed, so "sub/deeper" is absent from the root index.
            Assert.DoesNotContain("deeper", main);
        }

        [Fact]
        public void NavigationBarHoldsWholeTreeRelativeToEachPage()
        {
            var site = new TestSite();
            site.Write("index.txt", "Home");
            site.Write("a/index.txt", "A");
            site.Write("a/b/index.txt", "B");
            site.Write("a/page.txt", "Page");
            site.Write("hidden/index.txt", "Hidden");

            // ShowPagesInNav adds content pages to the navigation. HiddenPageList keeps
            // hidden/index.html out of it.
            Assert.Equal(0, site.Build("<ShowPagesInNav>true</ShowPagesInNav><HiddenPageList>hidden/index.html</HiddenPageList>"));

            string deep = site.Read("a/b/index.html");
            // a/b/index.html is two levels deep, so each link takes the prefix "../../". For
            // example, the root becomes "../../index.html".
            foreach (string href in new[] { "../../index.html", "../../a/index.html", "../../a/b/index.html", "../../a/page.html" })
                Assert.Contains($"href=\"{href}\"", deep);
            // From the root page, the same links carry no prefix.
            Assert.Contains("href=\"a/b/index.html\"", site.Read("index.html"));
            Assert.DoesNotContain("hidden/index.html", deep);
            Assert.DoesNotContain("hidden/index.html", site.Read("index.html"));
        }

        [Fact]
        public void GalleryMakesThumbnailsAndCopiesImages()
        {
            var site = new TestSite();
            Directory.CreateDirectory(Path.Combine(site.Content, "pics"));
            using (var image = new Bitmap(40, 20))
                image.Save(Path.Combine(site.Content, "pics", "photo.png"));
            // {0} in the thumbnail name stands for the image's file name, so "photo.png" gives
            // "small_photo.png".
            const string thumbnailSettings = "<ImageThumbnailHeight>10</ImageThumbnailHeight><ImageThumbnailName>small_{0}</ImageThumbnailName>";

            Assert.Equal(0, site.Build(thumbnailSettings));

            string thumbnail = Path.Combine(site.Out, "pics", "small_photo.png");
            using (var image = new Bitmap(thumbnail))
                Assert.Equal(new Size(20, 10), image.Size);
            Assert.True(File.Exists(Path.Combine(site.Out, "pics", "photo.png")));
            // The gallery page shows the image count and links each thumbnail to the full image.
            // The title gives the name, extension and pixel size.
            TestSite.InOrder(site.Read("pics/index.html"), "Gallery", "1 images",
                "<a href=\"photo.png\"", "<img src=\"small_photo.png\"", "title=\"photo (.png) 40 x 20 ");

            // A marker text replaces the thumbnail. With SkipThumbnailGenIfExists, the second
            // build must leave the marker in place.
            File.WriteAllText(thumbnail, "kept");
            Assert.Equal(0, site.Build(thumbnailSettings + "<SkipThumbnailGenIfExists>true</SkipThumbnailGenIfExists>"));
            Assert.Equal("kept", File.ReadAllText(thumbnail));
        }

        [Fact]
        public void FilesAreListedWithSizeAndCopied()
        {
            var site = new TestSite();
            site.Write("data.csv", "12345");

            Assert.Equal(0, site.Build());

            // "12345" is five bytes.
            TestSite.InOrder(site.Read("index.html"), "Files", "<a href=\"data.csv\"", "5 bytes");
            string copy = Path.Combine(site.Out, "data.csv");
            Assert.Equal("12345", File.ReadAllText(copy));

            // Same marker check as for thumbnails, this time for SkipResourceCopyIfExists.
            File.WriteAllText(copy, "kept");
            Assert.Equal(0, site.Build("<SkipResourceCopyIfExists>true</SkipResourceCopyIfExists>"));
            Assert.Equal("kept", File.ReadAllText(copy));
        }

        [Fact]
        public void UrlShortcutsBecomeLinksAndBrokenOnesAreLogged()
        {
            var site = new TestSite();
            site.Write("good.url", "[InternetShortcut]\r\nURL=https://www.example.org/x?y=1");
            // This shortcut has no URL key.
            site.Write("bad.url", "[InternetShortcut]\r\nIconIndex=0");

            // Exactly one error is expected, from bad.url.
            Assert.Equal(1, site.Build());

            string home = site.Read("index.html");
            // The link text is the file name without extension, followed by the URL's host.
            TestSite.InOrder(home, "Links", "<a href=\"https://www.example.org/x?y=1\"", "good", "www.example.org");
            Assert.DoesNotContain("bad", home);
        }

        [Fact]
        public void HiddenPagesAreNoindexedAndTemplatesOverridden()
        {
            var site = new TestSite();
            site.Write("secret.txt", "Secret");
            site.Write("special.txt", "Special");
            // The custom template lives in the site root. "OTHER" before its ContentBody marks
            // pages built with it.
            File.WriteAllText(Path.Combine(site.Root, "other.html"), "<html><head></head><body>OTHER ContentBody</body></html>");

            // special.html gets empty attributes but a CustomTemplate, so the template override is
            // tested on its own.
            Assert.Equal(0, site.Build("<HiddenPageList>secret.html</HiddenPageList>" +
                "<Attributes><DefinitionAttributes><RelativePath>special.html</RelativePath><Attributes></Attributes>" +
                "<CustomTemplate>other.html</CustomTemplate></DefinitionAttributes></Attributes>"));

            Assert.Contains("<meta name=\"robots\" content=\"noindex\">", site.Read("secret.html"));
            Assert.DoesNotContain("noindex", site.Read("special.html"));
            TestSite.InOrder(site.Read("special.html"), "OTHER", "Special");
            // The hidden page still uses the default template.
            Assert.DoesNotContain("OTHER", site.Read("secret.html"));
        }

        [Fact]
        public void MissingDefinitionCountsAnError()
        {
            int errorsBefore = Lager.GetCount(LagerLevel.Error);

            // The random folder name makes sure the definition path does not exist.
            WebCmsCreatorFunctions.Create(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "definition.xml"));

            // The missing file counts as exactly one error.
            Assert.Equal(errorsBefore + 1, Lager.GetCount(LagerLevel.Error));
        }

        [Fact]
        public void CallersOwnFileTypeMakesPages()
        {
            // The converter returns the source text in upper case. It is registered on File2Html's
            // static FileTypeDefs before the site is built.
            File2Html.FileTypeDefs.AddTypeDef("SHOUT", new[] { ".shout" }, page => File.ReadAllText(page.SrcFile).ToUpperInvariant());
            var site = new TestSite();
            site.Write("greeting.shout", "hello");

            Assert.Equal(0, site.Build());

            TestSite.InOrder(site.Read("greeting.html"), "<main>", "HELLO", "</main>");
        }

        [Fact]
        public void ProgramWithoutArgumentExitsNonZero()
        {
            // WebBuild.exe is expected next to the test assembly and is run under mono without
            // arguments.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebBuild.exe");
            var start = new ProcessStartInfo("mono", $"\"{exe}\"") { UseShellExecute = false, RedirectStandardOutput = true };

            using (Process process = Process.Start(start))
            {
                // Standard output is read to the end before waiting. Otherwise a full output pipe
                // could block the child process.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.NotEqual(0, process.ExitCode);
            }
        }
    }
}
