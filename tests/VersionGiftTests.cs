/*
 * Checks that VersionGift's ButtonStyle and ShowProgress follow Status, and that setting Status
 * raises PropertyChanged for both.
 */
using System.Collections.Generic;
using DalnoMex.SoftwareEC.V3.WPF.Models;
using Xunit;

namespace DalnoMex.SoftwareEC.V3.WPF.Tests
{
    public class VersionGiftTests
    {
        [Fact]
        public void StatusChangeUpdatesAndNotifiesComputedProperties()
        {
            var gift = new SuccessfulResult.VersionGift();
            var changed = new List<string>();
            // Subscribing before the change records every name raised, so both computed properties
            // can be checked.
            gift.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
            Assert.Equal("ButtonInstall", gift.ButtonStyle);
            Assert.True(gift.ShowProgress);

            gift.Status = SuccessfulResult.VersionStatus.ReadyToDownload;

            Assert.Equal("ButtonPrimary", gift.ButtonStyle);
            Assert.False(gift.ShowProgress);
            Assert.Contains(nameof(gift.ButtonStyle), changed);
            Assert.Contains(nameof(gift.ShowProgress), changed);
        }
    }
}
