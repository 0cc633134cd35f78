/*
 * Builds a struct item from its header line, whose second word becomes the name and title, then
 * passes the lines after it to ParseLines. AddMemberFromLine turns one line, given by its number,
 * into a member whose type is the first word and whose name is the second word. Members are kept
 * in the order they are added.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataFlex
{
    public class DataFlexStruct : DataFlexCodeItem
    {

        private string _structName;

        public String StructName
        {
            get { return this._structName; }
            set { this._structName = value; Title = value; }
        }

        public List<DataFlexStructMember> Members { get; set; }
        public DataFlexStruct(DataFlexParser parser, DataFlexCodeItem parent)
        {
            Parent = parent;
            dfParser = parser;
            ItemType = DataFlexCodeItemType.Struct;
            this.Members = new List<DataFlexStructMember>();
        }

        public long ParseStruct(long startLine)
        {
            String[] thisWords = this.dfParser.Lines[(int)startLine].GetLineWords;

            // A header without a name leaves StructName null and records no error.
            if (thisWords.Count() > 1 )
            {
                this.StructName = thisWords[1];
            }

          
            this.LineNumber = startLine;
            this.LastLine = startLine;
            this.ParsePriorLines(dfParser);

            return (this.ParseLines(this.dfParser, startLine + 1, false));
        }


        public void AddMemberFromLine (long startLine)
        {
            String memberType = "";
            String memberName = "";
            DataFlexSourceLine thisLine = dfParser.Lines[(int)startLine];

            // Compile-condition lines add no member.
            if (!thisLine.IsCompileCondition)
            {

                String[] thisWords = thisLine.GetLineWords;
                // A line with no words adds nothing. A single word is still added as a member with
                // an empty name, after an error is recorded.
                if (thisWords.Count() > 0)
                {
                    memberType = thisWords[0];
                    if (thisWords.Count() > 1)
                    {
                        memberName = thisWords[1];
                    }   
                    else
                    {

                        this.dfParser.AddErorrOrWarning(this.dfParser.Lines[(int)startLine], startLine, "invalid struct member declaration", true);
                    }

                    this.Members.Add(new DataFlexStructMember() { MemberName = memberName, MemberType = memberType });

                }

            } 
        }
    }
}
