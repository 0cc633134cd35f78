/*
 * Represents a Case construct and its items. ParseCase titles the opening item "Case" and sets
 * IsBegin, while ParseCaseItem titles an item by the word after the command. Both parse the
 * following lines as the body and return the line that ParseLines gives back.
 */
using System;
using System.Linq;

namespace DataFlex
{
    public class DataFlexCase : DataFlexCodeItem
    {
        public bool IsBegin { get; set; }
        public DataFlexCase(DataFlexParser parser, DataFlexCodeItem parent)
        {
            Parent = parent;
            dfParser = parser;
            IsBegin = false;
        }

        public long ParseCase(long startLine, int commandPointer)
        {
            IsBegin = true;
            ItemType = DataFlexCodeItemType.Case;
            Title = "Case";
            LineNumber = startLine;
            LastLine = startLine;
            ParsePriorLines(dfParser);
            return ParseLines(dfParser, startLine + 1, false);
        }
        public long ParseCaseItem(long startLine, int commandPointer)
        {
            ItemType = DataFlexCodeItemType.Case;
            string[] words = dfParser.Lines[(int)startLine].GetLineWords;
            // commandPointer is the index of the command word; with no word after it, the title
            // stays unset.
            if (words.Count() > commandPointer + 1)
            {
                Title = words[commandPointer + 1];
            }
            LineNumber = startLine;
            LastLine = startLine;
            ParsePriorLines(dfParser);
            return ParseLines(dfParser, startLine + 1, false);
        }
    }
}
