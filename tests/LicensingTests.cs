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
    /// Needs a fresh install: HOME and MONO_REGISTRY_PATH pointed at empty temporary folders before the test process
    /// starts (Mono reads both once per process).
    /// </summary>
    [Collection("Licensing")]
    public class LicensingTests
    {
        // The start-up evaluation as Api's constructor and MainCtrl run it.
        private static License Evaluate(out bool allowed)
        {
            bool found, professional, standard;
            int days;
            string location;
            allowed = Scenarios.EvaluationScenario(out found, out professional, out standard, out days, out location);
            return new License(allowed && !found, professional, standard, days, location);
        }

        private static UsageTracker TrialStore() => new SoftwareLicense { LicenseKey = Scenarios.TrialStoreId }.Trial;

        // Api.LoadProject's gate.
        private static bool MayLoadProject(License license) => license.IsTrial || license.IsProfessional;

        [Fact]
        public void TrialRunsFromFirstUseAndIsRefusedAfterItsLength()
        {
            Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH")), "set HOME and MONO_REGISTRY_PATH to empty temporary folders");
            bool allowed;
            try
            {
                License license = Evaluate(out allowed);
                Assert.True(allowed && license.IsTrial && MayLoadProject(license));
                Assert.Equal("Trial", license.LicenseDisplay);
                Assert.Equal(Scenarios.TrialDays - 1, license.RemainingTrialDays); // the UI shows it + 1

                // A later start counts from the stored first use: here the trial's last day.
                int launches = TrialStore().LaunchCount;
                TrialStore().DaysSinceFirstUse = Scenarios.TrialDays - 1;
                license = Evaluate(out allowed);
                Assert.True(allowed && license.IsTrial && MayLoadProject(license));
                Assert.Equal(0, license.RemainingTrialDays);
                Assert.Equal(launches + 1, TrialStore().LaunchCount);

                TrialStore().DaysSinceFirstUse = Scenarios.TrialDays;
                license = Evaluate(out allowed);
                Assert.False(allowed || license.IsTrial || MayLoadProject(license));
                Assert.Equal("Trial expired", license.LicenseDisplay);
            }
            finally
            {
                TrialStore().Reset();
            }
        }

        [Fact]
        public void UpgradeWithMadeUpCodeIsRefusedAndLeavesTheLicence()
        {
            bool allowed;
            License license = Evaluate(out allowed);
            string reason = "";
            Assert.False(Scenarios.UpgradeProLicense(license, "TWFkZSB1cCBsaWNlbmNlIHRleHQ=", ref reason));
            Assert.NotEmpty(reason);
            Assert.True(license.IsTrial && !license.IsProfessional && !license.IsStandard);
            Assert.Equal(Scenarios.TrialDays - 1, license.RemainingTrialDays);
            Assert.False(File.Exists(Scenarios.LicenseFile));
        }
    }
}
