/*
 * Save, default folder, licence tier flags and a licence display string.
 */
namespace ValtaTo.Interfaces
{
	public interface IProjectSettingParent
	{
		void Save();
		string DefaultFolder { get; }
		bool IsNonTrialLicense { get; }
		bool IsTrialLicense { get; }
		bool IsStandardLicense { get; }
		bool IsProfessionalLicense { get; }
		string LicenseDisplay { get; }
	}
}
