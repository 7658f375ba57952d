/*
 * Helpers for WPF layout and hit testing. One shifts an item left when it would pass a list's
 * right edge. The other hit-tests a point and walks up the visual parents to the first element of
 * a given type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace FlowHubGUI.Utilities {
    public static class VisualTreeUtilities {
        /// <summary>
        /// For example, with listWidth 300, itemWidth 80 and currentPosX 250, only 50 remains, so
        /// 170 is returned.
        /// </summary>
        public static double AdjustXPositionIfInMargin(double listWidth, double itemWidth, double currentPosX) {
            double remainingSpace = listWidth - currentPosX;

            if (remainingSpace < itemWidth) {
                return currentPosX - itemWidth;
            }
            return currentPosX;
        }

        /// <summary>
        /// Gets the element of generic type at the specified point in a given source. Returns null if not found.
        /// </summary>
        public static T? GetObjectDataFromPoint<T>(UIElement source, Point point) where T : UIElement {
            if (source == null) {
                return null;
            }
            if (source.InputHitTest(point) is not UIElement element) {
                return null;
            }
            if (element is T) {
                return (T)element;
            }
            // Have to stop searching when we reach the source so we don't loop forever
            while (element != source && element != null) {
                // The walk ends at source or when a parent is not a UIElement, since as yields
                // null. source itself can still match on the last step.
                element = VisualTreeHelper.GetParent(element) as UIElement;

                if (element is T) {
                    return (T)element;
                }
            }

            return null;
        }
    }
}
