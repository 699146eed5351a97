/*
 * Root tree node listing the project's image collections. When a project loads, each subdirectory
 * of ImagesDirectory is passed by name to ImageCollectionNodeViewModel.TryLoad. Each collection
 * that loads becomes a child node. Closing the project clears the children. The import commands
 * receive this node when they are created.
 */
using System.IO;
using System.Windows.Input;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Images;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Images;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes;

public class RootImagesNodeViewModel : TreeViewNodeViewModel<ImageCollectionNodeViewModel>
{
    private ICommand? _importGedoImagesCommand;
    private ICommand? _importTerraImagesCommand;

    public RootImagesNodeViewModel() : base( "RootImagesNodeViewModel" )
    {
        CanBeSelected = false;
        IsExpanded = true;
    }

    public void OnProjectClosing()
    {
        Nodes.Clear();
    }

    public void OnProjectLoaded( ProjectChangedEventArgs e )
    {
        // Null event args or a null project leave the existing children untouched.
        if (e?.Project is null)
        {
            return;
        }

        var imageDirInfo = new DirectoryInfo( e.Project.ImagesDirectory );
        // If the images directory is missing, the project simply has no collections and no
        // exception is thrown.
        if (!imageDirInfo.Exists)
        {
            return;
        }

        foreach (DirectoryInfo subDir in imageDirInfo.EnumerateDirectories())
        {
            // Only the folder name is passed to the loader, not its full path.
            LoadImageCollection( subDir.Name );
        }
    }

    /// <summary>
    /// Try to load a specific image-collection from the image-dir
    /// </summary>
    /// <returns>TRue on success, false if something went wrong</returns>
    public bool LoadImageCollection( string name )
    {
        // A failed load adds nothing and returns false, so one bad folder doesn't stop the others
        // from loading.
        if (ImageCollectionNodeViewModel.TryLoad( name, out ImageCollectionNodeViewModel imgCollectionNodeVM ))
        {
            Nodes.Add( imgCollectionNodeVM );
            return true;
        }

        return false;
    }

    #region Commands

    /// <summary>
    /// Each command is created on first access with this node as its argument and is reused
    /// afterwards.
    /// </summary>
    public ICommand ImportGedoImagesCommand => _importGedoImagesCommand ?? (_importGedoImagesCommand = new ImportGedoImsImagesCommand( this ));
    public ICommand ImportTerraImagesCommand => _importTerraImagesCommand ?? (_importTerraImagesCommand = new ImportTerraImagesCommand( this ));

    #endregion
}
