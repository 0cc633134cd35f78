/*
 * Loads a development workspace from an INI-style workspace file and the config file it points to,
 * and builds from them the source search paths, projects, packages, database connections and
 * nested library workspaces. Open resets the instance through Init, reads the version and config
 * file location, then the path keys, projects, packages.json, data\DFConnId.ini, szWorkspace.json,
 * the file list and finally each library, which is opened as its own workspace. The path helpers
 * and CompilerMakePath depend on configPath, Home and the library workspaces that Open sets up.
 * Edits to packages, libraries and the AllaRo config are written back to packages.json, the
 * workspace file and szWorkspace.json.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace DataFlex
{
	[Serializable]
	public class DataFlexWorkspace
	{
		#region Definitions

		public WorkspaceDBConnectionConfig DBConnectionConfig;
		public WorkspacePackagesConfig PackagesConfig;
		public WorkspaceAllaRoConfig AllaRoConfig;
		/// <summary>
		/// Static, so every instance, nested library workspaces included, reads from and appends to
		/// this one list.
		/// </summary>
		public static List<DataFlexSystemInfo> DataFlexSystems = new List<DataFlexSystemInfo>();

		/// <summary>
		/// Returns the first cached entry whose ShortVersion equals versionWanted exactly, which is
		/// a case-sensitive string compare. Otherwise it constructs a new entry and adds it, so
		/// later calls for the same version reuse it. If the constructor throws, nothing is added.
		/// </summary>
		public static DataFlexSystemInfo GetDFSystemInfo(string versionWanted)
		{
			var sysList = DataFlexWorkspace.DataFlexSystems;

			try
			{
				var sysQuery = from sys in sysList
							   where sys.ShortVersion == versionWanted
							   select sys;

				if (sysQuery.Count() > 0)
				{
					var sys = sysQuery.FirstOrDefault();
					if (sys != null) { return sys; }
				}
			}
			catch (Exception e)
			{
				throw e;
			}

			try
			{
				var SystemInfo = new DataFlexSystemInfo(versionWanted);
				DataFlexWorkspace.DataFlexSystems.Add(SystemInfo);
				return SystemInfo;
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public bool Has64bit { get; set; }
		public bool Opened { get; set; }

		public DataFlexSystemInfo GetDFSystemInfo()
		{
			return GetDFSystemInfo(this.dfVersion);
		}

		public DataFlexFilelist fileList { get; set; }

		public string swsFilePath { get; set; }

		public string wsPath { get; set; }

		public string ConfigFile { get; set; }

		public string configPath { get; set; }

		public string dfVersion { get; set; }

		public List<WorkspaceLibrary> Libraries { get; set; }
		public ObservableCollection<WorkspaceProject> Projects { get; set; }

		public string Description { get; set; }

		public string Home { get; set; }

		public string AppSrcPath { get; set; }

		public string BitmapPath { get; set; }

		public string DataPath { get; set; }

		public string DdSrcPath { get; set; }

		public string HelpPath { get; set; }

		public string IdeSrcPath { get; set; }

		public string ProgramPath { get; set; }

		public string AppHtmlPath { get; set; }

		/// <summary>
		/// Takes the first entry of the semicolon-separated AppSrcPath, so "AppSrc;..\Lib\AppSrc"
		/// gives "AppSrc". Open uses it to locate project .cfg files. A null AppSrcPath throws
		/// NullReferenceException.
		/// </summary>
		public string FirstAppSrcPath
		{
			get
			{
				return this.AppSrcPath.Split(';')[0];
			}
		}

		public string FileList { get; set; }

		/// <summary>
		/// Resolves a path against the config file's folder plus Home, and Uri.LocalPath collapses
		/// ".." segments. For example, configPath C:\Ws\Programs, Home "..\" and path "AppSrc" give
		/// C:\Ws\AppSrc. A rooted path argument replaces the base entirely. The combined path must
		/// be absolute or the Uri constructor throws UriFormatException.
		/// </summary>
		public string FullyQualifiedWsPath(string path)
		{
			return new Uri(Path.Combine(Path.Combine(configPath, Home), path)).LocalPath;
		}

		/// <summary>
		/// Library paths resolve against the workspace file's own folder, not against configPath
		/// and Home.
		/// </summary>
		public string FullyQualifiedWsLibraryPath(string path)
		{
			return new Uri(Path.Combine(Path.GetDirectoryName(this.swsFilePath), path)).LocalPath;
		}

		public string WorkspaceHomePath()
		{
			return new Uri(Path.Combine(configPath, Home)).LocalPath;
		}

		/// <summary>
		/// Appends to the caller's string only for libraries whose nested workspace opened. It adds
		/// each library's AppSrcPath resolved against that library's own config, then the library's
		/// own libraries depth-first through AllLibraryAppSrcPaths. A ";" is inserted only when
		/// both sides are non-empty, so the result has no leading separator.
		/// </summary>
		public void AddLibraryAppSrcPaths(ref string libappsrcpaths)
		{
			foreach (var lib in this.Libraries)
			{
				if (lib.dfWorkspace != null)
				{
					if (lib.dfWorkspace.Opened)
					{
						if (!string.IsNullOrEmpty(lib.dfWorkspace.AppSrcPath))
						{
							if (!string.IsNullOrEmpty(libappsrcpaths))
							{
								libappsrcpaths = libappsrcpaths + ";";
							}

							libappsrcpaths = libappsrcpaths + lib.dfWorkspace.FullyQualifiedWsPath(lib.dfWorkspace.AppSrcPath);
						}

						// recursively get appsrc paths for libraries inside of libraries
						var nestedLibAppSrcPaths = lib.dfWorkspace.AllLibraryAppSrcPaths();

						if (!string.IsNullOrEmpty(nestedLibAppSrcPaths))
						{
							if (!string.IsNullOrEmpty(libappsrcpaths))
							{
								libappsrcpaths = libappsrcpaths + ";";
							}

							libappsrcpaths = libappsrcpaths + nestedLibAppSrcPaths;
						}
					}
				}
			}
		}

		public string AllLibraryAppSrcPaths()
		{
			string libappsrcpaths = "";

			AddLibraryAppSrcPaths(ref libappsrcpaths);

			return libappsrcpaths;
		}

		/// <summary>
		/// Builds the search path in a fixed order: own AppSrc entries, library AppSrc paths,
		/// DdSrc, Data, Bitmap, the bitmap paths of direct libraries only, then the system make
		/// path. For example, AppSrcPath "AppSrc" and DdSrcPath "DDSrc" with no libraries give
		/// "C:\Ws\AppSrc;C:\Ws\DDSrc;" followed by SystemMakePath. The later segments add ";"
		/// unconditionally, so an empty AppSrcPath yields a leading ";".
		/// </summary>
		public string CompilerMakePath
		{
			get
			{
				// May create and cache a new system entry if this version has not been looked up
				// yet.
				var sys = this.GetDFSystemInfo();

				string _makepath = "";

				foreach (var appsrcpath in AppSrcPath.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
				{
					if (!string.IsNullOrEmpty(_makepath))
					{
						_makepath += ";";
					}

					_makepath += FullyQualifiedWsPath(appsrcpath);
				}

				var libappsrcpaths = AllLibraryAppSrcPaths();

				if (!string.IsNullOrEmpty(libappsrcpaths))
				{
					if (!string.IsNullOrEmpty(_makepath))
					{
						_makepath += ";";
					}

					_makepath += libappsrcpaths;
				}

				if (!string.IsNullOrEmpty(DdSrcPath))
				{
					_makepath = _makepath + ";" + FullyQualifiedWsPath(DdSrcPath);
				}

				if (!string.IsNullOrEmpty(DataPath))
				{
					_makepath = _makepath + ";" + FullyQualifiedWsPath(DataPath);
				}

				if (!string.IsNullOrEmpty(BitmapPath))
				{
					_makepath = _makepath + ";" + FullyQualifiedWsPath(BitmapPath);
				}

				// get bitmap paths for libraries

				foreach (var lib in Libraries)
				{
					if (lib.dfWorkspace != null)
					{
						if (lib.dfWorkspace.Opened)
						{
							if (!string.IsNullOrEmpty(lib.dfWorkspace.BitmapPath))
							{
								_makepath = _makepath + ";" + lib.dfWorkspace.FullyQualifiedWsPath(lib.dfWorkspace.BitmapPath);
							}
						}
					}
				}

				_makepath = _makepath + ";" + sys.SystemMakePath;

				return (_makepath);
			}
		}

		#endregion

		#region Events

		private void Cl_OnCompileMessage(string text)
		{
		}

		private void Cl_OnCriticalError(string text)
		{
			return;
		}

		private void Cl_OnBeginCompile()
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Gives every collection and config object an empty instance. Both constructors reach it,
		/// since Open calls Init first, so these members are not null after construction. Reopening
		/// discards earlier libraries, projects and packages. Has64bit is not reset here.
		/// </summary>
		private void Init()
		{
			this.Opened = false;
			this.Libraries = new List<WorkspaceLibrary>();
			this.Projects = new ObservableCollection<WorkspaceProject>();
			this.PackagesConfig = new WorkspacePackagesConfig();
			this.AllaRoConfig = new WorkspaceAllaRoConfig();
			this.DBConnectionConfig = new WorkspaceDBConnectionConfig();
		}

		#region Constructors

		public DataFlexWorkspace()
		{
			this.Init();
		}

		/// <summary>
		/// Construction completes even when Open returns false, so callers check Opened.
		/// </summary>
		public DataFlexWorkspace(string swsFilePath)
		{
			this.Open(swsFilePath);
		}

		#endregion

		/// <summary>
		/// Clears first, so a missing or empty path leaves an empty connection list rather than
		/// stale entries. Each INI section becomes one connection, and the section name is kept in
		/// INIFileSection.
		/// </summary>
		public void ReadDatabaseConenctions(string filepath)
		{
			DBConnectionConfig.Clear();

			if (string.IsNullOrEmpty(filepath)) { return; }
			if (!File.Exists(filepath)) { return; }

			var ini = new IniFile(filepath);

			var sections = ini.ReadSections();

			foreach (var section in sections)
			{
				var config = new WorkspaceDBConnection();

				config.INIFileSection = section;

				config.ConnectionId = ini.Read("Id", section);
				config.Connection = ini.Read("connection", section);
				config.DFPWD = ini.Read("DFPWD", section);
				config.Driver = ini.Read("driver", section);
				config.TrustedConnection = ini.Read("trusted_connection", section);
				config.Disabled = ini.Read("disabled", section);
				config.UID = ini.Read("UID", section);

				DBConnectionConfig.Connections.Add(config);
			}
		}

		/// <summary>
		/// Removes only the first package with a matching version id. The file is written only when
		/// a match was found and writeConfig is true.
		/// </summary>
		public void RemovePackage(Guid pvId, bool writeConfig)
		{
			var binpkg = PackagesConfig.Packages.Find(e => e.PackageVersionId.Equals(pvId));

			if (binpkg != null)
			{
				PackagesConfig.Packages.Remove(binpkg);

				if (writeConfig)
				{
					this.WritePackagesConfig();
				}
			}

		}

		/// <summary>
		/// Overwrites packages.json in the workspace folder with the whole PackagesConfig. Failures
		/// are rethrown wrapped, with the original as the inner exception.
		/// </summary>
		public void WritePackagesConfig()
		{
			try
			{
				var packagesConfigFilePath = Path.Combine(new Uri(this.wsPath).LocalPath, "packages.json");
				var json = JsonConvert.SerializeObject(this.PackagesConfig);
				System.IO.File.WriteAllText(packagesConfigFilePath, json);
			}
			catch (Exception e)
			{
				throw new Exception("Error writing packages.json", e);
			}
		}

		/// <summary>
		/// Duplicate packages are not checked for before adding.
		/// </summary>
		public void AddPackage(WorkspacePackage pkg, bool writeConfig)
		{
			this.PackagesConfig.Packages.Add(pkg);

			if (writeConfig)
			{
				this.WritePackagesConfig();
			}
		}

		/// <summary>
		/// Derives the next id from the digits after "Lib" in the last list entry, not the highest
		/// one: last "Lib3" gives "Lib4". An id that does not parse falls back to "Lib1". The new
		/// library has no dfWorkspace, so it adds no paths until the workspace is reopened.
		/// </summary>
		public void AddLibrary(string sLibSWS)
		{
			String libraryId;

			if (this.Libraries.Count == 0)
			{
				libraryId = "Lib1";
			}
			else
			{
				try
				{
					UInt32 nextLibId = Convert.ToUInt32(this.Libraries[this.Libraries.Count - 1].libraryId.Substring(3));
					libraryId = "Lib" + (nextLibId + 1);
				}
				catch (Exception)
				{
					libraryId = "Lib1";
				}
			}

			if (!String.IsNullOrEmpty(libraryId))
			{
				var library = new WorkspaceLibrary();
				library.libraryId = libraryId;
				library.libraryPath = sLibSWS;

				this.Libraries.Add(library);

				var wsFile = new IniFile(this.swsFilePath);

				wsFile.Write(libraryId, sLibSWS, "Libraries");
			}
		}

		/// <summary>
		/// Matches the path case-insensitively through ToUpper, removes the first match and deletes
		/// its key from the workspace file's Libraries section.
		/// </summary>
		public void RemoveLibrary(string sLibSWS)
		{
			if (this.Libraries.Count == 0) { return; }

			var library = Libraries.Find(e => e.libraryPath.ToUpper() == sLibSWS.ToUpper());

			if (library != null)
			{
				this.Libraries.Remove(library);

				var wsFile = new IniFile(this.swsFilePath);

				wsFile.DeleteKey(library.libraryId, "Libraries");
			}
		}

		/// <summary>
		/// Returns false, with Opened false and later fields unread, when the path is empty or the
		/// Properties section has no Version. File and Uri errors past that point propagate out of
		/// Open.
		/// </summary>
		public bool Open(string filepath)
		{
			this.Init();

			this.Opened = false;

			if (string.IsNullOrEmpty(filepath)) { return false; }

			this.swsFilePath = filepath;
			this.wsPath = Path.GetDirectoryName(filepath);

			var swsFile = new IniFile(filepath);

			this.dfVersion = swsFile.Read("Version", "Properties");

			if (string.IsNullOrEmpty(this.dfVersion)) { return false; }

			DataFlexSystemInfo sys = null;

			// A failed system lookup is swallowed and leaves Has64bit unchanged, so loading
			// continues.
			try
			{
				sys = GetDFSystemInfo(this.dfVersion);

				this.Has64bit = sys.Has64bit;

			}
			catch (Exception)
			{
			}

			this.ConfigFile = swsFile.Read("ConfigFile", "WorkspacePaths");

			// ConfigFile is relative to the workspace folder, and configPath becomes the base for
			// every FullyQualifiedWsPath call.
			var pcfFilePath = Path.Combine(this.wsPath, this.ConfigFile);

			pcfFilePath = new Uri(pcfFilePath).LocalPath;

			this.configPath = Path.GetDirectoryName(pcfFilePath);

			var pcfFile = new IniFile(pcfFilePath);

			this.Home = pcfFile.Read("Home", "Workspace");
			this.Description = pcfFile.Read("Description", "Workspace");
			this.AppSrcPath = pcfFile.Read("AppSrcPath", "Workspace");
			this.BitmapPath = pcfFile.Read("BitmapPath", "Workspace");
			this.DataPath = pcfFile.Read("DataPath", "Workspace");
			this.DdSrcPath = pcfFile.Read("DdSrcPath", "Workspace");
			this.HelpPath = pcfFile.Read("HelpPath", "Workspace");
			this.IdeSrcPath = pcfFile.Read("IdeSrcPath", "Workspace");
			this.ProgramPath = pcfFile.Read("ProgramPath", "Workspace");
			this.AppHtmlPath = pcfFile.Read("AppHtmlPath", "Workspace");
			this.FileList = pcfFile.Read("FileList", "Workspace");

			var projectkeys = swsFile.GetKeys("Projects");

			foreach (var key in projectkeys)
			{
				var project = new WorkspaceProject();

				project.projectId = key;
				project.projectFile = swsFile.Read(key, "Projects");
				// The project's config name swaps the source extension for .cfg, so "Order.src"
				// becomes "Order.cfg", looked up in the first AppSrc folder. A missing cfg leaves
				// platform and both suffixes unset.
				project.projectConfigFileName = Path.GetFileNameWithoutExtension(project.projectFile) + ".cfg";

				var cfgFilePath = Path.Combine(this.FullyQualifiedWsPath(this.FirstAppSrcPath), project.projectConfigFileName);

				if (File.Exists(cfgFilePath))
				{
					var cfgFile = new IniFile(cfgFilePath);

					project.platform = cfgFile.Read("Platform", "Compiler");
					project.suffix64Bit = cfgFile.Read("64BitSuffix", "Compiler");
					project.suffix32Bit = cfgFile.Read("32BitSuffix", "Compiler");
				}

				Projects.Add(project);
			}

			// PackagesConfig
			var pkgConfigFilePath = this.wsPath;
			pkgConfigFilePath = new Uri(pkgConfigFilePath).LocalPath;
			pkgConfigFilePath = System.IO.Path.Combine(pkgConfigFilePath, "packages.json");
			if (System.IO.File.Exists(pkgConfigFilePath))
			{
				// read in packages.json file
				try
				{
					using (StreamReader pkgconfigfile = File.OpenText(pkgConfigFilePath))
					{
						JsonSerializer pkgserializer = new JsonSerializer();

						// A malformed or empty packages.json is ignored and the empty config from
						// Init is kept.
						PackagesConfig = (WorkspacePackagesConfig)pkgserializer.Deserialize(pkgconfigfile, typeof(WorkspacePackagesConfig)) ?? PackagesConfig;
					}
				}
				catch (Exception)
				{ }
			}

			// Database Connections
			var dbConnectionFilePath = this.wsPath;
			dbConnectionFilePath = new Uri(dbConnectionFilePath).LocalPath;
			// The connection file is always data\DFConnId.ini under the workspace folder,
			// independent of DataPath.
			dbConnectionFilePath = System.IO.Path.Combine(dbConnectionFilePath, @"data\DFConnId.ini");

			ReadDatabaseConenctions(dbConnectionFilePath);

			// AllaRoConfig
			var szConfigFilePath = this.wsPath;
			szConfigFilePath = new Uri(szConfigFilePath).LocalPath;
			szConfigFilePath = System.IO.Path.Combine(szConfigFilePath, "szWorkspace.json");
			if (System.IO.File.Exists(szConfigFilePath))
			{
				// read in szWorkspace.json file
				try
				{
					using (StreamReader szconfigfile = File.OpenText(szConfigFilePath))
					{
						JsonSerializer szserializer = new JsonSerializer();

						// A malformed or empty szWorkspace.json likewise leaves the default config
						// from Init.
						this.AllaRoConfig = (WorkspaceAllaRoConfig)szserializer.Deserialize(szconfigfile, typeof(WorkspaceAllaRoConfig)) ?? this.AllaRoConfig;
					}
				}
				catch (Exception)
				{ }
			}

			this.fileList = new DataFlexFilelist(this.FullyQualifiedWsPath(this.FileList));

			// now check Libraries section in the workspace
			var librarykeys = swsFile.GetKeys("Libraries");

			foreach (var key in librarykeys)
			{
				var library = new WorkspaceLibrary();

				library.libraryId = key;
				library.libraryPath = swsFile.Read(key, "Libraries");

				// Each library is opened as a full workspace through the constructor, recursively.
				// Its Opened flag decides whether the path builders include it.
				library.dfWorkspace = new DataFlexWorkspace(this.FullyQualifiedWsLibraryPath(library.libraryPath));

				this.Libraries.Add(library);
			}

			// Set only after every section has loaded, so a partial load never reports as opened.
			this.Opened = true;

			return true;
		}

		/// <summary>
		/// Overwrites szWorkspace.json with the current AllaRo config. Unlike WritePackagesConfig,
		/// exceptions are not wrapped.
		/// </summary>
		public void SaveAllaRoConfig()
		{
			var szConfigFilePath = Path.Combine(new Uri(this.wsPath).LocalPath, "szWorkspace.json");

			var json = JsonConvert.SerializeObject(this.AllaRoConfig);
			System.IO.File.WriteAllText(szConfigFilePath, json);
		}

		#endregion
	}
	#region Enums

	/// <summary>
	/// Values serialize by name, such as "Installed", instead of as numbers.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum WorkspacePackageStatus
	{
		NotInstalled = 0,
		Installed = 1,
		Downloaded = 2
	}

	#endregion
}
