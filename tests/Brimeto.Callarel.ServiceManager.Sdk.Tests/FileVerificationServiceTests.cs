/*
 * Builds a real service container with AddServiceManagerConfiguration and resolves the
 * verification and directory transfer services from it. Each test instance creates a new source
 * and destination temporary directory. The source holds a file at the top level and one in a
 * subfolder. Verification tests build the destination by hand and expect a missing, extra or
 * changed file to throw its own exception type. Move tests expect a refused move to leave both
 * sides untouched.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Brimeto.Callarel.ServiceManager.Sdk.Exceptions.DirectoryTransferExceptions.WorkspaceVerificationExceptions;
using Brimeto.Callarel.ServiceManager.Sdk.Extensions;
using Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ValidationExceptions;
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;
using Brimeto.Callarel.ServiceManager.Sdk.Models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Brimeto.Callarel.ServiceManager.Sdk.Tests
{
    public class FileVerificationServiceTests : IDisposable
    {
        readonly string _source = Directory.CreateTempSubdirectory().FullName;
        readonly string _dest = Directory.CreateTempSubdirectory().FullName;
        readonly IVerificationService _service;
        readonly ServiceProvider _provider;

        public FileVerificationServiceTests()
        {
            var services = new ServiceCollection().AddLogging();
#pragma warning disable CA1416
            services.AddServiceManagerConfiguration();
#pragma warning restore CA1416
            _provider = services.BuildServiceProvider();
            _service = _provider.GetRequiredService<IVerificationService>();
            Write(_source, "a.txt", "alpha");
            Write(_source, Path.Combine("sub", "b.txt"), "beta");
        }

        public void Dispose()
        {
            Directory.Delete(_source, true);
            Directory.Delete(_dest, true);
        }

        static void Write(string root, string relativePath, string text)
        {
            var path = Path.Combine(root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            // Every file gets the same last-write time, so the source and its copy differ only
            // where a test changes the content or adds or removes a file.
            File.SetLastWriteTimeUtc(path, new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc));
        }

        void CopySource()
        {
            Write(_dest, "a.txt", "alpha");
            Write(_dest, Path.Combine("sub", "b.txt"), "beta");
        }

        [Fact]
        public async Task A_faithful_copy_verifies()
        {
            CopySource();

            // Verification passes simply by not throwing.
            await _service.VerifyDirectories(_source, _dest, null);
        }

        [Fact]
        public async Task A_missing_extra_or_changed_file_is_refused()
        {
            Write(_dest, "a.txt", "alpha");
            // Only a.txt has been copied, so sub/b.txt is missing from the destination.
            await Assert.ThrowsAsync<FileNotFoundInDestinationException>(() => _service.VerifyDirectories(_source, _dest, null));

            CopySource();
            // After a complete copy, one extra file in the destination is enough to fail
            // verification.
            Write(_dest, "old.log", "x");
            await Assert.ThrowsAsync<ExtraFileInDestinationException>(() => _service.VerifyDirectories(_source, _dest, null));

            File.Delete(Path.Combine(_dest, "old.log"));
            // The extra file is removed first so that only the content change is left. The file
            // keeps the shared timestamp, so only its content differs.
            Write(_dest, "a.txt", "alpha, changed");
            await Assert.ThrowsAsync<FileMismatchFoundDuringVerificationException>(() => _service.VerifyDirectories(_source, _dest, null));
        }
    

        [Fact]
        public async Task A_move_onto_the_same_volume_is_refused_and_leaves_the_source()
        {
            var settings = _provider.GetRequiredService<IWorkspaceSettingsServiceFactory>()
                .Create(new PrimaryAppSettings(_source, Path.Combine(_source, "settings.json"), "Primary"));
            var transfer = _provider.GetRequiredService<IDirectoryTransferService>();

            await Assert.ThrowsAsync<IdenticalSourceAndDestinationDataPathsException>(
                () => transfer.MoveDirectory(_source, Path.Combine(_dest, "moved"), settings, null));
            Assert.True(File.Exists(Path.Combine(_source, "sub", "b.txt")));
        }

        [Fact]
        public async Task A_refused_move_leaves_an_existing_destination()
        {
            var settings = _provider.GetRequiredService<IWorkspaceSettingsServiceFactory>()
                .Create(new PrimaryAppSettings(_source, Path.Combine(_source, "settings.json"), "Primary"));
            var transfer = _provider.GetRequiredService<IDirectoryTransferService>();
            // The destination already holds a file that the refused move must not delete or
            // overwrite.
            Write(_dest, "keep.txt", "kept");

            await Assert.ThrowsAsync<IdenticalSourceAndDestinationDataPathsException>(
                () => transfer.MoveDirectory(_source, _dest, settings, null));
            Assert.True(File.Exists(Path.Combine(_dest, "keep.txt")));
        }
    }
}
