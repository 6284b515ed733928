/*
 * A System.ComponentModel license provider that serves SoftwareLicense objects cached per Type in
 * static collections. Callers register licenses with CacheLicense and assemblies with AddAssembly
 * before the license manager asks. At design time, the cached license's key or blob is written
 * into the license context. At run time, the key is restored from the context or from ".licenses"
 * manifest resources of the registered assemblies. The license is then wrapped in RuntimeLicense,
 * whose Dispose calls Release.
 */
using System;
using System.Runtime.InteropServices;
using ValtaTo.Interfaces;
using System.ComponentModel;

namespace Cryptography
{
    [ComVisible(false)]
    internal sealed class CachedLicenseProvider : System.ComponentModel.LicenseProvider
    {
        /// <summary>
        /// Static and shared by all provider instances, keyed by Type, with no locking; a later
        /// CacheLicense for the same type replaces the earlier one.
        /// </summary>
        internal static System.Collections.Hashtable LicensesByType = new System.Collections.Hashtable();
        /// <summary>
        /// Scanned in insertion order at run time; a later matching resource overwrites a key found
        /// earlier.
        /// </summary>
        internal static System.Collections.ArrayList LicenseAssemblies = new System.Collections.ArrayList();
        
        public CachedLicenseProvider()
        {
        }

        public static void AddAssembly(System.Reflection.Assembly assembly)
        {
            LicenseAssemblies.Add(assembly);
        }

        public static void CacheLicense(Type type, SoftwareLicense license)
        {
            LicensesByType[type] = license;
        }

        public static SoftwareLicense GetCachedLicense(Type type)
        {
            return LicensesByType[type] as SoftwareLicense;
        }

        /// <summary>
        /// Returns null when no license is cached for the type at design time, or when any step
        /// throws, because the catch swallows the exception.
        /// </summary>
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            try
            {
                SoftwareLicense license = null;
                license = LicensesByType[type] as SoftwareLicense;
                string keyToSave;
                if (context.UsageMode == LicenseUsageMode.Designtime)
                {
                    if (license == null)
                    {
                        return null;
                    }
                    // An empty key is filled by LoadLicense before saving, so the design-time
                    // context never stores an empty key for a loaded license.
                    if (EncodingHelpers.IsNullOrEmpty(license.LicenseKey))
                    {
                        license.LoadLicense();
                    }
                    // UseLicenseBlob decides whether the full blob or just the key is embedded for
                    // later run-time retrieval.
                    keyToSave = license.UseLicenseBlob ? license.GetLicenseBlob() : license.LicenseKey;
                    context.SetSavedLicenseKey(type, keyToSave);
                    return new RuntimeLicense(license);
                }
                // A null assembly argument asks the context for a key saved for the type without
                // naming a specific resource assembly.
                string savedKey = context.GetSavedLicenseKey(type, (System.Reflection.Assembly)null);
                if (!EncodingHelpers.IsNullOrEmpty(savedKey))
                {
                    license.LicenseKey = savedKey;
                }
                else
                {
                    foreach (System.Reflection.Assembly assembly in LicenseAssemblies)
                    {
                        foreach (string resourceName in assembly.GetManifestResourceNames())
                        {
                            if (resourceName.ToLower().EndsWith(".licenses"))
                            {
                                System.IO.Stream stream = assembly.GetManifestResourceStream(resourceName);
                                if (stream != null)
                                {
                                    System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                                    // The second element of the deserialized array is expected to
                                    // be a Hashtable keyed by assembly-qualified type name; any
                                    // other shape throws and ends in the catch, which returns
                                    // null.
                                    object[] contents = formatter.Deserialize(stream) as object[];
                                    stream.Close();
                                    if (contents != null)
                                    {
                                        System.Collections.Hashtable savedKeys = (System.Collections.Hashtable)contents[1];
                                        savedKey = savedKeys[type.AssemblyQualifiedName] as string;
                                        if (!EncodingHelpers.IsNullOrEmpty(savedKey))
                                        {
                                            license.LicenseKey = savedKey;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                return new RuntimeLicense(license);
            }
			catch
            {
            }
            return null;
        }
    }

    [ComVisible(false)]
    internal sealed class RuntimeLicense : System.ComponentModel.License
    {
        private SoftwareLicense license;

        public RuntimeLicense(SoftwareLicense license)
        {
            this.license = license;
        }

        /// <summary>
        /// Reads the wrapped license's key live, so later changes to SoftwareLicense.LicenseKey
        /// show through.
        /// </summary>
        public override string LicenseKey
        {
            get
            {
                return license.LicenseKey;
            }
        }

        /// <summary>
        /// Disposing the wrapper releases the underlying SoftwareLicense, which is shared with the
        /// provider's cache.
        /// </summary>
        public override void Dispose()
        {
            license.Release();
        }

        public SoftwareLicense Record
        {
            get
            {
                return license;
            }
        }
    }
}
