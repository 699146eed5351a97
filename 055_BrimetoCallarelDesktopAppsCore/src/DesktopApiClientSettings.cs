/*
 * Describes how a client finds a local desktop API. Configuration binding fills the private
 * setters. GetUrlAsync reads the address from config.json under ProgramDataPath, the same file
 * name the API side writes. ProgramDataPath carries an optional testing suffix that SetTestingId
 * sets once. IsInstalled checks both the Windows Installer product list and that file.
 */
using System.Linq;
using WixToolset.Dtf.WindowsInstaller;
using Brimeto.Callarel.Validation;

namespace Brimeto.Callarel.DesktopApps.Core;

public class DesktopApiClientSettings : IDesktopApiClientSettings
{
    private string _testingId = string.Empty;
    private string _programDataPath;
    private string _environment;
    private string _Name;
    private bool _testingIdSet;

    public bool IsInstalled
    {
        get
        {
            // The installed product must have a ProductName exactly equal to Name. The config.json
            // check lets a copy with no installer record still count as installed.
            var product = ProductInstallation.AllProducts.FirstOrDefault(x => x.ProductName == Name);

            return (product != null && product.IsInstalled) || File.Exists(ConfigFilePath);
        }
    }

    public async Task<Uri> GetUrlAsync()
    {
        var apiUrl = await DesktopApiSettingsReader.ReadUrlAsync(ConfigFilePath);

        return apiUrl;
    }

    private string ConfigFilePath
    {
        get
        {
            return Path.Combine(ProgramDataPath, "config.json");
        }
    }

    public string Environment
    {
        get { return _environment; }
        private set { _environment = value.Guard(nameof(Environment)); }
    }

    public string Name
    {
        get { return _Name; }
        private set { _Name = value.Guard(nameof(Name)); }
    }

    public string ProgramDataPath
    {
        // The testing id is appended with no separator, so C:\ProgramData\App with id -t1 gives
        // C:\ProgramData\App-t1.
        get { return _programDataPath + _testingId; }
        private set { _programDataPath = System.Environment.ExpandEnvironmentVariables(value.Guard(nameof(ProgramDataPath))); }
    }

    protected void SetTestingId(string testingId)
    {
        // A second call throws even with the same id. A null id throws before the one-shot flag is
        // set, so a later valid call still works.
        if (_testingIdSet) throw new InvalidOperationException("TestingId can only be set once");
        if (testingId is null) throw new ArgumentNullException(nameof(testingId));

        Path.GetFullPath(Path.Combine(_programDataPath, testingId));

        try
        {
            _testingId = testingId;
        }
        finally
        {
            _testingIdSet = true;
        }
    }
}
