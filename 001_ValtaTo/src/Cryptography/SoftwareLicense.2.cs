/*
 * Decodes a licence payload into the licence's fields and forwards trial-state, custom-state and
 * revocation calls to members kept elsewhere in the class. The payload starts with a flags int.
 * After that, only the fields whose flag is set follow, each read in a fixed order, so the
 * sequence of checks in ApplyLicenseData is the byte layout itself.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Cryptography
{
	internal sealed partial class SoftwareLicense
	{
		// Called by CryptoHelper.TryOpen once the licence code's signature has been verified.
		internal void SetKeyData(byte[] data)
		{
			ApplyLicenseData(data);
		}

		/// <summary>
		/// Reads licence data in the layout BuildLicenseData writes.
		/// </summary>
		internal void ApplyLicenseData(byte[] data)
		{
			// BinaryReader reads little-endian. If the data is too short, the fixed-size reads
			// throw EndOfStreamException, while ReadBytes just returns fewer bytes.
			BinaryReader reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8);
			// Every later read depends on these flags, so reordering or skipping a check shifts
			// all the fields that follow it.
			featureFlags = (LicenseFlags)reader.ReadInt32();
			if (Has(LicenseFlags.HasEdition))
				edition = EncodingHelpers.ParseEdition(reader.ReadBytes(4));
			if (Has(LicenseFlags.HasActivationDate))
				activationDate = DateTime.FromFileTime(reader.ReadInt64());
			if (Has(LicenseFlags.HasExpirationDate))
				expirationDate = DateTime.FromFileTime(reader.ReadInt64());
			// The field is stored as an Int16 byte count followed by that many bytes, and a
			// negative count makes ReadBytes throw.
			if (Has(LicenseFlags.HasMachineCode))
				machineCodeBytes = reader.ReadBytes(reader.ReadInt16());
			if (Has(LicenseFlags.HasMaxMachines))
				maxMachines = reader.ReadInt16();
			if (Has(LicenseFlags.HasMaxUsers))
				maxUsers = reader.ReadInt16();
			if (Has(LicenseFlags.HasMaxActivations))
				maxActivations = reader.ReadInt16();
			if (Has(LicenseFlags.HasMaxVersion))
				maxVersion = reader.ReadInt16();
			// The trial days are a single byte, so they range from 0 to 255, unlike the Int16
			// counts around them.
			if (Has(LicenseFlags.HasTrialDays))
				trialDays = reader.ReadByte();
			if (Has(LicenseFlags.HasGraceDays))
				graceDays = reader.ReadInt16();
			if (Has(LicenseFlags.HasMaxDays))
				maxDays = reader.ReadInt16();
			if (Has(LicenseFlags.HasUserCount))
				userCount = reader.ReadInt16();
			if (Has(LicenseFlags.HasUserData))
				userData = ReadText(reader);
			// The key is read only when no product name is present, and its byte count is the size
			// field of publicKey divided by 8, so 1024 reads 128 bytes.
			if (Has(LicenseFlags.HasDynamicKey) && !Has(LicenseFlags.HasProductName))
				dynamicKey = reader.ReadBytes(CryptoHelper.ReadSizeField(publicKey) / 8);
			if (Has(LicenseFlags.AssemblyBound))
			{
				assemblyMatchFlags = (AssemblyMatchFlags)reader.ReadByte();
				assemblyName = new AssemblyName();
				if ((assemblyMatchFlags & AssemblyMatchFlags.Name) != 0)
					assemblyName.Name = reader.ReadString();
				int[] version = { 0, 0, -1, -1 };
				// The test shifts Major left by part, so it checks Major, Minor, Build and
				// Revision (2, 4, 8, 16) in turn. Missing Major and Minor stay 0, and missing
				// Build and Revision stay -1. For example, match flags 7 (Name, Major, Minor) read
				// two ints.
				for (int part = 0; part < 4; part++)
					if (((int)assemblyMatchFlags & ((int)AssemblyMatchFlags.Major << part)) != 0)
						version[part] = reader.ReadInt32();
				// The constructor is chosen by which trailing parts were read. If Revision is
				// present without Build, Build stays -1 and the four-part Version constructor
				// throws ArgumentOutOfRangeException.
				assemblyName.Version = version[3] >= 0 ? new Version(version[0], version[1], version[2], version[3])
					: version[2] >= 0 ? new Version(version[0], version[1], version[2]) : new Version(version[0], version[1]);
				if ((assemblyMatchFlags & AssemblyMatchFlags.PublicKeyToken) != 0)
					assemblyName.SetPublicKeyToken(reader.ReadBytes(8));
			}
			if (Has(LicenseFlags.HasServerEndpoint))
				urlPattern = ReadText(reader);
			// The field is a single length byte, so at most 255 bytes, followed by the bits.
			if (Has(LicenseFlags.HasFeatureBits))
				featureBits = reader.ReadBytes(reader.ReadByte());
			// The value is stored as a tick count.
			if (Has(LicenseFlags.HasTrialSpan))
				trialSpan = new TimeSpan(reader.ReadInt64());
			if (Has(LicenseFlags.HasProductName))
				ProductName = ReadText(reader);
		}

		private bool Has(LicenseFlags flag)
		{
			// Returns true when any bit of flag is set in featureFlags.
			return (featureFlags & flag) != 0;
		}

		private static string ReadText(BinaryReader reader)
		{
			// Text is stored as an unsigned 16-bit byte count, so up to 65535 bytes, followed by
			// UTF-8 bytes.
			return Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadUInt16()));
		}

		// Trial usage state (UsageTracker)
		internal byte[] Load()
		{
			return LoadTrialState();
		}

		internal void Save(byte[] data)
		{
			SaveTrialState(data);
		}

		// Custom values (StateContainer)
		internal byte[] LoadState()
		{
			return LoadCustomState();
		}

		internal void SaveState(byte[] data)
		{
			SaveCustomState(data);
		}

		internal void Release()
		{
			Revoke();
		}

		// True when GetLicenseBlob, not the licence key, is what a design-time licence saves.
		internal bool UseLicenseBlob
		{
			get
			{
				EnsureStatus();
				// EnsureStatus runs before featureFlags and dynamicKey are read.
				return Has(LicenseFlags.HasProductName) || dynamicKey != null;
			}
		}
	}
}
