/*
 * Parses conditional statements, namely If lines (with an isNot flag), indicator lines and Else or
 * Else If lines, into items whose Condition doubles as the title. Each method sorts the line into
 * a ConditionType by whether its last word is "Begin". Only the Begin forms parse the following
 * lines as a body and return the line ParseLines gives back, while single-line forms return the
 * next line number. Syntax problems are recorded as errors on the line and parsing continues.
 */
using System;
using System.Linq;

namespace DataFlex
{
    public class DataFlexIfElse : DataFlexCodeItem
    {
        public bool IsNot{ get; set; }
        private string _condition;
        public string Condition
        {
            get { return _condition; }
            // Setting Condition also sets Title, so the condition word is what the item shows as
            // its title.
            set { _condition = value; Title = value; }
        }

        public bool IsIndicator { get; set; }

        public DataFlexConditionType ConditionType { get; set; }

        public DataFlexIfElse(DataFlexParser parser, DataFlexCodeItem parent)
        {
            Parent = parent;
            dfParser = parser;
            IsIndicator = false;
            IsNot = false;
        }

        public long ParseIf(long startLine, bool isNot)
        {
            IsNot = isNot;
            ItemType = DataFlexCodeItemType.IfElse;
            var item = dfParser.Lines[(int)startLine];
            string[] words = item.GetLineWords;
            ConditionType = DataFlexConditionType.If;
            // The condition is the second word; a line of exactly two words is reported as
            // invalid, and Begin is looked for only as the last of three or more words.
            if (words.Count() > 1)
            {
                Condition = words[1];
                if (words.Count() > 2)
                {
                    if (words[words.Count() - 1].ToUpper().Equals("BEGIN"))
                    {
                        ConditionType = DataFlexConditionType.IfBegin;
                    }
                }
                else
                {
                    dfParser.AddErorrOrWarning(dfParser.Lines[(int)startLine], startLine, "invalid if", true);
                }
            }
            else
            {
                dfParser.AddErorrOrWarning(dfParser.Lines[(int)startLine], startLine, "if without condition", true);
            }
            LineNumber = startLine;
            LastLine = startLine;
            ParsePriorLines(dfParser);
            // Without Begin the If covers only its own line, so parsing resumes at the next line.
            if (ConditionType == DataFlexConditionType.IfBegin)
            {
                return ParseLines(dfParser, startLine + 1, false);
            }
            else
            {
                return startLine + 1;
            }
        }
        public long ParseIndicator(long startLine)
        {
            IsIndicator = true;
            ItemType = DataFlexCodeItemType.IfElse;
            DataFlexSourceLine item = dfParser.Lines[(int)startLine];
            DataFlexExpression exp = new DataFlexExpression(item.content);
            string[] words = item.GetLineWords;
            ConditionType = DataFlexConditionType.If;
            // An indicator line has no command word, so the condition is the first word, and a
            // single word alone is reported as invalid.
            if (words.Count() > 0)
            {
                Condition = words[0];
                if (words.Count() > 1)
                {
                    if (words[words.Count() - 1].ToUpper().Equals("BEGIN"))
                    {
                        ConditionType = DataFlexConditionType.IfBegin;
                    }
                }
                else
                {
                    dfParser.AddErorrOrWarning(dfParser.Lines[(int)startLine], startLine, "invalid indicator", true);
                }
            }
            else
            {
                dfParser.AddErorrOrWarning(dfParser.Lines[(int)startLine], startLine, "indicator without condition", true);
            }
            LineNumber = startLine;
            LastLine = startLine;
            ParsePriorLines(dfParser);
            if (ConditionType == DataFlexConditionType.IfBegin)
            {
                return ParseLines(dfParser, startLine + 1, false);
            }
            else
            {
                return startLine + 1;
            }
        }
        public long ParseElse(long startLine)
        {
            ItemType = DataFlexCodeItemType.IfElse;
            string[] words = dfParser.Lines[(int)startLine].GetLineWords;
            ConditionType = DataFlexConditionType.Else;
            if (words.Count() > 1)
            {
                // A second word of If or IfNot, in any case, makes this an Else If, and IfNot also
                // sets IsNot. The condition is then the third word and at least four words are
                // needed: with Begin last it becomes ElseIfBegin, otherwise ElseIf. With only
                // three words the error is added and the type stays Else.
                if (words[1].ToUpper().Equals("IF") || words[1].ToUpper().Equals("IFNOT"))
                {
                    if (words[1].ToUpper().Equals("IFNOT"))
                    {
                        IsNot = true;
                    }
                    //ElseIf
                    if (words.Count() > 2)
                    {
                        Condition = words[2];
                        if (words.Count() > 3)
                        {
                            if (words[words.Count() - 1].ToUpper().Equals("BEGIN"))
                            {
                                ConditionType = DataFlexConditionType.ElseIfBegin;
                            }
                            else
                            {
                                ConditionType = DataFlexConditionType.ElseIf;
                            }
                        }
                        else
                        {
                            dfParser.AddErorrOrWarning(dfParser.Lines[(int)startLine], startLine, "invalid else if", true);
                        }
                    }
                    else
                    {
                        dfParser.AddErorrOrWarning(dfParser.Lines[(int)startLine], startLine, "invalid else if", true);
                    }
                }
                else
                {
                    //Else Begin
                    if (words[words.Count() - 1].ToUpper().Equals("BEGIN"))
                    {
                        ConditionType = DataFlexConditionType.ElseBegin;
                    }
                    else
                    {
                        ConditionType = DataFlexConditionType.Else;
                    }
                }
            }
            else
            {
                // A bare one-word Else is reported as invalid yet still kept as a single-line
                // Else.
                dfParser.AddErorrOrWarning(dfParser.Lines[(int)startLine], startLine, "invalid else", true);
            }
            LineNumber = startLine;
            LastLine = startLine;
            ParsePriorLines(dfParser);
            // Only the Begin forms own a body; every other type, including an Else If that failed
            // to parse, returns the next line.
            switch (ConditionType)
            {
                case DataFlexConditionType.ElseBegin:
                case DataFlexConditionType.ElseIfBegin:
                    return ParseLines(dfParser, startLine + 1, false);
                default:
                    return startLine + 1;
            }
        }
    }
}
