/*
 * Plain data for one page. Other code fills it in; GenerateContent reads its source paths and link
 * arrays and writes the result to Content. ToString appears in File2Html's error messages.
 */
using System;

namespace WebCmsCreator
{
    public class PageData
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public string[] ImageFiles { get; set; }
        public string[] ListedFiles { get; set; }
        public PageData[] ListedPages { get; set; }
        public PageData[] Sections { get; set; }

        public string[] AllFiles { get; set; }
        public string Html { get; set; }
        public string RelativePath { get; set; }
        public string SrcFile { get; set; }
        public string SrcDir { get; set; }
        public bool IsIndex { get; set; }
        public override string ToString()
        {
            return RelativePath + " " + Title;
        }

        public int Level { get; set; }
        public DateTime LastUpdate { get; set; }
        public string[] ResourceFiles { get; set; }
        public DateTime CreatedDate { get; set; }
        public bool IsHidden { get; set; }
        public string[] LinkedUrls { get; set; }
    }
}
