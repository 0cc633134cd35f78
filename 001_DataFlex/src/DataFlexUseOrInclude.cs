/*
 * Records one Use or #Include line as an item naming the file it pulls in. The first word picks
 * the kind and the second word gives the file name. The name has its quotes removed and gets
 * ".pkg" added when it has no extension, except for UI. The method never reads following lines and
 * returns the next line number.
 */
using System;

using System.IO;

namespace DataFlex
{
    public class DataFlexUseOrInclude : DataFlexCodeItem
    {
        private String _includeFilename;
        public String IncludeFileName
        {
            get { return this._includeFilename; }
            set { this._includeFilename = value; Title = value; }
        }

        public DataFlexUseOrIncludeType Type { get; set; }

        public String TypeText
        {
            get
            {
                switch (this.Type)
                {
                    case DataFlexUseOrIncludeType.USE:
                        return "Use";
                    case DataFlexUseOrIncludeType.INCLUDE:
                        return "Include";
                    default:
                        return "Uknown";
                }
            }
        }

        public DataFlexUseOrInclude(DataFlexParser parser, DataFlexCodeItem parent)
        {
            Parent = parent;
            dfParser = parser;
        }

        public long ParseUse(long startLine)
        {
            String[] thisWords = this.dfParser.Lines[(int)startLine].GetLineWords;



            // Both keywords match in any case; any other first word leaves Type at its default.
            if (thisWords[0].ToUpper().Equals("USE"))
            {
                this.Type = DataFlexUseOrIncludeType.USE;
            } 
            else if (thisWords[0].ToUpper().Equals("#INCLUDE"))
            {
                this.Type = DataFlexUseOrIncludeType.INCLUDE;
            }
            if (thisWords.Length < 2)
            {
                dfParser.AddErorrOrWarning(this.dfParser.Lines[(int)startLine], startLine, "missing file name", true);
                // Returns before ItemType, LineNumber and ParsePriorLines are set, so the item
                // keeps its defaults.
                return (startLine + 1);
            }
            String filename = thisWords[1];
            // Trim removes quote characters at both ends only. Example: "Windows" in quotes gives
            // Windows.pkg, Dfclient.vw stays as it is, and ui stays ui.
            filename = filename.Trim('"');
            if ((!filename.ToUpper().Equals("UI")) && (string.IsNullOrEmpty(Path.GetExtension(filename))))
            {
                this.IncludeFileName = filename + ".pkg";
            }
            else 
            { 
                this.IncludeFileName = filename;
            }
            this.ItemType = DataFlexCodeItemType.Include;

            this.LineNumber = startLine;
            this.LastLine = startLine;
            this.ParsePriorLines(dfParser);

            return (startLine + 1);
        }
    }
}
