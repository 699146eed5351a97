/*
 * Wraps one drive's details together with the workspace-relative folder. It answers where the data
 * would live on that drive, how full the drive is now or after adding a given number of bytes, and
 * whether any recorded validation detail blocks syncing. Space figures are read from the wrapped
 * drive info on each access. The current-drive flag, the data size and the validation details are
 * fixed when the object is built.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Enumerations;
using Brimeto.Callarel.ServiceManager.Sdk.Extensions;
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;
using Brimeto.Callarel.Validation;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

/// <summary>
/// Implementation of <see cref="IWorkspaceDriveInfo"/> interface that provides comprehensive
/// information about a drive and its suitability for workspace data operations.
/// </summary>
/// <remarks>
/// This class encapsulates all the information needed to make decisions about drive selection
/// for workspace operations, including space validation, suitability checking, and path resolution.
/// </remarks>
public class WorkspaceDriveInfo : IWorkspaceDriveInfo
{
    private readonly ICompleteDriveInfo _completeDriveInfo;
    private readonly string _relativePath;
    private readonly IFileSystemService _fileSystemService;
    private readonly List<DriveDetail> _validationDetails;

    /// <summary>
    /// Initializes a new instance of the <see cref="WorkspaceDriveInfo"/> class.
    /// </summary>
    /// <param name="completeDriveInfo">Complete information about the underlying drive.</param>
    /// <param name="relativePath">The relative path for workspace data on this drive.</param>
    /// <param name="isCurrentDataDrive">Whether this drive currently hosts the workspace data.</param>
    /// <param name="fileSystemService">File system service for path operations.</param>
    /// <param name="workspaceDataSize">Size of the workspace data currently stored.</param>
    /// <param name="validationDetails">Collection of validation details explaining drive issues, if any.</param>
    public WorkspaceDriveInfo(
        ICompleteDriveInfo completeDriveInfo,
        string relativePath,
        bool isCurrentDataDrive,
        IFileSystemService fileSystemService,
        long workspaceDataSize,
        IEnumerable<DriveDetail>? validationDetails = null)
    {
        _completeDriveInfo = completeDriveInfo.Guard(nameof(completeDriveInfo));
        _relativePath = relativePath.Guard(nameof(relativePath));
        _fileSystemService = fileSystemService.Guard(nameof(fileSystemService));

        IsCurrentDataDrive = isCurrentDataDrive;
        WorkspaceDataSize = workspaceDataSize;
        // Copies the details so later changes to the caller's sequence have no effect; null counts
        // as no details, which makes the drive suitable.
        _validationDetails = new List<DriveDetail>(validationDetails ?? Enumerable.Empty<DriveDetail>());
    }

    /// <inheritdoc/>
    public string RootDirectoryFullName => _completeDriveInfo.RootDirectoryFullName;

    /// <inheritdoc/>
    public long AvailableFreeSpace => _completeDriveInfo.AvailableFreeSpace;

    /// <inheritdoc/>
    public long TotalSize => _completeDriveInfo.TotalSize;

    /// <inheritdoc/>
    public string WorkspaceDataPath =>
        _fileSystemService.CombinePaths(RootDirectoryFullName, _relativePath);

    /// <inheritdoc/>
    public bool IsCurrentDataDrive { get; }

    /// <inheritdoc/>
    public byte FreeSpaceAsPercentage
    {
        get
        {
            // A zero total size would divide by zero, so such a drive reports 0 percent free.
            if (_completeDriveInfo.TotalSize == 0)
                return 0;

            var percentage = (double)_completeDriveInfo.AvailableFreeSpace / _completeDriveInfo.TotalSize * 100;
            // The byte cast truncates: 259 GB free of 1000 GB gives 25.9, which becomes 25.
            return (byte)Math.Min(100, Math.Max(0, percentage));
        }
    }

    /// <inheritdoc/>
    public byte CalculateFreeSpacePercentage(long additionalSpace)
    {
        // Negative input is rejected before the zero-size check, so it throws even on a drive
        // reporting no size.
        if (additionalSpace < 0)
            throw new ArgumentOutOfRangeException(nameof(additionalSpace), "Additional space cannot be negative");

        if (_completeDriveInfo.TotalSize == 0)
            return 0;

        // Example: total 1000, free 300, adding 100 leaves 200, which is 20 percent; adding 400
        // clamps to 0, which is 0 percent.
        var remainingSpace = Math.Max(0, _completeDriveInfo.AvailableFreeSpace - additionalSpace);
        var percentage = (double)remainingSpace / _completeDriveInfo.TotalSize * 100;
        return (byte)Math.Min(100, Math.Max(0, percentage));
    }

    /// <inheritdoc/>
    public bool IsSuitableForSync =>
        !_validationDetails.Any(d => d.IsBlockingForSync());

    /// <inheritdoc/>
    public IReadOnlyList<DriveDetail> ValidationDetails => _validationDetails.AsReadOnly();

    /// <inheritdoc/>
    public long WorkspaceDataSize { get; }
}
