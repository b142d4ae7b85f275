/*
 * Holds one resort's display state for binding and for DataContract serialization: names, snow and
 * temperature figures, webcam and link arrays, and three forecast slots numbered 0 to 2. Each
 * stored setter raises PropertyChanged only when the value differs. Setting an IconURL rebuilds
 * the matching IconImage, and that rebuild raises the notification. The upper-case name and the
 * weather lines are computed on each read and carry empty setters. Two static helpers turn
 * ResortIndex into a tile image address and a relative page Uri.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using CascadeSkier.Helpers;
using System.Windows.Media.Imaging;
using System;
using System.Windows.Media;

namespace CascadeSkier.Services
{
    /// <summary>
    /// DataContractSerializer writes and reads only the members marked DataMember. The IconImage
    /// properties lack that mark, so after a read they are rebuilt when the serializer assigns the
    /// IconURL properties through their setters.
    /// </summary>
    [DataContract]
    public class ResortDisplay : INotifyPropertyChanged
    {
        private string _name;
        private bool _liveTileChecked;

        [DataMember]
        public string Name
        {
            get { return _name; }
            set
            {
                // String != compares contents, so assigning an equal string raises no event.
                if (value != _name)
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        [DataMember]
        public bool LiveTileChecked
        {
            get { return _liveTileChecked; }
            set
            {
                if (value != _liveTileChecked)
                {
                    _liveTileChecked = value;
                    NotifyPropertyChanged("LiveTileChecked");
                }
            }
        }

        private string _fullName;
        [DataMember]
        public string FullName
        {
            get { return _fullName; }
            set
            {
                if (value != _fullName)
                {
                    _fullName = value;
                    NotifyPropertyChanged("FullName");
                }
            }
        }

        /// <summary>
        /// Computed from FullName on each read. The empty setter lets the serializer treat this as
        /// a read-write DataMember and throws away whatever it is given. Reading it before FullName
        /// is set throws, because ToUpper is called on a null field.
        /// </summary>
        [DataMember]
        public string FullNameUpperCase
        {
            get { return _fullName.ToUpper(); }
            set
            {
            }
        }
        
        /// <summary>
        /// Feeds MakeImageURL and MakeUri, which both place it in their query strings.
        /// </summary>
        private int _resortIndex;
        [DataMember]
        public int ResortIndex
        {
            get { return _resortIndex; }
            set
            {
                if (value != _resortIndex)
                {
                    _resortIndex = value;
                    NotifyPropertyChanged("ResortIndex");
                }
            }
        }
        
        private string _temp;
        [DataMember]
        public string Temp
        {
            get { return _temp; }
            set
            {
                if (value != _temp)
                {
                    _temp = value;
                    NotifyPropertyChanged("Temp");
                }
            }
        }
        private string _last24Hour;
        [DataMember]
        public string Last24Hour
        {
            get { return _last24Hour; }
            set
            {
                if (value != _last24Hour)
                {
                    _last24Hour = value;
                    NotifyPropertyChanged("Last24Hour");
                }
            }
        }

        private string _totalSnow;
        [DataMember]
        public string TotalSnow
        {
            get { return _totalSnow; }
            set
            {
                if (value != _totalSnow)
                {
                    _totalSnow = value;
                    NotifyPropertyChanged("TotalSnow");
                }
            }
        }
        
        /// <summary>
        /// Arrays compare by reference here. A new array with the same items still raises
        /// WebCamURLs, while changing items in place raises nothing for this property.
        /// </summary>
        private WebCamUrl[] _webCamURLs;
        [DataMember]
        public WebCamUrl[] WebCamURLs
        {
            get { return _webCamURLs; }
            set
            {
                if (value != _webCamURLs)
                {
                    _webCamURLs = value;
                    NotifyPropertyChanged("WebCamURLs");
                }
            }
        }
        
        private RelatedLink[] _links;
        [DataMember]
        public RelatedLink[] Links
        {
            get { return _links; }
            set
            {
                if (value != _links)
                {
                    _links = value;
                    NotifyPropertyChanged("Links");
                }
            }
        }
        
        private string _temps0;
        [DataMember]
        public string Temps0
        {
            get { return _temps0; }
            set
            {
                if (value != _temps0)
                {
                    _temps0 = value;
                    NotifyPropertyChanged("Temps0");
                }
            }
        }

        private string _percentage0;
        [DataMember]
        public string Percentage0
        {
            get { return _percentage0; }
            set
            {
                if (value != _percentage0)
                {
                    _percentage0 = value;
                    NotifyPropertyChanged("Percentage0");
                }
            }
        }

        private string _dayName0;
        [DataMember]
        public string DayName0
        {
            get { return _dayName0; }
            set
            {
                if (value != _dayName0)
                {
                    _dayName0 = value;
                    NotifyPropertyChanged("DayName0");
                }
            }
        }

        private string _iconURL0;
        [DataMember]
        public string IconURL0
        {
            get { return _iconURL0; }
            set
            {
                // Unlike the other setters, this one raises no event for IconURL0 itself; the
                // IconImage0 setter it calls does. A null URL makes new Uri throw, and the catch
                // then sets the image to null, so a bad address leaves no stale icon behind.
                if (value != _iconURL0)
                {
                    _iconURL0 = value;
                    try
                    {
                        // RelativeOrAbsolute accepts both packaged paths and full web addresses.
                        IconImage0 = new BitmapImage(new Uri(_iconURL0, UriKind.RelativeOrAbsolute));
                    }
                    catch
                    {
                        IconImage0 = null;
                    }
                }
            }
        }

        /// <summary>
        /// Built on each read. For example, DayName0 "Sat" and Temps0 "28/15" give "Sat - 28/15",
        /// and a null part becomes empty text. The empty setter exists for the serializer, as with
        /// FullNameUpperCase.
        /// </summary>
        [DataMember]
        public string Weather0Display
        {
            get { return DayName0 + " - " + Temps0; }
            set
            {
            }
        }

        private string _temps1;
        [DataMember]
        public string Temps1
        {
            get { return _temps1; }
            set
            {
                if (value != _temps1)
                {
                    _temps1 = value;
                    NotifyPropertyChanged("Temps1");
                }
            }
        }

        private string _percentage1;
        [DataMember]
        public string Percentage1
        {
            get { return _percentage1; }
            set
            {
                if (value != _percentage1)
                {
                    _percentage1 = value;
                    NotifyPropertyChanged("Percentage1");
                }
            }
        }

        private string _dayName1;
        [DataMember]
        public string DayName1
        {
            get { return _dayName1; }
            set
            {
                if (value != _dayName1)
                {
                    _dayName1 = value;
                    NotifyPropertyChanged("DayName1");
                }
            }
        }

        private string _iconURL1;
        [DataMember]
        public string IconURL1
        {
            get { return _iconURL1; }
            set
            {
                // Same pattern as IconURL0, for the second forecast slot. It reads the URL back
                // through the IconURL1 getter, which already holds the new value.
                if (value != _iconURL1)
                {
                    _iconURL1 = value;
                    try
                    {
                        IconImage1 = new BitmapImage(new Uri(IconURL1, UriKind.RelativeOrAbsolute));
                    }
                    catch
                    {
                        IconImage1 = null;
                    }
                }
            }
        }

        /// <summary>
        /// Same format as Weather0Display, for slot 1.
        /// </summary>
        [DataMember]
        public string Weather1Display
        {
            get { return DayName1+" - "+Temps1; }
            set
            {
            }
        }

        private string _temps2;
        [DataMember]
        public string Temps2
        {
            get { return _temps2; }
            set
            {
                if (value != _temps2)
                {
                    _temps2 = value;
                    NotifyPropertyChanged("Temps2");
                }
            }
        }

        private string _percentage2;
        [DataMember]
        public string Percentage2
        {
            get { return _percentage2; }
            set
            {
                if (value != _percentage2)
                {
                    _percentage2 = value;
                    NotifyPropertyChanged("Percentage2");
                }
            }
        }

        private string _dayName2;
        [DataMember]
        public string DayName2
        {
            get { return _dayName2; }
            set
            {
                if (value != _dayName2)
                {
                    _dayName2 = value;
                    NotifyPropertyChanged("DayName2");
                }
            }
        }

        private string _iconURL2;
        [DataMember]
        public string IconURL2
        {
            get { return _iconURL2; }
            set
            {
                // Third slot, with the same image rebuild and null fallback as IconURL0.
                if (value != _iconURL2)
                {
                    _iconURL2 = value;
                    try
                    {
                        IconImage2 = new BitmapImage(new Uri(IconURL2, UriKind.RelativeOrAbsolute));
                    }
                    catch
                    {
                        IconImage2 = null;
                    }
                }
            }
        }
        
        /// <summary>
        /// Same format as Weather0Display, for slot 2.
        /// </summary>
        [DataMember]
        public string Weather2Display
        {
            get { return DayName2 + " - " + Temps2; }
            set
            {
            }
        }

        /// <summary>
        /// Not a DataMember, so it is never serialized, and here it is set only through IconURL0.
        /// The setter compares image references, so each newly built BitmapImage differs from the
        /// stored one and raises IconImage0.
        /// </summary>
        private ImageSource _iconImage0;
        public ImageSource IconImage0
        {
            get
            {
                return _iconImage0;
            }
            set
            {
                if (value != IconImage0)
                {
                    _iconImage0 = value;
                    NotifyPropertyChanged("IconImage0");
                }
            }
        }

        /// <summary>
        /// Set only through IconURL1, with the same reference check as IconImage0.
        /// </summary>
        private ImageSource _iconImage1;
        public ImageSource IconImage1
        {
            get
            {
                return _iconImage1;
            }
            set
            {
                if (value != IconImage1)
                {
                    _iconImage1 = value;
                    NotifyPropertyChanged("IconImage1");
                }
            }
        }

        /// <summary>
        /// Set only through IconURL2, with the same reference check as IconImage0.
        /// </summary>
        private ImageSource _iconImage2;
        public ImageSource IconImage2
        {
            get
            {
                return _iconImage2;
            }
            set
            {
                if (value != IconImage2)
                {
                    _iconImage2 = value;
                    NotifyPropertyChanged("IconImage2");
                }
            }
        }


        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached. Each notifying setter above goes
        /// through here.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Appends ResortIndex to a fixed handler address, so ResortIndex 7 gives a string ending
        /// in "?id=7". The resort passed in must not be null.
        /// </summary>
        public static string MakeImageURL(ResortDisplay resort)
        {
            return "http://tiles.example/gadget/icon/handler.ashx?id=" + resort.ResortIndex;
        }

        /// <summary>
        /// Builds a relative navigation Uri: ResortIndex 3 gives "/MainPage.xaml?id=3".
        /// </summary>
        public static Uri MakeUri(ResortDisplay resort)
        {
            return new Uri("/MainPage.xaml?id=" + resort.ResortIndex, UriKind.Relative);
        }
    }
}
