/*
 * Describes a file dependency: its name, path and status, plus a list of details, each giving a
 * file name and two line positions. The constructor starts with an empty path, status None and an
 * empty detail list.
 */
using System.Collections.Generic;

namespace DataFlex
{
    public class DataFlexFileDependencyDetail
    {
        public string FileName { get; set; }
        public long LineNumber { get; set; }
        public long SourceLineNumber { get; set; }
    }
    public class DataFlexFileDependency
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public DataFlexFileDependencyStatus Status { get; set; }
        public List<DataFlexFileDependencyDetail> Details { get; set; }
       

        public DataFlexFileDependency()
        {
            FilePath = "";
            Status = DataFlexFileDependencyStatus.None;
            Details = new List<DataFlexFileDependencyDetail>();
        }

    }
}
