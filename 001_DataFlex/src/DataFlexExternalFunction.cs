using System;
using System.Collections.Generic;
using System.Linq;

namespace DataFlex
{
    /// <summary>
    /// An External_Function declaration: name, library entry, DLL name, parameter list and an
    /// optional Returns type, all on one line.
    /// </summary>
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
                int pos = 4;
                // A parameter needs two words, so a single word left over ends the loop and is
                // reported below.
                while (words.Count() > pos + 1 && words[pos].ToUpper() != "RETURNS")
                {
                    string paramType = words[pos + 1];
                    string paramName = words[pos];
                    bool paramByRef = false;
                    bool isArray = false;
                    //check for array param naming
                    if ((paramType == "[]") && (words.Count() > pos + 2))
                    {
                        isArray = true;
                        paramType = words[pos + 2];
                        pos++;
                    }
                    #region check param name
                    if (dfParser.WarningFlags[(int)WarningFlag.VariableNameForType])
                    {
                        // A trailing "[]" on the name marks an array too; a name of one character
                        // is skipped because Substring needs two.
                        if (paramName.Length > 1 && paramName.Substring(paramName.Length - 2) == "[]")
                        {
                            paramName = paramName.Substring(0, paramName.Length - 2);
                            isArray = true;
                        }
                        bool validNode = false;
                        if (!dfParser.CheckVariableName(paramType, false, paramName, isArray, ref validNode) && !validNode)
                        {
                            dfParser.AddErorrOrWarning(dfParser.Lines[(int)startLine], startLine, paramName.ToUpper() + " variable naming for " + paramType, false);
                        }
                    }
                    #endregion
                    // Name is filled from the type word and Type from the name word, the reverse
                    // of how they were read.
                    Parameters.Add(new DataFLexMethodParameter() { Name = paramType, Type = paramName, Byref = paramByRef });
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
                dfParser.AddErorrOrWarning(sl, startLine, "Invalid Syntax for External_Function", true);
            }
            LineNumber = startLine;
            LastLine = startLine;
            ParsePriorLines(dfParser);
            return startLine + 1;
        }
    }
}
