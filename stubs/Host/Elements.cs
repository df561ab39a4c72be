// Stand-in for the console's app platform: dependency properties and the element types the library touches.
// Values and change callbacks are real; there is no layout, templating, visual tree or rendering.
using System;
using System.Collections.Generic;

namespace System.Windows
{
    public delegate void PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e);

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
    }

    public class DependencyPropertyChangedEventArgs
    {
        internal DependencyPropertyChangedEventArgs(object oldValue, object newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; private set; }

        public object NewValue { get; private set; }
    }

    public class PropertyMetadata
    {
        public PropertyMetadata(PropertyChangedCallback propertyChangedCallback)
            : this(null, propertyChangedCallback)
        {
        }

        public PropertyMetadata(object defaultValue, PropertyChangedCallback propertyChangedCallback)
        {
            DefaultValue = defaultValue;
            PropertyChangedCallback = propertyChangedCallback;
        }

        public object DefaultValue { get; private set; }

        public PropertyChangedCallback PropertyChangedCallback { get; private set; }
    }

    public class DependencyProperty
    {
        private DependencyProperty(PropertyMetadata metadata)
        {
            Metadata = metadata;
        }

        internal PropertyMetadata Metadata { get; private set; }

        /// <summary>
        /// The name, property type and owner are ignored, so no value is checked against the type;
        /// Silverlight's SetValue throws ArgumentException for a value of the wrong type.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            return new DependencyProperty(typeMetadata);
        }

        public static DependencyProperty RegisterAttached(string name, Type propertyType, Type ownerType, PropertyMetadata defaultMetadata)
        {
            return new DependencyProperty(defaultMetadata);
        }
    }

    public class DependencyObject
    {
        private readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();

        public object GetValue(DependencyProperty dp)
        {
            object value;
            if (_values.TryGetValue(dp, out value))
                return value;
            return dp.Metadata != null ? dp.Metadata.DefaultValue : null;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            object oldValue = GetValue(dp);
            _values[dp] = value;
            if (!Equals(oldValue, value) && dp.Metadata != null && dp.Metadata.PropertyChangedCallback != null)
                dp.Metadata.PropertyChangedCallback(this, new DependencyPropertyChangedEventArgs(oldValue, value));
        }
    }

    public enum Visibility { Visible, Collapsed }

    public enum HorizontalAlignment { Left, Center, Right, Stretch }

    public enum VerticalAlignment { Top, Center, Bottom, Stretch }

    public struct Point
    {
        public Point(double x, double y) : this()
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }
    }

    public struct Size
    {
        /// <summary>
        /// Negative widths and heights are stored as given; Silverlight's Size throws
        /// ArgumentException for them.
        /// </summary>
        public Size(double width, double height) : this()
        {
            Width = width;
            Height = height;
        }

        public double Width { get; set; }

        public double Height { get; set; }
    }

    public struct Rect
    {
        public Rect(Point location, Size size) : this()
        {
            X = location.X;
            Y = location.Y;
            Width = size.Width;
            Height = size.Height;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        /// <summary>
        /// Becomes the overlap of the two rectangles, of zero size when they do not overlap.
        /// </summary>
        public void Intersect(Rect rect)
        {
            // A rectangle that does not overlap keeps a zero size at the larger corner, for
            // example (0,0,4,4) with (10,10,2,2) gives (10,10,0,0); in Silverlight it becomes
            // Rect.Empty instead.
            double left = Math.Max(X, rect.X), top = Math.Max(Y, rect.Y);
            Width = Math.Max(0, Math.Min(X + Width, rect.X + rect.Width) - left);
            Height = Math.Max(0, Math.Min(Y + Height, rect.Y + rect.Height) - top);
            X = left;
            Y = top;
        }
    }

    public class DataTemplate : DependencyObject
    {
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }

        public Size RenderSize { get; set; }

        /// <summary>
        /// Nothing is laid out here, so every element stands at the same place.
        /// </summary>
        public Media.GeneralTransform TransformToVisual(UIElement visual)
        {
            return new Media.GeneralTransform();
        }
    }

    public class FrameworkElement : UIElement
    {
        public string Name { get; set; }

        public DependencyObject Parent { get; internal set; }

        public object DataContext { get; set; }

        public object Tag { get; set; }

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }

        /// <summary>
        /// Raised by the UI runtime when the element enters a shown tree; never here.
        /// </summary>
        public event RoutedEventHandler Loaded;

        /// <summary>
        /// No name scopes are built from markup here, so no name is found.
        /// </summary>
        public object FindName(string name)
        {
            return null;
        }
    }
}

namespace System.Windows.Media
{
    public class GeneralTransform
    {
        public Point Transform(Point point)
        {
            return point;
        }

        public Rect TransformBounds(Rect rect)
        {
            return rect;
        }
    }

    /// <summary>
    /// No visual tree is built here: every element is a root without children.
    /// </summary>
    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            return null;
        }

        public static int GetChildrenCount(DependencyObject reference)
        {
            return 0;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            throw new ArgumentOutOfRangeException("childIndex");
        }
    }
}

namespace System.Windows.Documents
{
    public class Run : DependencyObject
    {
        public string Text { get; set; }
    }
}
