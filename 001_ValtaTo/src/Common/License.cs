namespace ValtaTo.Common
{
    /// <summary>
    /// The licence state Scenarios.EvaluationScenario found. A successful Scenarios.UpgradeProLicense changes this
    /// instance in place, so holders see the new edition.
    /// </summary>
    public sealed class License
    {
        public License(bool isTrial, bool isProfessional, bool isStandard, int remainingTrialDays, string licenseFileLocation)
        {
            IsTrial = isTrial;
            IsProfessional = isProfessional;
            IsStandard = isStandard;
            RemainingTrialDays = remainingTrialDays;
            LicenseFileLocation = licenseFileLocation;
        }

        public bool IsTrial { get; private set; }

        public bool IsProfessional { get; private set; }

        public bool IsStandard { get; private set; }

        /// <summary>
        /// Whole days left after today; 0 on the trial's last day.
        /// </summary>
        public int RemainingTrialDays { get; private set; }

        internal string LicenseFileLocation { get; private set; }

        public string LicenseDisplay => IsProfessional ? "Professional" : IsStandard ? "Standard" : IsTrial ? "Trial" : "Trial expired";

        internal void Upgrade(bool isProfessional)
        {
            IsTrial = false;
            IsProfessional = isProfessional;
            IsStandard = !isProfessional;
            RemainingTrialDays = 0;
        }
    }
}
