/*
 * Holds the fields of a software license, checks them, stores the key and talks to an online
 * license service over HTTP. Setting ValidationKey decodes a Base64 public key. Setting LicenseKey
 * or Storage clears cached results and calls Revoke, which releases the instance semaphore and
 * both timers. Getters call EnsureStatus, which opens the key once through CryptoHelper.TryOpen.
 * ValidationState runs ValidateLicense once, which ORs a StateFlags bit into the result for each
 * failed check. Most field setters require allowEdit and keep a matching featureFlags bit in step,
 * and BuildLicenseData serializes exactly the fields whose bits are set.
 */
#region Using directives

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Net;
using System.Xml;
using System.Windows.Forms;
using System.ComponentModel;
using System.Reflection;
using System.Collections;
using System.Resources;

using Microsoft.Win32;

#endregion

namespace Cryptography
{
	/// COM-exposed class for license handling
	[
		ClassInterface(ClassInterfaceType.AutoDual),
		ComVisible(true),
		Guid("D5C6A29A-0399-46ad-880C-33F3A8A5B19F"),
	]
	internal sealed partial class SoftwareLicense
	{
		/// <summary>
		/// Message for the InvalidOperationException thrown by the guarded setters whenever
		/// allowEdit is false.
		/// </summary>
		const string SettingNotAllowedMessage = "Setting a license property is not allowed.";
		/// <summary>
		/// IsSerialFormat rejects any string whose length differs from this before it tries Base32
		/// decoding, so a 36- or 38-character string is never treated as a serial.
		/// </summary>
		internal const int SerialLength = 37;

		#region private fields

		/// <summary>
		/// The encoded license text. CanUseLicense checks it before passing this instance to
		/// CryptoHelper.TryOpen, and it also names the instance semaphore and the CLSID-style
		/// registry keys.
		/// </summary>
		internal string
			licenseKey;
		internal string
			serverUrl;
		internal byte[]
			publicKey;
		/// <summary>
		/// Bitmask recording which optional fields are present. Setters switch a bit on or off with
		/// the value, BuildLicenseData writes a field only when its bit is set, and ValidateLicense
		/// runs a check only when its bit is set.
		/// </summary>
		internal LicenseFlags
			featureFlags;
		/// <summary>
		/// Cached outcome of CanUseLicense. Unknown makes the next EnsureStatus call recompute it,
		/// and every reset path (LicenseKey, Reset, Storage, ValidationKey) sets it back to
		/// Unknown.
		/// </summary>
		internal LicenseStatus
			status;

		/// <summary>
		/// userCount treats 1 as its unset value, while the short limits below start at
		/// Int16.MaxValue and their setters clear the matching Has bit when given that value.
		/// </summary>
		internal short
			userCount;
		internal short
			trialDays;
		internal short
			graceDays;
		internal short
			maxDays;
		internal short
			maxMachines;
		internal short
			maxUsers;
		internal short
			maxActivations;
		internal short
			maxVersion;
		/// <summary>
		/// Feature bitmap read by HasFeature. Bit 0 of byte 0 is feature 1, and the array is at
		/// most 255 bytes because BuildLicenseData stores its length in one byte.
		/// </summary>
		internal byte[]
			featureBits;
		internal Edition
			edition;
		/// <summary>
		/// activationDate starts at DateTime.MinValue and expirationDate at DateTime.MaxValue.
		/// ActivationFileTime reports 0 for the minimum, and the ExpirationDate setter sets
		/// HasExpirationDate only for values below the maximum.
		/// </summary>
		internal DateTime
			activationDate;
		internal DateTime
			expirationDate;
		internal TimeSpan
			trialSpan;
		internal string
			userData;
		internal byte[]
			machineCodeBytes;

		/// <summary>
		/// Handles created by ValidateLicense. Revoke releases them, and TakeOverHandles moves them
		/// from another instance so that only one owner releases each of them.
		/// </summary>
		WinEventHook
			validationTimer;
		WinEventHook
			graceTimer;
		SemaphoreWaitHandle
			instanceSemaphore;

		/// <summary>
		/// Flag1 means validation has not run yet and makes EnsureValidated call ValidateLicense.
		/// None means every enabled check passed, and any other bit marks a failed check.
		/// </summary>
		internal StateFlags
			validationState;

		/// <summary>
		/// Built lazily by Trial and Settings and set to null whenever the key changes, so the next
		/// access builds them against the current license.
		/// </summary>
		UsageTracker
			trial;
		StateContainer
			settings;
		/// <summary>
		/// Mixed with publicKey into the reactivation ticket hash and appended to the ticket as its
		/// data part.
		/// </summary>
		byte[]
			ticketSalt;
		internal string
			ProductName;
		internal AssemblyName
			assemblyName;
		internal Assembly
			callerAssembly;
		/// <summary>
		/// Derived from licenseKey by EnsureClsidKey and set to null when the key changes, so the
		/// revocation key name follows the current key.
		/// </summary>
		internal string
			clsidKey;
		/// <summary>
		/// One or more wildcard masks separated by '#'. IsUrlAllowed matches them against the
		/// current web request URL, and BuildLicenseData writes the text as a length-prefixed UTF-8
		/// block.
		/// </summary>
		internal string
			urlPattern;

		/// <summary>
		/// Derived once from publicKey and the base license data inside BuildLicenseData, then
		/// reused. GetLicenseBlob only produces output when this has been set.
		/// </summary>
		internal byte[]
			dynamicKey = null;
		/// <summary>
		/// While false, every guarded setter throws. When true, HasEdition and HasFeature skip
		/// EnsureStatus and read the fields directly.
		/// </summary>
		internal bool
			allowEdit = false;
		/// <summary>
		/// Chooses whether GetMachineCode hashes the machine name or returns its raw UTF-8 bytes.
		/// </summary>
		bool
			hashMachineName = true;

		// Errors remembered per status flag
		internal Hashtable
			errorTable = new Hashtable();

		/// <summary>
		/// Set only around CopyFrom in ActivateRemotely. CopyLicenseData calls Revoke(true) and
		/// NotifyDeactivated returns early while this is set, so copying an activated license does
		/// not post a Deactivate request to the service.
		/// </summary>
		bool isCopying = false;

		/// <summary>
		/// Rebuilt from assemblyName by BuildLicenseData; MatchesAssemblyName compares only the
		/// parts whose bits are set.
		/// </summary>
		internal AssemblyMatchFlags
			assemblyMatchFlags = AssemblyMatchFlags.Default;
		internal LicenseStorageMode
			storageMode = LicenseStorageMode.FromFile;

		internal string
			licenseFilePath = String.Empty; // file key
		internal string
			resourceKey = String.Empty; // resource key
		internal string
			registryKeyPath = String.Empty; // registry key
		internal string
			validationKey = String.Empty; // validation key
		/// <summary>
		/// Sent as the "settingsFilePath" form field with every service call; the setter turns null
		/// into an empty string.
		/// </summary>
		string settingsFileKey = String.Empty;

		#endregion

		#region Constructors and destructors

		/// <summary>
		/// Chains to the default constructor first so the defaults exist, then the ValidationKey
		/// setter decodes the public key and throws on a null or empty value.
		/// </summary>
		public
			SoftwareLicense(string
			validationKey) : this()
		{
			ValidationKey = validationKey;
		}

		/// <summary>
		/// The validation key is applied before the license key, because the ValidationKey setter
		/// resets the cached status and calls Revoke, which would otherwise undo what the
		/// LicenseKey setter set up.
		/// </summary>
		public
			SoftwareLicense(string
			licenseKey,
			string validationKey) :
			this(validationKey)
		{
			LicenseKey = licenseKey;
		}

		/// <summary>
		/// Passing an empty location leaves the path blank, so LicenseFilePath or RegistryKeyPath
		/// fall back to their computed defaults on first read.
		/// </summary>
		public
			SoftwareLicense(LicenseStorageMode
			storageMode,
			string validationKey) :
			this(storageMode, string.Empty, validationKey)
		{
		}

		/// <summary>
		/// Storage is set first because its setter resets the cached state. Only the branch that
		/// matches the mode stores the location, and for FromAssembly it goes into RegistryPath,
		/// which holds resourceKey.
		/// </summary>
		public
			SoftwareLicense(LicenseStorageMode
			storageMode,
			string location,
			string validationKey) :
			this()
		{
			Storage = storageMode;
			if (storageMode == LicenseStorageMode.FromFile)
				LicenseFilePath = location;
			if (storageMode == LicenseStorageMode.FromRegistry)
				RegistryKeyPath = location;
			if (storageMode == LicenseStorageMode.FromAssembly)
				RegistryPath = location;
			ValidationKey = validationKey;
		}

		/// <summary>
		/// Sets the sentinels that mean "no limit" or "not set" for every field. featureFlags
		/// starts with AllowDesignTime, AllowRuntime and HasActivationDate, so a fresh instance
		/// reports IsOfflineAllowed and IsActivated as true.
		/// </summary>
		public
			SoftwareLicense()
		{
			edition = Edition.None;

			featureBits = null;

			activationDate = DateTime.MinValue;
			expirationDate = DateTime.MaxValue;
			machineCodeBytes = null;
			userData = String.Empty;
			validationState = StateFlags.Flag1;

			status = LicenseStatus.Unknown;
			maxMachines = Int16.MaxValue;
			maxUsers = Int16.MaxValue;
			maxActivations = Int16.MaxValue;
			maxVersion = Int16.MaxValue;

			trialDays = Int16.MaxValue;
			graceDays = Int16.MaxValue;
			maxDays = Int16.MaxValue;
			userCount = 1;

			featureFlags = LicenseFlags.AllowDesignTime|LicenseFlags.AllowRuntime|LicenseFlags.HasActivationDate;

			serverUrl = String.Empty;
		}

		public string
			LicenseKey
		{
			get { return licenseKey; }
			set
			{
				// A 37-character Base32 string is refused here. Serials go through ValidateSerial,
				// which exchanges them with the service for a real license key and then assigns
				// that key.
				if (IsValidSerial(value))
					throw new Exception(
						"Serial specified. Use the GetLicenseFromSerial method instead of directly specifying a serial");
				// After the new key is stored, every cached result derived from the old key is
				// cleared, and Revoke then releases the semaphore and timers created for it.
				licenseKey = value;
				clsidKey = null;
				validationState = StateFlags.Flag1;
				status = LicenseStatus.Unknown;

				trial = null;
				settings = null;

				Revoke();
			}
		}

		// resets the license, so it can be reloaded with new settings
		public void Reset()
		{
			// Clears the same cached state as the LicenseKey setter but keeps the key, so the next
			// EnsureStatus or ValidationState read decodes and checks it again.
			clsidKey = null;
			validationState = StateFlags.Flag1;
			status = LicenseStatus.Unknown;

			trial = null;
			settings = null;
			Revoke();
		}

		/// <summary>
		/// Get or set the URL of the online license service.
		/// </summary>
		public string
			LicenseServiceUrl
		{
			// CallLicenseService combines this base URL with the method name, and throws
			// InvalidOperationException while it is null or empty.
			get { return serverUrl; }
			set { serverUrl = value; }
		}

		public bool
			IsValid()
		{
			// Only confirms that the key opens with the public key. It does not run
			// ValidateLicense, so expiry, machine code and the other checks are not considered
			// here.
			return EnsureStatus();
		}

		internal
			bool EnsureStatus()
		{
			// Runs CanUseLicense only once per reset. An exception counts as Invalid and is stored
			// under Flag4, so GetError(StateFlags.Flag4) returns the cause.
			if (status == LicenseStatus.Unknown)
				try
				{
					status = CanUseLicense()
						? LicenseStatus.Valid
						: LicenseStatus.Invalid;
				}
				catch (Exception E)
				{
					status = LicenseStatus.Invalid;
					errorTable[StateFlags.Flag4] = E;
				}
			return status == LicenseStatus.Valid;
		}

		public short
			UserCount
		{
			get
			{
				// Getters run EnsureStatus first, so CryptoHelper.TryOpen, which receives this
				// instance, has already been called before the field is read.
				EnsureStatus();

				return userCount;
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				userCount = value;

				// With the value 1, HasUserCount is cleared and BuildLicenseData omits the two
				// userCount bytes; with 5 the bit is set and the bytes are written.
				if (userCount == 1)
					featureFlags &= ~LicenseFlags.HasUserCount;
				else
					featureFlags |= LicenseFlags.HasUserCount;
			}
		}

		public bool HasUserCount
		{
			get
			{
				EnsureStatus();

				return ((featureFlags
					& LicenseFlags.HasUserCount)
					!= 0);
			}
		}

		public short
			TrialDays
		{
			get
			{
				EnsureStatus();

				return trialDays;
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				// ValidateLicense uses trialDays as the initial and maximum count of the instance
				// semaphore. BuildLicenseData writes it as a single byte.
				trialDays = value;

				if (trialDays >= Int16.MaxValue)
					featureFlags &= ~LicenseFlags.HasTrialDays;
				else
					featureFlags |= LicenseFlags.HasTrialDays;
			}
		}

		public bool HasTrialDays
		{
			get
			{
				EnsureStatus();

				return ((featureFlags
					& LicenseFlags.HasTrialDays)
					!= 0);
			}
		}

		// Interval in minutes
		public short
			GraceDays
		{
			get
			{
				EnsureStatus();

				return graceDays;
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				// ValidateLicense multiplies this value by 60000 for the validation timer interval
				// in milliseconds, so 30 gives 1,800,000 ms.
				graceDays = value;

				if (graceDays >= Int16.MaxValue)
					featureFlags &= ~LicenseFlags.HasGraceDays;
				else
					featureFlags |= LicenseFlags.HasGraceDays;
			}
		}

		public bool HasGraceDays
		{
			get
			{
				EnsureStatus();

				return ((featureFlags
					& LicenseFlags.HasGraceDays)
					!= 0);
			}
		}

		public short
			MaxDays
		{
			get
			{
				EnsureStatus();

				return maxDays;
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				// ValidateLicense subtracts Trial.SessionCount from this value to find how long
				// the grace timer may keep running, and OnGraceTimerElapsed stops at it.
				maxDays = value;

				if (maxDays >= Int16.MaxValue)
					featureFlags &= ~LicenseFlags.HasMaxDays;
				else
					featureFlags |= LicenseFlags.HasMaxDays;
			}
		}

		public short SessionsUsed
		{
			get
			{
				EnsureStatus();

				// Trial counters exist only when TrialTracking is set. Otherwise the getter
				// reports 0 and the setter does nothing.
				if ((featureFlags & LicenseFlags.TrialTracking) != 0)
					return (short)Trial.SessionCount;
				return 0;
			}
			set
			{
				EnsureStatus();

				if ((featureFlags & LicenseFlags.TrialTracking) != 0)
					Trial.SessionCount = value;
			}
		}

		public short DaysRemaining
		{
			get
			{
				// The short operands widen to int, so the subtraction cannot overflow before the
				// cast. For example, MaxDays 60 and SessionsUsed 75 give -15, which is clamped to
				// 0.
				Int16 remaining = (short)(MaxDays - SessionsUsed);
				if (remaining < 0)
					remaining = 0;
				return remaining;
			}
		}

		public bool HasMaxDays
		{
			get
			{
				EnsureStatus();

				return ((featureFlags & LicenseFlags.HasMaxDays) != 0);
			}
		}

		public short MaxMachines
		{
			get
			{
				EnsureStatus();

				return maxMachines;
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				maxMachines = value;
				if (maxMachines == Int16.MaxValue)
					featureFlags &= ~LicenseFlags.HasMaxMachines;
				else
					featureFlags |= LicenseFlags.HasMaxMachines;
			}
		}

		public bool HasMaxMachines
		{
			get
			{
				EnsureStatus();

				return ((featureFlags
					& LicenseFlags.HasMaxMachines)
					!= 0);
			}
		}

		public short
			MaxUsers
		{
			get
			{
				EnsureStatus();

				return maxUsers;
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				maxUsers = value;
				if (maxUsers == Int16.MaxValue)
					featureFlags &= ~LicenseFlags.HasMaxUsers;
				else
					featureFlags |= LicenseFlags.HasMaxUsers;
			}
		}

		public short DaysSinceFirstUse
		{
			get
			{
				EnsureStatus();

				if ((featureFlags & LicenseFlags.TrialTracking) != 0)
					return (short)Trial.DaysSinceFirstUse;
				return 0;
			}
			set
			{
				EnsureStatus();

				if ((featureFlags & LicenseFlags.TrialTracking) != 0)
					Trial.DaysSinceFirstUse = value;
			}
		}

		public short UsersRemaining
		{
			get
			{
				// Pairs MaxUsers with the tracker's DaysSinceFirstUse, the same pair that
				// ValidateLicense compares to raise Flag128, and clamps negative results to 0.
				Int16 remaining = (short)(MaxUsers - DaysSinceFirstUse);
				if (remaining < 0)
					remaining = 0;
				return remaining;
			}
		}

		public bool HasMaxUsers
		{
			get
			{
				EnsureStatus();

				return ((featureFlags & LicenseFlags.HasMaxUsers) != 0);
			}
		}

		public short
			MaxActivations
		{
			get
			{
				EnsureStatus();

				return maxActivations;
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				maxActivations = value;
				if (maxActivations == Int16.MaxValue)
					featureFlags &= ~LicenseFlags.HasMaxActivations;
				else
					featureFlags |= LicenseFlags.HasMaxActivations;
			}
		}

		public short DaysUsed
		{
			get
			{
				EnsureStatus();

				if ((featureFlags & LicenseFlags.TrialTracking) != 0)
					return (short)Trial.DaysUsed;
				return 0;
			}
			set
			{
				EnsureStatus();

				if ((featureFlags & LicenseFlags.TrialTracking) != 0)
					Trial.DaysUsed = value;
			}
		}

		public short ActivationsRemaining
		{
			get
			{
				// Pairs MaxActivations with DaysUsed, the same pair that ValidateLicense compares
				// to raise Flag256, clamped at 0.
				Int16 remaining = (short)(MaxActivations - DaysUsed);
				if (remaining < 0)
					remaining = 0;
				return remaining;
			}
		}

		public bool HasMaxActivations
		{
			get
			{
				EnsureStatus();

				return ((featureFlags
					& LicenseFlags.HasMaxActivations)
					!= 0);
			}
		}

		public short
			MaxVersion
		{
			get
			{
				EnsureStatus();

				return maxVersion;
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				maxVersion = value;
				if (maxVersion == Int16.MaxValue)
					featureFlags &= ~LicenseFlags.HasMaxVersion;
				else
					featureFlags |= LicenseFlags.HasMaxVersion;
			}
		}

		public short LaunchCount
		{
			get
			{
				EnsureStatus();

				if ((featureFlags & LicenseFlags.TrialTracking) != 0)
					return (short)Trial.LaunchCount;
				return 0;
			}
			set
			{
				EnsureStatus();

				if ((featureFlags & LicenseFlags.TrialTracking) != 0)
					Trial.LaunchCount = value;
			}
		}

		public short VersionsRemaining
		{
			get
			{
				// Pairs MaxVersion with LaunchCount, the same pair that ValidateLicense compares
				// to raise Flag512, clamped at 0.
				Int16 remaining = (short)(MaxVersion - LaunchCount);
				if (remaining < 0)
					remaining = 0;
				return remaining;
			}
		}

		public bool HasMaxVersion
		{
			get
			{
				EnsureStatus();

				return ((featureFlags
					& LicenseFlags.HasMaxVersion)
					!= 0);
			}
		}

		public bool IsOfflineAllowed
		{
			get
			{
				EnsureStatus();

				// IsOfflineAllowed maps to the AllowDesignTime bit, which ValidateLicense tests
				// when LicenseManager reports design-time usage.
				return ((featureFlags & LicenseFlags.AllowDesignTime) != 0);
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				if (value) featureFlags |= LicenseFlags.AllowDesignTime;
				else featureFlags &= ~LicenseFlags.AllowDesignTime;
			}
		}

		public bool IsActivated
		{
			get
			{
				EnsureStatus();

				// IsActivated maps to the AllowRuntime bit, which ValidateLicense tests when
				// LicenseManager reports run-time usage.
				return ((featureFlags & LicenseFlags.AllowRuntime) != 0);
			}

			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				if (value) featureFlags |= LicenseFlags.AllowRuntime;
				else featureFlags &= ~LicenseFlags.AllowRuntime;
			}
		}

		public bool IsDeactivationPending
		{
			get
			{
				EnsureStatus();

				// When set, Revoke's call to NotifyDeactivated posts a Deactivate request to the
				// service.
				return ((featureFlags & LicenseFlags.DeactivationPending) != 0);
			}

			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				if (value) featureFlags |= LicenseFlags.DeactivationPending;
				else
					featureFlags &= ~LicenseFlags.DeactivationPending;
			}
		}

		public bool IsNetworkChecked
		{
			get
			{
				EnsureStatus();

				// When set, ValidateLicense calls NotifyValidated, which keeps Flag32768 unless
				// the service answers true.
				return ((featureFlags & LicenseFlags.NetworkCheck) != 0);
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				if (value) featureFlags |= LicenseFlags.NetworkCheck;
				else
					featureFlags &= ~LicenseFlags.NetworkCheck;
			}
		}

		public bool IsHardwareBound
		{
			get
			{
				EnsureStatus();

				// This bit is not read by ValidateLicense; the machine-code check there is driven
				// by HasMachineCode instead.
				return ((featureFlags & LicenseFlags.HardwareBound) != 0);
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				if (value) featureFlags |= LicenseFlags.HardwareBound;
				else
					featureFlags &= ~LicenseFlags.HardwareBound;
			}
		}

		public bool IsServerValidated
		{
			get
			{
				EnsureStatus();

				// ValidateLicense uses this bit to decide whether to run DebuggerDetector and
				// raise Flag524288.
				return (featureFlags & LicenseFlags.ServerValidated) != 0;
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				if (value) featureFlags |= LicenseFlags.ServerValidated;
				else featureFlags &= ~LicenseFlags.ServerValidated;
			}
		}

		internal
			bool CanUseLicense()
		{
			// The two string checks short-circuit, so TryOpen runs only when both the license key
			// and the validation key are present.
			return !EncodingHelpers.IsNullOrEmpty(licenseKey)
				&& !EncodingHelpers.IsNullOrEmpty(validationKey)
				&& CryptoHelper.TryOpen(this,
				                        publicKey);
		}

		public
			void Revoke()
		{
			// Public entry point used by the setters and reset paths to drop everything tied to
			// the current key.
			Revoke(true);
			GC.SuppressFinalize(this);
		}

		protected
			void Revoke(bool disposing)
		{
			// Order: the semaphore slot is given back first, then both timers are unhooked, then
			// the service may be told about a pending deactivation. Each helper swallows its own
			// errors, so a failure in one does not skip the rest.
			if (disposing)
			{
				ReleaseInstanceSemaphore(true);
				StopValidationTimer();
				StopGraceTimer();
				NotifyDeactivated();
			}
		}

		#endregion

		#region License properties

		internal
			byte[] FeatureBits
		{
			get
			{
				EnsureStatus();

				return featureBits;
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				// The length must fit in the one-byte count that BuildLicenseData writes before
				// the bits, hence 255 bytes or 2040 features.
				if (value != null && value.Length > 255)
					throw new Exception(
						"A maximum of 2040 features (255 bytes) are supported");

				// The bits are passed through EncodingHelpers.TrimTrailingZeros, and
				// HasFeatureBits follows whether anything is left afterwards.
				featureBits = EncodingHelpers.TrimTrailingZeros(value);

				if (!EncodingHelpers.IsNullOrEmpty(featureBits))
					featureFlags |= LicenseFlags.HasFeatureBits;
				else
					featureFlags &= ~LicenseFlags.HasFeatureBits;
			}
		}

		internal
			bool HasFeatureBits
		{
			get
			{
				EnsureStatus();

				// Tests the array itself, not the HasFeatureBits flag.
				return featureBits != null && featureBits.Length > 0;
			}
		}

		public
			Edition LicenseEdition
		{
			get
			{
				EnsureStatus();

				return edition;
			}

			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				edition = value;
				// Edition.None is the unset value, and BuildLicenseData writes the 4-byte edition
				// only when HasEdition is set.
				if (edition == Edition.None)
					featureFlags &= ~LicenseFlags.HasEdition;
				else
					featureFlags |= LicenseFlags.HasEdition;
			}
		}

		public bool IsEditionSet
		{
			get
			{
				EnsureStatus();

				return edition != Edition.None;
			}
		}

		public DateTime
			ActivationDate
		{
			get
			{
				EnsureStatus();

				return activationDate;
			}
		}

		public long
			ActivationFileTime
		{
			get
			{
				EnsureStatus();

				// The unset minimum date is reported as 0 instead of being converted to a file
				// time. The setter converts a file time back to local time and changes no flags.
				if (activationDate == DateTime.MinValue)
					return 0;
				return activationDate.ToFileTime();
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				activationDate = DateTime.FromFileTime(value);
			}
		}

		public DateTime
			ExpirationDate
		{
			get
			{
				EnsureStatus();

				return expirationDate;
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				expirationDate = value;

				// Only dates below DateTime.MaxValue count as expirations, and ValidateLicense
				// compares DateTime.Now against them to raise Flag16.
				if (expirationDate < DateTime.MaxValue)
					featureFlags |= LicenseFlags.HasExpirationDate;
				else
					featureFlags &= ~LicenseFlags.HasExpirationDate;
			}
		}

		public TimeSpan
			TrialSpan
		{
			get
			{
				EnsureStatus();

				return trialSpan;
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				trialSpan = value;
				// A zero span clears HasTrialSpan, and any non-zero span is written by
				// BuildLicenseData as 8 bytes of ticks.
				if (trialSpan.Ticks == 0)
					featureFlags &= ~LicenseFlags.HasTrialSpan;
				else
					featureFlags |= LicenseFlags.HasTrialSpan;
			}
		}

		public bool
			HasTrialSpan
		{
			get
			{
				EnsureStatus();

				return ((featureFlags & LicenseFlags.HasTrialSpan) != 0);
			}
		}

		public DateTime
			LastUse
		{
			get
			{
				EnsureStatus();

				// Without TrialTracking no tracker is consulted and DateTime.MinValue is returned.
				if ((featureFlags & LicenseFlags.TrialTracking) != 0)
					return Trial.LastUse;
				return DateTime.MinValue;
			}
		}

		public bool
			HasExpirationDate
		{
			get
			{
				EnsureStatus();

				return ((featureFlags
					& LicenseFlags.HasExpirationDate)
					!= 0);
			}
		}

		public string
			HasUserData
		{
			get
			{
				EnsureStatus();

				// HasUserData holds the user data text itself. GetUserDataTable splits it into
				// name=value pairs.
				return userData;
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				userData = value;

				if (userData != null && userData.Length > 0)
					featureFlags |= LicenseFlags.HasUserData;
				else
					featureFlags &= ~LicenseFlags.HasUserData;
			}
		}

		public bool IsUserDataSet
		{
			get
			{
				EnsureStatus();

				return ((featureFlags & LicenseFlags.HasUserData) != 0);
			}
		}

		public byte[]
			MachineCode
		{
			get
			{
				EnsureStatus();

				return machineCodeBytes;
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				// An empty array is stored as null with HasMachineCode cleared, so
				// BuildLicenseData never writes a zero-length machine code.
				if (value != null && value.Length != 0)
				{
					machineCodeBytes = value;
					featureFlags |= LicenseFlags.HasMachineCode;
				}
				else
				{
					machineCodeBytes = null;
					featureFlags &= ~LicenseFlags.HasMachineCode;
				}
			}
		}

		public string
			MachineCodeString
		{
			get
			{
				EnsureStatus();

				// Returns the stored bytes as Base64, and an empty string when HasMachineCode is
				// clear.
				if (HasMachineCode)
					return Convert.ToBase64String(machineCodeBytes);
				return String.Empty;
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				// A null or empty string leaves the current machine code unchanged. Text that is
				// not valid Base64 makes Convert.FromBase64String throw a FormatException to the
				// caller.
				if (value != null && value.Length != 0)
				{
					byte[] valueData = Convert.FromBase64String(value);
					MachineCode = valueData;
				}
			}
		}

		public bool
			HasMachineCode
		{
			get
			{
				EnsureStatus();

				return ((featureFlags & LicenseFlags.HasMachineCode) != 0);
			}
		}

		public bool
			IsMachineCodeMatch()
		{
			try
			{
				// Compares the stored code with the code computed now, byte by byte after a length
				// check. Any exception, such as a null stored code, is kept under Flag8 and counts
				// as a mismatch.
				byte[] machineData = this.GetMachineCode();
				if (machineCodeBytes.Length != machineData.Length)
					return false;
				for (int i = 0; i < machineCodeBytes.Length; i++)
				{
					if (machineData[i] != machineCodeBytes[i])
						return false;
				}
				return true;
			}
			catch (Exception E)
			{
				// Remember the exception
				errorTable[StateFlags.Flag8] = E;
				return false;
			}
		}

		// Set this to false to use the plain machine name
		// in the MachineCode signature
		public bool
			HashMachineName
		{
			get
			{
				return hashMachineName;
			}
			// GetMachineCode hashes the name or not depending on this value, so it must match the
			// setting used when the stored machine code was produced, or IsMachineCodeMatch fails.
			set
			{
				hashMachineName = value;
			}
		}

		public byte[]
			GetMachineCode()
		{
			string
				machineName = String.Empty;
			try
			{
				// If the machine name cannot be read, an empty name is used, so the code becomes
				// the hash of no bytes, or an empty array when hashing is off.
				machineName = Environment.MachineName;
			}
			catch
			{
			}
			byte[] machineNameData = Encoding.UTF8.GetBytes(machineName);
			// Hashes with the same CryptoHelper.ComputeHash algorithm argument that EncryptValue
			// and the ticket methods pass.
			if (hashMachineName)
				machineNameData = CryptoHelper.ComputeHash(machineNameData,
				                                           32771);

			return machineNameData;
		}

		[MethodImpl(MethodImplOptions.PreserveSig)]
		public
			string GetMachineCodeBase64()
		{
			string machineCodeString = String.Empty;
			byte[] machineCodeData = GetMachineCode();
			// An empty machine code gives an empty string instead of an empty Base64 encoding.
			if(EncodingHelpers.IsNullOrEmpty(machineCodeData))
				return machineCodeString;
			machineCodeString = Convert.ToBase64String(machineCodeData);
			return machineCodeString;
		}

		/// <summary>
		/// Checks run in a fixed order, and each one only ORs its own flag, so several failures can
		/// appear together. ActivateRemotely, if it succeeds, replaces the state with None before
		/// the later checks run. The assembly lock (Flag65536), strong name (Flag131072) and
		/// debugger (Flag524288) checks follow the same pattern as the others.
		/// </summary>
		internal
			StateFlags ValidateLicense()
		{
			try
			{
				// Errors are cleared so that GetError reports only what this run recorded.
				errorTable.Clear();

				// The state starts at None. ActivateRemotely runs first and may set it back to
				// None on success, so placing it earlier than the other checks keeps their results
				// from being erased.
				validationState = StateFlags.None; // default

				if (!EnsureStatus())
				{
					// If the key does not open, no other check runs and the result is only Flag4.
					validationState |= StateFlags.Flag4;
					return validationState;
				}

				// Check if remotely activated
				if ((featureFlags
					& LicenseFlags.HasMaxMachines) != 0)
					ActivateRemotely();

				// A CLSID key named after the license under HKCR or HKCU is the marker left by
				// DeactivateLicense or GetLicenseKeyForProfile, so its presence raises Flag262144.
				if (HasClassesRootEntry()) // Check revoked
					validationState |= StateFlags.Flag262144;

				if ((featureFlags
					& LicenseFlags.NetworkCheck)
					!= 0)
					NotifyValidated();

				if ((featureFlags
					& LicenseFlags.HasMachineCode)
					!= 0) // Check machine code
					if (!IsMachineCodeMatch())
						validationState |= StateFlags.Flag8;

				// The comparison uses local time, matching the local-time dates that
				// DateTime.FromFileTime returns elsewhere in the class.
				if ((featureFlags
					& LicenseFlags.HasExpirationDate)
					!= 0) // Check Expiration
					if (DateTime.Now > expirationDate)
						validationState |= StateFlags.Flag16;

				// Design-time and run-time use each require their own flag. For example, running
				// inside a designer with AllowDesignTime clear raises Flag32.
				if ((featureFlags
					& LicenseFlags.UsageModeCheck)
					!= 0)
				{
					// visual studio IDE
					if (System.ComponentModel.LicenseManager.UsageMode ==
					    LicenseUsageMode.Designtime
					    && (featureFlags
					        & LicenseFlags.AllowDesignTime)
					    == 0)
						validationState |= StateFlags.Flag32;

					// Runtime
					if (System.ComponentModel.LicenseManager.UsageMode == LicenseUsageMode.Runtime
					    && (featureFlags
					        & LicenseFlags.AllowRuntime)
					    == 0)
						validationState |= StateFlags.Flag32;
				}

				if ((featureFlags
					& LicenseFlags.TrialTracking)
					!= 0)
				{
					// When the tracker reports an active trial, Flag1024 is set and no use is
					// recorded. Otherwise RecordUse runs before the counters are compared, so this
					// launch already counts.
					if (Trial.IsTrialActive)
					{
						validationState |= StateFlags.Flag1024;
					}
					else
					{
						this.Trial.RecordUse();
						// Each limit applies only when its bit is set. With maxUsers 30,
						// DaysSinceFirstUse 31 exceeds it and raises Flag128, while exactly 30
						// still passes.
						if (((featureFlags
						      & LicenseFlags.HasMaxUsers)
						     != 0)
						    && (this.Trial.DaysSinceFirstUse >
						        this.maxUsers))
						{
							validationState |= StateFlags.Flag128;
						}

						if (((featureFlags
						      & LicenseFlags.HasMaxActivations)
						     != 0)
						    && (this.Trial.DaysUsed >
						        this.maxActivations))
						{
							validationState |= StateFlags.Flag256;
						}

						if (((featureFlags
						      & LicenseFlags.HasMaxVersion)
						     != 0)
						    && (this.Trial.LaunchCount >
						        this.maxVersion))
						{
							validationState |= StateFlags.Flag512;
						}
					}
				}

				// check concurrent instance count
				if ((featureFlags
					& LicenseFlags.HasTrialDays)
					!= 0)
				{
					try
					{
						// The semaphore is created with trialDays as both its initial and maximum
						// count and the license key as its name. With trialDays 3, a fourth
						// instance that cannot take a slot gets Flag4096.
						instanceSemaphore =
							new
							SemaphoreWaitHandle(
							(int)
							trialDays,
							(int)
							trialDays,
							licenseKey
							);

						// check if we got the semaphore
						if (!instanceSemaphore.WaitOne(0, true))
						{
							// No slot was taken, so the handle is closed without Release.
							ReleaseInstanceSemaphore(false);
							validationState |= StateFlags.Flag4096;
						}
					}
					catch (Exception E)
					{
						// Any failure while creating or waiting also closes the handle and counts
						// as a failed instance check.
						ReleaseInstanceSemaphore(false);
						// Remember the exception
						errorTable[StateFlags.Flag4096] = E;
						validationState |= StateFlags.Flag4096;
					}
				}

				// check validation interval
				if ((featureFlags
					& LicenseFlags.HasGraceDays)
					!= 0)
				{
					try
					{
						// The timer is created with graceDays minutes in milliseconds and 0 as its
						// second argument. When it elapses, OnValidationTimerElapsed raises
						// Flag8192 and the ValidationFailed event.
						validationTimer =
							new
							WinEventHook((uint)(this.graceDays * 1000 * 60), 0, new EventHandler(OnValidationTimerElapsed));
					}
					catch (Exception E)
					{
						StopValidationTimer();
						// Remember the exception
						errorTable[StateFlags.Flag8192] = E;
						validationState |= StateFlags.Flag8192;
					}
				}

				if ((featureFlags
					& LicenseFlags.HasMaxDays)
					!= 0)
				{
					try
					{
						// Remaining minutes are maxDays minus the tracked session minutes. Zero or
						// less fails at once with Flag16384 and creates no timer.
						int remaining = this.maxDays -
							            this.Trial.SessionCount;
						if (remaining <= 0)
							validationState |= StateFlags.Flag16384;
						else
						{
							int interval = 5; //min
							int startOffset = 5; //min
							// Normally the timer ticks every 5 minutes with 5 as its start offset.
							// Near the end it shrinks, so with maxDays 60 and SessionCount 57 the
							// remaining 3 minutes give an interval of 3 and an offset of 0.
							if (remaining <= 5)
							{
								interval = remaining;
								startOffset = 0;
							}
							graceTimer =
								new WinEventHook(
								(uint)
								(interval * 1000 * 60),
								(uint)
								(startOffset * 1000 * 60),
								new EventHandler(OnGraceTimerElapsed));
						}
					}
					catch (Exception E)
					{
						StopGraceTimer();

						// Remember the exception
						errorTable[StateFlags.Flag16384] = E;
						validationState |= StateFlags.Flag16384;
					}
				}

				// Assembly lock
				if ((featureFlags
					& LicenseFlags.AssemblyBound)
					!= 0)
					if (!this.CheckAssemblyLock())
						validationState |= StateFlags.Flag65536;

				// Strong name lock
				if ((featureFlags
					& LicenseFlags.StrictMode)
					!= 0)
					if (!CheckStrongName())
						validationState |= StateFlags.Flag131072;

				// Debugger check
				if ((featureFlags
					& LicenseFlags.ServerValidated) != 0)
					if (DebuggerDetector.IsDebuggerDetected())
						validationState |= StateFlags.Flag524288;

				// Run only when a URL pattern is stored; any exception during the check counts as
				// a failed lock.
				if ((featureFlags
					& LicenseFlags.HasServerEndpoint)
					!= 0) // Check url lock
					if (!this.CheckUrlLock())
						validationState |= StateFlags.Flag1048576;

				// Fails when the activation date is more than 4 hours after the local clock. For
				// example, an activation at 15:00 minus 4 hours is 11:00, which is later than a
				// clock showing 10:00, so Flag2097152 is set.
				if ((featureFlags
					& LicenseFlags.TimeChecked)
					!= 0) // Check future date
					if (activationDate.AddHours(-4).ToFileTime() > DateTime.Now.ToFileTime())
						validationState |= StateFlags.Flag2097152;

				// Asks the service for its time and fails unless the local clock is within 4 hours
				// of it.
				if ((featureFlags
					& LicenseFlags.ServerTimeChecked)
					!= 0) // check server time
					if (!this.CheckServerTime())
						validationState |= StateFlags.Flag4194304;

				// Custom settings are loaded last, after all checks. An exception here falls into
				// the catch below like any other unexpected error.
				Settings.LoadIfNeeded();
			}
			catch (Exception E)
			{
				// Unlike the per-check handlers, this replaces everything gathered so far with
				// Flag2048 alone, and the exception is kept under that flag.
				errorTable[StateFlags.Flag2048] = E;
				validationState = StateFlags.Flag2048;
			}
			return validationState;
		}

		private
			bool CheckUrlLock()
		{
			try
			{
				// Any exception from the URL test, including one raised outside a web request,
				// counts as a failed lock.
				return IsUrlAllowed();
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Checks the current web request url against the allowed url patterns.
		/// </summary>
		private
			bool IsUrlAllowed()
		{
			// System.Web is reached through reflection, and the chain
			// HttpContext.Current.Request.Url is read one property at a time. Outside a web
			// request Current is null, so the next call throws, the error is kept under
			// Flag1048576 and false is returned.
			try
			{
				Assembly
					asm = Assembly.LoadWithPartialName("System.Web");
				Type
					httpContextType = asm.GetType("System.Web.HttpContext");
				PropertyInfo
					httpContextCurrentProperty =
						httpContextType.GetProperty("Current", BindingFlags.Static | BindingFlags.Public);
				object
					httpContextCurrentValue =
						httpContextCurrentProperty.GetValue(null, null);

				httpContextCurrentProperty =
					httpContextCurrentValue.GetType().GetProperty("Request", BindingFlags.Instance | BindingFlags.Public);

				object
					httpRequestValue =
						httpContextCurrentProperty.GetValue(httpContextCurrentValue, null);

				httpContextCurrentProperty =
					httpRequestValue.GetType().GetProperty("Url", BindingFlags.Instance | BindingFlags.Public);

				object
					httpUrlValue =
						httpContextCurrentProperty.GetValue(httpRequestValue, null);

				string
					webUrl =
						httpUrlValue.ToString();

				// Each '#'-separated mask gets a trailing '*' before it is turned into a regex, so
				// a mask covering a site's base URL also accepts the pages below it. The first
				// mask that matches wins.
				foreach (string webSiteMask in urlPattern.Split('#'))
				{
					string
						webSitePattern =
							EncodingHelpers.WildcardToRegex(webSiteMask + '*');

					Regex
						webSiteMatch =
							new Regex(webSitePattern);

					if (webSiteMatch.IsMatch(webUrl))
						return true;
				}

				return false;
			}
			catch (Exception E)
			{
				// Remember the exception
				errorTable[StateFlags.Flag1048576] = E;
			}
			return false;
		}

		// Checks whether the assembly belongs to the framework
		private
			bool IsSystemAssembly(string assemblyFullName)
		{
			// Assembly full names end with their public key token, so upper-casing the name and
			// testing the ending against each listed token decides membership.
			assemblyFullName = assemblyFullName.ToUpper();
			string[]
				strList =
					{
						"4A3C0A4C668B48B4",
						"31BF3856AD364E35",
						"6D5C3888EF60E27D",
						"71E9BCE111E9429C",
						"89845DCD8080CC91",
						"B03F5F7F11D50A3A",
						"B77A5C561934E089",
						"1C9E259686F921E0",
						"7CEC85D7BEA7798E",
						"969DB8053D3322AC"
					};
			foreach (string s in strList)
				if (assemblyFullName.EndsWith(s))
					return true;

			return false;
		}

		// Keep track of the assembly our user code resides in
		private
			void FindCallerAssembly()
		{
			// Walks the stack from the innermost frame outward and keeps the first assembly that
			// IsSystemAssembly does not recognise. The result is cached, and a failed walk leaves
			// it null.
			if (callerAssembly == null)
				try
				{
					StackTrace
						trace =
							new StackTrace(false); // No need for file or line number info
					for (int i = 0; i < trace.FrameCount; i++)
					{
						StackFrame
							frame =
								trace.GetFrame(i);
						MethodBase
							meth =
								frame.GetMethod();
						if (meth != null)
						{
							Type
								type =
									meth.DeclaringType;
							if (type != null)
							{
								Assembly
									asm =
										type.Assembly;
								// Exclude framework assemblies from search
								if (!IsSystemAssembly(asm.GetName().FullName))
								{
									callerAssembly = asm;
									break;
								}
							}
						}
					}
				}
				catch
				{
				}
		}

		/// <summary>
		/// Compares the calling assembly against the licensed assembly.
		/// </summary>
		internal
			bool CheckAssemblyLock()
		{
			// Fails when either the licensed assemblyName or the caller is unknown. Exceptions are
			// kept under Flag65536.
			try
			{
				FindCallerAssembly(); // Obtain the assembly information

				if (assemblyName != null && callerAssembly != null)
				{
					AssemblyName
						callerName =
							callerAssembly.GetName();
					return MatchesAssemblyName(callerName);
				}
				return false;
			}
			catch (Exception E)
			{
				// Remember the exception
				errorTable[StateFlags.Flag65536] = E;
			}
			return false;
		}

		/// <summary>
		/// Compare the protected assembly name against the calling assembly.
		/// </summary>
		internal
			bool MatchesAssemblyName(AssemblyName candidateName)
		{
			// Only perform checks on whatever is set
			if ((assemblyMatchFlags & AssemblyMatchFlags.Name) != 0 &&
			    candidateName.Name != assemblyName.Name)
				return false;

			// Version parts are compared one at a time. For example, with Major enabled, version
			// 2.1 against a licensed 3.1 fails at once, while with only Name enabled any version
			// passes.
			if ((assemblyMatchFlags & AssemblyMatchFlags.Major) != 0 &&
			    candidateName.Version.Major != assemblyName.Version.Major)
				return false;

			if ((assemblyMatchFlags & AssemblyMatchFlags.Minor) != 0 &&
			    candidateName.Version.Minor != assemblyName.Version.Minor)
				return false;

			if ((assemblyMatchFlags & AssemblyMatchFlags.Build) != 0 &&
			    candidateName.Version.Build != assemblyName.Version.Build)
				return false;

			if ((assemblyMatchFlags & AssemblyMatchFlags.Revision) != 0 &&
			    candidateName.Version.Revision != assemblyName.Version.Revision)
				return false;

			// Only the first 8 bytes of the two public key tokens are compared.
			if ((assemblyMatchFlags & AssemblyMatchFlags.PublicKeyToken) != 0 &&
			    !EncodingHelpers.MatchesAt(candidateName.GetPublicKeyToken(), 0, 
			    assemblyName.GetPublicKeyToken(), 0, 8))
				return false;

			// Reached when every enabled part matches, including the case where no match flags are
			// set at all.
			return true;
		}

		/// <summary>
		/// Checks that the calling assembly is strong-named and its signature verifies.
		/// </summary>
		internal
			bool CheckStrongName()
		{
			// Requires a caller assembly that carries a public key and whose file passes
			// strong-name verification. Missing pieces return false, and exceptions are kept under
			// Flag131072.
			try
			{
				FindCallerAssembly();
				if (callerAssembly == null)
					return false;
				byte[]
					assemblyPublicKey =
						callerAssembly.GetName().GetPublicKey();
				if (EncodingHelpers.IsNullOrEmpty(assemblyPublicKey))
					return false;
				string
					assemblyLocation =
						callerAssembly.Location;
				return IsFileSignatureValid(assemblyLocation);
			}
			catch (Exception E)
			{
				// Remember the exception
				errorTable[StateFlags.Flag131072] = E;
			}
			return false;
		}

		internal
			bool IsFileSignatureValid(string
			filePath)
		{
			// Returns false unless everything checks out OK
			bool
				check =
					false;
			// The call is made with forced verification. Both the return value and the wasVerified
			// output must be true, so a file whose check was skipped instead of verified is
			// rejected.
			bool
				returnValue =
					NativeMethods.StrongNameSignatureVerificationEx(filePath, true, ref check);

			if (check)
				return returnValue;
			return false;
		}

		//--------------------------------------<Event based callbacks>-------------------------------
		internal
			void OnValidationTimerElapsed(object
			                              	sender,
			                              EventArgs e)
		{
			// The timer is stopped first so it fires only once. The flag is then set before the
			// event, so handlers that read ValidationState already see Flag8192.
			StopValidationTimer();
			validationState |= StateFlags.Flag8192;

			if (ValidationFailed != null)
				ValidationFailed(this, System.EventArgs.Empty);
		}

		internal
			void OnGraceTimerElapsed(object
			                         	sender,
			                         EventArgs e)
		{
			// Each tick adds 5 minutes, whatever the interval was. With maxDays 60 and
			// SessionCount 50, two ticks reach 60, which stops the timer, raises Flag16384 and
			// fires GracePeriodExpired.
			Trial.SessionCount += 5;

			if (Trial.SessionCount >= maxDays)
			{
				StopGraceTimer();

				validationState |= StateFlags.Flag16384;

				if (GracePeriodExpired != null)
					GracePeriodExpired(this, System.EventArgs.Empty);
			}
		}

		/// <summary>
		/// Raised by OnValidationTimerElapsed once the validation interval has passed.
		/// </summary>
		public event
			EventHandler ValidationFailed;

		private
			void StopValidationTimer()
		{
			try
			{
				// Safe to call repeatedly. The field is set to null so that the next call, or a
				// later Revoke, does nothing.
				if (validationTimer != null)
				{
					validationTimer.Unhook();
					validationTimer = null;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Raised by OnGraceTimerElapsed once the tracked session minutes reach maxDays.
		/// </summary>
		public event
			EventHandler GracePeriodExpired;

		private
			void StopGraceTimer()
		{
			try
			{
				if (graceTimer != null)
				{
					graceTimer.Unhook();
					graceTimer = null;
				}
			}
			catch
			{
			}
		}

		//------------------------------------</Event based callbacks>-------------------------------

		private
			void ReleaseInstanceSemaphore(bool release)
		{
			// Pass true only when WaitOne has granted a slot, so the slot is given back. With
			// false the handle is only closed, which is used when no slot was obtained.
			try
			{
				if (instanceSemaphore != null)
				{
					if (release)
						instanceSemaphore.Release(1);
					instanceSemaphore.Close();
					instanceSemaphore = null;
				}
			}
			catch
			{
			}
		}

		public StateFlags
			ValidationState
		{
			get
			{
				// lazy evaluation
				EnsureValidated();

				// Reading this runs ValidateLicense at most once until a reset puts the state back
				// to Flag1.
				return validationState;
			}
		}

		public Exception
			GetError(StateFlags
			         	state)
		{
			// Returns null when no exception was recorded for that flag.
			return errorTable[state] as Exception;
		}

		internal
			void EnsureValidated()
		{
			// Only the not-yet-validated marker triggers a run, so results stay cached and timers
			// are not created twice.
			if (validationState == StateFlags.Flag1)
				ValidateLicense();
		}

		internal UsageTracker
			Trial
		{
			get
			{
				// Created on first use and given this instance, and dropped by LicenseKey and
				// Reset so a new key gets a fresh tracker.
				if (trial == null)
					trial = CreateLimits();
				return trial;
			}
		}

		internal
			UsageTracker CreateLimits()
		{
			return new UsageTracker(this);
		}

		internal StateContainer
			Settings
		{
			get
			{
				// Created on first use with this instance. The custom value methods read and write
				// its values table.
				if (settings == null)
					settings = CreateSettings();
				return settings;
			}
		}

		internal
			StateContainer CreateSettings()
		{
			return new StateContainer(this);
		}

		private
			void ActivateRemotely()
		{
			// Flag64 is set up front and stays set unless the activation fully succeeds.
			validationState |= StateFlags.Flag64;
			try
			{
				string[]
					key =
						{
							"licenseCode",
							"machineCodeString",
							"settingsFilePath"
						};
				string[]
					values =
						{
							EncryptValue(licenseKey),
							Convert.ToBase64String(GetMachineCode()),
							settingsFileKey
						};
				// Posts the encrypted key, the Base64 machine code and the settings key. A
				// non-empty reply is decrypted and treated as a new license key.
				string
					response =
						CallLicenseService("Activate", key, values);

				if (!EncodingHelpers.IsNullOrEmpty(response))
				{
					response = DecryptValue(response);
					if (!EncodingHelpers.IsNullOrEmpty(response))
					{
						// The new instance decodes the reply with the same validation key. Only a
						// reply that opens successfully is copied into this instance.
						SoftwareLicense license =
							new
								SoftwareLicense(response, validationKey);

						if (license != null && license.EnsureStatus())
						{
							// copy the activation info
							isCopying = true;
							// CopyFrom runs with isCopying set, so the Revoke inside
							// CopyLicenseData sends no Deactivate. The state is then cleared to
							// None, the new key is saved, and any revocation marker is removed.
							CopyFrom(license);
							isCopying = false;
							validationState = StateFlags.None;

							SaveLicense();
							RemoveRegistration();
						}
					}
				}
			}
			catch (Exception E)
			{
				// Remember the exception
				errorTable[StateFlags.Flag64] = E;
			}
		}

		private
			void RegisterFloatingLicense()
		{
			// Same pattern as ActivateRemotely, but the decrypted reply is parsed as a boolean,
			// and only true clears the state to None. Non-boolean text throws inside the try and
			// is kept under Flag64.
			validationState |= StateFlags.Flag64;
			try
			{
				string[]
					key =
						{
							"licenseCode",
							"machineCodeString",
							"settingsFilePath"
						};
				string[]
					values =
						{
							EncryptValue(licenseKey),
							Convert.ToBase64String(GetMachineCode()),
							settingsFileKey
						};
				string
					response =
						CallLicenseService("ActivateRegisterFloatingLicense", key, values);

				if (!EncodingHelpers.IsNullOrEmpty(response))
				{
					response = DecryptValue(response);
					if (!EncodingHelpers.IsNullOrEmpty(response) &&
					    bool.Parse(response))
						validationState = StateFlags.None;
				}
			}
			catch (Exception E)
			{
				// Remember the exception
				errorTable[StateFlags.Flag64] = E;
			}
		}

		private
			void NotifyValidated()
		{
			// Flag32768 stays set unless the service's decrypted reply parses as true. Errors are
			// kept under that flag.
			validationState |= StateFlags.Flag32768;
			try
			{
				string[]
					key =
						{
							"licenseCode",
							"machineCodeString",
							"settingsFilePath"
						};
				string[]
					values =
						{
							EncryptValue(licenseKey),
							Convert.ToBase64String(GetMachineCode()),
							settingsFileKey
						};
				string
					response =
						CallLicenseService("NotifyValidated", key, values);

				if (!EncodingHelpers.IsNullOrEmpty(response))
				{
					response = DecryptValue(response);
					if (!EncodingHelpers.IsNullOrEmpty(response) &&
					    bool.Parse(response))
						validationState &= ~StateFlags.Flag32768;
				}
			}
			catch (Exception E)
			{
				// Remember the exception
				errorTable[StateFlags.Flag32768] = E;
			}
		}

		internal
			void
			NotifyDeactivated()
		{
			// Skipped during CopyFrom in ActivateRemotely, and also when no deactivation is
			// pending. Because Revoke calls this method, all failures are swallowed.
			if(isCopying)
				return;
			try
			{
				if ((featureFlags
				     & LicenseFlags.DeactivationPending)
				    == 0)
					return; // No need
				string[]
					key =
						{
							"licenseCode",
							"machineCodeString",
							"settingsFilePath"
						};
				string[]
					values =
						{
							EncryptValue(licenseKey),
							Convert.ToBase64String(GetMachineCode()),
							settingsFileKey
						};
				CallLicenseService("Deactivate", key, values);
			}
			catch
			{
			}
		}

		public ModeOption ValidateSerial(
			string
			serial)
		{
			// Sends an empty user data string.
			return ValidateSerial(serial, String.Empty);
		}

		public ModeOption ValidateSerial(
			string serial, string userData)
		{
			try
			{
				// Option2 means the text is not in serial format and the service was not called.
				// Option0 means the service returned a license key, which is now assigned. Option1
				// covers every other outcome, including exceptions.
				if (!IsValidSerial(serial))
					return ModeOption.Option2;
				string[]
					keys =
						{
							"serial",
							"machineCodeString",
							"userData",
							"settingsFilePath"
						};
				string[]
					values =
						{
							EncryptValue(serial),
							Convert.ToBase64String(GetMachineCode()),
							EncryptValue(userData),
							settingsFileKey
						};
				string
					responseText =
						CallLicenseService(
							"ValidateSerial",
							keys,
							values
							);

				// DecryptValue returns null when the hash check fails, so a tampered reply ends at
				// Option1.
				responseText = DecryptValue(responseText);

				if (responseText != null && responseText.Length > 0)
				{
					// Assigning through the LicenseKey setter resets the cached status, trial and
					// settings for the new key.
					LicenseKey = responseText;
					return ModeOption.Option0;
				}
			}
			catch
			{
			}
			return ModeOption.Option1;
		}

		/// <summary>
		/// Called for each request before Method and ContentType are set, so those two values are
		/// overwritten afterwards.
		/// </summary>
		public void ConfigureRequest(
			HttpWebRequest request)
		{
		}

		[MethodImpl(MethodImplOptions.PreserveSig)]
		public
			string CallLicenseService(string
			                          	methodName,
			                          string[]
			                          	keys, string[]
			                          	values)
		{
			// The body is the URL-form text from EncodingHelpers.BuildQueryString, sent as ASCII
			// bytes. The Base64 values that the methods here pass stay within ASCII.
			if (serverUrl != null && serverUrl.Length != 0)
			{
				string
					serviceUrl =
						EncodingHelpers.CombineUrl(
							serverUrl,
							methodName
							);
				HttpWebRequest
					request =
						(HttpWebRequest) WebRequest.Create(serviceUrl);

				ConfigureRequest(request);

				request.Method =
					"POST";
				request.ContentType =
					"application/x-www-form-urlencoded";

				string
					postData =
						EncodingHelpers.BuildQueryString(keys, values);

				byte[]
					data =
						Encoding.ASCII.GetBytes(postData);
				request.ContentLength = data.Length;
				if (data.Length > 0)
				{
					Stream
						stream =
							request.GetRequestStream();
					stream.Write(data, 0, data.Length);
					stream.Close();
				}

				// Send the request to the server
				WebResponse
					response =
						request.GetResponse();

				StreamReader
					reader =
						new StreamReader(response.GetResponseStream());

				string
					result =
						reader.ReadToEnd();

				// A non-empty reply must be XML, and only the root element's inner text is
				// returned, so a reply of <string>true</string> yields "true". An empty body is
				// returned as an empty string.
				if (result.Length > 0)
				{
					// Parse the XML response and get the element value
					try
					{
						XmlDocument xmlDocument = new XmlDocument();
						// Setting XmlResolver to null stops the parser from fetching external
						// entities or DTDs named in the reply.
						xmlDocument.XmlResolver = null;
						xmlDocument.LoadXml(result);
						result = xmlDocument.DocumentElement.InnerText;
					}
					catch
					{
						throw new Exception("Invalid response");
					}
				}

				return result;
			}

			// Reached whenever no service URL is configured.
			throw new InvalidOperationException("Specify a license server first using the LicenseServiceURL property");
		}

		public bool HasDynamicKey
		{
			get
			{
				EnsureStatus();

				// When set, BuildLicenseData derives and embeds dynamicKey, and GetLicenseBlob
				// needs that key to produce output.
				return ((featureFlags & LicenseFlags.HasDynamicKey) != 0);
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				if (value) featureFlags |= LicenseFlags.HasDynamicKey;
				else featureFlags &= ~LicenseFlags.HasDynamicKey;
			}
		}

		public string HasProductName
		{
			get
			{
				EnsureStatus();

				// HasProductName holds the product name text. While its flag is set,
				// GetLicenseBlob returns that text as-is.
				return ProductName;
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				ProductName = value;
				if (ProductName != null && ProductName.Length > 0)
					featureFlags |= LicenseFlags.HasProductName;
				else
					featureFlags &= ~LicenseFlags.HasProductName;
			}
		}

		public string GetLicenseBlob()
		{
			EnsureStatus();
			try
			{
				// A product name takes priority, and its text is returned instead of any encoded
				// license data.
				if ((featureFlags & LicenseFlags.HasProductName) != 0)
					return ProductName;

				// The flags are changed only while the blob is built, and the finally block
				// restores them even if building or encoding throws.
				LicenseFlags savedFlags = featureFlags;
				try
				{
					if (dynamicKey != null)
					{
						// With HasDynamicKey cleared, BuildLicenseData skips the dynamic key
						// block, so the key is passed to the combining helper instead of being
						// embedded.
						featureFlags &= ~(LicenseFlags.AllowDesignTime | LicenseFlags.HasDynamicKey);
						featureFlags |= LicenseFlags.AllowRuntime;
						byte[] licenseData = BuildLicenseData();
						byte[] flagData = BitConverter.GetBytes((int)featureFlags);
						flagData.CopyTo(licenseData, 0);
						// A public key whose size field reads 64 gets hex output, and any other
						// size gets Base64. An empty string is returned when dynamicKey is null or
						// anything throws.
						return CryptoHelper.ReadSizeField(publicKey) == 64
							? CryptoHelper.CombineToHexString(licenseData, dynamicKey)
							: CryptoHelper.CombineToBase64(licenseData, dynamicKey);
					}
				}
				finally
				{
					featureFlags = savedFlags;
				}
			}
			catch
			{
			}
			return String.Empty;
		}

		/// <summary>
		/// Works in two passes. The first adds up the byte length of every field whose flag is set,
		/// and the second writes them. For example, flags with only HasActivationDate and
		/// HasExpirationDate give 4 flag bytes plus 8 plus 8, 20 in all. The two passes list the
		/// fields in different orders, but both cover the same set.
		/// </summary>
		internal byte[] BuildLicenseData()
		{
			byte[] userDataBlock = null;
			int length = 4;

			if ((featureFlags & LicenseFlags.HasEdition) != 0)
				length += 4;

			// The key is derived from the data built without it. The recursive call clears
			// HasDynamicKey, which stops a second level of recursion, and the flags are restored
			// afterwards.
			if ((featureFlags & LicenseFlags.HasDynamicKey) != 0 && (featureFlags & LicenseFlags.HasProductName) == 0)
			{
				LicenseFlags savedFlags = featureFlags;
				featureFlags &= ~LicenseFlags.AllowDesignTime;
				featureFlags &= ~LicenseFlags.HasDynamicKey;
				featureFlags |= LicenseFlags.AllowRuntime;
				if (dynamicKey == null)
				{
					byte[] baseData = BuildLicenseData();
					dynamicKey = CryptoHelper.DeriveKey(publicKey, baseData);
				}
				featureFlags = savedFlags | LicenseFlags.HasDynamicKey;
				length += dynamicKey.Length;
			}

			if ((featureFlags & LicenseFlags.HasActivationDate) != 0)
				length += 8;
			if ((featureFlags & LicenseFlags.HasExpirationDate) != 0)
				length += 8;
			if ((featureFlags & LicenseFlags.HasMachineCode) != 0)
				length += machineCodeBytes.Length + 2;

			if ((featureFlags & LicenseFlags.HasUserData) != 0)
			{
				byte[] textData = Encoding.UTF8.GetBytes(userData);
				byte[] sizeData = BitConverter.GetBytes((ushort)textData.Length);
				userDataBlock = new byte[textData.Length + 2];
				sizeData.CopyTo(userDataBlock, 0);
				textData.CopyTo(userDataBlock, 2);
				length += userDataBlock.Length;
			}

			if ((featureFlags & LicenseFlags.HasMaxMachines) != 0)
				length += 2;
			if ((featureFlags & LicenseFlags.HasMaxActivations) != 0)
				length += 2;
			if ((featureFlags & LicenseFlags.HasMaxUsers) != 0)
				length += 2;
			if ((featureFlags & LicenseFlags.HasMaxVersion) != 0)
				length += 2;
			if ((featureFlags & LicenseFlags.HasTrialDays) != 0)
				length++;
			if ((featureFlags & LicenseFlags.HasGraceDays) != 0)
				length += 2;
			if ((featureFlags & LicenseFlags.HasMaxDays) != 0)
				length += 2;
			if ((featureFlags & LicenseFlags.HasUserCount) != 0)
				length += 2;

			byte[] assemblyData = null;
			if ((featureFlags & LicenseFlags.AssemblyBound) != 0)
			{
				// assemblyMatchFlags is rebuilt here as a side effect, so MatchesAssemblyName
				// later compares exactly the parts that were written.
				assemblyMatchFlags = AssemblyMatchFlags.None;
				if (assemblyName != null)
				{
					if (!EncodingHelpers.IsNullOrEmpty(assemblyName.Name))
						assemblyMatchFlags |= AssemblyMatchFlags.Name;
					// A version part that is not set reads as -1 and is skipped. For example,
					// version 1.2 sets Major and Minor but not Build or Revision.
					if (assemblyName.Version.Major < int.MaxValue && assemblyName.Version.Major >= 0)
						assemblyMatchFlags |= AssemblyMatchFlags.Major;
					if (assemblyName.Version.Minor < int.MaxValue && assemblyName.Version.Minor >= 0)
						assemblyMatchFlags |= AssemblyMatchFlags.Minor;
					if (assemblyName.Version.Build < int.MaxValue && assemblyName.Version.Build >= 0)
						assemblyMatchFlags |= AssemblyMatchFlags.Build;
					if (assemblyName.Version.Revision < int.MaxValue && assemblyName.Version.Revision >= 0)
						assemblyMatchFlags |= AssemblyMatchFlags.Revision;
					if (!EncodingHelpers.IsNullOrEmpty(assemblyName.GetPublicKeyToken()))
						assemblyMatchFlags |= AssemblyMatchFlags.PublicKeyToken;
				}

				// BinaryWriter writes the name length-prefixed in UTF-8 and each version part as a
				// 4-byte int. The token is written raw with no length, after a leading byte of
				// match flags.
				MemoryStream stream = new MemoryStream();
				BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
				writer.Write((byte)assemblyMatchFlags);
				if ((assemblyMatchFlags & AssemblyMatchFlags.Name) != 0)
					writer.Write(assemblyName.Name);
				if ((assemblyMatchFlags & AssemblyMatchFlags.Major) != 0)
					writer.Write(assemblyName.Version.Major);
				if ((assemblyMatchFlags & AssemblyMatchFlags.Minor) != 0)
					writer.Write(assemblyName.Version.Minor);
				if ((assemblyMatchFlags & AssemblyMatchFlags.Build) != 0)
					writer.Write(assemblyName.Version.Build);
				if ((assemblyMatchFlags & AssemblyMatchFlags.Revision) != 0)
					writer.Write(assemblyName.Version.Revision);
				if ((assemblyMatchFlags & AssemblyMatchFlags.PublicKeyToken) != 0)
				{
					byte[] token = assemblyName.GetPublicKeyToken();
					if (token == null)
						token = new byte[0];
					writer.Write(token);
				}
				assemblyData = stream.ToArray();
				length += assemblyData.Length;
				writer.Close();
			}

			// The URL and product name blocks share the user-data layout: a 2-byte length from
			// BitConverter, then the UTF-8 bytes, so "ab" becomes 4 bytes.
			byte[] urlBlock = null;
			if ((featureFlags & LicenseFlags.HasServerEndpoint) != 0)
			{
				byte[] textData = Encoding.UTF8.GetBytes(urlPattern);
				byte[] sizeData = BitConverter.GetBytes((ushort)textData.Length);
				urlBlock = new byte[textData.Length + 2];
				sizeData.CopyTo(urlBlock, 0);
				textData.CopyTo(urlBlock, 2);
				length += urlBlock.Length;
			}

			if ((featureFlags & LicenseFlags.HasFeatureBits) != 0)
				length += featureBits.Length + 1;
			if ((featureFlags & LicenseFlags.HasTrialSpan) != 0)
				length += 8;

			byte[] productBlock = null;
			if ((featureFlags & LicenseFlags.HasProductName) != 0)
			{
				byte[] textData = Encoding.UTF8.GetBytes(ProductName);
				byte[] sizeData = BitConverter.GetBytes((ushort)textData.Length);
				productBlock = new byte[textData.Length + 2];
				sizeData.CopyTo(productBlock, 0);
				textData.CopyTo(productBlock, 2);
				length += productBlock.Length;
			}

			byte[] result = new byte[length];
			int offset;
			// The first 4 bytes always hold the flags, so a reader can tell from them which fields
			// follow and in what order.
			byte[] fieldData = BitConverter.GetBytes((int)featureFlags);
			fieldData.CopyTo(result, 0);
			offset = 4;

			if ((featureFlags & LicenseFlags.HasEdition) != 0)
			{
				fieldData = BitConverter.GetBytes((int)edition);
				fieldData.CopyTo(result, offset);
				offset += 4;
			}
			if ((featureFlags & LicenseFlags.HasActivationDate) != 0)
			{
				fieldData = BitConverter.GetBytes(activationDate.ToFileTime());
				fieldData.CopyTo(result, offset);
				offset += 8;
			}
			if ((featureFlags & LicenseFlags.HasExpirationDate) != 0)
			{
				fieldData = BitConverter.GetBytes(expirationDate.ToFileTime());
				fieldData.CopyTo(result, offset);
				offset += 8;
			}
			if ((featureFlags & LicenseFlags.HasMachineCode) != 0)
			{
				fieldData = BitConverter.GetBytes((short)machineCodeBytes.Length);
				fieldData.CopyTo(result, offset);
				offset += 2;
				machineCodeBytes.CopyTo(result, offset);
				offset += machineCodeBytes.Length;
			}
			if ((featureFlags & LicenseFlags.HasMaxMachines) != 0)
			{
				fieldData = BitConverter.GetBytes(maxMachines);
				fieldData.CopyTo(result, offset);
				offset += 2;
			}
			if ((featureFlags & LicenseFlags.HasMaxUsers) != 0)
			{
				fieldData = BitConverter.GetBytes(maxUsers);
				fieldData.CopyTo(result, offset);
				offset += 2;
			}
			if ((featureFlags & LicenseFlags.HasMaxActivations) != 0)
			{
				fieldData = BitConverter.GetBytes(maxActivations);
				fieldData.CopyTo(result, offset);
				offset += 2;
			}
			if ((featureFlags & LicenseFlags.HasMaxVersion) != 0)
			{
				fieldData = BitConverter.GetBytes(maxVersion);
				fieldData.CopyTo(result, offset);
				offset += 2;
			}
			if ((featureFlags & LicenseFlags.HasTrialDays) != 0)
			{
				// Only the low byte is kept, so a trialDays of 300 is written as 44.
				result[offset] = (byte)trialDays;
				offset++;
			}
			if ((featureFlags & LicenseFlags.HasGraceDays) != 0)
			{
				fieldData = BitConverter.GetBytes(graceDays);
				fieldData.CopyTo(result, offset);
				offset += 2;
			}
			if ((featureFlags & LicenseFlags.HasMaxDays) != 0)
			{
				fieldData = BitConverter.GetBytes(maxDays);
				fieldData.CopyTo(result, offset);
				offset += 2;
			}
			if ((featureFlags & LicenseFlags.HasUserCount) != 0)
			{
				fieldData = BitConverter.GetBytes(userCount);
				fieldData.CopyTo(result, offset);
				offset += 2;
			}
			if ((featureFlags & LicenseFlags.HasUserData) != 0)
			{
				userDataBlock.CopyTo(result, offset);
				offset += userDataBlock.Length;
			}
			if ((featureFlags & LicenseFlags.HasDynamicKey) != 0 && dynamicKey != null && dynamicKey.Length > 0)
			{
				dynamicKey.CopyTo(result, offset);
				offset += dynamicKey.Length;
			}
			if ((featureFlags & LicenseFlags.AssemblyBound) != 0)
			{
				assemblyData.CopyTo(result, offset);
				offset += assemblyData.Length;
			}
			if ((featureFlags & LicenseFlags.HasServerEndpoint) != 0)
			{
				urlBlock.CopyTo(result, offset);
				offset += urlBlock.Length;
			}
			if ((featureFlags & LicenseFlags.HasFeatureBits) != 0)
			{
				// A one-byte count precedes the bits, which is why the FeatureBits setter caps the
				// array at 255 bytes.
				result[offset] = (byte)featureBits.Length;
				offset++;
				featureBits.CopyTo(result, offset);
				offset += featureBits.Length;
			}
			if ((featureFlags & LicenseFlags.HasTrialSpan) != 0)
			{
				fieldData = BitConverter.GetBytes(trialSpan.Ticks);
				fieldData.CopyTo(result, offset);
				offset += 8;
			}
			if ((featureFlags & LicenseFlags.HasProductName) != 0)
			{
				productBlock.CopyTo(result, offset);
				offset += productBlock.Length;
			}
			return result;
		}

		/// <summary>
		/// Setting a name turns on AssemblyBound, which makes ValidateLicense check the calling
		/// assembly and BuildLicenseData embed the name. Null turns it off.
		/// </summary>
		[ComVisible(false)]
		public AssemblyName AssemblyName
		{
			get
			{
				EnsureStatus();

				return assemblyName;
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				assemblyName = value;
				if (value == null)
					featureFlags &= ~LicenseFlags.AssemblyBound;
				else
					featureFlags |= LicenseFlags.AssemblyBound;
			}
		}

		[ComVisible(false)]
		public bool IsAssemblyBound
		{
			get
			{
				EnsureStatus();

				return ((featureFlags & LicenseFlags.AssemblyBound) != 0);
			}
		}

		[ComVisible(false)]
		public bool IsStrictMode
		{
			get
			{
				EnsureStatus();

				return ((featureFlags & LicenseFlags.StrictMode) != 0);
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);

				if (!value)
					featureFlags &= ~LicenseFlags.StrictMode;
				else
					featureFlags |= LicenseFlags.StrictMode;
			}
		}

		public Assembly CallerAssembly
		{
			// Overrides what FindCallerAssembly would find, because that method searches only
			// while this is null.
			get { return callerAssembly; }
			set { callerAssembly = value; }
		}

		[MethodImpl(MethodImplOptions.PreserveSig)]
		public void CopyFrom(SoftwareLicense source)
		{
			// CopyLicenseData calls Revoke(true) before the source's handles are taken over, so
			// this instance releases its own semaphore and timers first.
			CopyLicenseData(source);
			licenseKey = source.licenseKey;
			// The tracker and settings move to this instance along with their back-references, so
			// later persistence goes through this license's key.
			trial = source.trial;
			if (trial != null)
				trial.Store = this;
			settings = source.settings;
			if (settings != null)
				settings.storage = this;
			validationState = source.validationState;
			TakeOverHandles(source);
		}

		private void TakeOverHandles(SoftwareLicense source)
		{
			// Each handle is set to null on the source, so a later Revoke on the source cannot
			// release what this instance now owns.
			instanceSemaphore = source.instanceSemaphore;
			source.instanceSemaphore = null;
			validationTimer = source.validationTimer;
			source.validationTimer = null;
			graceTimer = source.graceTimer;
			source.graceTimer = null;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void CopyLicenseData(SoftwareLicense source)
		{
			// featureBits and assemblyName are cloned, while machineCodeBytes and dynamicKey are
			// shared by reference with the source. licenseKey is not copied here, and CopyFrom
			// copies it.
			featureFlags = source.featureFlags;
			edition = source.edition;
			featureBits = EncodingHelpers.CloneBytes(source.featureBits);
			activationDate = source.activationDate;
			expirationDate = source.expirationDate;
			machineCodeBytes = source.machineCodeBytes;
			maxMachines = source.maxMachines;
			userData = source.userData;
			dynamicKey = source.dynamicKey;
			maxUsers = source.maxUsers;
			maxActivations = source.maxActivations;
			maxVersion = source.maxVersion;
			trialDays = source.trialDays;
			graceDays = source.graceDays;
			maxDays = source.maxDays;
			userCount = source.userCount;
			urlPattern = source.urlPattern;
			trialSpan = source.trialSpan;
			assemblyName = source.assemblyName != null ? source.assemblyName.Clone() as AssemblyName : null;
			Revoke(true);
		}

		public LicenseStorageMode Storage
		{
			get { return storageMode; }
			set
			{
				// Changing storage invalidates both the cached status and the validation state and
				// releases handles, and it does so even when the same mode is assigned again.
				storageMode = value;
				validationState = StateFlags.Flag1;
				status = LicenseStatus.Unknown;
				Revoke();
			}
		}

		// ========================================================
		// Reads the license key from the configured storage
		// (file, registry or assembly resource)
		// ========================================================
		[MethodImpl(MethodImplOptions.PreserveSig)]
		public
			bool LoadLicense()
		{
			// Any exception, including the LicenseKey setter refusing serial text, leaves the
			// result false. Only the branch matching storageMode runs.
			bool
				returnValue =
					false;

			try
			{
				if (storageMode == LicenseStorageMode.FromFile)
				{
					// load from file
					using (StreamReader streamReader = File.OpenText(LicenseFilePath))
					{
						// Reads the whole file, and EncodingHelpers.FilterBase64Chars filters the
						// text before it is assigned.
						LicenseKey = EncodingHelpers.FilterBase64Chars(streamReader.ReadToEnd());
						returnValue = true;
					}
				}

				if (storageMode == LicenseStorageMode.FromRegistry)
				{
					string
						registryPath = RegistryKeyPath;

					Microsoft.Win32.RegistryKey
						registryKey =
							null;
					string
						valueName =
							null;

					// Tries the configured path, then the fallback. For example,
					// "HKCR\CLSID\{...}\InProcServer32" is retried as
					// "HKCU\Software\Classes\CLSID\{...}\InProcServer32". Any other path has no
					// fallback, which ends the loop.
					do
					{
						try
						{
							if (TryOpenRegistryKey(ref registryKey,
							                       ref valueName, registryPath,
							                       false))
								using (registryKey)
								{
									object
										value =
											registryKey.GetValue(valueName);

									if (value != null)
									{
										// A byte[] value is decoded as UTF-8, the form SaveLicense
										// writes. A string value is used directly. Other value
										// types leave the result false.
										if (value is byte[])
										{
											byte[] valueData = (byte[]) value;
											LicenseKey = EncodingHelpers.FilterBase64Chars(
												Encoding.UTF8.GetString(valueData, 0, valueData.Length)
												);
											returnValue = true;
										}
										else
											if (value is string)
											{
												LicenseKey = EncodingHelpers.FilterBase64Chars((string) value);
												returnValue = true;
											}
									}
								}
						}
						catch
						{
						}

						if (!returnValue)
							registryPath = GetFallbackRegistryPath(registryPath);
					} while (!returnValue && registryPath != null);
				}

				if (storageMode == LicenseStorageMode.FromAssembly)
				{
					string
						resourcePath = resourceKey;
					// The resource is read from the caller's assembly. If none was found, the null
					// reference throws and the method returns false.
					FindCallerAssembly();

					//watch for name,key!
					int
						indexKey =
							resourcePath.IndexOf(',');
					// Without a comma the text names a manifest resource stream, whose contents
					// are read as ASCII without filtering.
					if (indexKey == -1)
					{
						Stream
							stream =
								callerAssembly.GetManifestResourceStream(resourcePath);
						if (stream != null)
						{
							StreamReader
								streamResourceReader =
									new StreamReader(stream, Encoding.ASCII);
							LicenseKey = streamResourceReader.ReadToEnd();
							streamResourceReader.Close();
							stream.Close();

							returnValue = true;
						}
					}
					else
					{
						// With a comma the text is "resources,key". For example,
						// "App.Strings.resources,LicenseText" gives the base name "App.Strings"
						// and the entry "LicenseText".
						string
							resourceName =
								resourcePath.Substring(0, indexKey);
						resourceName =
							resourceName.Replace(".resources", "");
						string
							keyName =
								resourcePath.Substring(indexKey + 1);

						ResourceManager
							resourceManager =
								new ResourceManager(resourceName, callerAssembly);

						LicenseKey =
							resourceManager.GetObject(keyName) as string;
						resourceManager.ReleaseAllResources();
						returnValue =
							true;
					}
				}
			}
			catch
			{
			}

			return returnValue;
		}

		private
			string GetFallbackRegistryPath(string
			                               	registryPath)
		{
			// Only paths under HKCR\CLSID have a per-user equivalent. Every other path returns
			// null.
			if (registryPath.StartsWith("HKCR\\CLSID"
				))
				return registryPath.Replace("HKCR\\CLSID",
				                            "HKCU\\Software\\Classes\\CLSID");
			return null;
		}

		[MethodImpl(MethodImplOptions.PreserveSig)]
		public
			bool SaveLicense()
		{
			// Assume failure
			bool
				returnValue =
					false;
			try
			{
				if (storageMode == LicenseStorageMode.FromFile)
				{
					// File.CreateText overwrites any existing file with the raw key text.
					using (StreamWriter streamWriter = File.CreateText(LicenseFilePath))
					{
						streamWriter.Write(
							licenseKey);
						returnValue = true;
					}
				}

				if (storageMode == LicenseStorageMode.FromRegistry)
				{
					string
						registryPath = RegistryKeyPath;

					Microsoft.Win32.RegistryKey
						registryKey =
							null;
					string
						valueName =
							null;

					do
					{
						try
						{
							if (TryOpenRegistryKey(ref registryKey,
							                       ref valueName, registryPath, true))
								using (registryKey)
								{
									// Stored as UTF-8 bytes, which LoadLicense's byte[] branch
									// reads back.
									byte[] value =
										Encoding.UTF8.GetBytes(
											licenseKey);
									registryKey.SetValue(valueName, value);
									returnValue = true;
								}
						}
						catch
						{
						}

						if (!returnValue)
							registryPath = GetFallbackRegistryPath(registryPath);
					} while (!returnValue && registryPath != null);
				}

				// FromAssembly cannot be written. The exception is caught below, so the caller
				// just gets false.
				if (storageMode == LicenseStorageMode.FromAssembly)
				{
					// Cannot save back to an assembly itself
					throw new
						InvalidOperationException(
							"License cannot be saved when StorageMode is FromAssembly");
				}
			}
			catch
			{
			}

			return returnValue;
		}

		[MethodImpl(MethodImplOptions.PreserveSig)]
		public
			bool DeleteLicense()
		{
			// Assume failure
			bool
				returnValue =
					false;
			try
			{
				if (storageMode == LicenseStorageMode.FromFile)
				{
					try
					{
						if (File.Exists(LicenseFilePath))
						{
							File.Delete(LicenseFilePath);
							returnValue = true;
						}
					}
					catch
					{
					}
				}

				if (storageMode == LicenseStorageMode.FromRegistry)
				{
					Microsoft.Win32.RegistryKey
						registryKey =
							null;
					string
						valueName =
							null;
					string
						registryPath = RegistryKeyPath;

					do
					{
						try
						{
							if (TryOpenRegistryKey(ref registryKey,
							                       ref valueName, registryPath, true))
								using (registryKey)
								{
									// A value that is already missing does not throw, so the call
									// still reports true once the key opens.
									registryKey.DeleteValue(valueName, false);
									returnValue = true;
								}
						}
						catch
						{
						}

						if (!returnValue)
							registryPath = GetFallbackRegistryPath(registryPath);
					} while (!returnValue && registryPath != null);
				}
			}
			catch
			{
			}

			return returnValue;
		}

		private
			string GetDefaultLicenseFilePath()
		{
			try
			{
				// put the license file next to the executable
				string path = Application.ExecutablePath;
				// Puts the file next to the executable with the same base name, so
				// "C:\Apps\Tool.exe" gives "C:\Apps\Tool.license".
				string fileName =
					Path.GetFileNameWithoutExtension(path);
				path = Path.GetDirectoryName(path);
				path = Path.Combine(path,
				                    fileName + ".license");
				return path;
			}
			catch
			{
			}
			return String.Empty;
		}

		private
			string GetDefaultRegistryPath()
		{
			try
			{
				// The path has no '@' part, so TryOpenRegistryKey uses the key's default value.
				// The GUID text comes from the validation key.
				string
					registryPath =
						"HKCR\\CLSID\\" + EncodingHelpers.FormatGuid(validationKey) + "\\InProcServer32";
				return registryPath;
			}
			catch
			{
			}
			return String.Empty;
		}

		/// <summary>
		/// Set or get the path of the license file.
		/// </summary>
		public string
			LicenseFilePath
		{
			get
			{
				// The computed default is stored back into the field, so later reads return the
				// same path even if the executable path would change.
				if (licenseFilePath == null || licenseFilePath.Length == 0)
					licenseFilePath = GetDefaultLicenseFilePath();
				return licenseFilePath;
			}
			set { licenseFilePath = value; }
		}

		/// <summary>
		/// Set or get the resource name used when loading from the assembly.
		/// </summary>
		public string
			RegistryPath
		{
			// RegistryPath holds resourceKey, the resource name used by the FromAssembly branch of
			// LoadLicense.
			get { return resourceKey; }
			set { resourceKey = value; }
		}

		private
			bool TryOpenRegistryKey(
			ref Microsoft.Win32.RegistryKey registryKey, ref string
			                                             	valueName,
			string registryPath, bool create)
		{
			try
			{
				// A path needs at least one backslash. Text after the last '@' names the value,
				// and without an '@' the default value is used.
				int
					backSlashIndex =
						registryPath.LastIndexOf('\\');
				if (backSlashIndex == -1)
					return false;

				int
					separatorIndex =
						registryPath.LastIndexOf('@');

				if (separatorIndex == -1)
					valueName = String.Empty;
				else
				{
					valueName = registryPath.Substring(separatorIndex + 1);
					registryPath = registryPath.Substring(0, separatorIndex);
				}

				// The hive prefix plus its backslash is removed. For example,
				// "HKCU\Software\Example\App@License" opens CurrentUser, subkey
				// "Software\Example\App", value "License".
				if (registryPath.StartsWith("HKLM"))
				{
					registryKey = Microsoft.Win32.Registry.LocalMachine;
					registryPath = registryPath.Substring(5);
				}
				else
					if (registryPath.StartsWith("HKCR"))
					{
						registryKey = Microsoft.Win32.Registry.ClassesRoot;
						registryPath = registryPath.Substring(5);
					}
					else
						if (registryPath.StartsWith("HKCU"))
						{
							registryKey = Microsoft.Win32.Registry.CurrentUser;
							registryPath = registryPath.Substring(5);
						}
						else
							if (registryPath.StartsWith("HKU"))
							{
								registryKey = Microsoft.Win32.Registry.Users;
								registryPath = registryPath.Substring(4);
							}
							else
								return false;

				// create makes a writable key, creating it if missing. Otherwise the key is opened
				// read-only and may be null, which returns false. The caller disposes the key it
				// receives.
				if (create)
					registryKey = registryKey.CreateSubKey(registryPath);
				else
					registryKey = registryKey.OpenSubKey(registryPath, false);

				return registryKey != null;
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Return the registry path of the license storage area.
		/// </summary>
		public string
			RegistryKeyPath
		{
			get
			{
				// Falls back to the CLSID path derived from the validation key and stores it.
				if (registryKeyPath == null || registryKeyPath.Length == 0)
					registryKeyPath = GetDefaultRegistryPath();
				return registryKeyPath;
			}
			set { registryKeyPath = value; }
		}

		// ========================================================
		// The key used to verify the integrity of the license data
		// ========================================================
		public string
			ValidationKey
		{
			get { return validationKey; }
			set
			{
				// The null or empty check comes before any reset, so a rejected value leaves the
				// current state untouched.
				if (EncodingHelpers.IsNullOrEmpty(value))
					throw new ArgumentException("Validation key cannot be null or empty");

				validationState = StateFlags.Flag1;
				status = LicenseStatus.Unknown;
				Revoke();

				try
				{
					if (value == null)
						value = String.Empty;
					// The text must be Base64. On failure publicKey becomes null while
					// validationKey keeps its previous value, so CanUseLicense then fails.
					byte[] valueData = Convert.FromBase64String(value);
					if (!EncodingHelpers.IsNullOrEmpty(valueData))
					{
						publicKey = valueData;
						validationKey = value;
					}
				}
				catch
				{
					publicKey = null;
				}
			}
		}

		[MethodImpl(MethodImplOptions.PreserveSig)]
		public
			bool PromptForLicense(string
			                      	caption, string message)
		{
			// Uses ToggleState.Off, so the dialog is skipped while the license is usable.
			return PromptForLicense(caption, message,
			                        ToggleState.Off);
		}

		[MethodImpl(MethodImplOptions.PreserveSig)]
		public
			bool PromptForLicense(string
			                      	caption, string message,
			                      ToggleState mode)
		{
			LicenseDialogArgs
				dialogArgs =
					new LicenseDialogArgs(this);
			dialogArgs.Caption = caption;
			dialogArgs.Message = message;
			dialogArgs.Mode = mode;
			// Builds dialog arguments around this license and hands them to ShowLicenseDialog.
			return ShowLicenseDialog(dialogArgs);
		}

		[MethodImpl(MethodImplOptions.PreserveSig)]
		public
			bool PromptForLicense(
			LicenseDialogArgs dialogArgs)
		{
			// Lets the caller supply preconfigured dialog arguments.
			return ShowLicenseDialog(dialogArgs);
		}

		internal
			bool ShowLicenseDialog(
			LicenseDialogArgs dialogArgs)
		{
			// Don't show the dialog while the license is usable
			if (dialogArgs.Mode == ToggleState.Off && !IsTrialExpired())
				if (!(dialogArgs.IsSubscription && HasExpirationDate))
					return true;

			// Validation runs before the dialog opens, so the trial counters are already recorded
			// when it appears.
			EnsureValidated();
			dialogArgs.ShowDialog();

			// The dialog's own license must pass validation. For subscriptions, an expiration date
			// in the past also fails, even if validation passed.
			bool
				returnValue =
					dialogArgs.DialogResult != DialogResult.Cancel && !dialogArgs.License.IsValidationFailed();

			// Subscription-mode limited offline
			if (dialogArgs.IsSubscription && dialogArgs.License.HasExpirationDate &&
			    DateTime.Now > dialogArgs.License.ExpirationDate)
				returnValue = false;

			// Save the licensing context
			if (returnValue && LicenseKey != dialogArgs.License.LicenseKey)
			{
				// Only a different key is copied in and saved, so confirming the license already
				// in use writes nothing.
				CopyFrom(dialogArgs.License);
				SaveLicense();
			}

			// When the prompt fails but this license itself validated, the trial increments
			// recorded during validation are rolled back.
			if (!returnValue && !IsValidationFailed())
				Trial.RollBackIncrements();
			return returnValue;
		}

		[MethodImpl(MethodImplOptions.PreserveSig)]
		public
			bool IsTrialExpired()
		{
			// A license that does not open counts as expired. For a valid license the result is
			// simply whether TrialTracking is set.
			EnsureStatus();
			if (status != LicenseStatus.Valid)
				return true;

			return (featureFlags
			        & LicenseFlags.TrialTracking)
			       != 0;
		}

		[MethodImpl(MethodImplOptions.PreserveSig)]
		public
			bool IsValidationFailed()
		{
			// Reading ValidationState runs validation if needed, and any bit left in the state
			// counts as failure.
			if (ValidationState != StateFlags.None)
				return true;
			return (validationState
			        & StateFlags.Composite
				) != 0;
		}

		[MethodImpl(MethodImplOptions.PreserveSig)]
		public
			string EncryptValue(string
			                    	value)
		{
			if (EncodingHelpers.IsNullOrEmpty(value))
				return String.Empty;

			// The value is encoded as ASCII, so non-ASCII characters become '?'. The hash of the
			// plain bytes is prefixed to the RSA ciphertext, and DecryptValue later checks it.
			byte[] valueData = Encoding.ASCII.GetBytes(value);
			byte[] hashData = CryptoHelper.ComputeHash(
				valueData,
				32771);
			byte[] encryptedData = RsaCipher.Encrypt(valueData, publicKey);

			byte[] licCode = EncodingHelpers.ConcatArrays(new[]
			                                              {
			                                              	hashData,
			                                              	encryptedData
			                                              });

			return Convert.ToBase64String(licCode);
		}

		[MethodImpl(MethodImplOptions.PreserveSig)]
		public
			string DecryptValue(string
			                    	value)
		{
			if (EncodingHelpers.IsNullOrEmpty(value))
				return String.Empty;

			string
				licCode =
					null;
			byte[]
				valueData =
					Convert.FromBase64String(value);
			byte[] hashData,
			       encryptedData;
			// The first 16 bytes are the hash prefix written by EncryptValue, and the rest is the
			// ciphertext.
			EncodingHelpers.SplitBytesAt(valueData,
			                             out
			                             	hashData,
			                             out
			                             	encryptedData,
			                             16);

			byte[] decryptedData = RsaCipher.Decrypt(
				encryptedData,
				publicKey);
			byte[] expectedHash = CryptoHelper.ComputeHash(
				decryptedData,
				32771);

			// A mismatch returns null, not an empty string. Invalid Base64 throws to the caller,
			// and the service methods catch that.
			if (EncodingHelpers.MatchesAt(hashData, 0, expectedHash, 0,
				16))
				licCode = Encoding.ASCII.GetString(decryptedData,
				                                   0,
				                                   decryptedData.Length);

			return licCode;
		}

		internal static
			bool IsSerialFormat(string value)
		{
			// Check initial parameters
			if (value == null)
				return false;
			// Only length and Base32 decodability are checked; the decoded bytes are not examined.
			if (value.Length != SerialLength)
				return false;

			// Decode the serial
			byte[]
				licCode =
					EncodingHelpers.Base32Decode(value);

			if (licCode == null)
				return false;

			return true;
		}

		public static
			bool IsValidSerial(string value)
		{
			// The LicenseKey setter uses this to refuse serial text.
			return IsSerialFormat(value);
		}

		[MethodImpl(MethodImplOptions.PreserveSig)]
		public
			bool HasEdition(
			Edition requiredEdition, bool allowHigher)
		{
			// Outside edit mode, a license that does not open has no editions.
			if (!allowEdit && !EnsureStatus())
				return false;
			if (edition == Edition.None)
				return false;

			// An overlap of enum bits passes. With allowHigher, a numerically larger edition also
			// passes: an edition of 4 against a required 2 shares no bit but passes.
			return (edition & requiredEdition) != 0
			       || (allowHigher && edition > requiredEdition);
		}

		[MethodImpl(MethodImplOptions.PreserveSig)]
		public
			bool HasFeature(int
			                	featureIndex)
		{
			// Requires that exact feature bit, with no upward compatibility.
			return HasFeature(featureIndex, false);
		}

		[MethodImpl(MethodImplOptions.PreserveSig)]
		public
			bool HasFeature(int featureIndex, bool allowHigher)
		{
			if (!allowEdit && !EnsureStatus())
				return false;

			if (featureBits == null)
				return false;

			try
			{
				// Feature indexes start at 1. Index 10 becomes bit 9, which is byte 1, bit 1.
				featureIndex--;
				int
					byteIndex =
						featureIndex/8;
				int
					bitIndex =
						featureIndex%8;

				// If the index is beyond the end of the license, it means never
				// licensed
				if (byteIndex >= featureBits.Length)
					return false;

				// Check if it is specifically licensed
				bool
					returnValue =
						(featureBits[byteIndex] & (1 << bitIndex)) > 0;
				if (returnValue == true)
					return returnValue;

				// Check for upward compatibility
				if (allowHigher)
				{
					// Check if any of the higher bits are set
					int
						bitMask =
							(1 << bitIndex);
					// Bit bitIndex is clear here, so a byte value above its mask means a higher
					// bit is set. For example, with mask 2, byte 0x05 passes through bit 2, while
					// byte 0x01 does not.
					if (featureBits[byteIndex] > bitMask)
						return true;

					// Any non-zero later byte also counts as a higher feature.
					for (int i = byteIndex + 1; i < featureBits.Length; i++)
						if (featureBits[i] != 0)
							return true;
				}
			}
			catch
			{
				// Ignore errors - they are caused by invalid indexes
			}

			return false;
		}

		[MethodImpl(MethodImplOptions.PreserveSig)]
		public
			bool GetLicenseFromProfile(string profileName,
			                           string userData)
		{
			// Only a null profile name throws, and it does so outside the try. A null userData is
			// sent as an empty string.
			if (profileName == null)
				throw new
					ArgumentNullException(
						"profileName"
						);
			if (userData == null)
				userData = String.Empty;

			bool
				returnValue =
					false;

			try
			{
				string[]
					key =
						{
							"profileName",
							"userData",
							"machineCodeString",
							"settingsFilePath"
						};
				string[]
					values =
						{
							EncryptValue(profileName),
							EncryptValue(userData),
							GetMachineCodeBase64(),
							settingsFileKey
						};
				string
					response =
						CallLicenseService(
							"GetLicenseFromProfile",
							key,
							values
							);

				// The reply is decrypted and hash-checked, and only a non-empty result replaces
				// the license key.
				response = DecryptValue(response);

				if (response != null && response.Length > 0)
				{
					LicenseKey = response;
					returnValue = true;
				}
			}
			catch
			{
			}
			return returnValue;
		}

		[MethodImpl(MethodImplOptions.PreserveSig)]
		public string
			ToBase64(byte[]
			         	data)
		{
			// Thin wrappers over Base64 and EncodingHelpers.Base32 so callers can convert license
			// text.
			return Convert.ToBase64String(data);
		}

		[MethodImpl(MethodImplOptions.PreserveSig)]
		public byte[]
			FromBase64(string
			           	value)
		{
			return Convert.FromBase64String(value);
		}

		[MethodImpl(MethodImplOptions.PreserveSig)]
		public
			string ToBase32(byte[]
			                	data)
		{
			return EncodingHelpers.Base32Encode(data);
		}

		[MethodImpl(MethodImplOptions.PreserveSig)]
		public byte[]
			FromBase32(string
			           	value)
		{
			return EncodingHelpers.Base32Decode(value);
		}

		public
			string DecodeFromBase64(string
			                        	base64Value)
		{
			string
				result =
					null;
			try
			{
				// Converts Base64 text into Base32 text, returning null on any decoding error.
				byte[]
					licCode =
						Convert.FromBase64String(base64Value);
				if (licCode != null)
					result = EncodingHelpers.Base32Encode(licCode);
			}
			catch
			{
			}
			return result;
		}

		public
			string EncodeToBase64(string
			                      	base32Value)
		{
			string
				result =
					null;
			try
			{
				// The reverse of DecodeFromBase64: Base32 text in, Base64 text out, null on
				// failure.
				byte[]
					licCode =
						EncodingHelpers.Base32Decode(base32Value);
				if (licCode != null)
					result = Convert.ToBase64String(licCode);
			}
			catch
			{
			}
			return result;
		}

		[ComVisible(false)]
		public
			Hashtable GetUserDataTable(string
			                           	separator)
		{
			EnsureStatus();
			// Opens the license first, so the table reflects its user data.
			return ParseUserData(userData, separator);
		}

		public static
			Hashtable ParseUserData(
			string value, string separator)
		{
			try
			{
				Hashtable
					hashtable =
						new Hashtable();
				// Empty input gives an empty table. Only a thrown exception gives null.
				if (EncodingHelpers.IsNullOrEmpty(value))
					return hashtable;
				string[]
					elements =
						EncodingHelpers.SplitByDelimiters(value, new[] { separator });
				foreach (string element in elements)
				{
					string[]
						nameValue =
							element.Split('=');
					// Entries must contain exactly one '='. With separator ";", "a=1;b=2;c;x=1=2"
					// gives a→1 and b→2. A repeated name keeps its last value.
					if (nameValue.Length == 2)
						hashtable[nameValue[0]] = nameValue[1];
				}
				return hashtable;
			}
			catch
			{
			}
			return null;
		}

		public
			void ResetTrial()
		{
			EnsureStatus();
			// Only licenses with TrialTracking have a tracker to reset.
			if ((featureFlags
			     & LicenseFlags.
			     	TrialTracking)
			    != 0)
				Trial.Reset();
		}

		public
			bool IsTrialActive()
		{
			EnsureStatus();
			// The tracker is consulted only when TrialTracking is set, so other licenses never
			// build one.
			return (featureFlags
			        & LicenseFlags.TrialTracking)
			       != 0 && Trial.IsTrialActive;
		}

		public
			bool IsLicenseDisabled()
		{
			// Starts at true, so any failure to reach the service or to decrypt the reply reports
			// the license as disabled.
			bool
				result =
					true;
			try
			{
				string[]
					key =
						{
							"licenseCode",
							"settingsFilePath"
						};
				string[]
					values =
						{
							EncryptValue(licenseKey),
							settingsFileKey
						};
				string
					response =
						CallLicenseService("IsLicenseDisabled", key, values);

				if (!EncodingHelpers.IsNullOrEmpty(response))
				{
					response = DecryptValue(response);
					if (!EncodingHelpers.IsNullOrEmpty(response))
						result = bool.Parse(response);
				}
			}
			catch
			{
			}
			return result;
		}

		public
			int GetActivationCount()
		{
			// Int32.MaxValue is returned whenever the count cannot be obtained or parsed.
			int
				result =
					Int32.MaxValue;
			try
			{
				string[]
					key =
						{
							"licenseCode",
							"machineCodeString",
							"settingsFilePath"
						};
				string[]
					values =
						{
							EncryptValue(licenseKey),
							Convert.ToBase64String(GetMachineCode()),
							settingsFileKey
						};
				string
					response =
						CallLicenseService(
							"GetCurrentActivationCount",
							key,
							values
							);

				if (!EncodingHelpers.IsNullOrEmpty(response))
				{
					response = DecryptValue(response);
					if (!EncodingHelpers.IsNullOrEmpty(response))
						result = int.Parse(response);
				}
			}
			catch
			{
			}
			return result;
		}

		public
			string DeactivateLicense()
		{
			bool
				returnValue =
					false;
			try
			{
				EnsureStatus();

				// The local revocation marker is created before the service is called, and it
				// stays even if the service refuses. ValidateLicense then raises Flag262144 for
				// this key.
				if (CreateRegistryEntry())
				{
					string[]
						key =
							{
								"licenseCode",
								"machineCodeString",
								"settingsFilePath"
							};
					string[]
						values =
							{
								EncryptValue(licenseKey),
								Convert.ToBase64String(GetMachineCode()),
								settingsFileKey
							};
					string
						response =
							CallLicenseService("Deactivate", key, values);

					if (!EncodingHelpers.IsNullOrEmpty(response))
					{
						response = DecryptValue(response);
						if (!EncodingHelpers.IsNullOrEmpty(response))
							returnValue = bool.Parse(response);
					}
				}
			}
			catch
			{
			}

			// A reactivation ticket is returned only when the service answers true. Otherwise the
			// result is null.
			if (returnValue)
				return CreateReactivationTicket();
			return null;
		}

		// ========================================================
		// Returns a ticket that can be used to reactivate
		// after a deactivation
		// ========================================================
		public
			string GetLicenseKeyForProfile()
		{
			// Creates the revocation marker and returns a ticket without contacting the service.
			try
			{
				EnsureStatus();
				if (CreateRegistryEntry())
					return CreateReactivationTicket();
			}
			catch
			{
			}
			return null;
		}

		internal
			string CreateReactivationTicket()
		{
			byte[]
				targetCode,
				licCode;
			string
				encodedTarget,
				ticket;
			try
			{
				byte[][]
					dataArrays =
						{
							ticketSalt,
							publicKey
						};
				// The hash covers the salt and the public key, and every other byte of it is kept
				// as the verification code that ApplyReactivationTicket reads from the first 8
				// bytes.
				targetCode =
					CryptoHelper.ComputeHash(dataArrays, 32771);
				targetCode =
					EncodingHelpers.TakeEveryOther(targetCode);
				dataArrays =
					new[]
					{
						targetCode,
						ticketSalt
					};
				licCode =
					EncodingHelpers.ConcatArrays(dataArrays);
				encodedTarget =
					EncodingHelpers.Base32Encode(licCode);
				// The Base32 text is grouped with '-' every 5 characters for readability.
				encodedTarget =
					EncodingHelpers.ChunkWithSeparator(encodedTarget, "-", 5);
				ticket = encodedTarget;
			}
			catch
			{
				return null;
			}
			return ticket;
		}

		internal
			bool ApplyReactivationTicket(string
			                             	ticket)
		{
			byte[]
				targetData,
				targetCode,
				candidateData,
				candidateCode;

			try
			{
				targetData = EncodingHelpers.Base32Decode(ticket);

				// Extract the code
				candidateCode = new byte[8];
				// The first 8 bytes are the code and the rest is the data. A ticket shorter than 8
				// bytes throws, and the method returns false.
				Buffer.BlockCopy(targetData, 0, candidateCode, 0, 8);

				// Extract the data
				candidateData = new byte[targetData.Length - 8];
				Buffer.BlockCopy(targetData, 8, candidateData, 0, candidateData.Length);

				// Generate and check the verification code
				byte[][]
					dataArrays =
						{
							candidateData,
							publicKey
						};
				targetCode =
					CryptoHelper.ComputeHash(dataArrays,
					                         32771);
				targetCode =
					EncodingHelpers.TakeEveryOther(targetCode);

				// The code is recomputed from the data and this license's public key. Any
				// difference rejects the ticket before anything is applied.
				if (!EncodingHelpers.MatchesAt(candidateCode, 0, targetCode, 0, candidateCode.Length))
					return false;

				// Apply the values to local cache
				ApplyLicenseData(candidateData);
				// After ApplyLicenseData the key is blanked, and the state is marked valid
				// directly, bypassing EnsureStatus and ValidateLicense.
				licenseKey = string.Empty;

				validationState = StateFlags.None;
				status = LicenseStatus.Valid;
			}
			catch
			{
				return false;
			}
			return true;
		}

		// The registry key used to identify this activation
		private
			void EnsureClsidKey()
		{
			// Derived from the license key once. The LicenseKey setter and Reset set it to null so
			// it is rebuilt.
			if (clsidKey == null)
				clsidKey = EncodingHelpers.FormatGuid(licenseKey, true);
		}

		// Check revoked
		internal
			bool HasClassesRootEntry()
		{
			// Checks the machine-wide view first, then the per-user classes key. Errors count as
			// not found.
			EnsureClsidKey();

			Microsoft.Win32.RegistryKey
				revocationKey =
					null;
			try
			{
				revocationKey =
					Registry.ClassesRoot.OpenSubKey("CLSID\\"
					                                + clsidKey);

				if (revocationKey != null)
				{
					revocationKey.Close();
					return true;
				}
			}
			catch {}
			
			// local user
			Microsoft.Win32.RegistryKey userRevocationKey = null;
			try
			{
				userRevocationKey =
					Registry.CurrentUser.OpenSubKey("Software\\Classes\\CLSID\\"
					                                + clsidKey);

				if (userRevocationKey != null)
				{
					userRevocationKey.Close();
					return true;
				}
			}
			catch {}

			return false;
		}

		internal
			bool CreateRegistryEntry()
		{
			// Tries HKCR first. If creation there fails or throws, the per-user classes key is
			// used. Reports false only when both fail.
			EnsureClsidKey();

			Microsoft.Win32.RegistryKey
				revocationKey =
					null;
			try
			{
			revocationKey =
				Registry.ClassesRoot.CreateSubKey("CLSID\\"
				                                  + clsidKey);
			
			if (revocationKey != null)
			{
				revocationKey.Close();
				return true;
			}
			}
			catch {}

			// local user
			Microsoft.Win32.RegistryKey userRevocationKey = null;
			try
			{
				userRevocationKey =
					Registry.CurrentUser.CreateSubKey("Software\\Classes\\CLSID\\"
					                                  + clsidKey);
				if (userRevocationKey != null)
				{
					userRevocationKey.Close();
					return true;
				}
			}
			catch {}

			return false;
		}

		public
			bool RemoveRegistration()
		{
			EnsureClsidKey();
			bool
				classesRootValueWasRemoved =
					false;
			bool
				currentUserValueWasRemoved =
					false;

			// local machine
			try
			{
			// DeleteSubKey with throwOnMissing false succeeds when the key is absent, so removing
			// a marker that never existed still reports true.
			Registry.ClassesRoot.DeleteSubKey("CLSID\\"
			                                  + clsidKey,
			                                  false);
			classesRootValueWasRemoved =
				true;
			}
			catch {}
			
			// local user
			try
			{
			Registry.CurrentUser.DeleteSubKey("Software\\Classes\\CLSID\\"
			                                  + clsidKey,
			                                  false);
			currentUserValueWasRemoved =
				true;
			}
			catch {}

			return currentUserValueWasRemoved || classesRootValueWasRemoved;
		}

		/// <summary>
		/// Returns null unless there is an error with the service, based on online
		/// communication results. This is designed for diagnostic purposes.
		/// </summary>
		public
			Exception PingLicenseService()
		{
			// The reply is not decrypted. "true" yields null, "false" yields a generic error, and
			// any other text becomes the exception message. Transport errors are returned as the
			// exception itself.
			Exception
				exception =
					null;

			try
			{
				string[]
					key =
						{
							"settingsFilePath"
						};
				string[]
					values =
						{
							settingsFileKey
						};
				string
					response =
						CallLicenseService(
							"PingLicenseService",
							key,
							values
							);
				if (EncodingHelpers.IsNullOrEmpty(response))
					exception = new
					            	Exception(
					              		"Generic error");
				if (response == "false")
					exception = new
					            	Exception(
					              		"Generic error");
				else if (response == "true")
					exception = null;
				else
					exception = new Exception(response);
			}
			catch (Exception E)
			{
				exception = E;
			}

			return exception;
		}

		/// <summary>
		/// Asks the license service to enable the current license.
		/// </summary>
		public
			bool EnableLicense()
		{
			// Returns the service's decrypted boolean, and false on any failure.
			try
			{
				string[]
					keys =
						{
							"licenseCode",
							"machineCodeString",
							"settingsFilePath"
						};
				string[]
					values =
						{
							EncryptValue(licenseKey),
							Convert.ToBase64String(GetMachineCode()),
							settingsFileKey
						};
				string
					responseText =
						CallLicenseService("EnableLicense", keys, values);
				if (!EncodingHelpers.IsNullOrEmpty(responseText))
				{
					responseText = DecryptValue(responseText);
					if (!EncodingHelpers.IsNullOrEmpty(responseText))
						return bool.Parse(responseText);
				}
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Asks the license service to disable the current license.
		/// </summary>
		public
			bool DisableLicense()
		{
			// Same request as EnableLicense with a different method name, and false on any
			// failure.
			try
			{
				string[]
					key =
						{
							"licenseCode",
							"machineCodeString",
							"settingsFilePath"
						};
				string[]
					values =
						{
							EncryptValue(licenseKey),
							Convert.ToBase64String(GetMachineCode()),
							settingsFileKey
						};
				string
					response =
						CallLicenseService("DisableLicense", key, values);

				if (!EncodingHelpers.IsNullOrEmpty(response))
				{
					response = DecryptValue(response);
					if (!EncodingHelpers.IsNullOrEmpty(response))
						return (bool.Parse(response));
				}
			}
			catch
			{
			}
			return false;
		}

		private
			bool CheckServerTime()
		{
			try
			{
				string[]
					key =
						{
							"settingsFilePath"
						};
				string[]
					values =
						{
							settingsFileKey
						};
				string
					response =
						CallLicenseService("GetServerTime", key, values);
				if (!EncodingHelpers.IsNullOrEmpty(response))
				{
					string
						serverTimeText =
							DecryptValue(response);
					if (!EncodingHelpers.IsNullOrEmpty(serverTimeText))
					{
						// The decrypted reply is a file time. For example, server 12:00 and local
						// 15:30 differ by 3.5 hours and pass, while local 17:00 differs by 5 and
						// fails.
						long
							serverFileTime =
								long.Parse(serverTimeText);
						DateTime
							serverTime =
								DateTime.FromFileTime(serverFileTime);

						TimeSpan
							timeDiff =
								serverTime - DateTime.Now;

						if (Math.Abs(timeDiff.TotalHours) <= 4)
							return true;
					}
				}
			}
			catch (Exception E)
			{
				// Remember the exception
				errorTable[StateFlags.Flag4194304] = E;
			}
			return false;
		}

		public
			string SettingsFileKey
		{
			get { return settingsFileKey; }
			set
			{
				// Null is stored as an empty string so the form field is always present.
				settingsFileKey = value;
				if (settingsFileKey == null)
					settingsFileKey = String.Empty;
			}
		}

		protected internal
			byte[] LoadCustomState()
		{
			// Reads the key's default value. A missing key or a non-byte[] value gives null.
			using (Microsoft.Win32.RegistryKey registryKey = OpenCustomStateKey(false))
			{
				if (registryKey != null)
				{
					object
						value =
							registryKey.GetValue(null);
					return value as byte[];
				}
			}
			return null;
		}

		protected internal
			void SaveCustomState(byte[]
			                     	data)
		{
			using (Microsoft.Win32.RegistryKey registryKey = OpenCustomStateKey(true))
				if (registryKey != null)
					registryKey.SetValue(null, data);
		}

		private
			Microsoft.Win32.RegistryKey OpenCustomStateKey(
			bool create)
		{
			// The key name comes from the license key plus "Custom", which keeps it apart from the
			// trial state key built from the bare license key.
			string
				keyName =
					EncodingHelpers.FormatGuid(licenseKey + "Custom");
			Microsoft.Win32.RegistryKey
				registryKey =
					null;
			try
			{
				if (create)
					registryKey =
						Microsoft.Win32.Registry.ClassesRoot.
							CreateSubKey("CLSID\\"
							             + keyName + "\\InProcServer32");
				else
					registryKey =
						Microsoft.Win32.Registry.ClassesRoot.
							OpenSubKey("CLSID\\"
							           + keyName + "\\InProcServer32", false);
			}
			catch
			{
			}

			// HKCR is tried first, then the per-user classes key. The method returns null when
			// neither opens, and the callers' using blocks accept null.
			if (registryKey == null)
				try
				{
					if (create)
						registryKey =
							Microsoft.Win32.Registry.CurrentUser.
								CreateSubKey("Software\\Classes\\CLSID\\"
								             + keyName + "\\InProcServer32");
					else
						registryKey =
							Microsoft.Win32.Registry.CurrentUser.
								OpenSubKey("Software\\Classes\\CLSID\\"
								           + keyName + "\\InProcServer32", false);
				}
				catch
				{
				}

			return registryKey;
		}

		protected internal
			byte[] LoadTrialState()
		{
			// Same storage pattern as LoadCustomState, under the key built from the bare license
			// key.
			using (Microsoft.Win32.RegistryKey registryKey = OpenTrialStateKey(false))
			{
				if (registryKey != null)
				{
					object
						value =
							registryKey.GetValue(null);
					return value as byte[];
				}
			}
			return null;
		}

		protected internal
			void SaveTrialState(byte[]
			                    	data)
		{
			// Writes the default value, creating the key if needed. Nothing is written when
			// neither hive can be opened.
			using (Microsoft.Win32.RegistryKey registryKey = OpenTrialStateKey(true))
				if (registryKey != null)
					registryKey.SetValue(null, data);
		}

		private
			Microsoft.Win32.RegistryKey OpenTrialStateKey(
			bool create)
		{
			// The same license key always maps to the same GUID-style name, so trial state
			// survives restarts.
			string
				keyName =
					EncodingHelpers.FormatGuid(licenseKey);
			Microsoft.Win32.RegistryKey
				registryKey =
					null;
			try
			{
				if (create)
					registryKey =
						Microsoft.Win32.Registry.ClassesRoot.
							CreateSubKey("CLSID\\"
							             + keyName + "\\InProcServer32");
				else
					registryKey =
						Microsoft.Win32.Registry.ClassesRoot.
							OpenSubKey("CLSID\\"
							           + keyName + "\\InProcServer32", false);
			}
			catch
			{
			}

			if (registryKey == null)
				try
				{
					if (create)
						registryKey =
							Microsoft.Win32.Registry.CurrentUser.
								CreateSubKey("Software\\Classes\\CLSID\\"
								             + keyName + "\\InProcServer32");
					else
						registryKey =
							Microsoft.Win32.Registry.CurrentUser.
								OpenSubKey("Software\\Classes\\CLSID\\"
								           + keyName + "\\InProcServer32", false);
				}
				catch
				{
				}

			return registryKey;
		}

		public
			string HasServerEndpoint
		{
			// HasServerEndpoint holds the '#'-separated URL pattern text, and setting it toggles
			// the flag that enables the URL lock.
			get
			{
				EnsureStatus();
				return urlPattern;
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);
				urlPattern = value;
				if (urlPattern != null && urlPattern.Length > 0)
					featureFlags |= LicenseFlags.HasServerEndpoint;
				else
					featureFlags &= ~LicenseFlags.HasServerEndpoint;
			}
		}

		public bool IsUrlLocked
		{
			get
			{
				EnsureStatus();
				// Reports the same flag that the HasServerEndpoint setter controls.
				return ((featureFlags
					& LicenseFlags.HasServerEndpoint)
					!= 0);
			}
		}

		public
			bool IsTimeChecked
		{
			// When set, ValidateLicense rejects activation dates more than 4 hours ahead of the
			// local clock.
			get
			{
				EnsureStatus();
				return ((featureFlags
					& LicenseFlags.TimeChecked)
					!= 0);
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);
				if (value)
					featureFlags |= LicenseFlags.TimeChecked;
				else
					featureFlags &= ~LicenseFlags.TimeChecked;
			}
		}

		public
			bool IsServerTimeChecked
		{
			// When set, ValidateLicense asks the service for its time.
			get
			{
				EnsureStatus();
				return ((featureFlags
					& LicenseFlags.ServerTimeChecked)
					!= 0);
			}
			set
			{
				if (!allowEdit)
					throw new InvalidOperationException(SettingNotAllowedMessage);
				if (value)
					featureFlags |= LicenseFlags.ServerTimeChecked;
				else
					featureFlags &= ~LicenseFlags.ServerTimeChecked;
			}
		}

		// ========================================================
		// Used to store arbitrary key-value strings with the license
		// ========================================================

		public
			void SetCustomValue(string key,
			                    string value)
		{
			// Each call persists immediately, so the value survives even if the process ends right
			// after.
			if (key == null)
				throw new ArgumentNullException(
					"key");
			Settings.values[key] = value;
			Settings.Persist();
		}

		public
			bool TryGetCustomValue(string key, out string value)
		{
			if (key == null)
				throw new ArgumentNullException(
					"key");
			// A stored value that is not a string still returns true, with value set to null.
			value = null;
			if (Settings.values.ContainsKey(key))
			{
				value = Settings.values[key] as string;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Removes the value with the specified key from the text container.
		/// </summary>
		public
			void RemoveCustomValue(string
			                       	key)
		{
			// Unlike SetCustomValue and ClearCustomValues, removal does not call Persist.
			if (key == null)
				throw new ArgumentNullException(
					"key");
			Settings.values.Remove(key);
		}

		/// <summary>
		/// Removes all values from the text container.
		/// </summary>
		public
			void ClearCustomValues()
		{
			// Clears every custom value and persists the empty table.
			Settings.values.Clear();
			Settings.Persist();
		}

		#endregion
	}
}
