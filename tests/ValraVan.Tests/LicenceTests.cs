/*
 * Checks AppArmor's start check and module names, both with a running permission service that
 * refuses starts and with no service address set. AppArmor reads the address from an environment
 * variable. One test sets it and clears it in finally, so later tests see none.
 */
using System;
using System.Linq;
using System.ServiceModel;
using ValraVan.License;
using Xunit;

namespace ValraVan.Tests
{
    // One class: the tests share the process-wide address setting and AppArmor's client.
    [Collection("Permission service")]
    public class LicenceTests
    {
        private const string AddressSetting = "BRIMETO_PERMISSION_SERVICE_URL";

        [Fact]
        public void The_start_check_against_the_permission_service_is_refused()
        {
            using (var service = new PermissionServiceProcess())
            {
                Environment.SetEnvironmentVariable(AddressSetting, service.Address);
                try
                {
                    Assert.Throws<UnauthorizedAccessException>(() => AppArmor.Initialize());
                    Assert.Contains(service.Log, line => line.StartsWith("Register:") && line.EndsWith("refused"));
                    // After the refused start, Check fails for modules 202 and 210 and IsDemo
                    // reports true.
                    Assert.False(AppArmor.Check(202));
                    Assert.False(AppArmor.Check(210));
                    Assert.True(AppArmor.IsDemo());
                }
                finally
                {
                    Environment.SetEnvironmentVariable(AddressSetting, null);
                }
            }
        }

        [Fact]
        public void Without_the_permission_service_the_licensing_component_is_not_found()
        {
            // With the setting cleared no endpoint is reached, and Initialize raises
            // EndpointNotFoundException.
            Environment.SetEnvironmentVariable(AddressSetting, null);
            Assert.Throws<EndpointNotFoundException>(() => AppArmor.Initialize());
            Assert.False(AppArmor.Check(202));
        }

        [Fact]
        public void Every_module_the_program_asks_for_has_a_name()
        {
            // Ids 202 to 213 each have a name, except 212, which has none.
            var ids = new uint[] { 202, 203, 204, 205, 206, 207, 208, 209, 210, 211, 213 };
            Assert.All(ids, id => Assert.False(string.IsNullOrEmpty(AppArmor.NameOf(id))));
            Assert.Null(AppArmor.NameOf(212));
            Assert.Equal("Scan NORRAVIA", AppArmor.NameOf(ModuleID.Clearance2012));
            Assert.Equal("Scan NouvLR", AppArmor.NameOf(ModuleID.Clearance2019NovelTrackCoordinateBasedClearance));
        }
    }
}
