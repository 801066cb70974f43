/*
 * Reads launcher values from the configured root key in the 32-bit registry view, mostly under
 * LocalMachine. The install path and user data folder name fall back to the current directory and
 * configuration when absent, and the language is read and written under CurrentUser.
 */
using BRAVIFEN.BattleLab.Client.Core.Configuration;
using BRAVIFEN.BattleLab.Client.Core.Services.Contracts;
using Microsoft.Extensions.Options;
using Microsoft.Win32;
using System.Windows;

namespace BRAVIFEN.BattleLab.Client.Core.Services
{
    internal class RegistryService : IRegistryService
    {
        private readonly IOptions<RegistryConfig> configuration;

        public RegistryService(IOptions<RegistryConfig> configuration)
        {
            this.configuration = configuration;
        }

        private RegistryConfig Configuration => configuration.Value;

        /// <summary>
        /// Null when the key or value is missing or the value is not a string.
        /// </summary>
        public string? ReadmePath => ReadReg<string>("Readme", RegistryHive.LocalMachine);

        public string InstallPath => ReadReg<string>(Configuration.InstallPathKey, RegistryHive.LocalMachine) ?? App.CurrentDirectory;

        public string UserDataLeafName => ReadReg<string>("UserDataLeafName", RegistryHive.LocalMachine) ?? Configuration.UserDataLeafName;

        public string PreferredLanguage
        {
            // Defaults to capitalised "English", while UserSettings starts with lowercase
            // "english".
            get => ReadReg<string>("Language", RegistryHive.CurrentUser) ?? "English";
            set => WriteReg("Language", value, RegistryValueKind.String, RegistryHive.CurrentUser);
        }

        /// <summary>
        /// Opens the base and root keys on every call and disposes them; returns default(T) when
        /// the key is missing or the stored value is not of type T, e.g. a DWORD read as string
        /// gives null.
        /// </summary>
        private T? ReadReg<T>(string valueName, RegistryHive registryBase)
        {
            using RegistryKey baseKey = RegistryKey.OpenBaseKey(registryBase, RegistryView.Registry32);
            using RegistryKey? key = baseKey.OpenSubKey(Configuration.RootPath);
            return key?.GetValue(valueName) is T value ? value : default;
        }

        /// <summary>
        /// Same lookup, but under RootPath plus "\" plus subkey.
        /// </summary>
        private T? ReadReg<T>(string valueName, string subkey, RegistryHive registryBase)
        {
            using RegistryKey baseKey = RegistryKey.OpenBaseKey(registryBase, RegistryView.Registry32);
            using RegistryKey? key = baseKey.OpenSubKey(Configuration.RootPath + '\\' + subkey);
            return key?.GetValue(valueName) is T value ? value : default;
        }

        /// <summary>
        /// Opens the root key writable, creating it if it does not exist, so the first write
        /// succeeds.
        /// </summary>
        private void WriteReg(string valueName, object data, RegistryValueKind valueKind, RegistryHive registryBase)
        {
            using RegistryKey baseKey = RegistryKey.OpenBaseKey(registryBase, RegistryView.Registry32);
            using RegistryKey key = baseKey.OpenSubKey(Configuration.RootPath, true) ?? baseKey.CreateSubKey(Configuration.RootPath, true);
            key.SetValue(valueName, data, valueKind);
        }
    }
}
