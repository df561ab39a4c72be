/*
 * Extension helpers that work upward through the visual tree with VisualTreeHelper.GetParent:
 * testing ancestry, testing that an element and everything up to an ancestor is shown, with a
 * closed Rune counting as hidden, mapping a point between elements with the input point as
 * fallback, and finding a named element by climbing parents.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using Microsoft.Xbox.Controls;

namespace BrataLio.Merge.Client.Internal
{
    internal static class FrameworkElementExtensions
    {
        /// <summary>
        /// Calls the element's own FindName and returns the result as a Control, or null when
        /// nothing has that name or the object found is not a Control.
        /// </summary>
        public static Control FindName(this FrameworkElement elementToFindFrom, string controlName)
        {
            return elementToFindFrom.FindName(controlName) as Control;
        }
    }

    internal static class UIElementExtensions
    {
        /// <summary>
        /// Walks visual parents from the element's parent to the root, so an element is never its
        /// own descendant; a null ancestor gives false without walking. Example: Button in Grid in
        /// Page, ancestor Page: Grid fails, Page matches, true.
        /// </summary>
        public static bool IsDescendantOf(this UIElement element, DependencyObject ancestor)
        {
            bool rval = false;

            if (null != ancestor)
            {
                DependencyObject parent = VisualTreeHelper.GetParent(element);

                while (false == rval && null != parent)
                {
                    if (parent == ancestor)
                    {
                        rval = true;
                    }
                    else
                    {
                        parent = VisualTreeHelper.GetParent(parent);
                    }
                }
            }

            return rval;
        }

        /// <summary>
        /// True only when the walk reaches ancestor with every element on the way, ancestor
        /// included, Visible and no closed Rune among them. A parent that is not a UIElement ends
        /// the walk with parent null, giving false. Example: element Visible, its parent Collapsed:
        /// the loop stops there, false.
        /// </summary>
        public static bool IsVisibleDescendantOf(this UIElement element, DependencyObject ancestor)
        {
            // Bad param check
            if(ancestor == null)
                return false;

            // See if this itself is visible
            bool isVisible = (element.Visibility == Visibility.Visible);

            // Check to see if it is a rune (ignore rune's ancestors visibility)
            Rune rune = element as Rune;
            if(rune != null && rune.IsOpen == false)
                isVisible = false;

            // Set parent to immediate parent
            UIElement parent = VisualTreeHelper.GetParent(element) as UIElement;

            // Walk up the parent stack to see if any element is hidden that is  between element and ancestor
            while(isVisible && parent != null)
            {
                if (parent.Visibility != Visibility.Visible)
                    isVisible = false;

                // If this is a rune that is closed then it is like we aren't visible
                Rune parentRune = parent as Rune;
                if(parentRune != null && parentRune.IsOpen == false)
                    isVisible = false;

                // Set up the next loop with the next parent
                if(parent == ancestor)
                    break;
                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }

            return (isVisible && parent == ancestor);
        }

        /// <summary>
        /// Maps point from fromVisual's coordinates into toVisual's. A null element, or any
        /// exception while building or applying the transform, returns the point unchanged, so a
        /// failed mapping looks like an identity one.
        /// </summary>
        public static Point TranslatePoint(this UIElement fromVisual, Point point, UIElement toVisual)
        {
            if (fromVisual == null || toVisual == null)
                return point;

            try
            {
                GeneralTransform xform = fromVisual.TransformToVisual(toVisual);
                return xform.Transform(point);
            }
            catch
            {
                return point;
            }
        }

        /// <summary>
        /// Checks the element's own name scope if it is a Control, then each parent's scope,
        /// recursing up until a match or the visual root, where it returns null. FindName runs
        /// twice on a match: once to test, once to return.
        /// </summary>
        public static FrameworkElement FindNameFromParent(this UIElement elementToFindNameInItsParent, string nameOfControl)
        {
            var fwElement = elementToFindNameInItsParent as Control;

            if (fwElement != null && fwElement.FindName(nameOfControl) != null)
            {
                return fwElement.FindName(nameOfControl) as FrameworkElement;
            }

            if (VisualTreeHelper.GetParent(elementToFindNameInItsParent) == null)
            {
                return null;
            }

            var parent = VisualTreeHelper.GetParent(elementToFindNameInItsParent) as FrameworkElement;
            if (parent.FindName(nameOfControl) != null)
            {
                return parent.FindName(nameOfControl) as FrameworkElement;
            }

            return FindNameFromParent(parent, nameOfControl);
        }
    }
}
