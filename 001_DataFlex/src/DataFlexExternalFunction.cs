/*
 * Parses an External_Function declaration line into its function name, library entry name, DLL
 * name, parameter list and return type. Words are read by position: the second, third and fourth,
 * then type/name pairs until a "Returns" word, which must be followed by the return type. Each
 * missing or malformed part adds an error, but parsing continues, so one line can report several
 * errors. No body is parsed; the next line number is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataFlex
{
    public class DataFlexExternalFunction : DataFlexCodeItem
    {
        public string FunctionName { get; set; }
        public string LibFunction { get; set; }
        public string DllName { get; set; }
        public List<DataFLexMethodParameter> Parameters { get; set; }
        public string ReturnType { get; set; }

        public DataFlexExternalFunction(DataFlexParser parser, DataFlexCodeItem parent)
        {
            Parent = parent;
            dfParser = parser;
            Parameters = new List<DataFLexMethodParameter>();
        }

        public long ParseExternalFunction(long startLine)
        {
            ItemType = DataFlexCodeItemType.ExternalFunction;
            var sl = dfParser.Lines[(int)startLine];
            string[] words = sl.GetLineWords;
            if (words.Count() > 1)
            {
                FunctionName = words[1];
                Title = FunctionName;
            }
            else
            {
                dfParser.AddErorrOrWarning(sl, startLine, "Invalid Syntax for External_Function", true);
            }
            //get lib function entry
            if (words.Count() > 2)
            {
                LibFunction = words[2];
            }
            else
            {
                dfParser.AddErorrOrWarning(sl, startLine, "Invalid Syntax for External_Function", true);
            }
            //get dll name
            if (words.Count() > 3)
            {
                DllName = words[3];
            }
            else
            {
                dfParser.AddErorrOrWarning(sl, startLine, "Invalid Syntax for External_Function", true);
            }
            //check for parameters
            if (words.Count() > 4)
            {
                // Example: for the words External_Function, F, entry, Lib, Integer, iX, Returns,
                // Integer, the loop reads one pair at positions 4 and 5 (type Integer, name iX),
                // then stops at position 6 on Returns, and ReturnType becomes Integer.
                int pos = 4;
                // A parameter needs two words, so a single word left over ends the loop and is
                // reported below.
                while (words.Count() > pos + 1 && words[pos].ToUpper() != "RETURNS")
                {
                    string paramName = words[pos + 1];
                    string paramType = words[pos];
                    bool paramByRef = false;
                    bool isArray = false;
                    //check for array param naming
                    if ((paramName == "[]") && (words.Count() > pos + 2))
                    {
                        isArray = true;
                        paramName = words[pos + 2];
                        pos++;
                    }
                    #region check param name
                    // The naming check runs only when this warning flag is on; it produces a
                    // warning, not an error, and is skipped when CheckVariableName reports the
                    // type as unknown.
                    if (dfParser.WarningFlags[(int)WarningFlag.VariableNameForType])
                    {
                        // A trailing "[]" on the type marks an array too; a type of one character
                        // is skipped because Substring needs two.
                        if (paramType.Length > 1 && paramType.Substring(paramType.Length - 2) == "[]")
                        {
                            paramType = paramType.Substring(0, paramType.Length - 2);
                            isArray = true;
                        }
                        bool unknownType = false;
                        if (!dfParser.CheckVariableName(paramName, false, paramType, isArray, ref unknownType) && !unknownType)
                        {
                            dfParser.AddErorrOrWarning(dfParser.Lines[(int)startLine], startLine, paramType.ToUpper() + " variable naming for " + paramName, false);
                        }
                    }
                    #endregion
                    // The array marker feeds only the naming check: the stored parameter keeps the
                    // type as written when the flag is off, or with a trailing "[]" stripped when
                    // it is on.
                    Parameters.Add(new DataFLexMethodParameter() { Name = paramName, Type = paramType, Byref = paramByRef });
                    pos += 2;
                }
                // After the loop, pos points at "Returns", at a word left over, or past the end;
                // anything but Returns with its type is reported as an error.
                if (words.Count() >= pos + 1)
                {
                    if ((words[pos].ToUpper() == "RETURNS") && (words.Count() > pos + 1))
                    {
                        ReturnType = words[pos + 1];
                    }
                    else
                    {
                        dfParser.AddErorrOrWarning(sl, startLine, "Invalid Syntax for External_Function", true);
                    }
                }
                else
                {
                    dfParser.AddErorrOrWarning(sl, startLine, "Invalid Syntax for External_Function", true);
                }
            }
            else
            {
                // Fewer than five words means no Returns clause can be present, which is reported
                // even when the name, entry and DLL were all found.
                dfParser.AddErorrOrWarning(sl, startLine, "Invalid Syntax for External_Function", true);
            }
            LineNumber = startLine;
            LastLine = startLine;
            ParsePriorLines(dfParser);
            return startLine + 1;
        }
    }
}
