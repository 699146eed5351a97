/*
 * Reads and writes the configured workspace data path and exposes its current value. It raises
 * DataPathChanged with the old and new paths, and reads an override path separately.
 */
using System;
using System.Threading.Tasks;
using Brimeto.Callarel.ServiceManager.Sdk.Events;

namespace Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

public interface IWorkspaceSettingsService
{
    string CurrentDataPath { get; }

    event EventHandler<DataPathChangedEventArgs> DataPathChanged;

    Task<string> GetDataPathAsync();

    Task UpdateConfigurationFileAsync(string dataPath);

    Task<string> GetOverrideDataPathAsync();
}
