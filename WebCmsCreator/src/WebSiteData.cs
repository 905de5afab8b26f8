/*
 * Holds only the site's last update time, visible within this assembly.
 */
using System;

namespace WebCmsCreator
{
    class WebSiteData
    {
        public DateTime LastUpdateTime { get; set; }
    }
}
