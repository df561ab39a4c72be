// Stand-in for the console's app platform: the controls the library derives from or touches.
// Plain types: no templates are applied and no containers are generated here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public Control()
        {
            IsEnabled = true;
        }

        public object DefaultStyleKey { get; set; }

        /// <summary>
        /// IsTabStop starts false here, while Silverlight's Control defaults it to true.
        /// </summary>
        public bool IsTabStop { get; set; }

        /// <summary>
        /// IsEnabled is a plain property here: setting it raises no IsEnabledChanged and does not
        /// reach child controls, as it does in Silverlight.
        /// </summary>
        public bool IsEnabled { get; set; }

        public HorizontalAlignment HorizontalContentAlignment { get; set; }

        public VerticalAlignment VerticalContentAlignment { get; set; }

        public virtual void OnApplyTemplate()
        {
        }

        /// <summary>
        /// Always null here; Silverlight returns the named element of the applied template.
        /// </summary>
        protected DependencyObject GetTemplateChild(string childName)
        {
            return null;
        }

        /// <summary>
        /// Nothing is shown here, so nothing can take the focus.
        /// </summary>
        public bool Focus()
        {
            return false;
        }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class Button : ContentControl
    {
    }

    public class ContentPresenter : FrameworkElement
    {
        public object Content { get; set; }

        public DataTemplate ContentTemplate { get; set; }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class TextBox : Control
    {
        public string Text { get; set; }
    }

    public class Panel : FrameworkElement
    {
    }

    public class Grid : Panel
    {
        private static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), new PropertyMetadata(0, null));
        private static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), new PropertyMetadata(0, null));
        private static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1, null));
        private static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1, null));

        public Grid()
        {
            RowDefinitions = new List<RowDefinition>();
            ColumnDefinitions = new List<ColumnDefinition>();
        }

        public List<RowDefinition> RowDefinitions { get; private set; }

        public List<ColumnDefinition> ColumnDefinitions { get; private set; }

        public static void SetRow(FrameworkElement element, int value) { element.SetValue(RowProperty, value); }

        public static void SetColumn(FrameworkElement element, int value) { element.SetValue(ColumnProperty, value); }

        public static void SetRowSpan(FrameworkElement element, int value) { element.SetValue(RowSpanProperty, value); }

        public static void SetColumnSpan(FrameworkElement element, int value) { element.SetValue(ColumnSpanProperty, value); }
    }

    public class RowDefinition
    {
    }

    public class ColumnDefinition
    {
        public GridLength Width { get; set; }
    }

    public struct GridLength
    {
        public GridLength(double pixels) : this()
        {
            Value = pixels;
        }

        public double Value { get; private set; }
    }

    public class ItemsPresenter : FrameworkElement
    {
    }

    public class ItemContainerGenerator
    {
        /// <summary>
        /// Containers are made when items are shown, which never happens here.
        /// </summary>
        public DependencyObject ContainerFromItem(object item)
        {
            return null;
        }
    }

    public class ItemCollection : ObservableCollection<object>
    {
    }

    public class ItemsControl : Control
    {
        public ItemsControl()
        {
            Items = new ItemCollection();
            Items.CollectionChanged += (s, e) => OnItemsChanged(e);
            ItemContainerGenerator = new ItemContainerGenerator();
        }

        public ItemCollection Items { get; private set; }

        public ItemContainerGenerator ItemContainerGenerator { get; private set; }

        /// <summary>
        /// The items host panel is made from the template, which is not applied here.
        /// </summary>
        public static ItemsControl GetItemsOwner(DependencyObject element)
        {
            return null;
        }

        protected virtual DependencyObject GetContainerForItemOverride()
        {
            return new ContentPresenter();
        }

        protected virtual bool IsItemItsOwnContainerOverride(object item)
        {
            return item is UIElement;
        }

        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
        }
    }
}

namespace Microsoft.Xbox.Controls
{
    using System.Windows.Controls;

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    /// <summary>
    /// A panel that opens and closes; closed, it hides its content and shows EmptyTextString.
    /// </summary>
    public class Rune : Control
    {
        public bool IsOpen { get; set; }

        public string EmptyTextString { get; set; }
    }
}
