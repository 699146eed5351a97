/*
 * Root tree node that mirrors the project's fix-point CSV files as child nodes. On project load it
 * builds a file collection that watches FixPointDirectory for "*.csv" files and creates one
 * FixPointsNodeViewModel per file through the factory method. Every change the collection reports
 * is copied into this node's children by Add and Remove. OnProjectClosing unsubscribes, disposes
 * the collection and clears the children, while Dispose only disposes the collection.
 */
using System.Collections.Specialized;
using System.Windows.Input;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.FixPoints;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.FixPoints;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.ViewModels.ObservableFiles;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes;

public class RootFixPointsNodeViewModel : TreeViewNodeViewModel, IDisposable
{
    private ObservableFileCollection<FixPointsNodeViewModel>? _fixPointFiles;
    private ICommand? _importFromCsvCommand;

    public RootFixPointsNodeViewModel() : base( "RootFixPointNode" )
    {
        // The root only groups files, so it can't be selected and starts expanded so its file
        // nodes show at once.
        CanBeSelected = false;
        IsExpanded = true;
    }

    public ObservableFileCollection<FixPointsNodeViewModel>? FixPointFiles
    {
        get { return _fixPointFiles; }
        set
        {
            _fixPointFiles = value;
            OnPropertyChanged( "FixPointFiles" );
        }
    }

    public void OnProjectClosing()
    {
        if (FixPointFiles != null)
        {
            // Unsubscribing before Dispose keeps any events raised during disposal out of the
            // children, which Clear then empties in one step.
            FixPointFiles.CollectionChanged -= FixPointFilesOnCollectionChanged;
            FixPointFiles.Dispose();

            Clear();
        }
    }

    public void OnProjectLoaded( ProjectChangedEventArgs e )
    {
        var project = e.Project;
        if (project != null)
        {
            _fixPointFiles = new ObservableFileCollection<FixPointsNodeViewModel>( project.FixPointDirectory, "*.csv", FixPointViewModelFactory );
            // Subscribing before the initial sync lets any changes that the sync reports reach the
            // handler and become child nodes.
            _fixPointFiles.CollectionChanged += FixPointFilesOnCollectionChanged;
            _fixPointFiles.SyncWithExistingFilesAndStartWatching();
        }
    }

    private FixPointsNodeViewModel FixPointViewModelFactory( string fileName, string fullPath )
    {
        return new FixPointsNodeViewModel( fileName, fullPath );
    }

    private void FixPointFilesOnCollectionChanged( object? sender, NotifyCollectionChangedEventArgs e )
    {
        // Removals run before additions, so a replace event leaves only the new nodes in the tree.
        if (e.OldItems != null)
        {
            foreach (FixPointsNodeViewModel node in e.OldItems)
            {
                Remove( node );
            }
        }

        if (e.NewItems != null)
        {
            foreach (FixPointsNodeViewModel node in e.NewItems)
            {
                Add( node );
            }
        }
    }

    #region Commands

    /// <summary>
    /// Created on first access and reused afterwards.
    /// </summary>
    public ICommand ImportFromCsvCommand => _importFromCsvCommand ??= new ImportFromCsvCommand();

    #endregion

    public void Dispose()
    {
        _fixPointFiles?.Dispose();
    }
}
