/*
 * Describes one webcam for binding: its address, an active flag and two offsets. Each setter
 * raises PropertyChanged only when the new value differs from the stored one. TheImage builds a
 * fresh BitmapImage from Url on every read rather than caching one.
 */
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System;
using System.Windows.Media;

namespace CascadeSkier.Helpers
{
    public class WebCamUrl : INotifyPropertyChanged
    {
        public ImageSource TheImage
        {
            get
            {
                // new Uri(string) needs an absolute address and throws on null or relative text,
                // so Url must hold a full address before this is read.
                return new BitmapImage(new Uri(Url));
            }
        }

        private bool _active;
        public bool Active
        {
            get { return _active; }
            set
            {
                if (value != _active)
                {
                    _active = value;
                    NotifyPropertyChanged("Active");
                }
            }
        }

        private string _url;
        public string Url
        {
            get { return _url; }
            set
            {
                if (value != _url)
                {
                    _url = value;
                    NotifyPropertyChanged("Url");
                }
            }
        }

        private int _topOffset;
        public int TopOffset
        {
            get { return _topOffset; }
            set
            {
                if (value != _topOffset)
                {
                    _topOffset = value;
                    NotifyPropertyChanged("TopOffset");
                }
            }
        }

        private int _bottomOffset;
        public int BottomOffset
        {
            get { return _bottomOffset; }
            set
            {
                if (value != _bottomOffset)
                {
                    _bottomOffset = value;
                    NotifyPropertyChanged("BottomOffset");
                }
            }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Checks for subscribers first, because invoking the event with no handlers attached would
        /// call through a null delegate.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
