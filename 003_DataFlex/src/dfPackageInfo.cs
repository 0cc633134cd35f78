using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DataFlex
{
    /// <summary>
    /// Location data for a library workspace component.
    /// </summary>
    public class dfPackageInfoComponent_LibWS
    {
        public String File;
        public String Folder;
        public String SWS;
    }

    public class dfPackageInfoComponent_DLL
    {
        public String Folder;
    }
    [Serializable]

    [DataContract]
    public class dfPackageInfoComponent
    {
        /// <summary>
        /// Chooses which component data Name reads from: "LibWS" or "DLL".
        /// </summary>
        String _type;
        [DataMember]
        public String Type
        {
            get { return _type; }
            set { _type = value; }
        }

        [DataMember]
        public dfPackageInfoComponent_LibWS LibWS;

        [DataMember]
        public dfPackageInfoComponent_DLL DLL;

        /// <summary>
        /// Get-only: for "LibWS" this is LibWS.Folder, and "" for any other type or when LibWS is
        /// null.
        /// </summary>
        [DataMember]
        public String Name
        {
            get
            {
                switch (_type)
                {
                    case "LibWS":
                        if (LibWS != null)
                        {
                            return LibWS.Folder;
                        }
                        break;
                    case "DLL":
                        return "";
                    default:
                        return "";
                }
                return "";
            }
        }

    }

    /// <summary>
    /// Represents metadata about a DataFlex package.
    /// </summary>
    [Serializable]

    [DataContract]
    public class dfPackageInfo
    {
        /// <summary>
        /// A GUID that identifies this package.
        /// </summary>
        [DataMember]
        public Guid Id;

        /// <summary>
        /// A string identifier, separate from the Guid Id.
        /// </summary>
        [DataMember]
        public string PackageId;

        /// <summary>
        /// A human-readable name for the package.
        /// </summary>
        [DataMember]
        public string Name;

        /// <summary>
        /// A string that represents the version of this package.
        /// </summary>
        [DataMember]
        public string Version;

        /// <summary>
        /// An optional DataFlex version number for which this package is intended.
        /// </summary>
        [DataMember]
        public string DFVersion;

        /// <summary>
        /// Version bounds stored as text; nothing here compares them.
        /// </summary>
        [DataMember]
        public string DFVersionMin;

        [DataMember]
        public string DFVersionMax;

        /// <summary>
        /// List of components included in this package.
        /// </summary>
        [DataMember]
        public List<dfPackageInfoComponent> Components;

        public dfPackageInfo()
        {
            Components = new List<dfPackageInfoComponent>();
        }



    }
}
