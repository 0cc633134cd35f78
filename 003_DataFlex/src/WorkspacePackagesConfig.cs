/*
 * Models a workspace's package list: a version string and entries that each carry ids, name,
 * version, status and source repository. The constructor starts the list empty.
 */
using System.Collections.Generic;

namespace DataFlex
{
    public class WorkspacePackage
    {
        public string PackageId { get; set; }
        public System.Guid PackageVersionId { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }

        public WorkspacePackageStatus Status { get; set; }
        public dfPackageRepository SourceRepository { get; set; }

    }


    public class WorkspacePackagesConfig
    {
        public string Version { get; set; }
        public List<WorkspacePackage> Packages;

        public WorkspacePackagesConfig()
        {
            this.Packages = new List<WorkspacePackage>();
        }
    }
}
