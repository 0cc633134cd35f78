/*
 * Parses an image line whose first word carries a one-character prefix; the rest of that word
 * becomes the name and title. The following lines go to ParseLines with true as its third
 * argument, where the other block parsers here pass false.
 */
using System;

namespace DataFlex
{
    public class DataFlexImage : DataFlexCodeItem
    {
        private String _imageName;
        public String ImageName
        {
            get { return this._imageName; }
            set { this._imageName = value; Title = value; }
        }

        public DataFlexImage(DataFlexParser parser, DataFlexCodeItem parent)
        {
            Parent = parent;
            dfParser = parser;
            ItemType = DataFlexCodeItemType.Image;
        }

        public long ParseImage(long startLine)
        {
            DataFlexSourceLine thisline = dfParser.Lines[(int)startLine];
            String[] thisWords = thisline.GetLineWords;
            // Drops the first character of the first word, so "/Header" gives "Header" and a
            // one-character word gives an empty name.
            this.ImageName = thisWords[0].Substring(1);

            this.LineNumber = startLine;
            this.LastLine = startLine;

            return (this.ParseLines(this.dfParser, startLine + 1, true));

        }


    }
}
