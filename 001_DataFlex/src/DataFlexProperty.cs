/*
 * Parses a one-line property declaration whose words are read as keyword, type, name and optional
 * modifiers. It stores the type and name, and warns about Public when the PropertyPublic flag is
 * set. When VariableNameForType is set, it checks that the name starts with p and that the rest
 * suits the type. It never parses following lines and always returns the next line number.
 */
using System;
using System.Linq;

namespace DataFlex
{
    public class DataFlexProperty : DataFlexCodeItem
    {
        private string _propertyName;

        public String PropertyName
        {
            get { return this._propertyName; }
            set { this._propertyName= value; Title = value; }
        }

        public String PropertyType { get; set; }

        public DataFlexProperty(DataFlexParser parser, DataFlexCodeItem parent)
        {
            Parent = parent;
            dfParser = parser;
        }

        public long ParseProperty(long startLine)
        {
            this.ItemType = DataFlexCodeItemType.Property;
            String[] thisWords = this.dfParser.Lines[(int)startLine].GetLineWords;

            // With fewer than three words an error is recorded, but the code below still stores
            // whatever words exist.
            if (thisWords.Count() < 3)
            {
                dfParser.AddErorrOrWarning(this.dfParser.Lines[(int)startLine], startLine, "invalid property declaration", true);
            }
            else if ((thisWords.Count() > 4) && (thisWords[3].ToUpper().Equals("PUBLIC")))
            {
                if (this.dfParser.WarningFlags[(int)WarningFlag.PropertyPublic]) { dfParser.AddErorrOrWarning(this.dfParser.Lines[(int)startLine], startLine, "property public depcrecated", false); }
            }


            if (thisWords.Count() > 2)
            {
                this.PropertyName = thisWords[2];
            }

            if (thisWords.Count() > 1)
            {
                this.PropertyType = thisWords[1];
            }

            if (this.dfParser.WarningFlags[(int)WarningFlag.VariableNameForType] && (thisWords.Count() > 2))
            {
                bool isArray = false;
                // When "[]" stands as its own word after the type, the real name is the next word.
                // Example: Property Integer [] pList gives name pList and marks it as an array.
                if ((this.PropertyName == "[]") && (thisWords.Count() > 3))
                {
                    isArray = true;
                    this.PropertyName = thisWords[3];
                }
                // Property names must start with 'p'.
                if (this.PropertyName.Substring(0, 1).ToUpper() != "P")
                {
                    this.dfParser.AddErorrOrWarning(this.dfParser.Lines[(int)startLine], startLine, this.PropertyType.ToUpper() + " property naming for " + this.PropertyName + " - should start with 'p'", false);
                }
                else
                {
                    // A "[]" suffix on the type is cut off and marks an array; PropertyType keeps
                    // the shortened value.
                    if ((this.PropertyType.Length > 1) && (this.PropertyType.Substring(this.PropertyType.Length - 2) == "[]"))
                    {
                        this.PropertyType = this.PropertyType.Substring(0, this.PropertyType.Length - 2);
                        isArray = true;
                    }
                    //Name, do not apply reserved rules to property name.  Property name should always start with p
                    bool unknownType = false;
                    // The leading p is removed before the check, so for pnCount the checker sees
                    // nCount against the declared type.
                    if (!this.dfParser.CheckVariableName(this.PropertyName.Substring(1), false, this.PropertyType, isArray, ref unknownType))
                    {
                        if (!unknownType)
                        {
                            this.dfParser.AddErorrOrWarning(this.dfParser.Lines[(int)startLine], startLine, this.PropertyType.ToUpper() + " property naming for " + this.PropertyName, false);
                        }

                    }
                }
            }

            // The declaration is a single line, so first and last line are the same.
            this.LineNumber = startLine;
            this.LastLine = startLine;
            this.ParsePriorLines(dfParser);

            return (startLine + 1);
        }
    }
}
