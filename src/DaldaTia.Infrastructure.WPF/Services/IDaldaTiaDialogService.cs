namespace DaldaTia.Infrastructure.WPF.Services;

/// <summary>
/// Dialogs owned by a window, with the caller's button texts.
/// </summary>
public interface IDaldaTiaDialogService
{
    /// <summary>
    /// Shows a message; the factors scale the dialog's base size for longer texts.
    /// </summary>
    void ShowInfo(string message, string title, double widthFactor, double heightFactor, string buttonText = "OK");

    /// <summary>True when the confirm button was pressed.</summary>
    bool Confirm(string message, string title, string confirmText, string cancelText);
}
