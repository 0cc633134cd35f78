/*
 * Reads details of installed DataFlex versions from HKEY_LOCAL_MACHINE. The version constructor
 * picks a registry root from the numeric version and reads the version key with its Defaults,
 * DFComp, Workspaces and web application subkeys, setting Installed only when the required reads
 * succeed. InstalledDFVersions scans three roots for version subkeys whose Defaults hold a
 * non-empty VDFRootDir and builds one object per hit, so each found version is read again by the
 * constructor. GetTools and GetBinPathForTool then derive tool executable paths from VDFRootDir
 * and the version.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace DataFlex
{
    /// <summary>
    /// Describes one launchable tool; GetTools fills ExePath through GetBinPathForTool.
    /// </summary>
    public class DataFlexSystemInfoTool
    {
        public string Name { get; set; }
        public string ExePath { get; set; }
        public string IconName { get; set; }
        /// <summary>
        /// Prefixes IconName, e.g. dbexplorer.png gives /images/dbexplorer.png; a null IconName
        /// gives /images/.
        /// </summary>
        public string toolImagePath { get { return "/images/" + IconName; } }
    }
    /// <summary>
    /// The registry read in DataFlexSystemInfo fills only Name and ProgramPath; the other
    /// properties stay null there.
    /// </summary>
    [Serializable]
    public class DataFlexSystemInfoWebApplication
    {
        public string Name { get; set; }
        public string ProgramPath { get; set; }
        public string ProgramSourcePath { get; set; }
        public string VirtualFolder { get; set; }
        public string TestUrl { get; set; }
    }

    [Serializable]
    public class DataFlexSystemInfoWebAppServer
    {
        public List<DataFlexSystemInfoWebApplication> WebApplications { get; set; }
        public DataFlexSystemInfoWebAppServer()
        {
            this.WebApplications = new List<DataFlexSystemInfoWebApplication>();
        }
    }

    [Serializable]
    public class DataFlexSystemInfo
    {
        /// <summary>
        /// True only after the version key and its Defaults, DFComp and Workspaces subkeys were all
        /// read without an exception.
        /// </summary>
        public bool Installed { get; set; }
        /// <summary>
        /// Full path under HKEY_LOCAL_MACHINE of the version key actually used, after any fallback
        /// to the native root.
        /// </summary>
        public string RootRegKey { get; set; }
        public string ShortVersion { get; set; }
        public string CurrentVersion { get; set; }
        public string CurrentVersionDescription { get; set; }
        public string InstalledLanguage { get; set; }
        public string dbAdminMode { get; set; }
        public string DFPath { get; set; }
        public string VDFRootDir { get; set; }
        /// <summary>
        /// Set only for versions from 20.0 on; it enables the fallback lookup and is not changed by
        /// that lookup's outcome.
        /// </summary>
        public bool Has64bit { get; set; }
        public string MakePath { get; set; }
        public string SystemDFPath { get; set; }
        public string SystemMakePath { get; set; }
        /// <summary>
        /// A public field rather than a property; both constructors create it.
        /// </summary>
        public DataFlexSystemInfoWebAppServer WebAppServer;

        /// <summary>
        /// Leaves the string properties null and Installed false; only WebAppServer is created.
        /// </summary>
        public DataFlexSystemInfo()
        {
            this.WebAppServer = new DataFlexSystemInfoWebAppServer();
        }
        /// <summary>
        /// Each string starts as empty text, so a missing key leaves empty values; a registry value
        /// that is absent still comes back null and overwrites the empty text.
        /// </summary>
        public DataFlexSystemInfo(string version)
        {
            this.Installed = false;
            this.RootRegKey = "";
            this.ShortVersion = "";
            this.CurrentVersion = "";
            this.CurrentVersionDescription = "";
            this.InstalledLanguage = "";
            this.dbAdminMode = "";
            this.DFPath = "";
            this.VDFRootDir = "";
            this.MakePath = "";
            this.SystemDFPath = "";
            this.SystemMakePath = "";
            this.WebAppServer = new DataFlexSystemInfoWebAppServer();

            this.ShortVersion = version;

            try
            {
                Double doubleVersion = 0;
                // A version that does not parse in en-US format leaves doubleVersion at 0, which
                // lands in the first branch below.
                Double.TryParse(version, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out doubleVersion);


                this.RootRegKey = "";
                // Examples: 7 uses the Data Access Corporation Visual DataFlex key, 12.1 the
                // Worldwide Visual DataFlex key, 19.1 the WOW6432Node DataFlex key, and 20.0 the
                // same key with Has64bit set.
                if (doubleVersion < 8.0)
                {
                    this.RootRegKey = @"Software\WOW6432Node\Data Access Corporation\Visual DataFlex\" + version;
                }
                else if (doubleVersion < 18.0)
                {
                    this.RootRegKey = @"Software\WOW6432Node\Data Access Worldwide\Visual DataFlex\" + version;
                }
                else if (doubleVersion < 20.0)
                {
                    this.RootRegKey = @"Software\WOW6432Node\Data Access Worldwide\DataFlex\" + version;
                }
                else
                {
                    this.RootRegKey = @"Software\WOW6432Node\Data Access Worldwide\DataFlex\" + version;
                    this.Has64bit = true;
                }

                RegistryKey _regKey;
                _regKey = Registry.LocalMachine.OpenSubKey(this.RootRegKey);
                // A version from 20.0 on may be registered only under the native 64-bit root.
                if ((_regKey == null) && this.Has64bit)
                {
                    this.RootRegKey = @"Software\Data Access Worldwide\DataFlex\" + version;
                    _regKey = Registry.LocalMachine.OpenSubKey(this.RootRegKey);
                }
                // A null key here is not an error; Installed simply stays false.
                if (_regKey != null)
                {
                    this.CurrentVersion = (string)_regKey.GetValue("CurrentVersion");
                    this.CurrentVersionDescription = (string)_regKey.GetValue("CurrentVersionDescription");
                    this.InstalledLanguage = (string)_regKey.GetValue("Installed Language");
                    _regKey.Close();

                    // Each of these three subkeys is required: if one is absent, the call on the
                    // null key throws, the catch below sets Installed false, and values read
                    // before it stay set.
                    _regKey = Registry.LocalMachine.OpenSubKey(this.RootRegKey + @"\Defaults");
                    this.dbAdminMode = (string)_regKey.GetValue("dbAdminMode");
                    this.DFPath = (string)_regKey.GetValue("DFPath");
                    this.VDFRootDir = (string)_regKey.GetValue("VDFRootDir");
                    _regKey.Close();

                    _regKey = Registry.LocalMachine.OpenSubKey(this.RootRegKey + @"\DFComp");
                    this.MakePath = (string)_regKey.GetValue("MakePath");
                    _regKey.Close();

                    _regKey = Registry.LocalMachine.OpenSubKey(this.RootRegKey + @"\Workspaces");
                    this.SystemDFPath = (string)_regKey.GetValue("SystemDFPath");
                    this.SystemMakePath = (string)_regKey.GetValue("SystemMakePath");
                    _regKey.Close();

                    // The web application list is optional; a missing key leaves the list empty
                    // without affecting Installed.
                    string webAppsPath = this.RootRegKey + @"\WebApp Server\Web Applications";
                    RegistryKey regKeyWebApps = Registry.LocalMachine.OpenSubKey(webAppsPath);
                    if (regKeyWebApps != null)
                    {
                        String[] webAppNames = regKeyWebApps.GetSubKeyNames();

                        foreach (String webAppName in webAppNames)
                        {
                            // Each subkey name becomes one entry, added even when its subkey
                            // cannot be opened, in which case ProgramPath stays null.
                            DataFlexSystemInfoWebApplication webApp = new DataFlexSystemInfoWebApplication() { Name = webAppName };
                            RegistryKey regKeyWebApp = Registry.LocalMachine.OpenSubKey(webAppsPath + @"\" + webAppName);
                            if (regKeyWebApp != null)
                            {
                                webApp.ProgramPath = (string)regKeyWebApp.GetValue("ProgramPath");
                                regKeyWebApp.Close();
                            }
                            this.WebAppServer.WebApplications.Add(webApp);
                        }
                        regKeyWebApps.Close();

                    }

                    // Reached only when every required read above succeeded.
                    this.Installed = true;
                }

            }
            catch (Exception)
            {
                // Any exception, such as a non-string registry value failing its string cast, ends
                // the read here.
                this.Installed = false;
            }
        }

        /// <summary>
        /// Joins VDFRootDir with bin for versions below 20.0 and bin64 otherwise, then the tool
        /// file; e.g. root C:\DF, version 20.0 and studio.exe give C:\DF\bin64\studio.exe. An
        /// unparseable ShortVersion counts as 0 and picks bin. VDFRootDir must not be null, since
        /// Path.Combine rejects null arguments.
        /// </summary>
        public String GetBinPathForTool(String toolFile)
        {
            String binpath = this.VDFRootDir;
            String binsubFolder = "";
            Double doubleVersion = 0;
            try
            {
                Double.TryParse(this.ShortVersion, NumberStyles.Any, CultureInfo.GetCultureInfo("en-US"), out doubleVersion);

            }
            catch (Exception)
            {
            }

            if (doubleVersion < 20.0)
            {
                binsubFolder = Path.Combine(binpath, "bin");
            }
            else
            {
                binsubFolder = Path.Combine(binpath, "bin64");
            }
            return Path.Combine(binsubFolder, toolFile);
        }
        /// <summary>
        /// Builds a new list of four tools on each call, so exe paths follow the current VDFRootDir
        /// and ShortVersion.
        /// </summary>
        public List<DataFlexSystemInfoTool> GetTools()
        {

            return new List<DataFlexSystemInfoTool>() {
                new DataFlexSystemInfoTool(){ Name = "dbExplorer", ExePath = GetBinPathForTool("dbexplor.exe" ), IconName = "dbexplorer.png"  },
                new DataFlexSystemInfoTool(){ Name = "dbBuilder", ExePath = GetBinPathForTool("dbbldr.exe" ), IconName = "dbbldr.png"  },
                new DataFlexSystemInfoTool(){ Name = "Studio", ExePath = GetBinPathForTool("studio.exe" ), IconName = "ws_df.png"  },
                new DataFlexSystemInfoTool(){ Name = "WebAdmin", ExePath = GetBinPathForTool("wasadmin.exe" ), IconName = "wasadmin.png"  }
            };

        }
        /// <summary>
        /// Scans the older Visual DataFlex root, the 32-bit DataFlex root and the native DataFlex
        /// root in that order, and results keep that order. A version present under two roots is
        /// added once per root. Each object re-reads the registry through the constructor, which
        /// picks its root from the number alone, so Installed reflects that lookup rather than the
        /// key where the version was found.
        /// </summary>
        public static List<DataFlexSystemInfo> InstalledDFVersions()
        {
            List<DataFlexSystemInfo> foundVersions = new List<DataFlexSystemInfo>();

            //Older Visual DataFlex registry keys
            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\Data Access Worldwide\\Visual DataFlex"))
            {
                if (regKey != null)
                {
                    string[] subKeyNames = regKey.GetSubKeyNames();

                    //All versions
                    foreach (string versionKey in subKeyNames)
                    {
                        //Look at defaults
                        using (RegistryKey regKeyVersion = regKey.OpenSubKey(versionKey))
                        {
                            if (regKeyVersion != null)
                            {
                                using (RegistryKey regKeyVersionDefaults = regKeyVersion.OpenSubKey("Defaults"))
                                {
                                    if (regKeyVersionDefaults != null)
                                    {
                                        // Convert.ToString turns a missing value into empty text,
                                        // so versions without VDFRootDir are skipped.
                                        if (string.IsNullOrEmpty(Convert.ToString(regKeyVersionDefaults.GetValue("VDFRootDir"))) == false)
                                        {
                                            try
                                            {
                                                // Subkey names that cannot be converted to a decimal
                                                // number are skipped by the empty catch. The
                                                // conversion uses en-US rules, like the parse in the
                                                // constructor.
                                                Decimal version = Convert.ToDecimal(versionKey, CultureInfo.GetCultureInfo("en-US"));
                                                // The key name, not the parsed decimal, is passed
                                                // on, and the constructor parses it again as a
                                                // double.
                                                foundVersions.Add(new DataFlexSystemInfo(versionKey));
                                            }
                                            catch (Exception)
                                            {

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //32bit DataFlex registry keys
            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\Data Access Worldwide\\DataFlex"))
            {
                // Same filter as above, applied to the 32-bit DataFlex root.
                if (regKey != null)
                {
                    string[] subKeyNames = regKey.GetSubKeyNames();

                    //All versions
                    foreach (string versionKey in subKeyNames)
                    {
                        //Look at defaults
                        using (RegistryKey regKeyVersion = regKey.OpenSubKey(versionKey))
                        {
                            if (regKeyVersion != null)
                            {
                                using (RegistryKey regKeyVersionDefaults = regKeyVersion.OpenSubKey("Defaults"))
                                {
                                    if (regKeyVersionDefaults != null)
                                    {
                                        if (string.IsNullOrEmpty(Convert.ToString(regKeyVersionDefaults.GetValue("VDFRootDir"))) == false)
                                        {
                                            try
                                            {
                                                Decimal version = Convert.ToDecimal(versionKey, CultureInfo.GetCultureInfo("en-US"));
                                                foundVersions.Add(new DataFlexSystemInfo(versionKey));
                                            }
                                            catch (Exception)
                                            {

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //64bit registry keys
            using (RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Data Access Worldwide\\DataFlex"))
            {
                // Same filter for the native root, which is the root the constructor falls back to
                // for versions from 20.0 on.
                if (regKey != null)
                {
                    string[] subKeyNames = regKey.GetSubKeyNames();

                    //All versions
                    foreach (string versionKey in subKeyNames)
                    {
                        //Look at defaults
                        using (RegistryKey regKeyVersion = regKey.OpenSubKey(versionKey))
                        {
                            if (regKeyVersion != null)
                            {
                                using (RegistryKey regKeyVersionDefaults = regKeyVersion.OpenSubKey("Defaults"))
                                {
                                    if (regKeyVersionDefaults != null)
                                    {
                                        if (string.IsNullOrEmpty(Convert.ToString(regKeyVersionDefaults.GetValue("VDFRootDir"))) == false)
                                        {
                                            try
                                            {
                                                Decimal version = Convert.ToDecimal(versionKey, CultureInfo.GetCultureInfo("en-US"));
                                                foundVersions.Add(new DataFlexSystemInfo(versionKey));
                                            }
                                            catch (Exception)
                                            {

                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }


            // Empty when none of the three roots holds a qualifying version.
            return foundVersions;
        }
    }
}
