/*
 * Checks the licence the Api reports after a project load: a fresh trial, the day count once the
 * stored first use is moved back, refusal when the trial has run out, and rejection of a made-up
 * licence text. The licence members are not public, so the test reaches them by reflection. Const
 * reads static fields of Scenarios. TrialStore builds a licence object keyed with the trial store
 * id and returns its Trial object. Store reads, sets or calls a member on that object. The trial
 * test calls Reset in finally, whatever its asserts do.
 */
using System;
using System.IO;
using System.Reflection;
using ValtaTo.Common;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Tests in this collection run one after another, never alongside each other, because they
    /// share the one trial store of the process.
    /// </summary>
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
        // The licence internals stay internal: the test reaches the trial length and the trial store (to age it) by
        // reflection, as Scenarios does.
        private const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
        /// <summary>
        /// The type is looked up by name in the Api's assembly. If it is not found, the field
        /// initializers below fail, and so does every test in the class.
        /// </summary>
        private static readonly Type Scenarios = typeof(Api).Assembly.GetType("ValtaTo.Common.Scenarios");
        /// <summary>
        /// Reads a static field of any visibility, passing null as the target. A name that belongs
        /// to an instance field would throw here.
        /// </summary>
        private static T Const<T>(string name) => (T)Scenarios.GetField(name, Any).GetValue(null);
        /// <summary>
        /// Read once, when the class is first used.
        /// </summary>
        private static readonly int TrialDays = Const<int>("TrialDays");

        /// <summary>
        /// Builds the licence class through its non-public constructor (the true argument), sets
        /// LicenseKey to the trial store id and returns its Trial object. A new licence object is
        /// built on every call.
        /// </summary>
        private static object TrialStore()
        {
            var license = Activator.CreateInstance(typeof(Api).Assembly.GetType("Cryptography.SoftwareLicense"), true);
            license.GetType().GetProperty("LicenseKey", Any).SetValue(license, Const<string>("TrialStoreId"));
            return license.GetType().GetProperty("Trial", Any).GetValue(license);
        }

        /// <summary>
        /// Dispatches on the member name. A property is read, and is set first when value is
        /// non-null; a name with no such property is invoked as a parameterless method. For
        /// example, Store("DaysSinceFirstUse", 5) sets and then returns the days, and
        /// Store("Reset") calls Reset. Because null means read, this helper can't set a property to
        /// null.
        /// </summary>
        private static object Store(string member, object value = null)
        {
            object store = TrialStore();
            PropertyInfo property = store.GetType().GetProperty(member, Any);
            if (property == null) return store.GetType().GetMethod(member, Any).Invoke(store, null);
            if (value != null) property.SetValue(store, value);
            return property.GetValue(store);
        }

        /// <summary>
        /// The licence is read from the Api's settings only after LoadProject has run on that Api.
        /// </summary>
        private static License Load(Api api, string settings)
        {
            api.LoadProject(settings);
            return api.Settings.Licence;
        }

        [Fact]
        public void TrialRunsFromFirstUseAndIsRefusedAfterItsLength()
        {
            // Fails early, with a setup hint, when the environment was not prepared as the class
            // summary requires.
            Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH")), "set HOME and MONO_REGISTRY_PATH to empty temporary folders");
            string settings = DataSourceTests.ShopSettings();
            try
            {
                License license = Load(new Api(), settings);
                Assert.True(license.IsTrial);
                Assert.Equal("Trial", license.LicenseDisplay);
                // On first use the remaining count is one below the trial length; with TrialDays
                // of 30 it reports 29.
                Assert.Equal(TrialDays - 1, license.RemainingTrialDays); // the UI shows it + 1

                // A later start counts from the stored first use: here the trial's last day.
                int launches = (int)Store("LaunchCount");
                // Ageing the first use by TrialDays - 1 days puts the next start on the last day:
                // 0 days remaining, and still a trial.
                Store("DaysSinceFirstUse", TrialDays - 1);
                license = Load(new Api(), settings);
                Assert.True(license.IsTrial);
                Assert.Equal(0, license.RemainingTrialDays);
                // The extra load counts as exactly one more launch.
                Assert.Equal(launches + 1, (int)Store("LaunchCount"));

                // One more day ends the trial, and loading a project then throws with the
                // professional-licence message.
                Store("DaysSinceFirstUse", TrialDays);
                var refused = Assert.Throws<Exception>(() => new Api().LoadProject(settings));
                Assert.Contains("only available under the professional license", refused.Message);
            }
            finally
            {
                // Runs even when an assert fails, so a failed run doesn't leave an expired trial
                // for the next test in the collection.
                Store("Reset");
            }
        }

        [Fact]
        public void InstallLicenseWithMadeUpTextIsRefusedAndLeavesTheLicence()
        {
            var api = new Api();
            string result;
            // Text that is not a valid licence makes InstallLicense return false, with the reason
            // in result.
            Assert.False(api.InstallLicense("TWFkZSB1cCBsaWNlbmNlIHRleHQ=", out result));
            Assert.StartsWith("Invalid license serial code. No licence verification key", result);
            License license = Load(api, DataSourceTests.ShopSettings());
            Assert.True(license.IsTrial && !license.IsProfessional && !license.IsStandard);
            Assert.Equal(TrialDays - 1, license.RemainingTrialDays);
            // The refused install leaves the fresh trial untouched and writes no licence file.
            Assert.False(File.Exists(Const<string>("LicenseFile")));
        }
    }
}
