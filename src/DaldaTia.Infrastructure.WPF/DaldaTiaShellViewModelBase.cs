using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DaldaTia.Infrastructure.WPF.Services;

namespace DaldaTia.Infrastructure.WPF;

/// <summary>
/// The base of a main window's view model: its title, its dialogs and its close command.
/// </summary>
public abstract partial class DaldaTiaShellViewModelBase : ObservableObject
{
    #region Constructor(s)

    protected DaldaTiaShellViewModelBase(string windowTitle, string toolTipSmartHelpHeader, IDaldaTiaDialogService dialogService)
    {
        WindowTitle = windowTitle;
        ToolTipSmartHelpHeader = toolTipSmartHelpHeader;
        DialogService = dialogService;
    }

    #endregion Constructor(s)

    #region Properties

    public string WindowTitle { get; }

    public string ToolTipSmartHelpHeader { get; }

    public IDaldaTiaDialogService DialogService { get; }

    /// <summary>
    /// Set by the window; the close command calls it, and the window's Closing handler still
    /// decides whether the close goes ahead.
    /// </summary>
    public Action? RequestClose { get; set; }

    #endregion Properties

    #region Methods

    public bool ConfirmClose()
    {
        return DialogService.Confirm("Are you sure you want to close " + WindowTitle + "?", WindowTitle, "Close", "Don't Close");
    }

    #endregion Methods

    #region Commands

    [RelayCommand]
    private void Close()
    {
        RequestClose?.Invoke();
    }

    #endregion Commands
}
