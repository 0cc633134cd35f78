/*
 * Models database connection entries and the set loaded for a workspace. Each entry keeps its
 * settings as strings and derives flags and display text from them. YES in TrustedConnection or
 * Disabled, in any letter case, turns on the matching flag, and the display string masks the
 * password.
 */
using System;
using System.Collections.ObjectModel;

namespace DataFlex
{
    public class WorkspaceDBConnection
    {
        public String INIFileSection { get; set; }
        public String ConnectionId { get; set; }

        public String Driver { get; set; }
        public String Connection { get; set; }

        public String TrustedConnection { get; set; }

        public bool IsTrustedConnection
        {
            get
            {
                // TrustedConnection must be non-null, since ToUpper is called on it directly.
                if (TrustedConnection.ToUpper().Equals("YES"))
                {
                    return true;
                }
                return false;
            }
        }

        public String UID { get; set; }
        public String DFPWD { get; set; }
        public String Disabled { get; set; }

        public bool IsDisabled
        {
            get
            {
                // Disabled must be non-null for the same reason.
                if (Disabled.ToUpper().Equals("YES"))
                {
                    return true;
                }
                return false;
            }
        }

        public String IsEnabledText
        {
            get
            {
                if (IsDisabled)
                {
                    return "No";
                }
                return "Yes";
            }
        }
        /// <summary>
        /// Example: Connection SERVER=s;DATABASE=d with UID sa gives
        /// SERVER=s;DATABASE=d;UID=sa;PWD=***, and a trusted connection gives
        /// SERVER=s;DATABASE=d;trusted_connection=yes;. DFPWD is never included.
        /// </summary>
        public String ConnectionStringForDisplay
        {
            get
            {
                String credentials;
                if (IsTrustedConnection)
                {
                    credentials = "trusted_connection=yes;";
                }
                else
                {
                    credentials = String.Format("UID={0};PWD={1}", UID, "***");
                }
                return String.Format("{0};{1}", Connection, credentials);
            }
        }
    }

    public class WorkspaceDBConnectionConfig
    {
        public string dbConnectionFilePath { get; set; }
        public ObservableCollection<WorkspaceDBConnection> Connections { get; set; }

        public WorkspaceDBConnectionConfig()
        {
            Connections = new ObservableCollection<WorkspaceDBConnection>();
        }

        /// <summary>
        /// Keeps the same collection instance, so views bound to Connections see the removal.
        /// </summary>
        public void Clear()
        {
            this.dbConnectionFilePath = "";
            this.Connections.Clear();
        }
    }
}
