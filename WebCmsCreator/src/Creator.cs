/*
 * Builds a static HTML site from a content directory tree described by a WebCmsDefinition. Create
 * drives the whole run: it walks the source directories, builds a PageData for each supported
 * content file and one index page per directory, fills each index with its listed pages,
 * subsections, images and links, then has File2Html generate content, injects a navigation tree,
 * substitutes template placeholders, writes the pages and copies resource files. Definition,
 * DefinitionDir and OutputDir must be set before Create. Pages is recreated on each call and is
 * the shared state every later step reads and mutates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Utility;

namespace WebCmsCreator
{
    public class Creator
    {
        public Creator()
        {
            Definition = new WebCmsDefinition();
        }
        

        public WebCmsDefinition Definition { get; set; }
        public string DefinitionPath { get; set; }
        /// <summary>
        /// Base directory against which TemplateHtml, custom templates and ContentRootDir from the
        /// definition are resolved.
        /// </summary>
        public string DefinitionDir { get; set; }
        public string OutputDir { get; set; }

        public string TemplateHtml { get; set; }

        /// <summary>
        /// AddPage keeps RelativePath unique, so this list acts as a map from output path to page.
        /// </summary>
        public List<PageData> Pages { get; set; }  

        public DateTime LastUpdateTime { get; private set; }

        /// <summary>
        /// Feeds the site-wide update placeholder in WritePages, so every page shows the same build
        /// time.
        /// </summary>
        public string LastUpdateTimeStr => LastUpdateTime.ToString(Definition.LastUpdateFormat); 

        public string ContentRootFullDir { get; set; }

        public void Create()
        {
            // Captured once at the start so all pages share one timestamp rather than each getting
            // the moment it was written.
            LastUpdateTime = DateTime.Now;


            // File2Html is configured statically here and must be set before GenerateContent runs
            // later in this method.
            File2Html.Definition = Definition;
            File2Html.OutputDir = OutputDir;

            string templatePath = Path.Combine(DefinitionDir, Definition.TemplateHtml); 
            // ReadAllText throws if the template is missing, which stops the run before any output
            // is written.
            TemplateHtml = File.ReadAllText(templatePath);
            Lager.Write(LagerLevel.Debug, $"Loaded template from {templatePath}");
            Pages = new List<PageData>(); 

            ContentRootFullDir = Path.Combine(DefinitionDir, Definition.ContentRootDir);

            // Relative directory paths, with the empty string for the content root first and every
            // directory listed after its parent.
            string[] theDirs = RecurseSrcDirectories();

            // Content pages are added before index pages, so if an index page and a content page
            // end up with the same RelativePath, AddPage keeps the index page.
            CreateContentPages(theDirs);
            CreateIndexPages(theDirs);

            foreach (PageData page in Pages)
            {
                if (page.IsIndex == false)    //Thats the default document, at this stage it has no content
                    continue;

                // The index lists every non-index page whose source sits directly in the same
                // directory.
                var res = Pages.Where(p => p.IsIndex == false && p != page && p.SrcDir == page.SrcDir);
                page.ListedPages = res.ToArray();

                string mydir = MiscFunctions.PathCombine(ContentRootFullDir, page.SrcDir);  
                string[] filesInMyDir = Directory.GetFiles(mydir);
                string[] dirsInMyDir = Directory.GetDirectories(mydir);

                // Get directories (subsections) in mydir
                string[] subDirNames = dirsInMyDir.Select(x => MiscFunctions.GetRelativePath(ContentRootFullDir, x)).ToArray();
                // Subsections are the index pages of immediate subdirectories; this works because
                // SrcDir values and these names both come from GetRelativePath against the same
                // root.
                page.Sections = Pages.Where(x => subDirNames.Contains(x.SrcDir)  && x.IsIndex ).ToArray();

                string[] imageExt = new string[] { ".jpg", ".bmp", ".png", ".jpeg", ".jfif" };
                // The extension is lowercased first, so a file named Photo.JPG still matches
                // ".jpg".
                page.ImageFiles = filesInMyDir.Where(x => imageExt.Contains(Path.GetExtension(x).ToLowerInvariant())).ToArray();
                // Matches any extension that begins with ".url" in any case, such as ".URL".
                page.LinkedUrls = filesInMyDir.Where(x => Path.GetExtension(x).IndexOf(".url", StringComparison.InvariantCultureIgnoreCase) == 0).ToArray();
                List<string> excludeFiles = new List<string>();
                excludeFiles.Add(page.SrcFile);
                if (page.ListedPages != null) excludeFiles.AddRange(page.ListedPages.Select(x => x.SrcFile));
                if (page.ImageFiles != null) excludeFiles.AddRange(page.ImageFiles);
                if (page.LinkedUrls != null) excludeFiles.AddRange(page.LinkedUrls);

                // What remains after removing the index source, content-page sources, images and
                // links becomes a plain downloadable file list; exact string comparison works
                // because the content-page sources come from GetFiles on this same directory path.
                page.ListedFiles = filesInMyDir.Where(p => !excludeFiles.Contains(p)).ToArray();
                List<string> resourceFiles = new List<string>();
                resourceFiles.AddRange(page.ListedFiles);
                resourceFiles.AddRange(page.ImageFiles);
               // Only listed files and images are copied to the output; page sources and link
               // files are not.
               page.ResourceFiles = resourceFiles.ToArray(); 


            }



            // Content is generated only after every index page has its lists filled in the loop
            // above.
            foreach (PageData page in Pages)
            { 
                Lager.Write(LagerLevel.Debug, $"Generate content for {page.RelativePath}");
                File2Html.GenerateContent(page);
            }

            

            // Navigation is built per page because its relative links depend on each page's own
            // Level.
            foreach (PageData page in Pages)
            {
                CreateNavigation(page);
            }


            // WritePages needs the navigation already injected, since it writes each page's final
            // Html to disk.
            WritePages();

            CopyResourceFiles(); 

            // Open result
                try
                {
                    // Opens the output folder and home page with the shell; any exception is
                    // swallowed, so a failure here does not fail a build whose files are already
                    // written.
                    System.Diagnostics.Process.Start(OutputDir);
                    System.Diagnostics.Process.Start(MiscFunctions.PathCombine(OutputDir, Definition.DefaultDocument));
                }
                catch (Exception)
                {

                }



        }

        /// <summary>
        /// Copies each page's resource files flat into OutputDir under the page's SrcDir; the
        /// target directory exists because every source directory has an index page and WritePages
        /// has already created its folder.
        /// </summary>
        void CopyResourceFiles()
        {
            foreach( PageData page in Pages)
            {
                if (page.ResourceFiles == null)
                    continue;

                foreach(string fullFileName in page.ResourceFiles)
                {
                    string dstFullFileName = MiscFunctions.PathCombine(OutputDir, page.SrcDir, Path.GetFileName(fullFileName));
                    
                    // With the flag set an existing destination is skipped without comparing
                    // timestamps or contents.
                    if( Definition.SkipResourceCopyIfExists && File.Exists(dstFullFileName))
                    {
                        Lager.Write(LagerLevel.Debug, $"Skipping copy of {fullFileName}");

                    }
                    else
                    {
                        Lager.Write(LagerLevel.Debug, $"Copy resource file {fullFileName} to {dstFullFileName}.");
                        try
                        {
                            // Overwrites existing files; a failed copy is logged and the remaining
                            // files are still processed.
                            File.Copy(fullFileName, dstFullFileName, true);                            
                        }
                        catch(Exception e)
                        {
                            Lager.Write(LagerLevel.Error, $"Unable to copy {fullFileName} to {dstFullFileName} - {e.Message}");

                        }
                    }

                    
                }

            }
        }




        /// <summary>
        /// Creates missing output directories, fills the template placeholders and writes each
        /// page's Html.
        /// </summary>
        void WritePages()
        {
            foreach(PageData page in Pages)
            {
                string fullPath = Path.Combine(OutputDir, page.RelativePath);
                string dir = Path.GetDirectoryName(fullPath);  
                if(!Directory.Exists(dir))
                {
                    Lager.Write(LagerLevel.Debug, $"Creating directory {dir}");
                    Directory.CreateDirectory(dir); 
                }

                page.Html = page.Html.Replace(Definition.TemplateHtmlUpdateTimePlaceholder, LastUpdateTimeStr);
                page.Html = page.Html.Replace(Definition.TemplateHtmlTitlePlaceholder, page.Title);
                page.Html = page.Html.Replace(Definition.TemplateHtmlPageUpdateTimePlaceholder, page.LastUpdate.ToString(Definition.LastUpdateFormat));
                // The body is substituted last, so placeholder text that happens to appear inside
                // page content is not replaced by the earlier calls.
                page.Html = page.Html.Replace(Definition.TemplateHtmlBodyPlaceholder, HtmlTags.NullString(page.Content));

                // Only the literal lowercase "<head>" is matched; a head tag with attributes or
                // different case gets no noindex meta.
                if (page.IsHidden)
                    page.Html = page.Html.Replace("<head>", "<head>" + Environment.NewLine + $"<meta name=\"robots\" content=\"noindex\">");

                

                File.WriteAllText(fullPath, page.Html);
            }
        }


        /// <summary>
        /// Tries IndexName with each supported extension in the order GetSupportedExt yields them
        /// and returns the first that exists; null means the directory's index page has no source
        /// file.
        /// </summary>
        string GetIndexFile(string pageSrcDir)
        {
            var theFiles = File2Html.FileTypeDefs.GetSupportedExt().Select(ext => MiscFunctions.PathCombine(ContentRootFullDir, pageSrcDir, Definition.IndexName + ext));
            foreach (string file in theFiles)
                if (File.Exists(file))
                {
                    Lager.Write(LagerLevel.Debug, $"Selected index file {file} for {pageSrcDir}");
                    return file;
                }
            return null; 
        }






        /// <summary>
        /// Builds the whole site tree starting from the page whose RelativePath equals
        /// DefaultDocument, wraps it in a top-level list and replaces the navigation placeholder; a
        /// template without that placeholder gets no navigation.
        /// </summary>
        void CreateNavigation(PageData currentPage)
        {
            StringBuilder tmp = new StringBuilder(); 

            tmp.AppendLine();
            tmp.AppendLine();
            tmp.AppendLine(HtmlTags.Comment("Begin generated site navigation bar"));
            tmp.AppendLine(HtmlTags.OpenTag("ul", "site-navigation-ul-id", "site-navigation-ul-class"));

            PageData firstPage = Pages.Where(x => x.RelativePath == Definition.DefaultDocument).FirstOrDefault(); 

            tmp.AppendLine(RecursiveCreateNavItems(firstPage, currentPage)); 

            tmp.AppendLine(HtmlTags.CloseTag("ul"));
            tmp.AppendLine(HtmlTags.Comment("End generated site navigation bar"));

            currentPage.Html = currentPage.Html.Replace(Definition.TemplateHtmlNavigationPlaceholder, tmp.ToString());
        }

        /// <summary>
        /// Emits one list item for a page, then recurses depth-first into its visible subsections
        /// and, if ShowPagesInNav is set, its visible listed pages.
        /// </summary>
        public string RecursiveCreateNavItems(PageData page, PageData currentPage )
        {
            StringBuilder tmp = new StringBuilder();
            string href = HtmlTags.EncodeHref(page.RelativePath);
            string linkClass = "site-navigation-link-class";
            // Level counts directory depth, so the deep class applies from two folders below the
            // root, e.g. "a/b/x.html".
            if(page.Level > 1)
            {
                linkClass += " site-navigation-link-deep-class";
            }
            if (!page.IsIndex)
            {
                linkClass += " site-navigation-link-page-class";
            }

            // Makes the link relative to the page being rendered: with currentPage at Level 2
            // ("a/b/index.html"), a target "c/index.html" becomes "../../c/index.html".
            for (int i = 0; i != currentPage.Level; i++)
                href = "../" + href; // Add current page depth

            tmp.AppendLine(HtmlTags.OpenTag("li", null, "site-navigation-li-class"));

            tmp.AppendLine(HtmlTags.A(href, page.Title, null, linkClass));
            List<PageData> subPages = new List<PageData>(); 
            // Hidden pages are still written to disk but are left out of every navigation tree.
            if(page.Sections != null) subPages = page.Sections.Where(x=>!x.IsHidden).ToList();  
            if(page.ListedPages != null && Definition.ShowPagesInNav)
                subPages.AddRange(page.ListedPages.Where(x => !x.IsHidden).ToList());            
            if(subPages != null && subPages.Count() != 0 )
            {
                // A page at Level 10 still gets its own item, but its children are not emitted,
                // which also ends the recursion.
                if ( page.Level != 10) // Max depth is 10
                { 
                    tmp.AppendLine(HtmlTags.OpenTag("ul", "", "site-navigation-ul-class site-navigation-ul-sub-class"));
                    foreach (PageData subPage in subPages)
                    {
                        tmp.AppendLine(RecursiveCreateNavItems(subPage, currentPage));
                    }
                    tmp.AppendLine(HtmlTags.CloseTag("ul"));
                }
            }
            tmp.AppendLine(HtmlTags.CloseTag("li"));
            return tmp.ToString();
        }


        /// <summary>
        /// Walks the directory tree iteratively with an explicit stack instead of recursion and
        /// returns paths relative to ContentRootFullDir.
        /// </summary>
        string[] RecurseSrcDirectories()
        {
            Stack<string> subDirs = new Stack<string>(); 
            List<string> theResult = new List<string>(); 
            subDirs.Push(string.Empty); 
            theResult.Add(string.Empty);  
            while( subDirs.Count != 0)
            {
                string subDir = subDirs.Pop();
                string fullDir = MiscFunctions.PathCombine(ContentRootFullDir, subDir);

               
                string[] directories = Directory.GetDirectories(fullDir);
                foreach(string dir in directories)
                {
                    string relDir = MiscFunctions.GetRelativePath(ContentRootFullDir, dir);
                    // A directory whose relative path comes back null is skipped together with its
                    // whole subtree, since it is never pushed.
                    if( relDir != null) {  
                        subDirs.Push(relDir);
                        theResult.Add(relDir);
                    }
                }

                // Does this dir contain files of the same name?? Files with same name but different extension will be fubar 
                string[] files = Directory.GetFiles(fullDir);
                var fileNames = files.Select(file => Path.GetFileNameWithoutExtension(file).ToLowerInvariant());
                var duplicateFileNames = fileNames.GroupBy(x => x).Where(g => g.Count() > 1).Select(y => y.Key);
                // Only logs: two supported files differing only in extension map to the same
                // RelativePath, and AddPage keeps whichever is added later.
                if (duplicateFileNames.Any())
                {
                    Lager.Write(LagerLevel.Info, $"There are multiple files with the same name in {fullDir} - that's a fucking stupid idea!"); 
                }

            }
            return theResult.ToArray(); 
        }



        /// <summary>
        /// Creates an index page for every directory, including ones with no index source file.
        /// </summary>
        void CreateIndexPages(string [] dirs)
        {
            foreach(string dir in dirs)
            {
                string fullDir = MiscFunctions.PathCombine(ContentRootFullDir, dir);

                PageData page = new PageData();  
                page.IsIndex = true;
                page.SrcDir = dir;
                page.RelativePath = MiscFunctions.PathCombine(page.SrcDir, Definition.DefaultDocument);
                page.Html = TemplateHtml;
                page.Html = GetPageTemplate(page.RelativePath);
                // Title is the last path segment; the root's empty segment is replaced by
                // HomePageTitle just below.
                page.Title = dir.Split(Path.DirectorySeparatorChar).Last();
                page.SrcFile = GetIndexFile(page.SrcDir);
                if (page.IsIndex && page.SrcDir.Trim() == string.Empty)
                    page.Title = Definition.HomePageTitle;
                // Level is the number of separators in RelativePath, e.g. 0 for the root index and
                // 1 for "a/index.html".
                page.Level = page.RelativePath.Split(Path.DirectorySeparatorChar).Length-1; 
                // Without a source file both dates fall back to the directory's creation time.
                page.LastUpdate = page.SrcFile == null ? Directory.GetCreationTime(fullDir) : File.GetLastWriteTime(page.SrcFile);
                page.CreatedDate = page.SrcFile == null ? Directory.GetCreationTime(fullDir) : File.GetCreationTime(page.SrcFile);
                // HiddenPageList is a semicolon-separated list matched against RelativePath.
                if (MiscFunctions.IsInDelimitedList(Definition.HiddenPageList, page.RelativePath, ';'))
                    page.IsHidden = true;

                AddPage(page);
                Lager.Write(LagerLevel.Debug, $"Generated index page data for {page.RelativePath}");
            }        
        }

        /// <summary>
        /// Returns the template text for a page: the last Attributes entry with a matching
        /// RelativePath supplies a CustomTemplate, used only if it names an existing file under
        /// DefinitionDir, otherwise Definition.TemplateHtml is used; the file is read fresh for
        /// each page.
        /// </summary>
        string GetPageTemplate(string page)
        {
            string retVal = Definition.TemplateHtml;
            if(Definition.Attributes != null && Definition.Attributes.Length > 0)
            {
                var entries = Definition.Attributes.Where(x => x.RelativePath == page); 
                if(entries.Count() > 0)
                {
                    if (entries.Count() > 1)
                        Lager.Write(LagerLevel.Info, $"More than 1 template override found for page {page}");

                    string tmpl = entries.Last().CustomTemplate; 
                    if(! string.IsNullOrWhiteSpace(tmpl) && File.Exists(MiscFunctions.PathCombine( DefinitionDir, tmpl)))
                        retVal = tmpl;
                }
            }

            string fullname = MiscFunctions.PathCombine(DefinitionDir, retVal);
            return File.ReadAllText(fullname);
        }

        /// <summary>
        /// Creates one page per supported file in each directory, skipping files whose base name
        /// equals IndexName with case-sensitive comparison.
        /// </summary>
        void CreateContentPages(string [] dirs)
        {
            foreach(string dir in dirs)
            {
               

                string fullDir = MiscFunctions.PathCombine(ContentRootFullDir, dir);

                string[] files = Directory.GetFiles(fullDir);

                var theFiles= files.Where(p => File2Html.FileTypeDefs.GetSupportedExt().Contains(Path.GetExtension(p)) && Path.GetFileNameWithoutExtension(p) != Definition.IndexName);     
                foreach(string file in theFiles)
                {
                    PageData page = new PageData();
                    page.IsIndex = false;
                    page.SrcDir = dir;
                    // Output keeps the source folder and swaps the extension, e.g. "docs/guide.md"
                    // becomes "docs/guide.html".
                    page.RelativePath =  MiscFunctions.PathCombine(page.SrcDir, Path.GetFileNameWithoutExtension(file) + ".html");
                    page.Html = TemplateHtml;
                    page.Html = GetPageTemplate(page.RelativePath);
                    page.Title = Path.GetFileNameWithoutExtension(file);  
                    page.SrcFile = file;
                    page.Level = page.RelativePath.Split(Path.DirectorySeparatorChar).Length-1; 
                    page.LastUpdate = page.SrcFile == null ? DateTime.MinValue : File.GetLastWriteTime(page.SrcFile);
                    page.CreatedDate = page.SrcFile == null ? DateTime.MinValue : File.GetCreationTime(page.SrcFile);
                    if (MiscFunctions.IsInDelimitedList(Definition.HiddenPageList, page.RelativePath, ';'))
                        page.IsHidden = true;
                    AddPage(page);
                    Lager.Write(LagerLevel.Debug, $"Generated page data for {page.RelativePath}");


                }
            }
        }


        /// <summary>
        /// A page with an existing RelativePath replaces the old entry in its original position
        /// instead of being appended, so the later page wins.
        /// </summary>
        void AddPage(PageData page)
        {
            var existpage = Pages.Where(p => p.RelativePath == page.RelativePath).FirstOrDefault();
            if( existpage != null)
            {
                int idx = Pages.IndexOf(existpage);
                Lager.Write(LagerLevel.Info, $"Replacing  page {existpage} at {idx}");
                Pages[idx] = page;
            }
            else
            {
                Lager.Write(LagerLevel.Debug, $"Adding page {page}");
                Pages.Add(page);
            }

        }

    }


    /// <summary>
    /// Per-page settings from the definition keyed by RelativePath; GetPageTemplate reads
    /// CustomTemplate to override a page's template.
    /// </summary>
    public class DefinitionAttributes
    {
        public string RelativePath { get; set; }
        public string Attributes { get; set; }
        public string CustomTemplate { get; set; } 
         
    }



}
