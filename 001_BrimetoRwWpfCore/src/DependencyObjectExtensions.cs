/*
 * Walks WPF element trees. Two lazy depth-first enumerators list every visual or logical
 * descendant, and two upward searches return the nearest ancestor of a given type: one follows
 * visual parents, the other follows FrameworkElement.Parent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using T = System.Windows.Controls.TabItem;

namespace Brimeto.Rw.Wpf.Core;

public static class DependencyObjectExtensions
{
    public static IEnumerable<DependencyObject> EnumerateAllVisualChildren(this DependencyObject parent)
    {
        if (parent is null) 
            yield break;
        
        // Yields each child before its own descendants, so a parent always comes before its
        // subtree. The child count is read again on every pass.
        for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is null) 
                continue;
            
            yield return child;
            
            foreach(var grandChild in EnumerateAllVisualChildren(child))
                yield return grandChild;
        }
    }
    
    public static IEnumerable<DependencyObject> EnumerateAllLogicalChildren(this DependencyObject parent)
    {
        if (parent is null) 
            yield break;
        
        foreach(var child in LogicalTreeHelper.GetChildren(parent).OfType<DependencyObject>())
        {
            yield return child;
            
            foreach(var grandChild in EnumerateAllLogicalChildren(child))
                yield return grandChild;
        }
    }
    
    /// <summary>
    /// The element itself counts as a match. Inside this method the generic T hides the file's
    /// TabItem alias.
    /// </summary>
    public static T? FindAncestorByType<T>(this DependencyObject? depObj) where T : DependencyObject
    {
        while (depObj != null)
        {
            if(depObj is T ancestor)
                return ancestor;

            depObj = VisualTreeHelper.GetParent(depObj);
        }

        return null;
    }
    
    public static TabItem? FindAncestorTabItem(this FrameworkElement element)
    {
        while (element != null)
        {
            if(element is T tabItem)
                return tabItem;

            // Follows the logical Parent, so the search stops at the first parent that is not a
            // FrameworkElement.
            element = element.Parent as FrameworkElement;
        }

        return null;
    }
}
