/*
 * Models parsed source lines and a cross-reference index over them. A DataFlexSourceLine joins its
 * content parts into one text and its comment parts into another, and splits that text into words
 * once, caching them. DataFlexCodeReferenceHandler groups lines under a reference value, with one
 * DataFlexCodeReferenceEx per distinct value, so the lines recorded for that value can be looked
 * up together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DataFlex
{
    //Line Parts
    public class DataFlexLineContent
    {
        public string lineContent { get; set; }
        public string lineComment { get; set; }
    }
    //Source Line
    public class DataFlexSourceLine
    {
        private string[] _lineWords;
        private bool HasLineWords;
        public string FilePath { get; set; }

        public string FileName {
            get{
                if (string.IsNullOrEmpty(FilePath))
                    return "";
                return Path.GetFileName(FilePath);
            }
        }
        public long sourceStartPos { get; set; }
        public long sourceEndPos { get; set; }
        public long sourceLineNumber { get; set; }

        public DataFlexSourceLine()
        {
            exclamationEncountered = false;
            HasLineWords = false;
            errorsAndWarnings = new List<DataFlexErrorOrWarning>();
        }
        public bool exclamationEncountered { get; set; }
        public IndentMode Indent { get; set; }
        public OutdentMode Outdent { get; set; }
        public List<DataFlexLineContent> LineContent { get; set; }
        /// <summary>
        /// Parts are joined with single spaces and the result is right-trimmed after each part,
        /// e.g. "Move 1" and "to x  " give "Move 1 to x"; while the result is still empty no
        /// separator is added, so leading empty parts contribute nothing.
        /// </summary>
        public string content
        {
            get
            {
                string r = "";
                foreach (DataFlexLineContent lc in LineContent)
                {
                    if (!string.IsNullOrEmpty(r))
                    {
                        r += " ";
                    }
                    r += lc.lineContent;
                    r = r.TrimEnd();
                }
                return r;
            }
        }
        /// <summary>
        /// Comments are joined with CR-LF instead, with the same trimming, so each part's comment
        /// starts on its own line.
        /// </summary>
        public string comment
        {
            get
            {
                string r = "";
                foreach (DataFlexLineContent lc in LineContent)
                {
                    if (!string.IsNullOrEmpty(r))
                    {
                        r += "\r\n";
                    }
                    r += lc.lineComment;
                    r = r.TrimEnd();
                }
                return r;
            }
        }
        public string includeFile { get; set; }
        public bool IsCompileCondition { get; set; }
        public string CompileCondition { get; set; }
        public string CompileConditionExpression { get; set; }
        public DataFlexLineConditions Conditions { get; set; }

        public List<DataFlexErrorOrWarning> errorsAndWarnings { get; set; }

        public void AddError(DataFlexErrorOrWarning dferrwarn)
        {
            errorsAndWarnings.Add(dferrwarn);
        }

        /// <summary>
        /// The words are computed from content on first access and then reused, so changes to
        /// LineContent made afterwards do not show up in GetLineWords.
        /// </summary>
        public string[] GetLineWords
        {
            get
            {
                if (!HasLineWords)
                {
                    _lineWords = DataFlexParser.SplitLine(content);
                    HasLineWords = true;
                }
                return _lineWords;
            }
        }
    }

    public class DataFlexCodeReferenceHandler
    {
        public List<DataFlexCodeReferenceEx> References;
        public void Clear()
        {
            References.Clear();
        }
        /// <summary>
        /// Returns the lines of the first entry whose RefValue matches exactly (case-sensitive), or
        /// null when the value was never added.
        /// </summary>
        public List<DataFlexSourceLine> GetCodeLines(string refval)
        {
            var matches = References.Where(r => r.RefValue == refval);
            if (matches!=null && matches.Count() > 0)
            {
                return matches.First().Lines;
            }
            return null;
        }
        public DataFlexCodeReferenceHandler()
        {
            References = new List<DataFlexCodeReferenceEx>();
        }
        /// <summary>
        /// Appends the line to the existing entry for the value or creates a new one, so each value
        /// has one entry; the same line added twice is stored twice.
        /// </summary>
        public void AddReference(string refval,DataFlexSourceLine line)
        {
            var matches = References.Where(r => r.RefValue == refval);
            if (matches!=null && matches.Count() > 0)
            {
                matches.First().AddReference(refval, line);
            }
            else
            {
                DataFlexCodeReferenceEx reference = new DataFlexCodeReferenceEx();
                reference.AddReference(refval, line);
                References.Add(reference);
            }
        }
    }

    public class DataFlexCodeReferenceEx
    {
        public string RefValue;
        public List<DataFlexSourceLine> Lines;

        public DataFlexCodeReferenceEx()
        {
            Lines = new List<DataFlexSourceLine>();
        }
        public void AddReference(string val,DataFlexSourceLine line)
        {
            // The first call sets RefValue, which starts null; afterwards the handler calls this
            // only with the entry's own value.
            if(RefValue != val)
            {
                RefValue = val;
            }
            Lines.Add(line);
        }
    }


}
