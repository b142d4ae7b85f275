/*
 * Plain data holder for one resort: its identity, a data address, the current snow and temperature
 * text, related links, webcam entries, and three forecast slots whose fields share the suffixes 0,
 * 1 and 2.
 */
using System.Collections.Generic;

namespace CascadeSkier.Helpers
{
    public class Resort
    {
        public int ID { get; set; }
        public string ShortName { get; set; }
        public string FullName { get; set; }
        public string DataUrl { get; set; }
        public bool Visible;

        public string Temp { get; set; }
        public string Last24Hour { get; set; }
        public string TotalSnow { get; set; }
        /// <summary>
        /// Both lists start empty, so callers can add to them without checking for null.
        /// </summary>
        public List<RelatedLink> Links = new List<RelatedLink>();
        public List<WebCamUrl> WebCamUrls = new List<WebCamUrl>();
        public string Temps0 { get; set; }
        public string Percentage0 { get; set; }
        public string IconURL0 { get; set; }
        public string DayName0 { get; set; }
        public string Temps1 { get; set; }
        public string Percentage1 { get; set; }
        public string IconURL1 { get; set; }
        public string DayName1 { get; set; }
        public string Temps2 { get; set; }
        public string Percentage2 { get; set; }
        public string IconURL2 { get; set; }
        public string DayName2 { get; set; }
    }
}
