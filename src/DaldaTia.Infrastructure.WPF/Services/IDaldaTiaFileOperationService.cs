namespace DaldaTia.Infrastructure.WPF.Services;

public interface IDaldaTiaFileOperationService
{
    /// <summary>Moves a file or a folder to the Recycle Bin; throws when it cannot.</summary>
    void DeleteToRecycleBin(string path);

    /// <summary>Opens the folder that holds the item, with the item selected.</summary>
    void OpenLocation(string path);
}
