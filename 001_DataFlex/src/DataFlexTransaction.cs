/*
 * Pairs transaction openers (Begin_Transaction, Reread, Lock) with closers (End_Transaction,
 * Unlock). ParseTransaction pushes the opener onto the nearest enclosing method or object through
 * PushTransaction. ParseTransactionEnd pops from that same scope and reports unmatched or
 * mismatched pairs. An opener must therefore be parsed before its closer, within the same scope.
 * Both methods return the next line without reading a body.
 */
using System;

namespace DataFlex
{
    public class DataFlexTransaction : DataFlexCodeItem
    {
        /// <summary>
        /// Set only on closing items, to the opener popped from the enclosing scope; it is null
        /// when none was found.
        /// </summary>
        public DataFlexTransaction BeginOfTran;

        public DataFlexTransactionType Type { get; set; }
      
        public DataFlexTransaction(DataFlexParser parser, DataFlexCodeItem parent):base()
        {
            this.Parent = parent;
            this.dfParser = parser;
            ItemType = DataFlexCodeItemType.Transaction;
        }


        /// <summary>
        /// Reads the keyword from the first word and hands the following lines to ParseLines; it
        /// does not push onto a scope.
        /// </summary>
        public long ParseTransaction_OLD(long startLine)
        {
            switch (this.dfParser.Lines[(int)startLine].GetLineWords[0].ToUpper())
            {
                case "BEGIN_TRANSACTION":
                    this.Type = DataFlexTransactionType.Begin_Transaction;
                    this.Title = "Begin_Transaction";
                    break;
                case "REREAD":
                    this.Type = DataFlexTransactionType.Reread;
                    this.Title = "Reread";
                    break;
                case "LOCK":
                    this.Type = DataFlexTransactionType.Lock;
                    this.Title = "Lock";
                    break;
            }

            this.LineNumber = startLine;
            this.LastLine = startLine;
            this.ParsePriorLines(dfParser);


            return (this.ParseLines(this.dfParser, startLine + 1, false));
        }


        public long ParseTransaction(long startLine, int commandPointer)
        {
            // The keyword at commandPointer is matched in any case. Any other word leaves Type and
            // Title unchanged, but the item is still pushed.
            switch (this.dfParser.Lines[(int)startLine].GetLineWords[commandPointer].ToUpper())
            {
                case "BEGIN_TRANSACTION":
                    this.Type = DataFlexTransactionType.Begin_Transaction;
                    this.Title = "Begin_Transaction";
                    break;
                case "REREAD":
                    this.Type = DataFlexTransactionType.Reread;
                    this.Title = "Reread";
                    break;
                case "LOCK":
                    this.Type = DataFlexTransactionType.Lock;
                    this.Title = "Lock";
                    break;
            }

            this.LineNumber = startLine;
            this.LastLine = startLine;
            this.ParsePriorLines(dfParser);

            // Without an enclosing method or object nothing is pushed, and a later closer in the
            // same place finds no scope and reports nothing.
            DataFlexCodeItem scoper = this.AmIChildOfEither(DataFlexCodeItemType.Method, DataFlexCodeItemType.Object);
            if (scoper != null)
            {
                scoper.PushTransaction(this);
            }

            return (startLine + 1);
        }


        public long ParseTransactionEnd(long startLine, int commandPointer)
        {
            DataFlexSourceLine thisLine = this.dfParser.Lines[(int)startLine];
            switch (thisLine.GetLineWords[commandPointer].ToUpper())
            {
                case "END_TRANSACTION":
                    this.Type = DataFlexTransactionType.End_Transaction;
                    this.Title = "End_Transaction";
                    break;
                case "UNLOCK":
                    this.Type = DataFlexTransactionType.Unlock;
                    this.Title = "Unlock";
                    break;
            }

            this.LineNumber = startLine;
            this.LastLine = startLine;
            this.ParsePriorLines(dfParser);

            DataFlexCodeItem scoper = this.AmIChildOfEither(DataFlexCodeItemType.Method, DataFlexCodeItemType.Object);
            if (scoper != null)
            {
                // Pairing is last-in, first-out, so nested openers are closed innermost first. A
                // null from PopTransaction is reported as a closer outside a transaction.
                this.BeginOfTran = scoper.PopTransaction();
                if (this.BeginOfTran == null)
                {
                    if (this.Type == DataFlexTransactionType.End_Transaction)
                    { 
                        this.dfParser.AddErorrOrWarning(thisLine, startLine, "End_Transaction outside of a transaction", true);
                    }
                    else if (this.Type == DataFlexTransactionType.Unlock)
                    {
                        this.dfParser.AddErorrOrWarning(thisLine, startLine, "Unlock outside of a transaction", true);
                    } 
                }
                else
                {
                    // End_Transaction closing a Reread or Lock is an error, as is Unlock closing a
                    // Begin_Transaction. End_Transaction closing Begin_Transaction and Unlock
                    // closing Reread or Lock pass.
                    if (this.Type == DataFlexTransactionType.End_Transaction)
                    {
                        if (this.BeginOfTran.Type == DataFlexTransactionType.Reread)
                        {
                            this.dfParser.AddErorrOrWarning(thisLine, startLine, "End_Transaction used for Reread", true);
                        }
                        else if (this.BeginOfTran.Type == DataFlexTransactionType.Lock)
                        {
                            this.dfParser.AddErorrOrWarning(thisLine, startLine, "End_Transaction used for Lock", true);
                        }
                    }
                    else if (this.Type == DataFlexTransactionType.Unlock)
                    {
                        if (this.BeginOfTran.Type == DataFlexTransactionType.Begin_Transaction)
                        {
                            this.dfParser.AddErorrOrWarning(thisLine, startLine, "Unlock used for Begin_Transaction", true);
                        }
                    }
                }
            }

            return (startLine + 1);
        }


    }
}
