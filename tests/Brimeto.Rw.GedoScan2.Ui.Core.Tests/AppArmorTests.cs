/*
 * Runs license initialisation against a permission server started for the test, or with no service
 * address set, and checks that a failed start grants no modules and no demo state. It also checks
 * that a stored module list is applied at the next initialisation. Each test starts with a fresh
 * user folder. Dispose clears the address variable so that the next test sees none.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.Permission;
using Microsoft.Extensions.Logging.Abstractions;
using PermissionService;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Tests
{
    public class AppArmorTests : IDisposable
    {
        public AppArmorTests()
        {
            // This gives the test an empty per-user folder, so no license.config from an earlier
            // run is read.
            TestFolders.UseFreshUserFolder();
        }

        public void Dispose()
        {
            // Clears the variable that the other tests set, so the test without a service finds no
            // address.
            Environment.SetEnvironmentVariable(Permission.PermissionService.AddressSetting, null);
        }

        [Fact]
        public async Task Initialize_against_the_refusing_service_fails_and_grants_nothing()
        {
            // The server's address reaches the permission client through the environment variable
            // set on the next line.
            await using var server = await PermissionServer.StartAsync();
            Environment.SetEnvironmentVariable(Permission.PermissionService.AddressSetting, server.Address.ToString());

            Assert.Throws<UnauthorizedAccessException>(() => AppArmor.Initialize(NullLogger.Instance));

            // After the refusal, no module information is left behind and demo mode is off.
            Assert.Empty(AppArmor.ModuleInfos);
            Assert.False(AppArmor.IsDemo());
        }

        [Fact]
        public void Initialize_without_an_installed_service_fails()
        {
            // No address is set here, and Initialize fails with InvalidProgramException.
            Assert.Throws<InvalidProgramException>(() => AppArmor.Initialize(NullLogger.Instance));
            Assert.Empty(AppArmor.ModuleInfos);
        }

        [Fact]
        public async Task The_stored_module_list_takes_effect_at_the_next_start()
        {
            await using var server = await PermissionServer.StartAsync();
            Environment.SetEnvironmentVariable(Permission.PermissionService.AddressSetting, server.Address.ToString());

            // Module 205 is stored twice, yet 201 and 205 each come back enabled once.
            AppArmor.StoreEnabledModulesForNextApplicationStart(new uint[] { 205, 201, 205 });
            // Initialize still fails against this server, but the stored list takes effect.
            Assert.ThrowsAny<Exception>(() => AppArmor.Initialize(NullLogger.Instance));
            Assert.Equal(new uint[] { 201, 205 }, AppArmor.AvailableModules.Where(m => m.IsEnabled).Select(m => m.ModuleId));

            // Storing every available module as enabled leaves no license.config in the fresh user
            // folder.
            AppArmor.StoreEnabledModulesForNextApplicationStart(AppArmor.AvailableModules.Select(m => m.ModuleId).ToArray());
            Assert.False(File.Exists(Path.Combine(Appdata.UserDirectory, "license.config")));
        }
    }
}
