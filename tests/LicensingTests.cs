using System;
using System.IO;
using Cryptography;
using ValtaTo.Common;
using Xunit;

namespace Tests
{
    [CollectionDefinition("Licensing", DisableParallelization = true)]
    public class LicensingCollection
    {
    }

    /// <summary>
    /// The licence as the Api meets it. Needs a fresh install: HOME and MONO_REGISTRY_PATH pointed at empty temporary
    /// folders before the test process starts (Mono reads both once per process).
    /// </summary>
    [Collection("Licensing")]
    public class LicensingTests
    {
        private static UsageTracker TrialStore() => new SoftwareLicense { LicenseKey = Scenarios.TrialStoreId }.Trial;

        private static License Load(Api api, string settings)
        {
            api.LoadProject(settings);
            return api.Settings.Licence;
        }

        [Fact]
        public void TrialRunsFromFirstUseAndIsRefusedAfterItsLength()
        {
            Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH")), "set HOME and MONO_REGISTRY_PATH to empty temporary folders");
            string settings = DataSourceTests.ShopSettings();
            try
            {
                License license = Load(new Api(), settings);
                Assert.True(license.IsTrial);
                Assert.Equal("Trial", license.LicenseDisplay);
                Assert.Equal(Scenarios.TrialDays - 1, license.RemainingTrialDays); // the UI shows it + 1

                // A later start counts from the stored first use: here the trial's last day.
                int launches = TrialStore().LaunchCount;
                TrialStore().DaysSinceFirstUse = Scenarios.TrialDays - 1;
                license = Load(new Api(), settings);
                Assert.True(license.IsTrial);
                Assert.Equal(0, license.RemainingTrialDays);
                Assert.Equal(launches + 1, TrialStore().LaunchCount);

                TrialStore().DaysSinceFirstUse = Scenarios.TrialDays;
                var refused = Assert.Throws<Exception>(() => new Api().LoadProject(settings));
                Assert.Contains("only available under the professional license", refused.Message);
            }
            finally
            {
                TrialStore().Reset();
            }
        }

        [Fact]
        public void InstallLicenseWithMadeUpTextIsRefusedAndLeavesTheLicence()
        {
            var api = new Api();
            string result;
            Assert.False(api.InstallLicense("TWFkZSB1cCBsaWNlbmNlIHRleHQ=", out result));
            Assert.StartsWith("Invalid license serial code. No licence verification key", result);
            License license = Load(api, DataSourceTests.ShopSettings());
            Assert.True(license.IsTrial && !license.IsProfessional && !license.IsStandard);
            Assert.Equal(Scenarios.TrialDays - 1, license.RemainingTrialDays);
            Assert.False(File.Exists(Scenarios.LicenseFile));
        }
    }
}
