/*
 * On first activation the tool starts the eCognition engine, loads the built-in rail model plus
 * the models found on disk, and selects the rail model. Each model's class rows validate their
 * names through GetActiveCloudNames, which merges the active analysis's cloud names with the names
 * of the checked rows. Node changes in the analysis and explicit calls re-run that check across
 * the selected model. Sleeper detection results are owned here, cleared on deactivation, and drawn
 * only while the tool is visible and selected. Commands are created lazily and bound to this
 * instance.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using log4net;
using SharpGL;
using Brimeto.eCognition.Engine;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.eCognition;
using Brimeto.Rw.eCognition.Generic;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.Classification.Commands;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.Classification.Models;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.Classification;

public sealed class ClassificationTool : AvalonToolBase, IAnalysisAvalonTool, IOpenGlObject, IDisposable
{
    private static readonly log4net.ILog Logger = LogManager.GetLogger(nameof(ClassificationTool));

    private bool _isBusy;
    private IAnalysis3D? _activeAnalysis;
    private IClassificationModel? _selectedModel;

    private CommandBase? _classificationCommand;
    private CommandBase? _storeSleepersCommand;
    private CommandBase? _addExternalClassificationModelCommand;
    private CommandBase? _exportSleeperDetectionDataCommand;

    public ClassificationTool(PointCloud3DViewModel pointCloud3DViewModel) : base(nameof(ClassificationTool))
    {
        PointCloud3DViewModel = pointCloud3DViewModel ?? throw new ArgumentNullException(nameof(pointCloud3DViewModel));
        IsECognitionInstalled = ECognition.IsInstalled();
        AvailableModels = new ObservableCollection<IClassificationModel>();
        SleeperDetectionResults = new(this);
    }

    public bool IsECognitionInstalled { get; }
    public IAnalysis3D? ActiveAnalysis
    {
        get => _activeAnalysis;
        set
        {
            // Detaching from the previous analysis before attaching means only the current
            // analysis triggers revalidation. Reassigning the same analysis does not add the
            // handler twice.
            if (_activeAnalysis is not null)
            {
                _activeAnalysis.NodesCollectionChanged -= OnAnalysisNodesCollectionChanged;
            }

            _activeAnalysis = value;

            if (value is not null)
            {
                value.NodesCollectionChanged += OnAnalysisNodesCollectionChanged;
            }

            OnPropertyChanged(nameof(ActiveAnalysis));
        }
    }

    public async ValueTask OnToolActivatedAsync(IAnalysis3D? activeAnalysis, ITrackInfo? trackInfo, CameraChangedEventArgs cameraOrientation)
    {
        // Initialization runs once: a non-null engine means it already succeeded, and IsBusy stops
        // a second activation from starting while the first is still awaiting. If InitializeAsync
        // throws, the engine stays null and the next activation tries again.
        if (ECogInstance is not null || !IsECognitionInstalled || IsBusy)
        {
            return;
        }

        try
        {
            IsBusy = true;
            ECogInstance = await ECognition.InitializeAsync();

            // The rail model is added first, so index 0 is always the rail model and it becomes
            // the default selection.
            AvailableModels.Add(new RailClassificationModel(GetActiveCloudNames));

            SelectedModel = AvailableModels[0];

            foreach (var foundPresentOnDisk in GenericClassificationModelViewModel.EnumerateExistingModels(ECogInstance, GetActiveCloudNames))
            {
                AvailableModels.Add(foundPresentOnDisk);
            }
        }
        catch (Exception e)
        {
            Logger.Error("failed to initialize eCognition", e);
        }
        finally
        {
            IsBusy = false;
        }
    }

    public ValueTask OnToolDeactivatedAsync()
    {
        // Only the detection results are dropped; the engine and the loaded models stay for the
        // next activation.
        SleeperDetectionResults.Clear();
        return ValueTask.CompletedTask;
    }

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            _isBusy = value;
            OnPropertyChanged(nameof(IsBusy));
        }
    }

    internal ECognitionApiWrapper? ECogInstance { get; private set; }

    public PointCloud3DViewModel PointCloud3DViewModel { get; }

    public ObservableCollection<IClassificationModel> AvailableModels { get; }

    public IClassificationModel? SelectedModel
    {
        get => _selectedModel;
        set
        {
            _selectedModel = value;
            OnPropertyChanged(nameof(SelectedModel));
        }
    }

    public GenericClassificationModelViewModel AddGenericModel(GenericClassificationModel model)
    {
        ArgumentNullException.ThrowIfNull(model);
        // Invalid models are rejected before a view model is built, so this method only adds valid
        // generic models to AvailableModels.
        if (!model.IsValid)
        {
            throw new ArgumentException(model.ToString());
        }

        GenericClassificationModelViewModel vm = new(model, GetActiveCloudNames);

        AvailableModels.Add(vm);

        return vm;
    }

    public SleeperDetectionResultsViewModel SleeperDetectionResults { get; }

    public CommandBase ClassificationCommand => _classificationCommand ??= new ClassificationCommand(this);
    public CommandBase AddExternalClassificationModelCommand => _addExternalClassificationModelCommand ??= new AddExternalClassificationModelCommand(this);
    public CommandBase StoreSleepersCommand => _storeSleepersCommand ??= new StoreSleepersCommand(this);
    public ICommand ExportSleeperDetectionDataCommand => _exportSleeperDetectionDataCommand ??= new ExportSleeperDetectionDataCommand(this);

    public void Draw(OpenGL gl, Point3D cameraOffset)
    {
        if (!IsVisible || !IsSelected || gl is null)
        {
            return;
        }

        SleeperDetectionResults.Draw(gl, cameraOffset);
    }

    internal bool NamePropertyValidationRevealsErrors()
    {
        var revealsErrors = false;
        // Uses |= rather than || so every class is validated and shows its own error even after an
        // earlier one failed. With no selected model the loop is empty and the result is false.
        foreach (var clazz in SelectedModel?.Classes ?? [])
        {
            revealsErrors |= clazz.ValidateName();
        }
        return revealsErrors;
    }

    internal IEnumerable<string> GetActiveCloudNames(string exceptOnce)
    {
        var clouds = ActiveAnalysis?.Clouds;
        var classes = SelectedModel?.Classes;
        // Without an analysis or a model there is nothing to collide with, so every name passes
        // the uniqueness rule.
        if (clouds is null || classes is null)
        {
            return Array.Empty<string>();
        }

        var alreadyActive = clouds
            .Select(s => s.Name)
            .Concat(classes
                .Where(w => w.IsChecked)
                .Select(s => s.Name))
            .ToList();

        // Removes only the first match, which is the caller's own entry. Example: clouds A and B
        // plus checked rows named B and C give A, B, B, C. For B this leaves A, B, C, so B still
        // clashes with the cloud. For C it leaves A, B, B, so C is valid.
        alreadyActive.Remove(exceptOnce);

        return alreadyActive;
    }

    /// <summary>
    /// ensures the validation errors everywhere clear if a source cloud node is deleted
    /// (wasn't the active one so the view never exited edit mode - error templates never cleared)
    /// </summary>
    private void OnAnalysisNodesCollectionChanged(object? o, NotifyCollectionChangedEventArgs args)
    {
        // Additions are ignored, while removals, replacements, moves and resets revalidate all
        // rows; the returned flag is not needed here.
        switch (args.Action)
        {
            case NotifyCollectionChangedAction.Add:
                break;
            default:
                NamePropertyValidationRevealsErrors();
                break;
        }
    }


    private void Dispose(bool disposing)
    {
        // The engine is only set after a successful InitializeAsync, so it is null when the tool
        // was never activated.
        ECogInstance?.Dispose();

        if (disposing && _activeAnalysis is not null)
        {
            _activeAnalysis.NodesCollectionChanged -= OnAnalysisNodesCollectionChanged;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    ~ClassificationTool()
    {
        Dispose(disposing: false);
    }
}
