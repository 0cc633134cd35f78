/*
 * Parses a compile-time conditional line such as #IFDEF, and its #ELSE counterpart, into an item.
 * The first word picks the ConditionType and the second becomes Condition, and both together form
 * the title. The lines after it are parsed as the body through ParseLines, whose returned line is
 * passed back. Neither method here calls ParsePriorLines.
 */
using System;
using System.Linq;

namespace DataFlex
{
    public class DataFlexCompileCondition : DataFlexCodeItem
    {
        public DataFlexCompileConditionType ConditionType { get; set; }
        private string _condition;
        public string Condition 
        {
            get { return _condition; }
            set { _condition = value; }
        }
        
        public DataFlexCompileCondition(DataFlexParser parser, DataFlexCodeItem parent)
        {
            Parent = parent;
            dfParser = parser;
        }
        public long ParseCompileCondition(long startLine)
        {
            ItemType = DataFlexCodeItemType.CompileCondition;
            string[] words = dfParser.Lines[(int)startLine].GetLineWords;
            // Matching is case-insensitive through ToUpper; a first word outside these six leaves
            // ConditionType at whatever value it already held.
            switch(words[0].ToUpper())
            {
                case "#IF":
                    ConditionType = DataFlexCompileConditionType.If;
                    break;
                case "#IFDEF":
                    ConditionType = DataFlexCompileConditionType.IfDef;
                    break;
                case "#IFNDEF":
                    ConditionType = DataFlexCompileConditionType.IfNDef;
                    break;
                case "#IFCLASS":
                    ConditionType = DataFlexCompileConditionType.IfClass;
                    break;
                case "#IFSAME":
                    ConditionType = DataFlexCompileConditionType.IfSame;
                    break;
                case "#IFTYPE":
                    ConditionType = DataFlexCompileConditionType.IfType;
                    break;
            }
            if (words.Count() > 1)
            {
                Condition = words[1];
            }
            else
            {
                // The error is recorded but parsing goes on, so Condition stays null and the title
                // ends in a space, e.g. "#IFDEF ".
                dfParser.AddErorrOrWarning(dfParser.Lines[(int)startLine], startLine, string.Format("{0} without expression", words[0]), true);
            }
            Title = words[0].ToUpper() + " " + Condition;
            LineNumber = startLine;
            LastLine = startLine;
            return ParseLines(dfParser, startLine + 1, false);
        }
        public long ParseElse(long startLine)
        {
            ItemType = DataFlexCodeItemType.CompileCondition;
            ConditionType = DataFlexCompileConditionType.Else;
            // An #ELSE carries no expression, so Condition is cleared to an empty string.
            Condition = "";
            Title = "#ELSE";
            LineNumber = startLine;
            LastLine = startLine;
            return ParseLines(dfParser, startLine + 1, false);
        }
    }
}
