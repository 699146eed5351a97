/*
 * Drives a three-tab selection: tab 0 offers recently used systems, tab 1 searches the database by
 * text or EPSG code, and tab 2 takes the default system of a chosen system and zone. Every path
 * ends by assigning SelectedCoordinateSystem, which OK requires and then records as most recent.
 * ActiveTabIndex resets or derives the selection for each tab.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Brimeto.Rw.TGL.CoordinateSystems;
using Brimeto.Rw.TGL.Database;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace Brimeto.Rw.TGL.Wpf.SelectionDialog;

public sealed class GeodeticCoordinateSystemSelectionViewModel : ViewModelBase
{
    private readonly ILogger _logger;
    readonly CoordinateSystemDatabase _csd;
    private GeodeticCoordinateSystemViewModel? _selectedCoordinateSystem;
    private int _activeTabIndex;
    private string? _searchText;
    private string? _searchEpsgCode;
    private ICommand? _okCommand;
    private GeodeticSystem? _selectedSystem;
    private GeodeticSystemZone? _selectedSystemZone;

    public GeodeticCoordinateSystemSelectionViewModel(ILogger<GeodeticCoordinateSystemSelectionViewModel> logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _csd = CoordinateSystemDatabase.GetSingleton();

        RecentlyUsed = RecentlyUsedCoordinateSystems.Instance.GetArray();
        SelectedCoordinateSystem = RecentlyUsed.FirstOrDefault();
        // Set on the field, so no tab handler runs at construction; an empty history opens the
        // search tab with nothing selected.
        _activeTabIndex = HasRecentlyUsedSystems ? 0 : 1;
    }

    public GeodeticCoordinateSystemViewModel? SelectedCoordinateSystem
    {
        get => _selectedCoordinateSystem;
        set
        {
            // Reference comparison: the search and zone paths always build new wrappers, so each
            // such assignment raises a change.
            if (ReferenceEquals(_selectedCoordinateSystem, value))
                return;

            _selectedCoordinateSystem = value;
            OnPropertyChanged();
        }
    }

    public int ActiveTabIndex
    {
        get => _activeTabIndex;
        set
        {
            // There is no equality check, so reassigning the current index reruns its handler;
            // indexes outside 0 to 2 only notify.
            _activeTabIndex = value;
            OnPropertyChanged();

            switch (value)
            {
                case 0:
                    OnTab1Activated();
                    break;
                case 1:
                    OnTab2Activated();
                    break;
                case 2:
                    OnTab3Activated();
                    break;
            }
        }
    }

    private void OnTab1Activated()
    {
        SelectedCoordinateSystem = RecentlyUsed.FirstOrDefault();
    }

    public GeodeticCoordinateSystemViewModel[] RecentlyUsed { get; }

    public bool HasRecentlyUsedSystems => RecentlyUsed.Length > 0;

    #region Tab 2: Search

    void OnTab2Activated()
    {
        // Clearing SearchText also clears the EPSG box and results; the empty EPSG text then fails
        // to parse, so the selection stays null.
        SelectedCoordinateSystem = null;
        SearchText = string.Empty;
        SearchEpsgCode = string.Empty;
    }

    public string? SearchText
    {
        get => _searchText;
        set
        {
            try
            {
                _searchText = value;
                OnPropertyChanged();

                // Written to the field so the EPSG setter does not run and clear this text in
                // turn.
                _searchEpsgCode = string.Empty;
                OnPropertyChanged(nameof(SearchEpsgCode));

                SearchResults.Clear();

                // Fewer than two characters only clears the results: "B" finds nothing, while "Ba"
                // queries the database and keeps the first 50 matches.
                if (value?.Length >= 2)
                {
                    foreach (var item in _csd.SearchByText(value!).Take(50))
                        SearchResults.Add(new GeodeticCoordinateSystemViewModel(item));
                }
                SelectedCoordinateSystem = SearchResults.FirstOrDefault();
            }
            catch (Exception ex)
            {
                // A failed search is only logged; rows already added stay, and the selection is
                // unchanged.
                _logger.LogError(ex, "failed to search for '{search}'", value);
            }
        }
    }

    public ObservableCollection<GeodeticCoordinateSystemViewModel> SearchResults { get; } = new();

    public string? SearchEpsgCode
    {
        get => _searchEpsgCode;
        set
        {
            try
            {
                _searchEpsgCode = value;
                OnPropertyChanged();

                _searchText = string.Empty;
                OnPropertyChanged(nameof(SearchText));

                SearchResults.Clear();
                // Text that parses as an unsigned integer, for example "4326", is looked up;
                // "EPSG:4326" or "-1" fails to parse and leaves the list empty.
                if (uint.TryParse(value, out uint epsg))
                {
                    var csib = _csd.SearchByEpsg((EPSG)epsg);
                    if (csib != null)
                        SearchResults.Add(new GeodeticCoordinateSystemViewModel(csib));
                }
                SelectedCoordinateSystem = SearchResults.FirstOrDefault();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "failed to search for '{search}'", value);
            }
        }
    }

    #endregion
    #region Tab 3: from zone

    private void OnTab3Activated()
    {
        try
        {
            // Systems are read from the database on the first visit only and then reused.
            Systems ??= _csd.GetZoneSystems().ToArray();
            OnPropertyChanged(nameof(Systems));

            if (SelectedCoordinateSystem is not null)
            {
                // Name and zone are captured first because assigning SelectedSystem selects its
                // first zone, which already replaces SelectedCoordinateSystem with that zone's
                // default.
                var system = SelectedCoordinateSystem.SystemName;
                var zone = SelectedCoordinateSystem.ZoneName;
                SelectedSystem = Systems.FirstOrDefault(f => f.Name == system);
                // An unmatched zone name leaves the first zone's default selected; an unmatched
                // system name clears the zones and keeps the original selection.
                SelectedSystemZone = ZonesForSelectedSystem.FirstOrDefault(f => f.ZoneName == zone);
            }
            else if (SelectedSystem is null)
                SelectedSystem = Systems.FirstOrDefault();

            // A chosen zone therefore always ends with its default system selected, in a new
            // wrapper.
            var csib = SelectedSystemZone?.GetDefaultCoordinateSystem();
            if (csib is not null)
                SelectedCoordinateSystem = new GeodeticCoordinateSystemViewModel(csib);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "failed to load systems and zones");
        }
    }

    public GeodeticSystem[]? Systems { get; private set; }
    public GeodeticSystem? SelectedSystem
    {
        get => _selectedSystem;
        set
        {
            _selectedSystem = value;
            OnPropertyChanged();

            // Zones are rebuilt on every assignment; choosing the first zone cascades through
            // SelectedSystemZone into SelectedCoordinateSystem.
            ZonesForSelectedSystem.Clear();
            if (value is not null)
            {
                foreach (var zone in value.GetZones())
                    ZonesForSelectedSystem.Add(zone);

                SelectedSystemZone = ZonesForSelectedSystem.FirstOrDefault();
            }
        }
    }
    public ObservableCollection<GeodeticSystemZone> ZonesForSelectedSystem { get; } = new();
    public GeodeticSystemZone? SelectedSystemZone
    {
        get => _selectedSystemZone;
        set
        {
            try
            {
                _selectedSystemZone = value;
                OnPropertyChanged();

                // load the default crs from this zone
                if (value is not null)
                {
                    // A null zone leaves the selection untouched; any other zone always replaces
                    // it.
                    var csib = value.GetDefaultCoordinateSystem();
                    SelectedCoordinateSystem = new GeodeticCoordinateSystemViewModel(csib);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "failed to load default CRS for zone {zone}", value);
            }
        }
    }
    #endregion
    #region OK-command

    /// <summary>
    /// Created once on first access and tied by ListenOn to SelectedCoordinateSystem.
    /// </summary>
    public ICommand OkCommand => _okCommand ??= new DelegateCommand(OkExecute, OkCanExecute, nameof(OkCommand))
        .ListenOn<GeodeticCoordinateSystemSelectionViewModel, GeodeticCoordinateSystemViewModel?>
            (this, vm => vm.SelectedCoordinateSystem) as ICommand ?? null!;

    private bool OkCanExecute(object? parameter)
    {
        // The window must arrive as CommandParameter, because OkExecute sets DialogResult on it;
        // otherwise OK stays disabled.
        return parameter is Window && SelectedCoordinateSystem is not null;
    }

    private void OkExecute(object? parameter)
    {
        var item = SelectedCoordinateSystem;
        if (parameter is Window window && item is not null)
        {
            // Setting DialogResult closes a dialog shown with ShowDialog; the history is saved
            // afterwards.
            window.DialogResult = true;

            // save result as recent
            RecentlyUsedCoordinateSystems.Instance.SetLastUsedSystem(item);
        }
    }


    #endregion
}
