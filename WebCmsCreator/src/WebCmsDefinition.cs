/*
 * Site build settings. The constructor calls Defaults, so a new instance starts with these values,
 * and only properties that are assigned later change.
 */
using System;

namespace WebCmsCreator
{
    public class WebCmsDefinition
    {
        public string ContentRootDir { get; set; }
        public string OutputDir { get; set; }
        public string IndexName { get; set; }
        public string DefaultDocument { get; set; }
        public string TemplateHtml { get; set; }
        public string TemplateHtmlBodyPlaceholder { get; set; }
        public string TemplateHtmlTitlePlaceholder { get; set; }
        public string TemplateHtmlNavigationPlaceholder { get; set; }
        public string TemplateHtmlUpdateTimePlaceholder { get; set; }
        public string TemplateHtmlPageUpdateTimePlaceholder { get; set; }
        public string TemplateFiles { get; set; }
        public string HomePageTitle { get; set; }
        public string LastUpdateFormat { get; set; }

        public WebCmsDefinition()
        {
            Defaults();
        }

        public void Defaults()
        {
            LastUpdateFormat = "ddd MMM d yyyy hh:mm:ss tt zzz";

            TemplateHtmlPageUpdateTimePlaceholder = "PageUpdateTime";

            ImageThumbnailName = "{0}_thumbnail"; //Thumbnail files will be named FILENAME{IMAGE-THUMBNAIL-NAME} format string where {0} is filename without extension, e.g. FILENAME_thumbnail.jpg
            ImageThumbnailHeight = 300;

            // Each new instance points both folders at new, uniquely named folders under the %tmp%
            // directory. If %tmp% is not defined, the text stays in the path literally.
            ContentRootDir = Environment.ExpandEnvironmentVariables(@"%tmp%\" + Guid.NewGuid().ToString());
            OutputDir = Environment.ExpandEnvironmentVariables(@"%tmp%\" + Guid.NewGuid().ToString());
            IndexName = "index";
            DefaultDocument = "index.html";
            TemplateHtmlBodyPlaceholder = "ContentBody";
            TemplateHtmlNavigationPlaceholder = "Navigation";
            TemplateHtmlUpdateTimePlaceholder = "00/00/00 00:00:00";
            TemplateHtmlTitlePlaceholder = "ContentTitle";
            HomePageTitle = "Home";
            GetImangeInformation = true;
        }

        /// <summary>
        /// Per-path attribute lists read by File2Html.IsAttribSet; null means that no path has
        /// attributes.
        /// </summary>
        public DefinitionAttributes[] Attributes { get; set; }
        public int ImageThumbnailHeight { get; set; }
        public string ImageThumbnailName { get; set; }
        public string HiddenPageList { get; set; }
        public bool SkipThumbnailGenIfExists { get; set; }
        public bool SkipResourceCopyIfExists { get; set; }
        public bool ShowPagesInNav { get; set; }
        public bool GetImangeInformation { get; set; }
    }
}
