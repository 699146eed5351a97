/*
 * Compares a source directory with a destination directory after a copy, reporting progress. It
 * returns a plain Task, so a failed check can only be signalled by an exception.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Callarel.ServiceManager.Sdk.Models;

namespace Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

public interface IVerificationService
{
    Task VerifyDirectories(string sourcePath, string destPath, IProgress<DirectoryMoveProgress> progress, CancellationToken cancellationToken = default);
}
