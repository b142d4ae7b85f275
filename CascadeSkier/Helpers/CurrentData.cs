/*
 * Turns the newline-separated text of a server response into StatusText, StatusLink and the eleven
 * entries of Resorts. ParseData reads the lines in order with a single cursor, so each section's
 * layout and terminator line decide where the next one starts. Each resort's three forecast icon
 * URLs pass through GetWeatherPercentage and SwapWeatherIcons, which map them to a percentage
 * label and a bundled icon path through IconMapping.
 */
using System;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using System.IO.IsolatedStorage;

namespace CascadeSkier.Helpers
{
    public class CurrentData
    {
        #region Properties
        public static string StatusText = "";
        public static string StatusLink = "";
        /// <summary>
        /// The length fixes how many resort blocks ParseData reads: it replaces every slot with a
        /// new Resort, and a response with fewer blocks runs past the last line and throws.
        /// </summary>
        public static Resort[] Resorts = new Resort[11];
        #endregion
        #region Values
        public static string ConfigURL = "http://skidata.example/gadget/data/datahandler.ashx?update=2";
        /// <summary>
        /// Keys match as substrings of the icon URL and the first match wins. A key contained in
        /// another ("sn" in "nsn", "ra" in "nra") therefore gives a result that depends on the
        /// order the dictionary enumerates its keys.
        /// </summary>
        private static Dictionary<string, string> IconMapping = new Dictionary<string, string>()
            {
                {"blizzard", "Blizzard"},
                {"blowingsnow", "Blizzard"},
                {"drizzle", "RainShowers"},
                {"freezingrain", "FreezingRain"},
                {"nshwrs", "RainShowers"},
                {"shwrs", "RainShowers"},
                {"mcloudy", "Clouds"},
                {"nraip", "RainHail"},
                {"nrasn", "RainSnow"},
                {"nscttsra", "Lightning"},
                {"ntsra", "Lightning"},
                {"pcloudy", "PartlyCloudy"},
                {"cloudy", "Clouds"},
                {"raip", "RainHail"},
                {"rasn", "RainSnow"},
                {"fair", "Sunny"},
                {"fzra", "FreezingRain"},
                {"shra", "Rain"},
                {"tsra", "LightningRain"},
                {"wind", "Windy"},
                {"bkn", "PartlyCloudy"},
                {"few", "PartlyCloudy"},
                {"mix", "FreezingRainSnow"},
                {"nsn", "Snow"},
                {"nra", "Rain"},
                {"ovc", "Clouds"},
                {"sct", "PartlyCloudy"},
                {"skc", "Sunny"},
                {"fog", "Foggy"},
                {"sn", "Snow"},
                {"ip", "Hail"},
                {"ra", "Rain"},
                {"fg", "Foggy"},
            };
        #endregion

        public static void ParseData(string responseText)
        {
            // Trimming the end first keeps a trailing newline from producing an empty last line.
            // Stripping '\r' per line then accepts CRLF as well as LF responses.
            string[] lines = responseText.TrimEnd().Split('\n');
            List<string> strippedLines = new List<string>();

            foreach (string line in lines)
            {
                strippedLines.Add(line.TrimEnd('\r'));
            }

            string[] responseLines = strippedLines.ToArray();

            string[] link; //Reuse when needed

            int string_tracker = 4; //Start here
            StatusText = responseLines[string_tracker++];
            StatusLink = responseLines[string_tracker++]; //Loop Starts here

            for (int i = 0; i < Resorts.Length; i++)
            {
                Resorts[i] = new Resort();
                // A non-numeric ID line throws FormatException and aborts the whole parse.
                Resorts[i].ID = int.Parse(responseLines[string_tracker++].Trim());
                Resorts[i].FullName = responseLines[string_tracker++];
                Resorts[i].ShortName = responseLines[string_tracker++];
                Resorts[i].Temp = responseLines[string_tracker++];
                Resorts[i].Last24Hour = responseLines[string_tracker++];
                Resorts[i].TotalSnow = responseLines[string_tracker++];
                Resorts[i].DataUrl = responseLines[string_tracker++];

                Resorts[i].Links.Clear();
                // The weather data URL is always the first link, ahead of those read from the
                // response.
                Resorts[i].Links.Add(new RelatedLink("Weather Data", Resorts[i].DataUrl));

                // Link lines have the form "title$url", for example "Trail Map$ x" gives the title
                // "Trail Map" and the URL "x". The section ends at a line starting with '.'; an
                // empty line throws here because it has no [0].
                while (responseLines[string_tracker][0] != '.')
                {
                    link = responseLines[string_tracker++].Split('$');
                    Resorts[i].Links.Add(new RelatedLink(link[0], link[1].Trim()));
                }
                string_tracker++; //Skip over the .

                // A second '.'-terminated section is passed over line by line.
                while (responseLines[string_tracker][0] != '.') //Skip the other stuff, don't need it
                {
                    string_tracker++;
                }
                string_tracker++;

                Resorts[i].WebCamUrls.Clear();

                // Webcam lines are space-separated "flag url top bottom": "1 a 10 20" gives Active
                // true, Url "a", TopOffset 10 and BottomOffset 20. This loop alone checks the
                // array bound, so the response may end inside this section.
                while (string_tracker < responseLines.Length && responseLines[string_tracker][0] != '.')
                {
                    link = responseLines[string_tracker++].Split(' ');
                    WebCamUrl webCamUrl = new WebCamUrl();
                    webCamUrl.Active = link[0] == "1";
                    webCamUrl.Url = link[1];
                    webCamUrl.TopOffset = int.Parse(link[2]);
                    webCamUrl.BottomOffset = int.Parse(link[3]);
                    Resorts[i].WebCamUrls.Add(webCamUrl);
                }
                string_tracker++; //Skip the .
                
                // A line starting with '=' in place of a forecast leaves that resort's forecast
                // fields as the new Resort has them. The increment at the loop's end steps over
                // that line, or over the terminator after the nine forecast lines.
                if (responseLines[string_tracker][0] != '=') //If the index is '=' we are at the end of the array
                {
                    Resorts[i].DayName0 = responseLines[string_tracker++];
                    // "30/20" becomes "30|20".
                    Resorts[i].Temps0 = responseLines[string_tracker++].Replace("/", "|");

                    string iconUrl = responseLines[string_tracker++];
                    Resorts[i].Percentage0 = GetWeatherPercentage(iconUrl);
                    Resorts[i].IconURL0 = SwapWeatherIcons(iconUrl);

                    Resorts[i].DayName1 = responseLines[string_tracker++];
                    Resorts[i].Temps1 = responseLines[string_tracker++].Replace("/", "|");
                    
                    iconUrl = responseLines[string_tracker++];
                    Resorts[i].Percentage1 = GetWeatherPercentage(iconUrl);
                    Resorts[i].IconURL1 = SwapWeatherIcons(iconUrl);
                    
                    Resorts[i].DayName2 = responseLines[string_tracker++];
                    Resorts[i].Temps2 = responseLines[string_tracker++].Replace("/", "|");
                    
                    iconUrl = responseLines[string_tracker++];
                    Resorts[i].Percentage2 = GetWeatherPercentage(iconUrl);
                    Resorts[i].IconURL2 = SwapWeatherIcons(iconUrl);
                }
                
                string_tracker++; //Skip the .
            }
        }

        /// <summary>
        /// The second-to-last part after splitting on '.' and '/' is the file name without its
        /// extension. Only names ending in '0' yield a value: "a/nra60.png" gives "nra60" and then
        /// "60%", while "a/sn.png" gives "". Any exception also yields "".
        /// </summary>
        private static string GetWeatherPercentage(string url)
        {
            string p = "";
            try
            {
                string[] parts = url.Split('.', '/');

                if (parts.Length > 1)
                {
                    string number = parts[parts.Length - 2];

                    if (number.EndsWith("0"))
                    {
                        string final = "";
                        foreach (char c in number.ToCharArray())
                            if (char.IsDigit(c))
                                final += c;

                        p = final + "%";
                    }
                }
            }
            catch { }
            return p;
        }

        private static string SwapWeatherIcons(string url)
        {
            string u = "";
            // Matching is done on the lowercased URL, so when no key matches, the lowercased URL
            // is returned, not the original.
            url = url.ToLower();
            
            foreach(string s in IconMapping.Keys)
            {
                if (url.Contains(s))
                {
                    u = IconMapping[s];
                    break;
                }
            }

            if (u == "")
                return url;

            // "a/nsn.png" yields "/CascadeSkier;component/Resources/icons/Snow.png", a resource
            // path in the app's own assembly.
            return string.Format("/CascadeSkier;component/Resources/icons/{0}.png", u);
        }
    }
}
