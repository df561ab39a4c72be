/*
 * Extension helpers for searching the visual tree. The FindChild family searches depth-first and
 * returns the first match in pre-order, testing the starting object first; upward searches prefer
 * a FrameworkElement's logical Parent and fall back to its visual parent. The focus helpers use
 * FindChildWithCondition to focus the first enabled, non-collapsed Button that passes their test.
 * GetPanelAndPanelItem climbs from an element to an ItemsControl's items panel and reports what it
 * found in a PanelInfo.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace BrataLio.Merge.Client.Internal
{
    internal static class DependencyObjectExtensions
    {
        /// <summary>
        /// Collects every T in the subtree, parent included, in pre-order; returns an empty list
        /// when parent is null.
        /// </summary>
        public static List<T> FindChildren<T>(this DependencyObject parent) where T : FrameworkElement
        {
            List<T> children = new List<T>();
            FindChildrenHelper<T>(parent, children);
            return children;
        }

        /// <summary>
        /// Does not descend below a match, so a T nested in another T is skipped. Example: Grid
        /// holding a Border holding a Border, searching for Border, returns only the outer one.
        /// </summary>
        private static void FindChildrenHelper<T>(DependencyObject parent, List<T> list) where T : FrameworkElement
        {
            if (parent != null)
            {
                if (parent is T)
                {
                    list.Add((T)parent);
                    return;
                }

                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    FindChildrenHelper(VisualTreeHelper.GetChild(parent, i), list);
                }
            }
        }
        /// <summary>
        /// Returns the nearest object, item itself included, that is both a T and a TInterface, or
        /// null when the chain ends. Each step takes the logical Parent if there is one, else the
        /// visual parent.
        /// </summary>
        public static T GetParent<T, TInterface>(this DependencyObject item) where T : DependencyObject
        {
            if (item == null) return null;

            if (item is T && item is TInterface)
            {
                return (T)item;
            }

            var parent = (item is FrameworkElement) ? ((FrameworkElement)item).Parent as DependencyObject : null;

            if (parent == null)
                parent = VisualTreeHelper.GetParent(item);

            return GetParent<T, TInterface>(parent);
        }

        /// <summary>
        /// Same upward walk matching on T alone; calling it on a T returns that object.
        /// </summary>
        public static T GetParent<T>(this DependencyObject item) where T : DependencyObject
        {
            if (item == null) return null;

            if (item is T)
            {
                return (T)item;
            }

            var parent = (item is FrameworkElement) ? ((FrameworkElement)item).Parent as DependencyObject : null;

            if (parent == null)
                parent = VisualTreeHelper.GetParent(item);

            return GetParent<T>(parent);
        }

        /// <summary>
        /// Same upward walk, matching only a T whose Name equals name exactly, case-sensitively.
        /// </summary>
        public static T GetAncestorWithName<T>(this DependencyObject item, string name) where T : FrameworkElement
        {
            if (item == null) return null;

            if (item is T && ((FrameworkElement)item).Name == name)
            {
                return (T)item;
            }

            var parent = (item is FrameworkElement) ? ((FrameworkElement)item).Parent as DependencyObject : null;
            if (parent == null)
                parent = VisualTreeHelper.GetParent(item);

            return GetAncestorWithName<T>(parent, name);
        }

        /// <summary>
        /// A T with another name does not stop the search; its children are still searched.
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent, string name) where T : FrameworkElement
        {
            if (parent == null) return null;
            if (parent is T)
            {
                if(((FrameworkElement)parent).Name == name)
                return (T)parent;
            }

            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = FindChild<T>(VisualTreeHelper.GetChild(parent, i), name);
                if (child != null)
                {
                    return child;
                }
            }

            return null;
        }

        public static void EnumerateVisualTree(this DependencyObject parent, string prefix)
        {
            if (parent != null)
            {
                var count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    EnumerateVisualTree(VisualTreeHelper.GetChild(parent, i), prefix+"  ");
                }
            }
        }

        /// <summary>
        /// Returns the first T in pre-order, parent included; the first child's whole subtree is
        /// searched before the second child.
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent) where T : FrameworkElement
        {
            if (parent == null) return null;
            if (parent is T)
            {
                return (T)parent;
            }
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = FindChild<T>(VisualTreeHelper.GetChild(parent, i));
                if (child != null)
                {
                    return child;
                }
            }

            return null;
        }

        /// <summary>
        /// Runs execute on every T below parent, never on parent itself, in post-order. Example:
        /// parent holds A, which holds B: execute(B) runs, then execute(A).
        /// </summary>
        public static void ExecuteOnChildren<T>(this DependencyObject parent, System.Action<T> execute) where T : FrameworkElement
        {
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                //Go depth first
                ExecuteOnChildren(child, execute);

                var c = child as T;
                if (c != null)
                {
                    execute(c);
                }

            }
        }

        /// <summary>
        /// Condition is only called on T instances, so it can use T members without checks.
        /// </summary>
        public static T FindChildWithCondition<T>(this DependencyObject parent, System.Func<T, bool> condition) where T : FrameworkElement
        {
            if (parent == null) return null;
            if (parent is T && condition((T)parent))
            {
                return (T)parent;
            }

            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = FindChildWithCondition<T>(VisualTreeHelper.GetChild(parent, i), condition);
                if (child != null)
                {
                    return child;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches buttons whose Tag equals tag by Equals; a null tag matches only buttons with a
        /// null Tag. Returns false when none match, otherwise whatever Focus returns.
        /// </summary>
        public static bool FocusFirstButtonWithTag(this DependencyObject parent, object tag)
        {
            var focusItem = parent.FindChildWithCondition<Button>(b => b.Visibility != Visibility.Collapsed && b.IsEnabled && (b.Tag == null ? tag == null : b.Tag.Equals(tag)));

            if (focusItem != null)
            {
                return focusItem.Focus();
            }

            return false;
        }

        /// <summary>
        /// The DataContext must be the very same object, since == on object compares references; a
        /// context inherited from a parent also matches.
        /// </summary>
        public static bool FocusFirstButtonWithDataContext(this DependencyObject parent, object context)
        {
            var focusItem = parent.FindChildWithCondition<Button>(b => b.Visibility != Visibility.Collapsed && b.IsEnabled && b.DataContext == context);

            if (focusItem != null)
            {
                return focusItem.Focus();
            }

            return false;
        }

        public static bool FocusFirstButton(this DependencyObject parent)
        {
            var focusItem = parent.FindChildWithCondition<Button>(b => b.Visibility != Visibility.Collapsed && b.IsEnabled);

            if (focusItem != null)
            {
                return focusItem.Focus();
            }

            return false;
        }

        /// <summary>
        /// Uses object.Equals, so boxed values match only when their types agree: Width holds a
        /// double, so value 100 as an int never matches, but 100.0 does.
        /// </summary>
        public static T FindChildWithPropertyValue<T>(this DependencyObject parent, DependencyProperty property, object value) where T : FrameworkElement
        {
            if (parent == null) return null;
            // A null property value matches only a null value.
            if (parent is T && Equals(parent.GetValue(property), value))
            {
                return (T)parent;
            }

            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = FindChildWithPropertyValue<T>(VisualTreeHelper.GetChild(parent, i), property, value);
                if (child != null)
                {
                    return child;
                }
            }

            return null;
        }

        /// <summary>
        /// sourceRect must be in root visual coordinates; the element's local bounds are mapped
        /// there. An overlap of zero width or height, as when edges only touch, counts as not
        /// under. Example: a 100x50 element at (10,10) and sourceRect (100,0,50,50) overlap in
        /// 10x40, so true.
        /// </summary>
        public static bool IsUnder(this FrameworkElement element, Rect sourceRect)
        {
            Rect bounds = new Rect(new Point(0, 0), element.RenderSize);
            Rect rect   = element.TransformToVisual(Application.Current.RootVisual).TransformBounds(bounds);
            
            Rect intersect = sourceRect;
            intersect.Intersect(rect);

            return intersect.Width > 0 && intersect.Height > 0;
        }

        /// <summary>
        /// Reaching the top, or a parent that is not a FrameworkElement, means true; stopping on a
        /// hidden element means false.
        /// </summary>
        public static bool IsVisible(this FrameworkElement item)
        {
            var obj = item;
            while(obj != null && obj.Visibility == Visibility.Visible)
            {
                obj = VisualTreeHelper.GetParent(obj) as FrameworkElement;
            }

            return obj == null || obj.Visibility == Visibility.Visible;
        }

        /// <summary>
        /// Returns null when there are no visual children, as with a control whose template has not
        /// been applied.
        /// </summary>
        public static DependencyObject GetFirstChild(this DependencyObject parent)
        {
            if(VisualTreeHelper.GetChildrenCount(parent) <= 0)
            {
                return null;
            }
            return VisualTreeHelper.GetChild(parent, 0);
        }

        /// <summary>
        /// Each step stores the current element as PanelItem before moving up, so on success
        /// PanelItem is the panel's direct child on the path. If childItem is the panel on the
        /// first call, PanelItem keeps its prior value. Running out of parents clears both and
        /// returns false.
        /// </summary>
        public static bool GetPanelAndPanelItem(this ItemsControl itemsControl, DependencyObject childItem, PanelInfo info) 
        {
            if (childItem == null)
            {
                info.Panel = null;
                info.PanelItem = null;
                return false;
            }
            if (itemsControl == ItemsControl.GetItemsOwner(childItem))
            {
                info.Panel = (Panel)childItem;
                return true;
            }

            DependencyObject parent = VisualTreeHelper.GetParent(childItem);
            if (parent == null && childItem is FrameworkElement)
            {
                parent = ((FrameworkElement)childItem).Parent;
            }
            info.PanelItem = (UIElement)childItem;
            return itemsControl.GetPanelAndPanelItem(parent, info);
        }

        /// <summary>
        /// Tests all direct children, then searches each child's subtree in turn, and never tests
        /// control itself. Example: children A and B, neither a T: a T three levels under A is
        /// found before a T that is B's own child.
        /// </summary>
        public static T FindFirstChild<T>(this DependencyObject control) where T : DependencyObject
        {
            //Breadth first search
            for (var i =0; i < VisualTreeHelper.GetChildrenCount(control); i++)
            {
                var child = VisualTreeHelper.GetChild(control, i);
                if (child is T)
                    return (T) child;
            }

            //Depth first search
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(control); i++)
            {
                var child = VisualTreeHelper.GetChild(control, i);
                var found = FindFirstChild<T>(child);
                if (found != null)
                    return found;
            }

            return null;
        }
    }

    /// <summary>
    /// Output holder that the caller creates and reads after GetPanelAndPanelItem.
    /// </summary>
    internal class PanelInfo
    {
        public Panel Panel { get; set; }
        public UIElement PanelItem { get; set; }
    }
}
