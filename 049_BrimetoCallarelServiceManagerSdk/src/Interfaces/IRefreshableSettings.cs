/*
 * Settings whose data path can be written and reloaded; each operation reports success as a bool.
 */
using System.Threading.Tasks;

namespace Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

public interface IRefreshableSettings
{
    Task<bool> UpdateDataPathAsync(string newDataPath);

    Task<bool> LoadDataPathAsync();
}
