using System;
using System.IO;
using Common;
using Security.Exceptions;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Security.Methods.Passwords;

namespace Security.Configuration
{
    /// <summary>
    /// The key store settings that hold when nothing else is configured: the installed key store
    /// implementation and the protection of the device key store.
    /// </summary>
    public static class KeyStoreConfigurationDefaults
    {
        /// <summary>
        /// The key store class the object factory makes; null when none is installed.
        /// </summary>
        public static Type DefaultImplementation => ObjectFactory.TryGetInstanceType(typeof(IKeyStore));

        /// <summary>
        /// Protection of the device key store's private keys, bound to the device: the keys are
        /// derived from the machine's identifier (Linux machine-id, Windows MachineGuid), so the
        /// store's catalog opens only on the device that wrote it.
        /// </summary>
        public static IProtectionFactory CreateDeviceProtection()
        {
            return new PlainTextPasswordDerivedKey(GetDeviceIdentifier());
        }

        private static string GetDeviceIdentifier()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                using (var key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64)
                    .OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    if (key?.GetValue("MachineGuid") is string guid && guid.Length > 0) return guid;
                }
            }
            else
            {
                foreach (var path in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                {
                    if (File.Exists(path))
                    {
                        var id = File.ReadAllText(path).Trim();
                        if (id.Length > 0) return id;
                    }
                }
            }

            throw new KeyStoreConfigurationException("E3318-24: device identifier for the device key-store protection was not found.");
        }
    }
}
