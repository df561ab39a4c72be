/*
 * Bindable display fields for a tile: titles, two images, an icon id, an explicit-image flag, a
 * context string and voice text. Each setter stores the value and raises PropertyChanged for its
 * own name only when the value differs, so a repeated assignment causes no binding update.
 */
using System;
using System.Xml.Serialization;
using BrataLio.Merge.Client.Data;
using BrataLio.Merge.Client.Data.Layout;

namespace BrataLio.Merge.Client.ViewModel
{
    public abstract class TileItemLayoutContent : TileItemLayoutBase
    {
        private string _title;
        private string _preTitle;
        private string _subTitle;
        private Uri _imageUri;
        private Uri _image2Uri;
        private string _iconId;
        private bool _isImageExplicit;
        private string _context;
        private string _vuiText;
        
        public string Title 
        {
            get { return _title; }
            set
            {
                // Strings compare by content, so a different string instance with the same text
                // raises nothing.
                if (_title != value)
                {
                    _title = value;
                    NotifyPropertyChanged("Title");
                    // Checked after the new title is stored, so a handler reading VuiText during
                    // the notification gets the new title.
                    if (_vuiText == null)
                    {
                        NotifyPropertyChanged("VuiText");
                    }
                }
            }
        }

        public string PreTitle
        {
            get { return _preTitle; }
            set
            {
                if (_preTitle != value)
                {
                    _preTitle = value;
                    NotifyPropertyChanged("PreTitle");
                }
            }
        }

        public string SubTitle 
        {
            get { return _subTitle; }
            set
            {
                if (_subTitle != value)
                {
                    _subTitle = value;
                    NotifyPropertyChanged("SubTitle");
                }
            }
        }
        


        public Uri ImageUri
        {
            get { return _imageUri; }
            set
            {
                // Uri defines equality by value, so assigning a new Uri for the same address
                // raises nothing.
                if (_imageUri != value)
                {
                    _imageUri = value;
                    NotifyPropertyChanged("ImageUri");
                }
            }
        }

        public Uri Image2Uri
        {
            get { return _image2Uri; }
            set
            {
                if (_image2Uri != value)
                {
                    _image2Uri = value;
                    NotifyPropertyChanged("Image2Uri");
                }
            }
        }

        public string IconId
        {
            get { return _iconId; }
            set
            {
                if (_iconId != value)
                {
                    _iconId = value;
                    NotifyPropertyChanged("IconId");
                }
            }
        }

        public bool IsImageExplicit 
        {
            get { return _isImageExplicit; }
            set
            {
                if (_isImageExplicit != value)
                {
                    _isImageExplicit = value;
                    NotifyPropertyChanged("IsImageExplicit");
                }
            }
        }

        public string Context 
        {
            get { return _context; }
            set
            {
                if (_context != value)
                {
                    _context = value;
                    NotifyPropertyChanged("Context");
                }
            }
        }

        /// <summary>
        /// With no explicit voice text, this falls back to Title, and changing Title then also
        /// raises VuiText.
        /// </summary>
        public string VuiText
        {
            // Example: Title "Games" with no voice text reads "Games"; after VuiText is set to
            // "play games" it reads that, and setting it back to null returns to Title and raises
            // VuiText.
            get { return _vuiText ?? Title; }
            set
            {
                if (_vuiText != value)
                {
                    _vuiText = value;
                    NotifyPropertyChanged("VuiText");
                }
            }
        }
    }
}
