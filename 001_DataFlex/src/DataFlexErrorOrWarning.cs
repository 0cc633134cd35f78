/*
 * Carries one parser message with its severity, message text and line positions, and derives a
 * display file name and a severity label from them.
 */
using System.IO;

namespace DataFlex
{
    public class DataFlexErrorOrWarning
    {
        public bool isError { get; set; }
        public string errorMessage { get; set; }
        public long lineNum { get; set; }
        public string filePath { get; set; }
        public long lineInFile { get; set; }
        public string fileName
        {
            get
            {
                // A null or empty path yields an empty name instead of calling Path.GetFileName.
                if (string.IsNullOrEmpty(filePath))
                    return "";
                return Path.GetFileName(filePath);
            }
        }

        public string TypeText
        {
            get
            {
                if (isError)
                {
                    return "ERROR";
                }
                return "WARNING";
            }
        }
    }
}
