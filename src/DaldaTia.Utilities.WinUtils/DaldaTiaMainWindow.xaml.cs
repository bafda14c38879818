/*
 * Code-behind for the main window. It builds the main view model with a dialog service, gives it
 * the window's Close as its close request, and routes window events into it. On load, settings are
 * read and the folder tree is filled before the first tree item is expanded, selected and focused.
 * Each of the three action buttons saves settings, validates the search options, then opens a
 * modeless child window with new clipboard and file services and the chosen folders. Closing first
 * asks the view model to confirm, then saves settings and closes every other visible window.
 */
using System;
using System.ComponentModel;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DaldaTia.Infrastructure.WPF;
using DaldaTia.Infrastructure.WPF.Services;

namespace DaldaTia.Utilities.WinUtils;

[SupportedOSPlatform("windows")]
public partial class DaldaTiaMainWindow : DaldaTiaBaseWindow
{
    #region Constructor(s)

    public DaldaTiaMainWindow()
    {
        // Title, which is passed to the view model below, holds its XAML value only after
        // InitializeComponent has run.
        InitializeComponent();
        DaldaTiaDialogService dialogService = new DaldaTiaDialogService(this);

        ViewModel = new ViewModels.MainWindowViewModel(Title, DaldaTiaToolTipSmartHelpHeader, dialogService);
        // The view model closes the window through this delegate, and Window.Close still raises
        // Closing, so its confirmation and settings save apply.
        ViewModel.RequestClose = Close;
        DataContext = ViewModel;
    }

    private ViewModels.MainWindowViewModel ViewModel { get; }

    #endregion Constructor(s)

    #region Event Handling

    private void DaldaTiaBaseWindow_Loaded(object sender, RoutedEventArgs e)
    {
        ViewModel.LoadSettings();

        ViewModel.LoadTreeView();

        // The new tree items get their containers only at layout, so layout runs before the first
        // container is read.
        TreeViewExplorer.UpdateLayout();

        // Programmatically expand and select 1st item in TreeView.ItemContainerGenerator
        if (TreeViewExplorer.ItemContainerGenerator.ContainerFromIndex(0) is TreeViewItem item)
        {
            item.IsExpanded = true;
            item.IsSelected = true;
        }

        TreeViewExplorer.Focus();
    }

    private void DaldaTiaBaseWindow_Closing(object sender, CancelEventArgs e)
    {
        // When the view model declines, the close is cancelled before anything is saved and child
        // windows stay open.
        if (!ViewModel.ConfirmClose())
        {
            e.Cancel = true;
            return;
        }

        ViewModel.SaveSettings();

        // Close all child windows.
        foreach (Window window in Application.Current.Windows)
        {
            // The main window is skipped because it is the one already closing. An exception from
            // one child is swallowed so the remaining windows are still closed.
            if (window != this && window.IsVisible)
            {
                try
                {
                    window.Close();
                }
                catch { }
            }
        }
    }

    private void ButtonFindFiles_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.SaveSettings();

        // Settings are saved even if validation then fails. The flag is false for the find and
        // duplicate windows and true only for the touch window.
        if (!ViewModel.ValidateSearchOptions(false))
            return;

        // Create dependencies
        var clipboardService = new DaldaTiaClipboardService();
        var fileService = new DaldaTiaFileOperationService();

        // Pass them to the child window
        FindFilesFoldersWindow window = new FindFilesFoldersWindow(
            ViewModel.WindowTitle,
            ViewModel.GetSearchFolders(),
            clipboardService,
            fileService);
        // Show is modeless, so several result windows can be open at once; the Closing handler
        // closes them together with the main window.
        window.Show();
    }

    private void ButtonFindDuplicateFiles_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.SaveSettings();

        if (!ViewModel.ValidateSearchOptions(false))
            return;

        // Create dependencies
        var clipboardService = new DaldaTiaClipboardService();
        var fileService = new DaldaTiaFileOperationService();

        // Pass them to the child window
        FindDuplicateFilesWindow window = new FindDuplicateFilesWindow(
            ViewModel.WindowTitle,
            ViewModel.GetSearchFolders(),
            clipboardService,
            fileService);
        window.Show();
    }

    private void ButtonWindowsTouch_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.SaveSettings();

        if (!ViewModel.ValidateSearchOptions(true))
            return;

        // Create dependencies
        var clipboardService = new DaldaTiaClipboardService();
        var fileService = new DaldaTiaFileOperationService();

        // Pass them to the child window
        WindowsTouchWindow window = new WindowsTouchWindow(
            ViewModel.WindowTitle, 
            ViewModel.GetSearchFolders(),
            clipboardService,
            fileService);
        window.Show();
    }

    private void TreeViewItem_Expanded(object sender, RoutedEventArgs e)
    {
        if (e.OriginalSource is TreeViewItem item)
        {
            // A single null child marks a folder whose subfolders have not been read yet. On first
            // expand, that placeholder is cleared and LoadSubFolders fills the real list under a
            // wait cursor.
            if (item.Header is FolderItem folderItem && folderItem.SubFolders.Count == 1 && folderItem.SubFolders[0] == null)
            {
                using (new DaldaTiaCursorManager(Cursors.Wait))
                {
                    folderItem.SubFolders.Clear();
                    folderItem.LoadSubFolders();
                }
            }
        }
    }

    private void TreeViewExplorer_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Space)
        {
            // Space toggles the focused folder's IsSelected. The key is marked handled whenever a
            // tree item has focus, even if its data is not a FolderItem.
            if (FocusManager.GetFocusedElement(this) is TreeViewItem item)
            {
                if (item.DataContext is FolderItem folderItem)
                {
                    folderItem.IsSelected = !folderItem.IsSelected;
                }

                e.Handled = true;
            }
        }
    }

    private void TextBoxIgnoreFilesSmallerThan_TextChanged(object sender, TextChangedEventArgs e)
    {
        ClampTextBoxValue((TextBox)sender);
    }

    private void TextBoxIgnoreFilesLargerThan_TextChanged(object sender, TextChangedEventArgs e)
    {
        ClampTextBoxValue((TextBox)sender);
    }

    /// <summary>
    /// Clamps a whole number to 1..1023 and writes it back, so 5000 becomes 1023 and 0 becomes 1.
    /// Empty or non-numeric text is left as typed. Writing Text raises TextChanged again, and that
    /// pass finds the value already in range.
    /// </summary>
    private static void ClampTextBoxValue(TextBox textBox)
    {
        if (int.TryParse(textBox.Text, out var value))
        {
            value = Math.Clamp(value, 1, 1023);
            textBox.Text = value.ToString();
        }
    }

    #endregion Event Handling
}
