/*
 * Builds a Begin block item: its title is the start line's condition text followed by " Begin",
 * and the lines after it are parsed as the block's body through ParseLines, whose returned line is
 * passed back.
 */
namespace DataFlex
{
    public class DataFlexBegin : DataFlexCodeItem
    {
        public DataFlexBegin(DataFlexParser parser, DataFlexCodeItem parent)
        {
            Parent = parent;
            dfParser = parser;
        }
        public long ParseBegin(long startLine, int commandPointer)
        {
            ItemType = DataFlexCodeItemType.Begin;
            string conditionText = "";
            DataFlexSourceLine sl = dfParser.Lines[(int)startLine];
            // A null line leaves only " Begin" as the title.
            if (sl != null)
            {
                conditionText = sl.Conditions.ConditionsText;
            }
            conditionText += " Begin";
            Title = conditionText;
            LineNumber = startLine;
            LastLine = startLine;
            ParsePriorLines(dfParser);
            // The body starts one line past the Begin line, and the value returned comes straight
            // from ParseLines.
            return ParseLines(dfParser, startLine + 1, false);
        }
    }
}
