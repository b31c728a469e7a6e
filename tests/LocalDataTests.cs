/*
 * Checks that sections and the device id survive Save and Load of LocalDataService, through the
 * real LocalData.json in the test's base directory. Each test starts with Load, which replaces
 * Self, so only what was saved to the file carries over.
 */
using DalnoMex.SoftwareEC.V3.WPF;
using DalnoMex.SoftwareEC.V3.WPF.Service;
using Xunit;

namespace DalnoMex.SoftwareEC.V3.WPF.Tests
{
    // These tests share LocalDataService.Self and its file, so they run one after another.
    [Collection("LocalData")]
    public class LocalDataTests
    {
        [Fact]
        public void SectionSurvivesSaveAndLoadAndUnsetSectionIsEmpty()
        {
            LocalDataService.Load();
            LocalDataService.Self.SetSection("Title", "商店");
            LocalDataService.Save();

            LocalDataService.Load();

            Assert.Equal("商店", LocalDataService.Self.GetSection("Title"));
            Assert.Equal("", LocalDataService.Self.GetSection("NeverSet"));
        }

        [Fact]
        public void DeviceIdStaysTheSameAfterSaveAndLoad()
        {
            LocalDataService.Load();
            string deviceId = Utils.GetDeviceId();
            LocalDataService.Save();

            // After the reload, GetDeviceId finds the saved id and keeps it instead of creating a
            // new one.
            LocalDataService.Load();

            Assert.False(string.IsNullOrEmpty(deviceId));
            Assert.Equal(deviceId, Utils.GetDeviceId());
        }
    }
}
