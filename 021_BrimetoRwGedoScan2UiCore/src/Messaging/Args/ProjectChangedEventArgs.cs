/*
 * Carries the project for the loaded and closing events. The constructor stores the project
 * without checking it. MessageBus.RaiseProjectClosingAsync rejects a null project before building
 * these args, while RaiseProjectLoadedAsync checks only the args object.
 */
using Brimeto.Rw.GedoScan2.IO.Project;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;

/// <summary>
/// Contains parameters for <see cref="MessageBus.ProjectLoaded"/> and <see cref="MessageBus.ProjectClosing"/>.
/// </summary>
public sealed class ProjectChangedEventArgs : EventArgs
{
    /// <summary>
    /// Create a new instance of the event parameters for the events <see cref="MessageBus.ProjectLoaded"/> or
    /// <see cref="MessageBus.ProjectClosing"/>.
    /// </summary>
    public ProjectChangedEventArgs(GedoScan2Project project)
    {
        Project = project;
    }
    
    /// <summary>
    /// A reference to the project that is loaded, or about to be closed. 
    /// </summary>
    public GedoScan2Project Project { get; }
}
