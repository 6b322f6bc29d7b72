/*
 * Resolves the folders this application works with: its own executable folder, per-user
 * LocalAppData folders for company and app settings, language and translator locations, and the
 * install folder recorded by Inno Setup in the machine's Uninstall registry key. The LocalAppData
 * getters create any missing directory levels as a side effect, so a returned path exists. The
 * install lookup searches the 32-bit registry view first and then, on 64-bit Windows only, the
 * 64-bit view, through a private opener that logs and swallows registry errors.
 */
using System;
using System.IO;
using System.Reflection;
using AlbeLix.Models;
using CytaLin.Commons.Interfaces;
using Microsoft.Win32;

namespace AlbeLix.Helper
{
    public static class ApplicationPathHelper
    {
        /// <summary>
        /// Relative to HKEY_LOCAL_MACHINE; each installed product's key sits beneath it.
        /// </summary>
        private const string UninstallKeyBase = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\";

        public static string GetApplicationPath()
        {
            var entryAssembly = Assembly.GetEntryAssembly();
            // When no managed entry assembly is available, the AppDomain base directory stands in
            // for the executable folder.
            if (entryAssembly == null)
            {
                var executableLocation = AppDomain.CurrentDomain.BaseDirectory;
                return executableLocation;
            }
            
            return Path.GetDirectoryName(entryAssembly.Location);
        }

        /// <summary>
        /// Creates the company and app folders if needed, then appends settings.json without
        /// checking that the file exists.
        /// </summary>
        public static string GetApplicationJsonSettingsPath(string companyName, string appName)
        {
            return Path.Combine(GetApplicationLocalAppDataPath(companyName, appName), @"settings.json");
        }

        public static string GetApplicationJsonSettingsPath(AppInformation appInformation)
        {
            // A null appInformation passes two nulls, so the string overload throws a
            // NullReferenceException naming companyName.
            return GetApplicationJsonSettingsPath(appInformation?.CompanyName, appInformation?.AppName);
        }

        public static string GetApplicationLocalAppDataPath(AppInformation appInformation)
        {
            if (appInformation == null) 
            {
                throw new ArgumentNullException(nameof(appInformation));
            }
            
            // Blank names throw NullReferenceException rather than an argument exception, matching
            // the string-based overloads.
            if (string.IsNullOrWhiteSpace(appInformation.CompanyName))
            {
                throw new NullReferenceException(nameof(appInformation.CompanyName));
            }
            
            if (string.IsNullOrWhiteSpace(appInformation.AppName))
            {
                throw new NullReferenceException(nameof(appInformation.AppName));
            }

            // Creates the company folder first, then the app folder inside it, so both levels
            // exist before the path is returned.
            var localAppDataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appInformation.CompanyName);
            if (!Directory.Exists(localAppDataDirectory))
            {
                var createdDirectory = Directory.CreateDirectory(localAppDataDirectory);
            }

            localAppDataDirectory = Path.Combine(localAppDataDirectory, appInformation.AppName);
            if (!Directory.Exists(localAppDataDirectory))
            {
                var createdDirectory = Directory.CreateDirectory(localAppDataDirectory);
            }
            
            return localAppDataDirectory;
        }

        public static string GetCompanyLocalAppDataPath(string companyName)
        {
            if (string.IsNullOrWhiteSpace(companyName))
            {
                throw new NullReferenceException(nameof(companyName));
            }
            
            var localAppDataDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), companyName);
            if (!Directory.Exists(localAppDataDirectory))
            {
                Directory.CreateDirectory(localAppDataDirectory);
            }

            if (!Directory.Exists(localAppDataDirectory))
            {
                Directory.CreateDirectory(localAppDataDirectory);
            }

            return localAppDataDirectory;
        }
        
        /// <summary>
        /// Same result as the AppInformation overload, but the company folder comes from
        /// GetCompanyLocalAppDataPath, which creates it.
        /// </summary>
        public static string GetApplicationLocalAppDataPath(string companyName, string appName)
        {
            if (string.IsNullOrWhiteSpace(companyName))
            {
                throw new NullReferenceException(nameof(companyName));
            }
            
            if (string.IsNullOrWhiteSpace(appName))
            {
                throw new NullReferenceException(nameof(appName));
            }
            
            var localAppDataDirectory = Path.Combine(GetCompanyLocalAppDataPath(companyName), appName);
            if (!Directory.Exists(localAppDataDirectory))
            {
                var createdDirectory = Directory.CreateDirectory(localAppDataDirectory);
            }
            
            return localAppDataDirectory;
        }

        /// <summary>
        /// Yields "&lt;app folder&gt;\languages\v2"; Path.Combine does not return an empty string
        /// here, so the v2 segment is appended.
        /// </summary>
        public static string GetLanguageFolderPath()
        {
            var appDirectory = Path.Combine(GetApplicationPath(), @"languages");

            if (!string.IsNullOrEmpty(appDirectory))
            {
                appDirectory = Path.Combine(appDirectory, @"v2");
            }
            
            return appDirectory;
        }

        public static string GetTranslatorPath()
        {
            return Path.Combine(GetApplicationPath(), @"Translator.exe");
        }

        /// <summary>
        /// Returns null when no install folder is found; otherwise the folder itself, or the
        /// NordaZa.exe path inside it when includeFileName is true.
        /// </summary>
        public static string GetNordaZaPath(AppInformation appInfo, bool includeFileName = true, ICytaLin log = null)
        {
            var folderPath = GetInstallFolderPath(appInfo, log);
            if (string.IsNullOrEmpty(folderPath))
            {
                return null;
            }
            if (includeFileName)
            {
                const string nordaZaExe = @"NordaZa.exe";
                return Path.Combine(folderPath, nordaZaExe);    
            }

            return folderPath;
        }

        /// <summary>
        /// Returns the folder stored in the "Inno Setup: App Path" value, but only if that
        /// directory still exists; otherwise null.
        /// </summary>
        public static string GetInstallFolderPath(AppInformation appInfo, ICytaLin log = null)
        {
            if (appInfo == null)
            {
                throw new ArgumentNullException("appInfo");
            }
            
            // The literal "SetupAppId" is treated as unset, the same as null or empty.
            if (string.IsNullOrEmpty(appInfo.SetupAppId) || appInfo.SetupAppId.Equals(@"SetupAppId"))
            {
                throw new ArgumentException("Contact Center needs the setup Id to find out if there is an installation in the windows registry. Please set it in Contact Center first");
            }

            // Inno Setup names its uninstall key "<id>_is1", so that name is tried before the bare
            // id; the ?? works because a failed open returns null.
            using (var key = 
                _getRegistryKey(log, RegistryView.Registry32, appInfo.SetupAppId + "_is1", false) ?? 
                _getRegistryKey(log, RegistryView.Registry32, appInfo.SetupAppId, false)) // in uninstall;
            {
                if (key != null)
                {
                    var foldervalue = (key.GetValue("Inno Setup: App Path", null))?.ToString();
                    // Directory.Exists returns false for null, so a missing value falls through to
                    // the next search.
                    if (Directory.Exists(foldervalue))
                        return foldervalue;
                }
            }

            // The 64-bit view is searched only on 64-bit Windows.
            if (WindowsVersionHelper.is64bit())
            {
                using (var key = 
                    _getRegistryKey(log, RegistryView.Registry64, appInfo.SetupAppId + "_is1", false) ?? 
                    _getRegistryKey(log, RegistryView.Registry64, appInfo.SetupAppId, false)) // in uninstall
                {
                    if (key != null)
                    {
                        var foldervalue = (key.GetValue("Inno Setup: App Path", null))?.ToString();
                        if (Directory.Exists(foldervalue))
                            return foldervalue;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Opens HKLM in the given view, then the Uninstall key, and returns the requested subkey,
        /// or null if any level is missing or opening throws. The base keys are disposed here; the
        /// returned subkey is a separate handle that the caller must dispose.
        /// </summary>
        private static RegistryKey _getRegistryKey(ICytaLin log, RegistryView registryView, string subKey, bool writable)
        {
            try
            {
                using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView))
                {
                    using (var uninstallKey = localMachine.OpenSubKey(UninstallKeyBase, writable))
                    {
                        return uninstallKey?.OpenSubKey(subKey, writable);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors such as a denied registry access are logged, when a logger is given, and
                // reported as null so the caller can try the next name or view.
                log?.Error("Could not open RegistryKey.", e);
                return null;
            }
        }
    }
}
