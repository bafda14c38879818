using System.Diagnostics;
using System.IO;
using Microsoft.VisualBasic.FileIO;

namespace DaldaTia.Infrastructure.WPF.Services;

public sealed class DaldaTiaFileOperationService : IDaldaTiaFileOperationService
{
    public void DeleteToRecycleBin(string path)
    {
        // The shell shows its own dialog for an error; cancelling it throws, so the item counts as
        // not deleted.
        if (Directory.Exists(path))
            FileSystem.DeleteDirectory(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin, UICancelOption.ThrowException);
        else
            FileSystem.DeleteFile(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin, UICancelOption.ThrowException);
    }

    public void OpenLocation(string path)
    {
        Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{path}\"") { UseShellExecute = true });
    }
}
