using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xaml;

namespace DaldaTia.Infrastructure.WPF;

/// <summary>
/// A tooltip written as <c>ToolTip="{local:SomeToolTipLines}"</c>: the window's smart-help header
/// in bold above the lines the derived class gives.
/// </summary>
public abstract class DaldaTiaToolTipLinesMarkupExtensionBase : MarkupExtension
{
    #region Abstract Members

    protected abstract ObservableCollection<string> Lines { get; }

    #endregion Abstract Members

    #region Overrides

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        // The window being loaded is the XAML root, and it holds the header text.
        string? header = (serviceProvider.GetService(typeof(IRootObjectProvider)) as IRootObjectProvider)?.RootObject is DaldaTiaBaseWindow window
            ? window.DaldaTiaToolTipSmartHelpHeader
            : null;

        StackPanel panel = new StackPanel();
        if (!string.IsNullOrEmpty(header))
            panel.Children.Add(new TextBlock { Text = header, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 6) });

        panel.Children.Add(new TextBlock { Text = string.Join(Environment.NewLine, Lines) });

        return new ToolTip { Content = panel };
    }

    #endregion Overrides
}
