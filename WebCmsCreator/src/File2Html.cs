/*
 * Builds the HTML fragment stored in a page's Content: first the body converted from the page's
 * source file, then, in fixed order, optional link lists for sections, listed pages, an image
 * gallery, plain files and URL shortcut files. The body converter is chosen by the source file's
 * extension through the shared FileTypeDefs table. The static OutputDir and Definition are shared
 * state and must be set before GenerateContent runs: Definition is read for attributes, thumbnail
 * settings and date formats, and OutputDir places generated thumbnails. A list is emitted only
 * when its array is non-null and non-empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Utility;
using Utility.Parsing;

namespace WebCmsCreator
{
    public static class File2Html
    {
        /// <summary>
        /// Root folder for generated output; thumbnails are written under OutputDir combined with
        /// the page's SrcDir.
        /// </summary>
        public static string OutputDir { get; set; }
        static FileTypeDef fileTypeDefs = null;

        /// <summary>
        /// Created on first access and then reused. It knows PLAINTEXT for ".txt" and HTML for
        /// ".html" and ".htm"; the dictionary lookup is case-sensitive, so ".TXT" resolves to no
        /// type.
        /// </summary>
        public static FileTypeDef FileTypeDefs
        {
            get
            {
                if (fileTypeDefs == null)
                    fileTypeDefs = new FileTypeDef();
                return fileTypeDefs;
            }
        }

        /// <summary>
        /// Overwrites page.Content with the assembled HTML rather than appending to it. Thumbnails
        /// for the page's images are created on disk as a side effect.
        /// </summary>
        public static void GenerateContent(PageData page)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine();
            sb.AppendLine(HtmlTags.Comment("Generated page content"));

            // A page without a source file gets a null extension, which resolves to no type and
            // produces only the "Unknown type" comment, followed by any link lists. For example,
            // "notes.md" yields ".md", which is not registered.
            string ext = page.SrcFile != null ? Path.GetExtension(page.SrcFile) : null;
            string type = FileTypeDefs.GetFileTypeByExt(ext);
            // Looked up before the null checks, which is safe because GetGenFunc returns null for
            // a null type.
            Func<PageData, string> gen = FileTypeDefs.GetGenFunc(type);

            if (type == null)
            {
                sb.AppendLine(HtmlTags.Comment("Unknown type for extension " + ext));
            }
            else if (gen == null)
            {
                sb.AppendLine(HtmlTags.Comment("Null generate function for type " + type));
            }
            else
            {
                // A failing converter does not stop the page: the error goes into an HTML comment
                // and the log, and the link lists below are still built.
                try
                {
                    sb.AppendLine(gen(page));
                }
                catch (Exception e)
                {
                    sb.AppendLine(HtmlTags.Comment($"Unable to generate page {page} - {e}"));
                    Lager.Write(LagerLevel.Error, $"Unable to generate page {page} - {e}");
                }
            }

            // The heading and list are written even when every section turns out to be hidden,
            // which leaves an empty list.
            if (page.Sections != null && page.Sections.Length > 0)
            {
                sb.AppendLine(HtmlTags.Comment($"Begin section links"));

                sb.AppendLine(HtmlTags.OpenTag("div", "section-links-div-id", "section-links-div-class link-list-div-class"));

                string heading = "Sections";
                sb.AppendLine(HtmlTags.Tag("h2", heading, null, "link-list-section-name-class"));

                sb.AppendLine(HtmlTags.OpenTag("ul", "section-links-div-ul-id", "section-links-div-ul-class link-list-ul-class"));

                foreach (PageData pg in page.Sections)
                {
                    if (pg.IsHidden)
                        continue;

                    // Section links are made relative to this page's SrcDir. EncodeHref then turns
                    // directory separators into '/' and spaces into %20.
                    string link = HtmlTags.EncodeHref(MiscFunctions.GetRelativePath(page.SrcDir, pg.RelativePath));
                    sb.AppendLine(HtmlTags.OpenTag("li", null, "section-link-li-class link-list-li-class"));
                    sb.AppendLine(HtmlTags.A(link, pg.Title, null, "section-link-class"));
                    sb.AppendLine(HtmlTags.CloseTag("li"));
                }

                sb.AppendLine(HtmlTags.CloseTag("ul"));
                sb.AppendLine(HtmlTags.CloseTag("div"));
                sb.AppendLine(HtmlTags.Comment($"End section links"));
            }

            if (page.ListedPages != null && page.ListedPages.Length > 0)
            {
                sb.AppendLine(HtmlTags.Comment($"Begin page links"));

                sb.AppendLine(HtmlTags.OpenTag("div", "page-links-div-id", "page-links-div-class link-list-div-class"));

                string heading = "Pages";
                sb.AppendLine(HtmlTags.Tag("h2", heading, null, "link-list-section-name-class"));

                sb.AppendLine(HtmlTags.OpenTag("ul", "page-links-div-ul-id", "page-links-div-ul-class link-list-ul-class"));

                // Copied so the array on the page is not reordered. Without the sort attribute,
                // pages keep their given order.
                var pages = page.ListedPages.ToList();

                // Attributes are matched by this page's RelativePath, not by the listed page's
                // path.
                if (File2Html.IsAttribSet(page.RelativePath, "pagelist-sort-created-desc"))
                {
                    pages = pages.OrderByDescending(x => x.CreatedDate).ToList();
                }

                foreach (PageData pg in pages)
                {
                    // Only the file name of the listed page is linked, so the href resolves
                    // against the current page's folder.
                    string link = HtmlTags.EncodeHref(Path.GetFileName(pg.RelativePath));
                    sb.AppendLine(HtmlTags.OpenTag("li", null, "page-link-li-class link-list-li-class"));
                    sb.AppendLine(HtmlTags.A(link, pg.Title, null, "page-link-class"));

                    // Checked once per listed page, but the result depends only on the current
                    // page.
                    if (File2Html.IsAttribSet(page.RelativePath, "pagelist-showcreated"))
                    {
                        sb.AppendLine(HtmlTags.Tag("p", pg.CreatedDate.ToString(Definition.LastUpdateFormat), null, "descriptive-text-p-class"));
                    }

                    sb.AppendLine(HtmlTags.CloseTag("li"));
                }

                sb.AppendLine(HtmlTags.CloseTag("ul"));
                sb.AppendLine(HtmlTags.CloseTag("div"));
                sb.AppendLine(HtmlTags.Comment($"End page links"));
            }

            if (page.ImageFiles != null && page.ImageFiles.Length > 0)
            {
                // Each entry pairs the source image path with the full path of its thumbnail.
                List<Tuple<string, string>> thumbnails = new List<Tuple<string, string>>();

                foreach (string file in page.ImageFiles)
                {
                    // With ImageThumbnailName "{0}_thumbnail" and file "pics\cat.jpg", the format
                    // gives "cat_thumbnail" and the original extension is added, giving
                    // "cat_thumbnail.jpg". GetFileName drops any folder part that the format
                    // string introduces.
                    string thumbFile =
                        Path.GetFileName(String.Format(Definition.ImageThumbnailName, Path.GetFileNameWithoutExtension(file))) +
                        Path.GetExtension(file);
                    string fullThumbFile = MiscFunctions.PathCombine(OutputDir, page.SrcDir, thumbFile);

                    thumbnails.Add(new Tuple<string, string>(file, fullThumbFile));
                    // The thumbnail is still added to the list when creation is skipped, and also
                    // when SafeCreateThumbnail fails.
                    if (Definition.SkipThumbnailGenIfExists && File.Exists(fullThumbFile))
                    {
                        Lager.Write(LagerLevel.Debug, $"Skipping thumbnail creation for {file}");
                    }
                    else
                    {
                        SafeCreateThumbnail(file, thumbFile, fullThumbFile);
                    }
                }

                sb.AppendLine(HtmlTags.Comment($"Begin image links"));

                sb.AppendLine(HtmlTags.OpenTag("div", "image-links-div-id", "image-links-div-class link-list-div-class"));

                string heading = $"Gallery";
                sb.AppendLine(HtmlTags.Tag("h2", heading, null, "link-list-section-name-class"));
                // Counts every image file, including any whose thumbnail could not be made.
                sb.AppendLine(HtmlTags.Tag("p", $"{page.ImageFiles.Count()} images", null, "descriptive-text-p-class"));

                sb.AppendLine(HtmlTags.OpenTag("ul", "image-links-div-ul-id", "image-links-div-ul-class link-list-ul-class"));

                foreach (Tuple<string, string> file in thumbnails)
                {
                    string text = null;

                    // When enabled, each source image is opened again to read its size. The
                    // summary becomes the thumbnail's title text.
                    if (Definition.GetImangeInformation)
                    {
                        Lager.Write(LagerLevel.Debug, $"Getting image info for {file.Item1}");

                        text = ImageEditor.GetProperties(file.Item1).ToString();
                    }

                    sb.AppendLine(HtmlTags.OpenTag("li", null, "image-link-li-class link-list-li-class"));
                    // Both links use bare file names, so the thumbnail and the full image are
                    // resolved relative to the page.
                    string thumbnailHref = HtmlTags.EncodeHref(Path.GetFileName(file.Item2));
                    string imageHref = HtmlTags.EncodeHref(Path.GetFileName(file.Item1));
                    string imgtag = HtmlTags.Img(thumbnailHref, text, null, "thumbnail-img-class");
                    sb.AppendLine(HtmlTags.A(imageHref, imgtag, null, "thumbnail-a-class"));
                    sb.AppendLine(HtmlTags.CloseTag("li"));
                }

                sb.AppendLine(HtmlTags.CloseTag("ul"));
                sb.AppendLine(HtmlTags.CloseTag("div"));
                sb.AppendLine(HtmlTags.Comment($"End file links"));
            }

            if (page.ListedFiles != null && page.ListedFiles.Length > 0)
            {
                sb.AppendLine(HtmlTags.Comment($"Begin file links"));

                sb.AppendLine(HtmlTags.OpenTag("div", "file-links-div-id", "file-links-div-class  link-list-div-class"));

                string heading = $"Files";
                sb.AppendLine(HtmlTags.Tag("h2", heading, null, "link-list-section-name-class"));

                sb.AppendLine(HtmlTags.OpenTag("ul", "file-links-div-ul-id", "file-links-div-ul-class link-list-ul-class"));

                foreach (string file in page.ListedFiles)
                {
                    string text = Path.GetFileName(file);
                    // Remains 0 when the file cannot be read, so a missing file is listed as "0
                    // bytes".
                    long fileBytes = 0;
                    try
                    {
                        FileInfo fileInfo = new FileInfo(file);
                        fileBytes = fileInfo.Length;
                    }
                    catch (Exception)
                    {
                    }

                    string href = HtmlTags.EncodeHref(Path.GetFileName(text));
                    sb.AppendLine(HtmlTags.OpenTag("li", null, "file-link-li-class link-list-li-class"));
                    sb.AppendLine(HtmlTags.A(href, text, null, "file-link-class"));
                    // "n0" uses the current culture's digit grouping; for example, 1234567 becomes
                    // "1,234,567 bytes" in an English culture.
                    sb.AppendLine(HtmlTags.Tag("p", fileBytes.ToString("n0") + " bytes", null, "descriptive-text-p-class"));
                    sb.AppendLine(HtmlTags.CloseTag("li"));
                }

                sb.AppendLine(HtmlTags.CloseTag("ul"));
                sb.AppendLine(HtmlTags.CloseTag("div"));
                sb.AppendLine(HtmlTags.Comment($"End file links"));
            }

            if (page.LinkedUrls != null && page.LinkedUrls.Length > 0)
            {
                sb.AppendLine(HtmlTags.Comment($"Begin URL links"));

                sb.AppendLine(HtmlTags.OpenTag("div", "url-links-div-id", "url-links-div-class  link-list-div-class"));

                string heading = $"Links";
                sb.AppendLine(HtmlTags.Tag("h2", heading, null, "link-list-section-name-class"));

                sb.AppendLine(HtmlTags.OpenTag("ul", "url-links-div-ul-id", "url-links-div-ul-class link-list-ul-class"));
                // Each entry is a shortcut file in INI form. Its URL is read from key "url" in
                // section "internetshortcut", both compared without regard to case.
                foreach (string file in page.LinkedUrls)
                {
                    string text = Path.GetFileNameWithoutExtension(file);
                    string href = string.Empty;
                    string host = string.Empty;
                    try
                    {
                        var fileContent = System.IO.File.ReadAllText(file);
                        IniParser ini = new IniParser();
                        ini.Parse(fileContent);
                        // First throws when no such entry exists. The catch below then logs the
                        // error and skips the file, so it gets no list item.
                        href = ini.IniItemList.First(x => x.Section.ToLowerInvariant() == "internetshortcut" && x.Key.ToLowerInvariant() == "url").Value;
                    }
                    catch (Exception ex)
                    {
                        Lager.Write(LagerLevel.Error, $"Can't get URL from {file} - {ex}");
                        continue;
                    }

                    // A URL that cannot be parsed is still linked, just with an empty host line
                    // under it.
                    try
                    {
                        Uri uri = new Uri(href);
                        host = uri.Host;
                    }
                    catch (Exception)
                    {
                        Lager.Write(LagerLevel.Warning, $"Can't get URI object from {href}");
                    }

                    sb.AppendLine(HtmlTags.OpenTag("li", null, "url-link-li-class link-list-li-class"));
                    // The href is written exactly as it was read from the file, without
                    // EncodeHref.
                    sb.AppendLine(HtmlTags.A(href, text, null, "url-link-class"));
                    sb.AppendLine(HtmlTags.Tag("p", host, null, "descriptive-text-p-class"));
                    sb.AppendLine(HtmlTags.CloseTag("li"));
                }

                sb.AppendLine(HtmlTags.CloseTag("ul"));
                sb.AppendLine(HtmlTags.CloseTag("div"));
                sb.AppendLine(HtmlTags.Comment($"End file links"));
            }

            page.Content = sb.ToString();
        }

        /// <summary>
        /// Catches every exception from resizing and logs only its message, so one bad image does
        /// not stop page generation.
        /// </summary>
        static void SafeCreateThumbnail(string imageFile, string thumbFile, string fullThumbFile)
        {
            try
            {
                Lager.Write(LagerLevel.Debug, $"Generating thumbnail for {thumbFile}");
                ImageEditor.ResizeImage(imageFile, fullThumbFile, Definition.ImageThumbnailHeight);
            }
            catch (Exception ex)
            {
                Lager.Write(LagerLevel.Error, $"Can't create thumbnail for {imageFile} - {ex.Message}");
            }
        }

        /// <summary>
        /// Must be assigned before GenerateContent or IsAttribSet is called, because both read from
        /// it without a null check.
        /// </summary>
        public static WebCmsDefinition Definition { get; set; }
        /// <summary>
        /// True only when an attribute entry has exactly this path and its semicolon-separated list
        /// contains the name exactly. Names are not trimmed, so "a; pagelist-showcreated" does not
        /// match "pagelist-showcreated" because of the leading space.
        /// </summary>
        public static bool IsAttribSet(string path, string attribName)
        {
            if (Definition.Attributes != null)
                if (Definition.Attributes.Any(x => x.RelativePath == path && x.Attributes.Split(';').Contains(attribName)))
                    return true;

            return false;
        }
    }
}
