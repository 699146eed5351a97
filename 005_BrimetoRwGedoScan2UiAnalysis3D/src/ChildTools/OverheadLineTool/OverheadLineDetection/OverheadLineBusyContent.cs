/*
 * Progress content shown while an overhead line is being tracked. It holds the current direction
 * and length for display, plus a stop command that cancels the token source the caller supplies.
 */
using System.Threading;
using Brimeto.Rw.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineDetection;

public class OverheadLineBusyContent : ViewModelBase
{
    public CancellationTokenSource Cancel { get; set; }

    private Direction _trackingDirection;
    private double _lineLength;
    private CommandBase _stopProcessingCommand;

    public Direction TrackingDirection
    {
        get => _trackingDirection;
        set
        {
            if (_trackingDirection != value)
            {
                _trackingDirection = value;
                OnPropertyChanged();
            }
        }
    }

    public double LineLength
    {
        get => _lineLength;
        set
        {
            // Changes smaller than 1e-6 are ignored, so tiny length updates raise no notification.
            if (double.Abs(_lineLength - value) > 1e-6)
            {
                _lineLength = value;
                OnPropertyChanged();
            }
        }
    }

    public CommandBase StopProcessingCommand
    {
        get
        {
            return _stopProcessingCommand
                   ?? (_stopProcessingCommand = new DelegateCommand(StopProcessingExecute));
        }
    }

    private void StopProcessingExecute(object parameter)
    {
       // Does nothing when no token source was supplied.
       Cancel?.Cancel();
    }
}
