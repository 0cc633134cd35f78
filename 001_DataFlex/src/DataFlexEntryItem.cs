/*
 * Parses an entry item line whose second word names a field, usually written as table.column, and
 * records the table and column parts. Unlike the block items, it parses no body and returns the
 * next line number.
 */
using System;
using System.Linq;

namespace DataFlex
{
    public class DataFlexEntryItem : DataFlexCodeItem
    {
        public string tableName { get; set; }
        public string columnName { get; set; }
       

        public DataFlexEntryItem(DataFlexParser parser, DataFlexCodeItem parent)
        {
            Parent = parent;
            dfParser = parser;
        }

        public long ParseEntryItem(long startLine)
        {
            ItemType = DataFlexCodeItemType.EntryItem;
            var sl = dfParser.Lines[(int)startLine];
            string[] words = sl.GetLineWords;
            if (words.Count() > 1)
            {
                Title = words[1];
                // A name with no dot keeps only the title; tableName and columnName stay null and
                // no error is raised.
                if (words[1].IndexOf('.') != -1)
                {
                    // Example: "Customer.Name" splits into tableName "Customer" and columnName
                    // "Name"; any dotted parts beyond the second are ignored.
                    string[] collist = words[1].Trim().Split('.');
                    tableName = collist[0];
                    if (collist.Count() > 1)
                    {
                        columnName = collist[1];
                    }
                    else
                    {
                        dfParser.AddErorrOrWarning(sl, startLine, "Invalid Syntax for Entry Item", true);
                    }
                }
            }
            else
            {
                dfParser.AddErorrOrWarning(sl, startLine, "Invalid Syntax for Entry Item", true);
            }
            LineNumber = startLine;
            LastLine = startLine;
            ParsePriorLines(dfParser);
            return startLine + 1;
        }

    }
    
}
