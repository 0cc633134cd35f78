/*
 * Parses a command definition line into a code item. The second word becomes the command name and
 * title. The header line is recorded as both first and last line and ParsePriorLines runs. The
 * lines after the header then go to the inherited ParseLines, and this method returns the line
 * number it gives back.
 */
using System;
using System.Linq;

namespace DataFlex
{
    public class DataFlexCommand : DataFlexCodeItem
    {
       
        private String _commandName;
        public String CommandName
        {
            get { return this._commandName; }
            // Setting the name also sets Title, so the two stay equal as long as only this setter
            // is used.
            set { this._commandName = value;  Title = value; }
        }

        public DataFlexCommand(DataFlexParser parser, DataFlexCodeItem parent)
        {
            Parent = parent;
            dfParser = parser;
            ItemType = DataFlexCodeItemType.Command;
        }

        public long ParseCommand(long startLine)
        {
            DataFlexSourceLine thisline = this.dfParser.Lines[(int)startLine];
            String[] thisWords = thisline.GetLineWords;
            // With one word only, CommandName stays null; an error is recorded and parsing still
            // goes on to the body.
            if (thisWords.Count() > 1)
            {
                this.CommandName = thisWords[1];
            }
            else
            {

                this.dfParser.AddErorrOrWarning(thisline, startLine, "Invalid Syntax for command", true);
            }

            this.LineNumber = startLine;
            this.LastLine = startLine;
            this.ParsePriorLines(dfParser);


            return (this.ParseLines(this.dfParser, startLine + 1, false));
        }
    }
}
