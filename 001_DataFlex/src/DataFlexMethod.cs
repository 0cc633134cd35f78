/*
 * Parses a method header (Procedure, Procedure Set, Function or Begin_Constraints) into a code
 * item with its name, modifiers, parameters and return type. The body is then handed to
 * ParseLines. While the body is parsed, ParseForward checks Forward lines against the method kind
 * and name, and sets Forwarded. CheckAtEnd reads that flag to report constructors that never
 * forward. HasFunctionReturnAtEnd inspects the last body line, so it needs LastLine to be set past
 * the body. Warnings that depend on WarningFlags are recorded as non-fatal; structural problems
 * are recorded with true.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataFlex
{
    public class DataFlexMethod : DataFlexCodeItem
    {
        private string _methodName;

        public String MethodName
        {
            get { return this._methodName; }
            // Setting the name also sets Title, keeping the tree label in step with the method
            // name.
            set { this._methodName = value; Title = value; }
        }

        /// <summary>
        /// Used to control warnings for un-forwarded constructors
        /// </summary>
        public bool NeedsForward { get; set; }
        /// <summary>
        /// Used to remember if we have recorded the forward.
        /// </summary>
        public bool Forwarded { get; set; }
        /// <summary>
        /// Set for Functions or Prodedures that are overloaded
        /// </summary>
        public bool IsOverloaded { get; set; }
        /// <summary>
        /// Set for methods that are create for/default to a class
        /// </summary>
        public string ForClass { get; set; }
        /// <summary>
        /// Set for methods that are defined as desktop.
        /// </summary>
        public bool IsForDesktop { get; set; }


        private bool _IsGlobal;
        public bool IsGlobal
        {
            get { return this._IsGlobal; }
            set { this._IsGlobal = value; }
        }

        /// <summary>
        /// Filled in declaration order by ParseMethod; a parameter with no name is still added,
        /// with an empty name.
        /// </summary>
        public List<DataFLexMethodParameter> Parameters;


        public DataFlexMethodType Type { get; set; }
        /// <summary>
        /// Readable label for Type; any value outside the three listed gives "Unknown".
        /// </summary>
        public String TypeText
        {
            get
            {
                switch (this.Type)
                {
                    case DataFlexMethodType.Function:
                        return "Function";
                    case DataFlexMethodType.Procedure:
                        return "Procedure";
                    case DataFlexMethodType.Procedure_Set:
                        return "Procedure Set";
                    default:
                        return "Unknown";
                }


            }
        }


        public string ReturnType { get; set; }

        /// <summary>
        /// Starts with all flags false and an empty parameter list; Type, ReturnType and ForClass
        /// stay at their defaults until ParseMethod fills them.
        /// </summary>
        public DataFlexMethod(DataFlexParser parser, DataFlexCodeItem parent)
        {
            this.NeedsForward = false;
            this.Forwarded = false;
            this.IsGlobal = false;
            Parent = parent;
            dfParser = parser;
            ItemType = DataFlexCodeItemType.Method;
            this.Parameters = new List<DataFLexMethodParameter>();
        }

        /// <summary>
        /// Reports a constructor method that reached its end without Forward Send, matched on the
        /// name in any case.
        /// </summary>
        public void CheckAtEnd(long startLine)
        {
            // MethodName must already be set by ParseMethod, and Forwarded is only true if
            // ParseForward ran for a Forward line in the body before this call.
            switch (this.MethodName.ToUpper())
            {
                case "CONSTRUCT_OBJECT":
                case "END_CONSTRUCT_OBJECT":
                    if (!this.Forwarded)
                        this.dfParser.AddErorrOrWarning(this.dfParser.Lines[(int)startLine], startLine, "Method without Forward Send", true);
                    break;
                default:
                  break;

            }


        }

        public bool HasFunctionReturnAtEnd()
        {
            for (long i = (this.LastLine - 1); i>this.LineNumber; i-- )
            {
                DataFlexSourceLine thisline = this.dfParser.Lines[(int)(i)];
                if (!String.IsNullOrEmpty(thisline.content.Trim()))
                {
                    if (thisline.GetLineWords[0].ToUpper().Equals("FUNCTION_RETURN"))
                    {
                        return true;
                    }

                    return false;
                }
            }
            return false;
        }


        /// <summary>
        /// Expects at least three words from commandPointer on: the keyword, the verb Get, Set or
        /// Send, and the message name. Forwarded is set only when that many words exist. The method
        /// returns startLine unchanged, so the caller chooses the next line. Example: words
        /// Forward, Send, Construct_Object with pointer 0 give verb SEND and message
        /// Construct_Object.
        /// </summary>
        public long ParseForward(long startLine, int commandPointer)
        {
            String[] thisWords = this.dfParser.Lines[(int)startLine].GetLineWords;

            if (thisWords.Count() < commandPointer + 3)
            {
                this.dfParser.AddErorrOrWarning(this.dfParser.Lines[(int)startLine], startLine, "Invalid Forward Send", true);
            }
            else
            {
                this.Forwarded = true;
                bool isMsg = false;
                String msgName = thisWords[commandPointer + 2];
                // The Msg_ prefix is removed in any case only when the word is longer than four
                // characters, so "Msg_Paint" is compared as "Paint" while "MSG_" itself is kept.
                if ((msgName.Length>4) &&(msgName.Substring(0,4).ToUpper().Equals("MSG_")))
                {
                    isMsg = true;
                    msgName = msgName.Substring(4);
                }
                switch (thisWords[commandPointer + 1].ToUpper())
                {
                    case "GET":
                        if (this.Type != DataFlexMethodType.Function)
                        {
                            // A Get outside a Function warns when the flag is on. A Msg_-prefixed
                            // Get inside a plain Procedure is tolerated, but the same Get is still
                            // warned inside a Procedure Set.
                            if ((this.dfParser.WarningFlags[(int)WarningFlag.ForwardGetNotInFunction]) && (!(isMsg && this.Type != DataFlexMethodType.Procedure_Set)))
                            { 
                                this.dfParser.AddErorrOrWarning(this.dfParser.Lines[(int) startLine], startLine, "Forward Get Not in Function", false);
                            }
                        }
                        break;
                    case "SET":
                        if ((this.Type != DataFlexMethodType.Procedure_Set))
                        {
                        if (this.dfParser.WarningFlags[(int)WarningFlag.ForwardSetNotInProcSet]) { this.dfParser.AddErorrOrWarning(this.dfParser.Lines[(int) startLine], startLine, "Forward Set Not in Procedure Set", false); }
                        }
                        break;

                    case "SEND":
                        if (this.Type != DataFlexMethodType.Procedure)
                        {
                        if (this.dfParser.WarningFlags[(int)WarningFlag.ForwardSendNotInProc]) { this.dfParser.AddErorrOrWarning(this.dfParser.Lines[(int) startLine], startLine, "Forward Send Not in Procedure", false); }
                        }
                        break;

                    default:
                        break;

                }
                // The comparison ignores case and uses the name after prefix removal, so "Forward
                // Send Msg_Foo" inside method foo gives no warning.
                if (!msgName.ToUpper().Equals(this.MethodName.ToUpper()))
                {
                    if (this.dfParser.WarningFlags[(int)WarningFlag.ForwardDifferentMethod])
                 { 
                        this.dfParser.AddErorrOrWarning(this.dfParser.Lines[(int) startLine], startLine, "Forward To Different Method", false);
                    }
                }

            }

            return startLine;
        }

        /// <summary>
        /// Header layout: keyword, an optional SET for procedures, then the name. Next come the
        /// modifiers GLOBAL, OVERLOADED, DESKTOP and FOR class, each checked once and only in that
        /// order. After them come the parameters and RETURNS. A modifier written out of this order
        /// is read as a parameter type.
        /// </summary>
        public long ParseMethod(long startLine)
        {
            String[] thisWords = this.dfParser.Lines[(int)startLine].GetLineWords;

            int wordIndex = 0;


            if ((thisWords[0].ToUpper().Equals("PROCEDURE")) || (thisWords[0].ToUpper().Equals("PROCEDURE_SECTION")))
            {
                if (thisWords[1].ToUpper().Equals("SET"))
                {
                    this.MethodName = thisWords[2];
                    this.Type = DataFlexMethodType.Procedure_Set;
                    wordIndex = 3;
                }
                else
                {
                    this.MethodName = thisWords[1];
                    this.Type = DataFlexMethodType.Procedure;
                    wordIndex = 2;
                }
            }
            else if (thisWords[0].ToUpper().Equals("FUNCTION"))
            {
                this.MethodName = thisWords[1];
                this.Type = DataFlexMethodType.Function;
                wordIndex = 2;
            }
            else if (thisWords[0].ToUpper().Equals("BEGIN_CONSTRAINTS"))
            {
                // Begin_Constraints has no name word, so it gets the fixed name Constrain and is
                // treated as a procedure.
                this.MethodName = "Constrain";
                this.Type = DataFlexMethodType.Procedure;
                wordIndex = 1;
            }
          
            if ((thisWords.Count() > wordIndex) && (thisWords[wordIndex].ToUpper().Equals("GLOBAL")))
            {
                this.IsGlobal = true;
                wordIndex += 1;
            }

            if ((thisWords.Count() > wordIndex) && (thisWords[wordIndex].ToUpper().Equals("OVERLOADED")))
            {
                this.IsOverloaded = true;
                wordIndex += 1;
            }

            if ((thisWords.Count() > wordIndex) && (thisWords[wordIndex].ToUpper().Equals("DESKTOP")))
            {
                this.IsForDesktop = true;
                wordIndex += 1;
            }

            if ((thisWords.Count() > wordIndex) && (thisWords[wordIndex].ToUpper().Equals("FOR")))
            {
                wordIndex += 1;

                if ((thisWords.Count() > wordIndex))
                {
                    this.ForClass = thisWords[wordIndex];
                    wordIndex += 1;
                }
                else
                {

                    // FOR as the last word leaves ForClass unset and records an error.
                    this.dfParser.AddErorrOrWarning(this.dfParser.Lines[(int)startLine], startLine, "For Class without class name", true);

                }
            }


            // The header is recorded as first and last line before the parameter words are read.
            this.LineNumber = startLine;
            this.LastLine = startLine;

            // Each pass either reads RETURNS and its type, or reads a parameter as type, optional
            // BYREF, optional "[]", then name. Example: Function Add Integer iA Integer ByRef iB
            // Returns Integer gives parameters iA and iB, with iB by reference, and ReturnType
            // Integer.
            while (thisWords.Count() > wordIndex)
            {
                String thisType = thisWords[wordIndex];
                if (thisType.Trim().ToUpper().Equals("RETURNS"))
                {
                    wordIndex += 1;
                    if ((thisWords.Count() > wordIndex))
                    {
                        this.ReturnType = thisWords[wordIndex];

                    }
                    else
                    {
                        this.dfParser.AddErorrOrWarning(this.dfParser.Lines[(int)startLine], startLine, "Function without return type", true);
                    }
                    // Advances even when the type word is missing, which moves wordIndex past the
                    // end and ends the loop.
                    wordIndex += 1;
                }
                else
                {

                    bool thisIsByRef = false;
                    wordIndex += 1;
                    bool thisIsArray = false;


                    if ((thisWords.Count() > wordIndex))
                    {
                        if (thisWords[wordIndex].ToUpper().Equals("BYREF"))
                        {
                            wordIndex += 1;
                            thisIsByRef = true;
                        }

                        // A separate "[]" word marks the parameter as an array; this flag only
                        // feeds the naming check and is not stored on the parameter.
                        if ((thisWords.Count() > wordIndex) && (thisWords[wordIndex] == "[]"))
                        {
                            wordIndex++;
                            thisIsArray = true;
                        }
                    }
                    String thisName = "";

                    if ((thisWords.Count() > wordIndex))
                    {
                        thisName = thisWords[wordIndex];
                    }
                    else
                    {

                        this.dfParser.AddErorrOrWarning(this.dfParser.Lines[(int)startLine], startLine, "parameter without name", true);
                    }

                    // Inside this branch a "[]" suffix is cut from the type before the check. The
                    // stored Type therefore lacks the suffix only when this flag is on.
                    if (this.dfParser.WarningFlags[(int)WarningFlag.VariableNameForType])
                    {
                        //Allow for the [] suffixing the type and not the name
                        if ((thisType.Length > 1) && (thisType.Substring(thisType.Length - 2) == "[]"))
                        {
                            thisType = thisType.Substring(0, thisType.Length - 2);
                            thisIsArray = true;
                        }
                        bool unknownType = false;
                        if (!this.dfParser.CheckVariableName(thisName, false, thisType, thisIsArray, ref unknownType))
                        {
                            // The naming warning is skipped when CheckVariableName reports that it
                            // does not know the type.
                            if (!unknownType)
                            {
                                this.dfParser.AddErorrOrWarning(this.dfParser.Lines[(int)startLine], startLine, thisType.ToUpper() + " variable naming for " + thisName, false);
                            }

                        }
                    }

                   this.Parameters.Add(new DataFLexMethodParameter() {Name = thisName, Type = thisType, Byref = thisIsByRef});

                    // Steps past the parameter name to the next type or RETURNS.
                    wordIndex += 1;

                }


            }
            // A Function whose header has no RETURNS, or RETURNS with no type, is an error here.
            if ((this.Type == DataFlexMethodType.Function) && (String.IsNullOrEmpty(this.ReturnType)))
            {
                this.dfParser.AddErorrOrWarning(this.dfParser.Lines[(int)startLine], startLine, "Function without return declaration", true);

            }

            // Constructor procedures are marked as needing a forward. A Construct_Object whose
            // nearest Object-or-Class ancestor is an Object is an error.
            if (this.Type == DataFlexMethodType.Procedure)
            {
                switch (this.MethodName.ToUpper())
                {
                    case "CONSTRUCT_OBJECT":
                    case "END_CONSTRUCT_OBJECT":

                        this.NeedsForward = true;
                        if (this.MethodName.ToUpper().Equals("CONSTRUCT_OBJECT") &&
                            (this.AmIChildOfEither(DataFlexCodeItemType.Object, DataFlexCodeItemType.Class).ItemType == DataFlexCodeItemType.Object))
                        {
                          
                            this.dfParser.AddErorrOrWarning(this.dfParser.Lines[(int)startLine], startLine, 
                                "Constructor in object", true);

                        }
                        break;
                    default:
                        //Nothing to do
                        break;
                }
            }
            // Runs after the header is fully parsed and before the body lines are handed to
            // ParseLines.
            this.ParsePriorLines(dfParser);


            return (this.ParseLines(this.dfParser, startLine + 1, false));
        }



    }
}
