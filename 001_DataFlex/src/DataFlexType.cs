/*
 * Builds a type item from its header line, whose second word becomes the name and title, then
 * passes the lines after it to ParseLines. AddMemberFromLine reads one line, given by its number,
 * as a member with its name in the second word and its type in the fourth word. Members are kept
 * in the order they are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataFlex
{
    public class DataFlexType : DataFlexCodeItem
    {

        private string _typeName;

        public String TypeName
        {
            get { return this._typeName; }
            set { this._typeName = value; Title = value; }
        }

        public List<DataFlexStructMember> Members { get; set; }
        public DataFlexType(DataFlexParser parser, DataFlexCodeItem parent)
        {
            Parent = parent;
            dfParser = parser;
            ItemType = DataFlexCodeItemType.Type;
            this.Members = new List<DataFlexStructMember>();
        }

        public long ParseType(long startLine)
        {
            String[] thisWords = this.dfParser.Lines[(int)startLine].GetLineWords;

            // A header without a name leaves TypeName null and records no error.
            if (thisWords.Count() > 1)
            {
                this.TypeName = thisWords[1];
            }

            this.LineNumber = startLine;
            this.LastLine = startLine;
            this.ParsePriorLines(dfParser);

            return (this.ParseLines(this.dfParser, startLine + 1, false));
        }


        /// <summary>
        /// Example: words W1 nCount W3 Integer give member nCount of type Integer; the first and
        /// third words are not checked.
        /// </summary>
        public void AddMemberFromLine(long startLine)
        {
            String memberType = "";
            String memberName = "";
            DataFlexSourceLine thisLine = dfParser.Lines[(int)startLine];

            // Compile-condition lines add no member.
            if (!thisLine.IsCompileCondition)
            {

                String[] thisWords = thisLine.GetLineWords;
                if (thisWords.Count() > 0)
                {
                     if (thisWords.Count() > 1)
                    {
                        memberName = thisWords[1];

                        if (thisWords.Count() > 3)
                        {
                            // With only two or three words, nothing is added and no error is reported.
                            memberType = thisWords[3];
                            this.Members.Add(new DataFlexStructMember() { MemberName = memberName, MemberType = memberType });

                        }
                    }
                    else
                    {

                        // Only a single-word line records this error; a line with no words is
                        // skipped silently.
                        this.dfParser.AddErorrOrWarning(this.dfParser.Lines[(int)startLine], startLine, "invalid type member declaration", true);
                    }

                    
                }

            }
        }
    }
}
