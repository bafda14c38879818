using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace DaldaTia.Infrastructure.WPF;

/// <summary>
/// The base of every window: the smart-help header its tooltips show, and the toolbar handler its
/// XAML names.
/// </summary>
public class DaldaTiaBaseWindow : Window
{
    #region Properties

    /// <summary>
    /// The heading shown above the lines of each option tooltip of this window.
    /// </summary>
    public string DaldaTiaToolTipSmartHelpHeader { get; set; } = "Smart Help";

    #endregion Properties

    #region Event Handling

    /// <summary>
    /// Hides the overflow grip and the grip margin of a toolbar, so toolbars docked side by side read
    /// as one bar.
    /// </summary>
    protected void Toolbar_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not ToolBar toolBar)
            return;

        if (toolBar.Template.FindName("OverflowGrid", toolBar) is FrameworkElement overflowGrid)
            overflowGrid.Visibility = Visibility.Collapsed;

        if (toolBar.Template.FindName("MainPanelBorder", toolBar) is FrameworkElement mainPanelBorder)
            mainPanelBorder.Margin = new Thickness();
    }

    #endregion Event Handling

    #region Visual Tree

    /// <summary>
    /// The nearest <typeparamref name="TAncestor"/> above the source, or null when a
    /// <typeparamref name="TStop"/> comes first, for example a group header above a row.
    /// </summary>
    protected static TAncestor? FindAncestorStoppingAt<TAncestor, TStop>(object? source)
        where TAncestor : DependencyObject
        where TStop : DependencyObject
    {
        DependencyObject? current = source as DependencyObject;

        while (current != null)
        {
            if (current is TAncestor ancestor)
                return ancestor;

            if (current is TStop)
                return null;

            // Text elements such as a Run are not visuals, so they are walked up through the
            // logical tree.
            current = current is Visual or Visual3D
                ? VisualTreeHelper.GetParent(current)
                : LogicalTreeHelper.GetParent(current);
        }

        return null;
    }

    #endregion Visual Tree
}
