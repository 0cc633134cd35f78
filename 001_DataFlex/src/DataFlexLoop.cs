/*
 * Parses For, While and Repeat loop headers. Each method sets ItemType and the loop kind, then
 * takes the word after the keyword at commandPointer as the title. It records the header as first
 * and last line, calls ParsePriorLines and passes the following lines to ParseLines, returning the
 * line number it gives back. For and While record an error when no word follows the keyword;
 * Repeat accepts a bare header.
 */
using System;
using System.Linq;


namespace DataFlex
{
    public class DataFlexLoop : DataFlexCodeItem
    {
        public DataFlexLoopType LoopType { get; set; }


        /// <summary>
        /// ItemType is not set here; each Parse method sets it.
        /// </summary>
        public DataFlexLoop(DataFlexParser parser, DataFlexCodeItem parent)
        {
            Parent = parent;
            dfParser = parser;
        }




        /// <summary>
        /// commandPointer is the index of the keyword among the line's words. Example: words For,
        /// i, From, 1 with commandPointer 0 give Title "i".
        /// </summary>
        public long ParseFor(long startLine, int commandPointer)
        {
            this.ItemType = DataFlexCodeItemType.Loop;


            String[] thisWords = this.dfParser.Lines[(int)startLine].GetLineWords;
            this.LoopType = DataFlexLoopType.For;

            if (thisWords.Count() > commandPointer + 1)
            {
                this.Title = thisWords[commandPointer + 1];
            }
            else
            {
                this.dfParser.AddErorrOrWarning(this.dfParser.Lines[(int)startLine], startLine, "invalid for loop", true);
            }


            this.LineNumber = startLine;
            this.LastLine = startLine;
            this.ParsePriorLines(dfParser);


            return (this.ParseLines(this.dfParser, startLine + 1, false));

        }



        public long ParseWhile(long startLine, int commandPointer)
        {
            this.ItemType = DataFlexCodeItemType.Loop;


            String[] thisWords = this.dfParser.Lines[(int)startLine].GetLineWords;
            this.LoopType = DataFlexLoopType.While;

            if (thisWords.Count() > (commandPointer + 1))
            {
                this.Title = thisWords[commandPointer + 1];
            }
            else
            {
                this.dfParser.AddErorrOrWarning(this.dfParser.Lines[(int)startLine], startLine, "missing boolean expression while loop", true);
            }


            this.LineNumber = startLine;
            this.LastLine = startLine;
            this.ParsePriorLines(dfParser);


            return (this.ParseLines(this.dfParser, startLine + 1, false));

        }


        /// <summary>
        /// When nothing follows the keyword, Title stays unset and no error is recorded.
        /// </summary>
        public long ParseRepeat(long startLine, int commandPointer)
        {
            this.ItemType = DataFlexCodeItemType.Loop;


            String[] thisWords = this.dfParser.Lines[(int)startLine].GetLineWords;
            this.LoopType = DataFlexLoopType.Repeat;

            if (thisWords.Count() > commandPointer + 1)
            {
                this.Title = thisWords[commandPointer + 1];
            }


            this.LineNumber = startLine;
            this.LastLine = startLine;
            this.ParsePriorLines(dfParser);


            return (this.ParseLines(this.dfParser, startLine + 1, false));

        }




    }
}
