/*
 * Records a table named on a single line, in one of two forms. ParseOpen accepts a plain name or a
 * root name followed by AS and an alias. ParseDeclareDataFile takes the second word only. Neither
 * method parses later lines; both return the next line number.
 */
using System;
using System.Linq;

namespace DataFlex
{
    public class DataFlexTable : DataFlexCodeItem
    {
        /// <summary>
        /// Set only in the AS form, where it holds the word before AS.
        /// </summary>
        public String RootName { get; set; }

        private string _tableName;

        public String TableName
        {
            get { return this._tableName; }
            set { this._tableName = value; Title = value; }
        }

        public DataFlexTable(DataFlexParser parser, DataFlexCodeItem parent)
        {
            Parent = parent;
            dfParser = parser;
        }

        public long ParseOpen(long startLine)
        {
            this.ItemType = DataFlexCodeItemType.Table;
            String[] thisWords = this.dfParser.Lines[(int)startLine].GetLineWords;
            if (thisWords.Count() < 2)
            {
                dfParser.AddErorrOrWarning(this.dfParser.Lines[(int)startLine], startLine, "missing table name", true);
            }
            else if (thisWords.Count() > 2)
            {
                if (thisWords[2].ToUpper().Equals("AS"))
                {
                    if (thisWords.Count() > 3)
                    {
                        this.RootName = thisWords[1];
                        this.TableName = thisWords[3];
                    }
                    else
                    {
                        dfParser.AddErorrOrWarning(this.dfParser.Lines[(int)startLine], startLine, "missing table name", true);
                    }
                }
                else
                {
                    this.TableName = thisWords[1];
                }
            }
            else
            {
                this.TableName = thisWords[1];
            }

            this.LineNumber = startLine;
            this.LastLine = startLine;
            this.ParsePriorLines(dfParser);

            return (startLine + 1);
        }

        /// <summary>
        /// Only the second word is used; any further words are ignored.
        /// </summary>
        public long ParseDeclareDataFile(long startLine)
        {
            this.ItemType = DataFlexCodeItemType.Table;
            String[] thisWords = this.dfParser.Lines[(int)startLine].GetLineWords;
            if (thisWords.Count() < 2)
            {
                dfParser.AddErorrOrWarning(this.dfParser.Lines[(int)startLine], startLine, "missing table name", true);
            }
            else
            {
                this.TableName = thisWords[1];
            }

            this.LineNumber = startLine;
            this.LastLine = startLine;
            this.ParsePriorLines(dfParser);

            return (startLine + 1);
        }
    }
}
