// Stand-in for the control library's Infragistics.Windows.Utilities helper: walks up the element tree.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Infragistics.Windows
{
    public static class Utilities
    {
        /// <summary>
        /// Returns the nearest ancestor of descendant (not descendant itself) of the given type,
        /// following the visual tree and, for content elements, the logical tree. With
        /// allowSubclasses false only the exact type matches.
        /// </summary>
        public static DependencyObject GetAncestorFromType(DependencyObject descendant, Type type, bool allowSubclasses)
        {
            if (descendant == null || type == null)
            {
                return null;
            }
            DependencyObject current = GetParent(descendant);
            while (current != null)
            {
                Type currentType = current.GetType();
                if (currentType == type || (allowSubclasses && type.IsAssignableFrom(currentType)))
                {
                    return current;
                }
                current = GetParent(current);
            }
            return null;
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual || element is Visual3D)
            {
                DependencyObject parent = VisualTreeHelper.GetParent(element);
                if (parent != null)
                {
                    return parent;
                }
            }
            else if (element is ContentElement)
            {
                DependencyObject parent = ContentOperations.GetParent((ContentElement)element);
                if (parent != null)
                {
                    return parent;
                }
            }
            return LogicalTreeHelper.GetParent(element);
        }
    }
}
