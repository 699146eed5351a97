/*
 * Backs a search box over fix point names supplied by a derived class. Typed text filters the
 * names into suggestions by substring, and a show-all toggle lists every name. The popup shows
 * only when there are suggestions and the text is not already exactly one of them.
 * RefreshFixPoints reloads the names and keeps the search text on a known name. Setting SearchText
 * or ShowAllPoints always recomputes the suggestions and the popup visibility.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FluentValidation;
using FluentValidation.Results;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Controls.DynamicPointSearchBase;

public abstract class DynamicPointSearchViewModelBase : ValidatableViewModelBase<DynamicPointSearchViewModelBase>
{
    private bool _showAllPoints;
    private bool _showResults;
    private bool _showDescription;
    private string _searchText;

    protected DynamicPointSearchViewModelBase()
    {
        // Both collections must exist before RefreshFixPoints runs, because it fills the names and
        // may set SearchText, whose setter fills the suggestions.
        FixPointNames = new ObservableCollection<string>();
        SuggestedResults = new ObservableCollection<string>();
        RefreshFixPoints();
        ShowDescription = true;
    }

    public ObservableCollection<string> FixPointNames { get; }

    public ObservableCollection<string> SuggestedResults { get; }

    public bool ShowResults
    {
        get => _showResults;
        set
        {
            if (_showResults != value)
            {
                _showResults = value;
                OnPropertyChanged(nameof(ShowResults));
            }
        }
    }

    public bool ShowAllPoints
    {
        get => _showAllPoints;
        set
        {
            if (_showAllPoints != value)
            {
                _showAllPoints = value;
                GetSuggestedResults();
                // Example: names A1 and A10 with text A1 give suggestions A1 and A10; since A1 is
                // among them, the popup hides unless show-all is on.
                ShowResults = SuggestedResults.Any() && (!SuggestedResults.Contains(SearchText) || ShowAllPoints);
                OnPropertyChanged(nameof(ShowAllPoints));
            }
        }
    }

    public string SearchSelected
    {
        // Always reads null, and the notification is raised on every set, so the binding reads
        // null back and choosing the same entry again still arrives as a new value.
        get => null;
        set
        {
            if (!string.IsNullOrEmpty(value))
            {
                SearchText = value;
                ShowAllPoints = false;
            }

            OnPropertyChanged(nameof(SearchSelected));
        }
    }

    public string SearchText
    {
        get => _searchText;
        set
        {
            if (_searchText != value)
            {
                _searchText = value;
                // Resetting show-all may itself recompute the suggestions; the explicit call below
                // covers the case where it was already off.
                ShowAllPoints = false;
                GetSuggestedResults();
                ShowResults = SuggestedResults.Any() && (!SuggestedResults.Contains(SearchText) || ShowAllPoints);
                OnPropertyChanged(nameof(SearchText));
            }
        }
    }

    public bool ShowDescription
    {
        get => _showDescription;
        set
        {
            if (_showDescription != value)
            {
                _showDescription = value;
                OnPropertyChanged(nameof(ShowDescription));
            }
        }
    }

    protected abstract List<string> GetFixPoints();

    public void RefreshFixPoints()
    {
        var fixPoints = GetFixPoints();
        // A null list leaves the current names and search text untouched.
        if (fixPoints is null)
        {
            return;
        }

        FixPointNames.Clear();
        foreach (var point in fixPoints)
        {
            FixPointNames.Add(point);
        }

        // A search text no longer among the names is replaced by the first name, or by null when
        // the list is empty.
        if (!FixPointNames.Contains(SearchText))
        {
            SearchText = FixPointNames?.FirstOrDefault();
        }
    }

    private void GetSuggestedResults()
    {
        SuggestedResults.Clear();

        if (!string.IsNullOrEmpty(SearchText) && !ShowAllPoints)
        {
            // Case-sensitive substring match: names P12, P21 and Q1 with text P2 give P21 only; no
            // match leaves the suggestions empty, which the validator reports.
            string[] matches = FixPointNames?.Where(p => p.Contains(_searchText)).ToArray();
            if (matches is not null)
            {
                foreach (var pointName in matches)
                {
                    SuggestedResults.Add(pointName);
                }
                return;
            }
        }

        // Reached with empty text or with show-all on, so every name is listed.
        if (FixPointNames is not null)
        {
            foreach (var pointName in FixPointNames)
            {
                SuggestedResults.Add(pointName);
            }
        }
    }

    protected override IValidator<DynamicPointSearchViewModelBase> Validator()
    {
        return new DynamicPointSearchValidator();
    }
}
