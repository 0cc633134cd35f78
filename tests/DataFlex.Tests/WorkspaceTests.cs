using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace DataFlex.Tests
{
    public class WorkspaceTests
    {
        static readonly string DataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
        static readonly string Sws = Path.Combine(DataFolder, "ws", "Orders.sws");
        /// <summary>
        /// The 19.1 keys sit under the 32-bit registry view, and the 20.0 keys under the native
        /// root, so both places are read.
        /// </summary>
        const string VersionKey = @"Software\WOW6432Node\Data Access Worldwide\DataFlex\19.1";
        const string Version64Key = @"Software\Data Access Worldwide\DataFlex\20.0";

        // Installs DataFlex 19.1 and 20.0 in a temporary Mono registry, never the machine's.
        static WorkspaceTests()
        {
            // The static constructor runs before any test in this class, so every registry access
            // below goes to a fresh file-backed Mono registry.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            // CurrentVersion is read back as sys.CurrentVersion in the version test.
            Registry.LocalMachine.CreateSubKey(VersionKey).SetValue("CurrentVersion", "19.1.30.0");
            Registry.LocalMachine.CreateSubKey(VersionKey + @"\Defaults").SetValue("VDFRootDir", @"C:\DataFlex 19.1\");
            Registry.LocalMachine.CreateSubKey(VersionKey + @"\DFComp").SetValue("MakePath", @"C:\DataFlex 19.1\Pkg");
            Registry.LocalMachine.CreateSubKey(VersionKey + @"\Workspaces").SetValue("SystemMakePath", @"C:\DataFlex 19.1\Pkg");
            // DataFlex 20.0 only under the native 64-bit root.
            Registry.LocalMachine.CreateSubKey(Version64Key + @"\Defaults").SetValue("VDFRootDir", @"C:\DataFlex 20.0\");
            // The 20.0 keys are created without values, to stand for an install with no MakePath.
            Registry.LocalMachine.CreateSubKey(Version64Key + @"\DFComp");
            Registry.LocalMachine.CreateSubKey(Version64Key + @"\Workspaces");
            // The null slot is left as zeros. The expected entries are 1 and 3, so entry numbers
            // are slot index plus one.
            WriteFilelist(Path.Combine(DataFolder, "ws", "data", "filelist.cfg"), new[] { "Customer", "Customers", "CUSTOMER" }, null, new[] { "OrderHea", "Order header", "ORDERHEA" });
        }

        // A 128-byte header starting "filelist.cfg", then 128-byte slots: file name (41 bytes), description (33), table name (32).
        static void WriteFilelist(string path, params string[][] slots)
        {
            // Three slots give 128 + 3 * 128 = 512 bytes.
            var bytes = new byte[128 + 128 * slots.Length];
            Encoding.ASCII.GetBytes("filelist.cfg").CopyTo(bytes, 0);
            for (int i = 0; i < slots.Length; i++)
            {
                if (slots[i] == null) { continue; }
                // Within a slot, the name starts at 0, the description at 41 (0 + 41) and the
                // table name at 74 (41 + 33). Nothing shortens a value that is longer than its
                // field.
                Encoding.ASCII.GetBytes(slots[i][0]).CopyTo(bytes, 128 + i * 128);
                Encoding.ASCII.GetBytes(slots[i][1]).CopyTo(bytes, 128 + i * 128 + 41);
                Encoding.ASCII.GetBytes(slots[i][2]).CopyTo(bytes, 128 + i * 128 + 74);
            }
            File.WriteAllBytes(path, bytes);
        }

        static string Full(string path)
        {
            // Paths starting "C:" are left as written, because on other platforms GetFullPath
            // would treat them as relative.
            return string.Join(";", path.Split(';').Select(p => p.StartsWith("C:") ? p : Path.GetFullPath(p)));
        }

        [Fact]
        public void OpenReadsProjectsLibrariesFoldersFilelistAndConnections()
        {
            var ws = new DataFlexWorkspace(Sws);

            Assert.True(ws.Opened);
            Assert.Equal("Order entry", ws.Description);
            // Project2 has no platform, which shows as an empty string.
            Assert.Equal(new[] { "Project1:Order.src:x64", "Project2:Invoice.src:" }, ws.Projects.Select(p => p.projectId + ":" + p.projectFile + ":" + p.platform));
            var library = ws.Libraries.Single();
            Assert.Equal("Lib1", library.libraryId);
            Assert.True(library.dfWorkspace.Opened);

            var home = Path.Combine(DataFolder, "ws");
            var lib = Path.Combine(DataFolder, "lib");
            Assert.Equal(Path.Combine(home, "AppSrc"), Full(ws.FullyQualifiedWsPath(ws.FirstAppSrcPath)));
            // The make path order is: own AppSrc, library AppSrc, data, own Bitmaps, library
            // Bitmaps, then the system make path.
            Assert.Equal(string.Join(";", Path.Combine(home, "AppSrc"), Path.Combine(lib, "AppSrc"), Path.Combine(home, "data"), Path.Combine(home, "Bitmaps"), Path.Combine(lib, "Bitmaps"), @"C:\DataFlex 19.1\Pkg"), Full(ws.CompilerMakePath));

            Assert.Equal(new[] { "1:Customer:Customers:CUSTOMER", "3:OrderHea:Order header:ORDERHEA" }, ws.fileList.Entries.Select(e => e.EntryNumber + ":" + e.FileName + ":" + e.Description + ":" + e.TableName));
            var connection = ws.DBConnectionConfig.Connections.Single();
            Assert.Equal("Sales:MSSQLDRV:SERVER=(local);DATABASE=Sales:yes", connection.ConnectionId + ":" + connection.Driver + ":" + connection.Connection + ":" + connection.TrustedConnection);
            // The folder's packages.json is empty, which leaves the empty package list.
            Assert.Empty(ws.PackagesConfig.Packages);
        }

        [Fact]
        public void AddAndRemoveLibraryRewriteTheWorkspaceFile()
        {
            var copy = Path.Combine(DataFolder, "ws", "Copy.sws");
            // The test works on a copy so the shared test workspace stays unchanged. Overwriting
            // lets the test rerun.
            File.Copy(Sws, copy, true);

            // Each step opens the workspace file afresh, so the assertions check what was written
            // to disk.
            new DataFlexWorkspace(copy).AddLibrary(@"..\lib2\Other.sws");
            Assert.Equal(new[] { "Lib1", "Lib2" }, new DataFlexWorkspace(copy).Libraries.Select(l => l.libraryId));

            // Paths and keys are matched without regard to case.
            new DataFlexWorkspace(copy).RemoveLibrary(@"..\LIB\library.sws");
            var left = new DataFlexWorkspace(copy).Libraries.Single();
            Assert.Equal(@"Lib2=..\lib2\Other.sws", left.libraryId + "=" + left.libraryPath);
            Assert.False(left.dfWorkspace.Opened);
        }

        [Fact]
        public void InstalledVersionsComeFromTheRegistryAndAreCached()
        {
            // The versions come in the order 19.1, then 20.0, one from each registry view.
            Assert.Equal(new[] { @"19.1:C:\DataFlex 19.1\", @"20.0:C:\DataFlex 20.0\" }, DataFlexSystemInfo.InstalledDFVersions().Select(v => v.ShortVersion + ":" + v.VDFRootDir));
            // Version keys read the same under a culture with a decimal comma.
            var culture = CultureInfo.CurrentCulture;
            try
            {
                CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
                Assert.Equal(2, DataFlexSystemInfo.InstalledDFVersions().Count);
            }
            finally
            {
                // The culture is restored in the finally block so later tests on this thread run
                // under the original culture.
                CultureInfo.CurrentCulture = culture;
            }

            var sys = DataFlexWorkspace.GetDFSystemInfo("19.1");
            Assert.True(sys.Installed);
            Assert.Equal("19.1.30.0", sys.CurrentVersion);
            Assert.Equal(@"C:\DataFlex 19.1\", sys.VDFRootDir);
            Assert.Equal(@"C:\DataFlex 19.1\Pkg", sys.SystemMakePath);

            var count = DataFlexWorkspace.DataFlexSystems.Count;
            // The second call returns the cached object and adds nothing to DataFlexSystems.
            Assert.Same(sys, DataFlexWorkspace.GetDFSystemInfo("19.1"));
            Assert.Equal(count, DataFlexWorkspace.DataFlexSystems.Count);

            // A version that is not installed still gives an object, with Installed set to false.
            Assert.False(DataFlexWorkspace.GetDFSystemInfo("18.0").Installed);
        }
    }
}
