using System;
using System.IO;
using Cryptography;

namespace ValtaTo.Common
{
    /// <summary>
    /// Joins the licence library (Cryptography) to Api and the tool window: the evaluation at start-up and the
    /// upgrade by licence code. Only a licence code whose signature verifies against ValidationKey grants an edition.
    /// </summary>
    internal static class Scenarios
    {
        internal const int TrialDays = 30;

        // The vendor's public key (Base64 key blob) that licence codes are verified against. None is in this tree,
        // so no licence file is read and every licence code is refused.
        internal const string ValidationKey = "";

        // Names the registry entry that keeps the trial's first use, days used and launches.
        internal const string TrialStoreId = "ValtaTo trial usage";

        internal static readonly string LicenseFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ValtaTo", "ValtaTo.license");

        /// <summary>
        /// Returns true when use is allowed: a valid licence file, or a trial within TrialDays of its first use.
        /// Each call counts one launch of the trial.
        /// </summary>
        internal static bool EvaluationScenario(out bool licenceFileFound, out bool isProfessional, out bool isStandard, out int remainingTrialDays, out string licenseFileLocation)
        {
            licenseFileLocation = LicenseFile;
            SoftwareLicense license = ValidationKey.Length == 0 ? null : new SoftwareLicense(LicenseStorageMode.FromFile, LicenseFile, ValidationKey);
            isProfessional = false;
            licenceFileFound = license != null && license.LoadLicense() && GrantsEdition(license, out isProfessional);
            isStandard = licenceFileFound && !isProfessional;
            remainingTrialDays = 0;
            if (licenceFileFound)
                return true;

            UsageTracker trial = new SoftwareLicense { LicenseKey = TrialStoreId }.Trial;
            trial.RecordUse();
            int day = trial.DaysSinceFirstUse;
            remainingTrialDays = Math.Max(0, TrialDays - day);
            return day <= TrialDays;
        }

        /// <summary>
        /// Installs a licence code (the licence file's contents) and upgrades license in place. One way: a
        /// Professional licence is never changed to Standard.
        /// </summary>
        internal static bool UpgradeProLicense(License license, string licenseCode, ref string failReason)
        {
            if (ValidationKey.Length == 0)
            {
                failReason = "No licence verification key is installed, so no licence code can be accepted.";
                return false;
            }
            SoftwareLicense code = new SoftwareLicense(LicenseStorageMode.FromFile, license.LicenseFileLocation, ValidationKey);
            bool isProfessional;
            try
            {
                code.LicenseKey = EncodingHelpers.FilterBase64Chars(licenseCode);
            }
            catch (Exception ex)
            {
                failReason = ex.Message;
                return false;
            }
            if (!GrantsEdition(code, out isProfessional))
            {
                failReason = "The code's signature, validity or edition does not check out.";
                return false;
            }
            if (license.IsProfessional && !isProfessional)
            {
                failReason = "A Professional licence cannot be changed to Standard.";
                return false;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(code.LicenseFilePath));
            if (!code.SaveLicense())
            {
                failReason = "The licence could not be saved to " + code.LicenseFilePath + ".";
                return false;
            }
            license.Upgrade(isProfessional);
            return true;
        }

        // A licence grants an edition only when its signature verifies, every check passes and it names
        // Standard or Professional.
        private static bool GrantsEdition(SoftwareLicense license, out bool isProfessional)
        {
            isProfessional = false;
            if (!license.IsValid() || license.ValidationState != StateFlags.None)
                return false;
            isProfessional = license.HasEdition(Edition.Professional, false);
            return isProfessional || license.HasEdition(Edition.Standard, false);
        }
    }
}
