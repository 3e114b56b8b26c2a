/*
 * Takes a DeviceManager through a whole device life cycle for a made-up hardware ID. It installs
 * from an INF file written to the temp folder and checks the single driver and driver node found
 * against that file's values. It then disables and re-enables the device, uninstalls it, and
 * checks that it is gone and can no longer be disabled.
 */
using System;
using System.IO;
using Xunit;

namespace SmartConnection.Tests
{
    public class DeviceManagerTests
    {
        [Fact]
        public void InstallDisableEnableAndUninstallADevice()
        {
            // A new ID each run, so a device left by an earlier run is never matched.
            string hardwareId = "tap" + Guid.NewGuid().ToString("N");
            string inf = Path.Combine(Path.GetTempPath(), hardwareId + ".inf");
            File.WriteAllText(inf, "[Version]\r\nProvider = TestVendor\r\nDriverVer = 01/02/2020,9.24.2.601\r\n\r\n[Manufacturer]\r\nTestVendor = Models\r\n\r\n[Models]\r\nTest Adapter = tap.ndi, " + hardwareId + "\r\n");
            var manager = new DeviceManager(hardwareId);

            Assert.True(manager.Install(inf));
            Driver driver = Assert.Single(manager.Find());
            Assert.Equal("Test Adapter", driver.Name);
            DriverNode node = Assert.Single(driver.Nodes);
            Assert.Equal(inf, node.InfFile);
            Assert.Equal("tap.ndi", node.InfSection);
            Assert.Equal("TestVendor", node.ProviderName);
            Assert.Equal(new Version(9, 24, 2, 601), node.DriverVersion);
            Assert.Equal("00003044", node.DriverNodeFlags);
            Assert.Equal(DriverStatus.Running, manager.CheckStatus());

            Assert.True(manager.Disable());
            Assert.Equal(DriverStatus.Disabled, manager.CheckStatus());
            Assert.True(manager.Enable());
            Assert.Equal(DriverStatus.Running, manager.CheckStatus());

            // After this, CheckStatus reports NotFound and Disable returns false, not an
            // exception.
            Assert.True(manager.Uninstall());
            Assert.Equal(DriverStatus.NotFound, manager.CheckStatus());
            Assert.Empty(manager.Find());
            Assert.False(manager.Disable());
        }
    }
}
