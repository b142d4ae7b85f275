/*
 * Finds the App element in the application manifest file WMAppManifest.xml and returns one of its
 * attributes, such as the app version.
 */
using System;
using System.Windows;
using System.Xml.Linq;
using System.Xml;

namespace CascadeSkier.Helpers
{
    public class Utility
    {
        public static string GetAppAttribute(string attributeName)
        {
            XDocument xmlDoc = XDocument.Load("WMAppManifest.xml");

            if (xmlDoc != null)
            {
                using (XmlReader xrd = xmlDoc.CreateReader())
                {
                    // Moves to the first App element at any depth; if there is none, the reader is
                    // not on a start element and the check below throws.
                    xrd.ReadToDescendant("App");
                    if (!xrd.IsStartElement()) 
                        throw new FormatException("WMAppManifest.xml is missing.");

                    return xrd.GetAttribute(attributeName);
                }
            }

            return null;
        }

        public static string GetCurrentVersion()
        {
            return GetAppAttribute("Version");
        }
    }
}
