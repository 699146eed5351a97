using System.Windows;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Avalon
{
    /// <summary>
    /// Interface for avalon docks
    /// </summary>
    public interface IAvalonDocument
    {
        #region Properties

        /// <summary>
        /// Gets the unique identifier for avalon window.
        /// </summary>
        string ContentId { get; }

        /// <summary>
        /// Gets or sets the title of window.
        /// </summary>
        string Title { get; set; }

        /// <summary>
        /// Gets or sets whether the window can close.
        /// </summary>
        bool CanClose { get; set; }

        /// <summary>
        /// Gets or sets whether the window can float.
        /// </summary>
        bool CanFloat { get; set; }

        /// <summary>
        /// Gets or sets whether the window is selected.
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// Gets or sets whether the window is active.
        /// </summary>
        bool IsActive { get; set; }

        /// <summary>
        /// Gets or sets whether the window is visible.
        /// </summary>
        bool IsVisible { get; set; }

        #endregion

        #region CloseCommand

        /// <summary>
        /// Gets the close command.
        /// </summary>
        DelegateCommand CloseCommand { get; }

        #endregion
    }
}
