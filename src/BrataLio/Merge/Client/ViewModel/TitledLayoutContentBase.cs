/*
 * Base view model that adds a title, a subtitle and an explicit-background flag. It also picks a
 * background image from a normal and a widescreen URI by the host's aspect ratio. Outside code can
 * only write the two URIs, and both raise a change for BackgroundUri, the computed property that
 * bindings read.
 */
using System;
using System.Windows;
using BrataLio.Xbox.ServiceAccess;

namespace BrataLio.Merge.Client.ViewModel
{
    public abstract class TitledLayoutContentBase : LayoutContentBase
    {
        private string _title;
        private string _subTitle;
        private Uri _normalBackgroundUri;
        private Uri _widescreenBackgroundUri;
        private bool _isBackgroundExplicit;

        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    NotifyPropertyChanged("Title");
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

        /// <summary>
        /// Raises BackgroundUri instead of its own name because only the computed property can be
        /// read from outside.
        /// </summary>
        public Uri NormalBackgroundUri
        {
            private get { return _normalBackgroundUri; }
            set
            {
                if (_normalBackgroundUri != value)
                {
                    _normalBackgroundUri = value;
                    NotifyPropertyChanged("BackgroundUri");

                }
            }
        }

        public Uri WidescreenBackgroundUri
        {
            private get { return _widescreenBackgroundUri; }
            set
            {
                if (_widescreenBackgroundUri != value)
                {
                    _widescreenBackgroundUri = value;
                    // Raises BackgroundUri, like the normal URI, so the computed background
                    // refreshes when the widescreen image changes.
                    NotifyPropertyChanged("BackgroundUri");
                }
            }
        }

        public bool IsBackgroundExplicit
        {
            get { return _isBackgroundExplicit; }
            set
            {
                if (_isBackgroundExplicit != value)
                {
                    _isBackgroundExplicit = value;
                    NotifyPropertyChanged("IsBackgroundExplicit");
                }
            }
        }

        /// <summary>
        /// Widescreen is chosen only when height / 9 * 16 exactly equals width. For example, 720 x
        /// 1280 picks widescreen but 768 x 1280 does not. Each branch falls back to the other URI
        /// when its first choice is null, and gives null when both are null. A host resize raises
        /// no notification here; only the URI setters do.
        /// </summary>
        public Uri BackgroundUri
        {
            get
            {
                if (Application.Current.Host.Content.ActualHeight / 9.0 * 16.0 ==
                    Application.Current.Host.Content.ActualWidth)
                {
                    return _widescreenBackgroundUri ?? _normalBackgroundUri;
                }
                else
                {
                    return _normalBackgroundUri ?? _widescreenBackgroundUri;
                }
            }
        }

    }
}
