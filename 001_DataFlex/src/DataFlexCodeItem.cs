/*
 * Builds and checks a tree of parsed DataFlex source items. Each DataFlexCodeItem covers a range
 * of lines in the shared dfParser.Lines list, holds its children in Items and links back up
 * through Parent. ParseLines is the core loop: it reads each line's leading condition words and
 * dispatches on the statement word. It creates a child item that parses its own range and returns
 * the next line index, and it returns when it meets the closing keyword for its own ItemType or
 * the end of input. Problems go through dfParser.AddErorrOrWarning, most of them gated by
 * dfParser.WarningFlags entries. Each item also keeps its declared variables, a stack of open
 * transactions checked when a method or object closes, and the comments and meta tags that
 * ParsePriorLines finds above its opening line.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataFlex
{
    /// <summary>
    /// Base node for every parsed construct; the concrete kind is given by ItemType, and the code
    /// here casts to DataFlexObject, DataFlexMethod, DataFlexCase, DataFlexLoop and others when
    /// ItemType or an as-cast says which one it is.
    /// </summary>
    public class DataFlexCodeItem
    {
        /// <summary>
        /// Parser whose Lines list every line index in this class refers to; ParseLines and
        /// ParsePriorLines take a parser argument that shadows this field, while the other members
        /// use the field, so it must be assigned before they run, and the constructor does not
        /// assign it.
        /// </summary>
        public DataFlexParser dfParser;
        /// <summary>
        /// Enclosing item, or null at the top; the AmIChildOf methods climb this chain, and a
        /// Property found outside an Object is attached to it.
        /// </summary>
        public DataFlexCodeItem Parent;
        /// <summary>
        /// Direct children in the order their opening lines were met; GetAllCodeItems and
        /// HasDuplicateMethod look only at this one level.
        /// </summary>
        public List<DataFlexCodeItem> Items;
        public List<DataFlexCodeReference> References;
        /// <summary>
        /// Meta tag lines directly above the opening line, kept in source order because
        /// ParsePriorLines inserts each one at the front while walking upward.
        /// </summary>
        public List<string> MetaTagLines;
        /// <summary>
        /// Ordinary comment lines above the opening line, in source order; priorCommentsAsHtmlDoc
        /// expects every entry to be at least two characters long after trimming.
        /// </summary>
        public List<string> priorComments;
        /// <summary>
        /// Comment lines above the opening line whose trimmed text starts with three slashes;
        /// filled only when dfParser.ProcessXMLDocComments is set, and otherwise such lines go to
        /// priorComments.
        /// </summary>
        public List<string> XmlComments;

        /// <summary>
        /// Variables declared within this item's own lines, appended by AddVriablesFromLine with
        /// one entry per name; repeated names are not merged.
        /// </summary>
        public List<DataFlexVariable> Variables;
        /// <summary>
        /// Open transactions used as a stack whose top is the last element; GetCurrentTransaction
        /// peeks at it and ShowErrorsForOpenTransactions reports whatever is still on it.
        /// </summary>
        public List<DataFlexTransaction> TransactionStack;

        public string Title { get; set; }
        public DataFlexCodeItemType ItemType { get; set; }

        /// <summary>
        /// Index in dfParser.Lines of the item's opening line, 0 after construction; the source
        /// position properties read the line at this index.
        /// </summary>
        public long LineNumber { get; set; }
        /// <summary>
        /// Index of the closing line, set by ParseLines when a matching end keyword is found; when
        /// parsing runs off the end of input it becomes the line count, one past the last line.
        /// </summary>
        public long LastLine { get; set; }

        public long LineCount
        {
            get
            {
                // Plain difference of the two indexes, so an item opening at index 10 and closing
                // at 14 gives 4; while LastLine is still 0 the result is minus LineNumber.
                return LastLine - LineNumber;
            }
        }

        /// <summary>
        /// Pushes onto the top, which is the end of the list.
        /// </summary>
        public void PushTransaction(DataFlexTransaction tran)
        {
            TransactionStack.Add(tran);
        }

        /// <summary>
        /// Returns null instead of throwing when nothing is open, so callers must check the result.
        /// </summary>
        public DataFlexTransaction PopTransaction()
        {
            if (TransactionStack.Count == 0) return null;
            DataFlexTransaction last = TransactionStack.Last();
            // Takes the returned entry out so the entry below it becomes the top.
            TransactionStack.Remove(last);
            return last;
        }

        /// <summary>
        /// Peeks at the top without removing it; null when the stack is empty.
        /// </summary>
        public DataFlexTransaction GetCurrentTransaction()
        {
            if (TransactionStack.Count == 0) return null;
            return TransactionStack.Last();
        }

        /// <summary>
        /// Walks the stack from oldest to newest and reports each entry still open:
        /// Begin_Transaction gives "Missing End_Transaction", Reread and Lock give "Missing
        /// Unlock", and any other type gives nothing. The stack is not cleared, so a second call
        /// repeats the same messages. ParseLines calls it when a method or non-global object closes
        /// and when input ends inside an item.
        /// </summary>
        public void ShowErrorsForOpenTransactions()
        {
            foreach (DataFlexTransaction openTran in TransactionStack)
            {
                if(openTran.Type == DataFlexTransactionType.Begin_Transaction)
                {
                    // The message is tied to the transaction's own opening line, not to the line
                    // that closed the enclosing item.
                    dfParser.AddErorrOrWarning(dfParser.Lines[(int)openTran.LineNumber], openTran.LineNumber, "Missing End_Transaction", false);
                }
                else if (openTran.Type == DataFlexTransactionType.Reread)
                {
                    dfParser.AddErorrOrWarning(dfParser.Lines[(int)openTran.LineNumber], openTran.LineNumber, "Missing Unlock", false);
                }
                else if (openTran.Type == DataFlexTransactionType.Lock)
                {
                    dfParser.AddErorrOrWarning(dfParser.Lines[(int)openTran.LineNumber], openTran.LineNumber, "Missing Unlock", false);
                }
            }
        }

        /// <summary>
        /// Records the names declared on one line in Variables. Three layouts are accepted: "Local
        /// Type name...", "Global_Variable Type name..." and "Type name...", where every word after
        /// the type is a name. For example "Integer iA iB" adds two Integer variables, iA and iB,
        /// both at startLine. With forceGlobal set, as ParseLines does for declarations directly
        /// under an object, the names are stored as global even without the Global_Variable
        /// keyword, after an optional warning.
        /// </summary>
        public void AddVriablesFromLine(long startLine, bool forceGlobal=false)
        {
            // An empty type after the layout checks means the line was rejected, and that keeps
            // the name loop below from running.
            string type = "";
            int nameIndex = 0;
            // Becomes true for a Global_Variable line or once forceGlobal applies, and is copied
            // to IsGlobal on each added variable.
            bool canForce = false;
            // Remembers a type written as "Type[]" after its suffix is stripped on the first name,
            // so later names on the same line stay arrays.
            bool typeIsArray = false;

            string[] words = dfParser.Lines[(int)startLine].GetLineWords;
            // A line with no words adds nothing and reports nothing.
            if (words.Count() > 0)
            {
                
                // Keywords are compared upper-cased, so "local", "Local" and "LOCAL" all match.
                if (words[0].ToUpper().Equals("LOCAL"))
                {
                    // The deprecation notice is optional, and the declaration is still processed
                    // like any other.
                    if (dfParser.WarningFlags[(int)WarningFlag.VariableLocal])
                    {
                        dfParser.AddErorrOrWarning(dfParser.Lines[(int)startLine], startLine, "LOCAL keyword deprecated", false);
                    }

                    // At least three words are needed: the keyword, the type and one name. If
                    // there are fewer, the error is reported and type stays empty, so no variable
                    // is added.
                    if (words.Count() > 2)
                    {
                        nameIndex = 2;
                        type = words[1];
                    }
                    else
                    {
                        dfParser.AddErorrOrWarning(dfParser.Lines[(int)startLine], startLine, "invalid variable declaration", true);
                    }
                }
                else
                {
                    // Global_Variable needs the same three-word minimum as Local.
                    if (words[0].ToUpper().Equals("GLOBAL_VARIABLE"))
                    {
                        if (words.Count() > 2)
                        {
                            nameIndex = 2;
                            type = words[1];
                            // Marks this line's names as global and makes the naming check below
                            // apply the global rules.
                            canForce = true;
                        }
                        else
                        {
                            dfParser.AddErorrOrWarning(dfParser.Lines[(int)startLine], startLine, "invalid variable declaration", true);
                        }
                    }
                    else
                    {
                        // A bare type also needs at least one name after it.
                        if (words.Count() > 1)
                        {
                            nameIndex = 1;
                            type = words[0];
                        }
                        else
                        {
                            dfParser.AddErorrOrWarning(dfParser.Lines[(int)startLine], startLine, "invalid variable declaration", true);
                        }
                    }
                }

                // Each pass consumes one name, or a "[]" marker plus the name after it, until the
                // words run out.
                while((type != "") && (nameIndex < words.Count()))
                {
                    // With forceGlobal and no Global_Variable keyword the warning is given at most
                    // once per line, because canForce is set right after it.
                    if((forceGlobal) && !canForce)
                    {
                        if (dfParser.WarningFlags[(int)WarningFlag.GlobalVarWithoutKeyword])
                        {
                            dfParser.AddErorrOrWarning(dfParser.Lines[(int)startLine], startLine, "global variable declaration without Global_Variable keyword", false);
                        }
                        canForce = true;
                    }
                    //Check for array indication
                    // An array type such as "Integer[]" holds for every name on the line.
                    bool isArray = typeIsArray;
                    // A separate "[]" word marks the next name as an array; as the last word it
                    // is reported.
                    if (words[nameIndex] == "[]")
                    {
                        // Skips the marker so that the word after it is the name recorded.
                        nameIndex++;
                        isArray = true;
                        if (nameIndex >= words.Count())
                        {
                            dfParser.AddErorrOrWarning(dfParser.Lines[(int)startLine], startLine, "invalid variable declaration", true);
                            // Stops the whole line: names before the dangling marker are kept and
                            // nothing after it is read.
                            break;
                        }
                    }
                    else if ((type.Length > 1) && (type.Substring(type.Length-2) == "[]"))
                    {
                        type = type.Substring(0, type.Length - 2);
                        isArray = typeIsArray = true;
                    }
                    // The naming check runs only when this flag is on; CheckVariableName reports
                    // through unknownType whether it failed on the name or because it did not
                    // recognise the type.
                    if (dfParser.WarningFlags[(int)WarningFlag.VariableNameForType])
                    {
                        bool unknownType = false;

                        // A Global_Variable line, or one that forceGlobal makes global, is checked
                        // with the global naming rules.
                        if (!dfParser.CheckVariableName(words[nameIndex], canForce, type, isArray, ref unknownType))
                        {
                            if (!unknownType)
                            {
                                // The message names the upper-cased type and the offending name,
                                // such as "INTEGER variable naming for count".
                                dfParser.AddErorrOrWarning(dfParser.Lines[(int)startLine], startLine, "" + type.ToUpper() + " variable naming for " + words[nameIndex], false);
                            }
                            else
                            {
                                dfParser.AddErorrOrWarning(dfParser.Lines[(int)startLine], startLine, "Unknown Variable Type", false);
                            }
                        }
                    }

                    // The entry records the type without any "[]" suffix and the index of the
                    // declaring line.
                    Variables.Add(new DataFlexVariable {  
                        IsGlobal = canForce,
                        Type = type,
                        Name = words[nameIndex],
                        LineNumber = startLine,

                    });
                    nameIndex++;
                }
                
            }
        }

        /// <summary>
        /// Looks through the Method items that dfParser.GetAllTypedCodeItems returns and keeps
        /// functions whose name matches source ignoring case. It answers true if any of them has a
        /// return type that differs ignoring case. For example, another function Total returning
        /// Integer and a source Total returning String give true. source itself never counts,
        /// because its return type equals its own.
        /// </summary>
        public bool AnyDuplicateFunctionWithDifferentReturn(DataFlexMethod source)
        {
            if (dfParser.GetAllTypedCodeItems<DataFlexMethod>(DataFlexCodeItemType.Method)
                .Where(e => e.Type == DataFlexMethodType.Function)
                .Where(e => e.MethodName.ToUpper().Equals(source.MethodName.ToUpper()))
                .Where(e => e.ReturnType.ToUpper() != source.ReturnType.ToUpper()).Count() > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares source with every other method in this item's Items that has the same Type and
        /// the same name ignoring case, where neither has a ForClass. Matching parameter counts and
        /// types give "Duplicate Method Detected"; otherwise "Duplicate Method Name Detected". Each
        /// message appears only if its flag is on. ParseLines calls this right after adding a new
        /// method, so each pair is reported once, on the later method, and a method with two
        /// earlier duplicates gets two messages. Every path returns false, so callers rely on the
        /// messages alone.
        /// </summary>
        public bool HasDuplicateMethod(DataFlexMethod source)
        {
            foreach (DataFlexCodeItem item in Items)
            {
                if (item.ItemType == DataFlexCodeItemType.Method)
                {
                    DataFlexMethod method = item as DataFlexMethod;

                    // source is already in Items when this runs, so it is skipped by reference.
                    if (!object.ReferenceEquals(method, source))
                    {
                        if ( (method.Type == source.Type) && String.IsNullOrEmpty(source.ForClass) && String.IsNullOrEmpty(method.ForClass)
                           && method.MethodName.ToUpper().Equals(source.MethodName.ToUpper()))
                        {
                            bool foundDuplicate = false;

                            // Different parameter counts fall straight through to the name-only
                            // message.
                            if (source.Parameters.Count() == method.Parameters.Count())
                            {
                                // A "Duplicate Method" means the count is the same and every
                                // type matches when case is ignored.
                                bool anyTypeDiffers = false;
                                for (int i = 0; i < source.Parameters.Count(); i++)
                                {
                                    if (!method.Parameters[i].Type.ToUpper().Equals(source.Parameters[i].Type.ToUpper()))
                                    {
                                        anyTypeDiffers = true;
                                    }
                                }

                                // For example Set_Value(Integer) and set_value(integer) match,
                                // while Set_Value(Integer) and Set_Value(String) only share a
                                // name.
                                if (!anyTypeDiffers)
                                {
                                    if (dfParser.WarningFlags[(int)WarningFlag.DuplicateMethod])
                                    {
                                        dfParser.AddErorrOrWarning(dfParser.Lines[(int)source.LineNumber], source.LineNumber, "Duplicate Method Detected", false);
                                    }
                                    foundDuplicate = true;
                                }
                            }
                            if (!foundDuplicate)
                            {
                                if (dfParser.WarningFlags[(int)WarningFlag.DuplicateMethodName])
                                {
                                    dfParser.AddErorrOrWarning(dfParser.Lines[(int)source.LineNumber], source.LineNumber, "Duplicate Method Name Detected", false);
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Joins the prior comments into one string. Each line is trimmed, its first two characters
        /// are dropped, it is trimmed again and "&lt;/br&gt;" is appended. A line "  // Adds a row
        /// " becomes "Adds a row&lt;/br&gt;". No comments give an empty string, and an entry
        /// shorter than two characters after trimming makes Substring throw.
        /// </summary>
        public string priorCommentsAsHtmlDoc
        {
            get
            {
                string output = "";
                foreach (string commentLine in priorComments)
                {
                    output += commentLine.Trim().Substring(2).Trim();
                    output += "</br>";
                }
                return output;
            }
        }
        /// <summary>
        /// True when the item has no parent, when its parent is a global DataFlexObject, or when
        /// its opening line lies in a different source file from its parent's opening line; false
        /// means it is nested inside something in the same file.
        /// </summary>
        public bool IsRootInFile
        {
            get
            {
                if (Parent == null)
                {
                    return true;
                }

                DataFlexObject objectItem = Parent as DataFlexObject;
                if (objectItem != null)
                {
                    if(objectItem.isGlobal)
                    {
                        return true;
                    }
                }

                // Both sides read dfParser.Lines through their LineNumber, so parent and child
                // both need valid opening indexes.
                if (sourceFilePath != Parent.sourceFilePath)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Starts with every list empty and LineNumber 0; dfParser, Parent, Title, ItemType and
        /// LastLine are left for the caller or a subclass to assign.
        /// </summary>
        public DataFlexCodeItem()
        {
            LineNumber = 0;
            Items = new List<DataFlexCodeItem>();
            MetaTagLines = new List<string>();
            priorComments = new List<string>();
            XmlComments = new List<string>();
            References = new List<DataFlexCodeReference>();

            Variables = new List<DataFlexVariable>();
            TransactionStack = new List<DataFlexTransaction>();
        }

        /// <summary>
        /// Maps ItemType to a display word; kinds without a case here, such as Loop, Struct or
        /// Begin, all give "Unknown".
        /// </summary>
        public string ItemTypeText
        {
            get
            {
                switch (ItemType)
                {
                    case DataFlexCodeItemType.Class:
                        return "Class";
                    case DataFlexCodeItemType.Global:
                        return "Global";
                    case DataFlexCodeItemType.Include:
                        return "Include";
                    case DataFlexCodeItemType.Method:
                        return "Method";
                    case DataFlexCodeItemType.Object:
                        return "Object";
                    case DataFlexCodeItemType.Property:
                        return "Property";
                    case DataFlexCodeItemType.EntryItem:
                        return "Entry_Item";
                    case DataFlexCodeItemType.ExternalFunction:
                        return "External_Function";
                    case DataFlexCodeItemType.Table:
                        return "Table";
                    case DataFlexCodeItemType.TableColumn:
                        return "Column";
                    case DataFlexCodeItemType.Command:
                        return "Command";
                    default:
                        return "Unknown";
                }
            }
        }

        /// <summary>
        /// Path of the file that holds the opening line. This property and those below index
        /// dfParser.Lines with LineNumber, so an out-of-range LineNumber throws.
        /// </summary>
        public string sourceFilePath
        {
            get
            {
                return dfParser.Lines[(int)LineNumber].FilePath;
            }
        }

        public string sourceFileName
        {
            get
            {
                // Only the file name part of the opening line's path.
                return System.IO.Path.GetFileName(dfParser.Lines[(int)LineNumber].FilePath);
            }
        }

        public string sourceFileFolder
        {
            get
            {
                // Only the folder part of the opening line's path.
                return System.IO.Path.GetDirectoryName(dfParser.Lines[(int)LineNumber].FilePath);
            }
        }

        /// <summary>
        /// Line number as stored on the opening line's entry, which is separate from the LineNumber
        /// index into dfParser.Lines.
        /// </summary>
        public int sourceLineNumber
        {
            get
            {
                return (int)dfParser.Lines[(int)LineNumber].sourceLineNumber;
            }
        }
        /// <summary>
        /// Start and end positions as stored on the opening line's entry, narrowed to int.
        /// </summary>
        public int sourceStartPos
        {
            get
            {
                return (int)dfParser.Lines[(int)LineNumber].sourceStartPos;
            }
        }
        public int sourceEndPos
        {
            get
            {
                return (int)dfParser.Lines[(int)LineNumber].sourceEndPos;
            }
        }

        public void ParsePriorLines(DataFlexParser dfParser)
        {
            int i = (int) LineNumber - 1;
            // An item on the very first line has nothing above it.
            if(i < 0)
            {
                return;
            }

            bool firstPriorLine = true;
            bool fetchPriorLines = false;

            while (!fetchPriorLines)
            {
                DataFlexSourceLine source = dfParser.Lines[i];
                // A line with code on it is either a meta tag, which is kept, or ends the search.
                if (!String.IsNullOrEmpty(source.content.Trim()))
                {
                    // SplitSourceLine breaks the content into components; only the first one is
                    // examined.
                    List<DataFlexSourceLineComponent> components = source.content.SplitSourceLine();

                    if(components.Count > 0)
                    {
                        if (components[0].isMetaTag)
                        {
                            MetaTagLines.Insert(0, components[0].content);
                            firstPriorLine = false;
                        }
                        else
                        {
                            fetchPriorLines = true;
                        }
                    }
                    else
                    {
                        fetchPriorLines = true;
                    }
                }
                else if (!String.IsNullOrEmpty(source.comment))
                {
                    bool isXmlComment = false;
                    if (dfParser.ProcessXMLDocComments)
                    {
                        // The length check keeps the three-character Substring from throwing on
                        // short comments such as "//".
                        if(source.comment.Trim().Length>2)
                        {
                            if(source.comment.Trim().Substring(0,3).Equals("///"))
                            {
                                XmlComments.Insert(0, source.comment);
                                isXmlComment = true;
                                firstPriorLine = false;
                            }
                        }
                    }
                    // Without XML processing, or without three leading slashes, the comment is
                    // kept as a plain one.
                    if(!isXmlComment)
                    {
                        priorComments.Insert(0, source.comment);
                        firstPriorLine = false;
                    }
                }
                else
                {
                    // A blank line. With AllowEmptyLineBeforePriorComments set, blank lines are
                    // skipped only until something has been collected, and after that a blank line
                    // ends the search. So a gap between the item and its comment block is allowed,
                    // but a gap between two comment blocks keeps only the lower block. With the
                    // setting off, any blank line ends the search.
                    if (dfParser.AllowEmptyLineBeforePriorComments)
                    {
                        if (!firstPriorLine)
                        {
                            fetchPriorLines = true;
                        }
                    }
                    else
                    {
                        fetchPriorLines = true;
                    }
                }
                
                // Moves up one line and stops once the first line of the list has been examined.
                if (!fetchPriorLines)
                {
                    i--;
                    if (i < 0)
                    {
                        fetchPriorLines = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the nearest of this item and its ancestors whose ItemType is type1 or type2, so
        /// an item of either type returns itself; null when nothing matches up to the root.
        /// </summary>
        public DataFlexCodeItem AmIChildOfEither(DataFlexCodeItemType type1, DataFlexCodeItemType type2)
        {
            if (ItemType == type1)
            {
                return this;
            }

            if (ItemType == type2)
            {
                return this;
            }

            if (Parent != null)
            {
                return Parent.AmIChildOfEither(type1, type2);
            }
            return null;

        }

        /// <summary>
        /// Nearest of this item and its ancestors of the given type, itself included; null when
        /// none.
        /// </summary>
        public DataFlexCodeItem AmIChildOf(DataFlexCodeItemType type)
        {
            if(ItemType == type)
            {
                return this;
            }

            if (Parent != null)
            {
                return Parent.AmIChildOf(type);
            }
            return null;
        }

        /// <summary>
        /// Nearest Object item, this one included, whose DataFlexObject has isDeferredView set;
        /// objects without the flag are passed over and the climb continues. null when none.
        /// </summary>
        public DataFlexCodeItem AmIChildOfDeferredObject()
        {
            if (ItemType == DataFlexCodeItemType.Object)
            {
                DataFlexObject objectItem = this as DataFlexObject;
                if (objectItem.isDeferredView)
                {
                    return this;
                }
                if (Parent != null)
                {
                    return Parent.AmIChildOfDeferredObject();
                }
            }
            else
            {
                if (Parent != null)
                {
                    return Parent.AmIChildOfDeferredObject();
                }
            }

            return null;
        }

        /// <summary>
        /// Same climb as AmIChildOfDeferredObject, but looking for an object flagged
        /// isCDPopupObject.
        /// </summary>
        public DataFlexCodeItem AmIChildOfCDPopup()
        {
            if (ItemType == DataFlexCodeItemType.Object)
            {
                DataFlexObject objectItem = this as DataFlexObject;
                if (objectItem.isCDPopupObject)
                {
                    return this;
                }
                if (Parent != null)
                {
                    return Parent.AmIChildOfCDPopup();
                }
            }
            else
            {
                if (Parent != null)
                {
                    return Parent.AmIChildOfCDPopup();
                }
            }

            return null;
        }

        /// <summary>
        /// Starts an empty condition set and lets ParseLineConditions fill it; on return
        /// commandPointer indexes the first word after the leading conditions, which ParseLines
        /// treats as the statement.
        /// </summary>
        public DataFlexLineConditions RequestParseLineConditions(DataFlexParser dfParser, long lineIndex, ref int commandPointer)
        {
            DataFlexLineConditions result = new DataFlexLineConditions();
            ParseLineConditions(dfParser, lineIndex, ref commandPointer, ref result);
            return result;
        }
        /// <summary>
        /// Reads one leading condition at words[commandPointer], adds it to conditions and calls
        /// itself for the next one. It stops at the first word that is not IfChange, If, IfNot or
        /// Else and leaves commandPointer on it. For "If iA GT 5 Move 1 To iB" it adds an If
        /// condition with text "IA GT 5", the pointer moves to 4 and the next call stops at "MOVE".
        /// For "Else If bDone Send Foo" the list becomes Else, then If with text "BDONE", with the
        /// pointer at 3.
        /// </summary>
        public void ParseLineConditions(DataFlexParser dfParser, long lineIndex, ref int commandPointer, ref DataFlexLineConditions conditions)
        {
            string[] words = dfParser.Lines[(int)lineIndex].GetLineWords;
            int wordCount = words.Count();
            string command = "";

            // A pointer past the last word adds nothing.
            if(wordCount> commandPointer)
            {
                command = words[commandPointer].ToUpper();
            }
            else
            {
                return;
            }

            string fc = "";
            if (command.Length > 0)
            {
                fc = command.Substring(0, 1);
            }
            // Only one bracketed word is skipped, and the word after it is then examined as a
            // possible condition.
            if(fc == "[")
            {
                //Not processed commands - is deprecated syntax now - ignore
                commandPointer++;
                if (wordCount > commandPointer)
                {
                    command = words[commandPointer].ToUpper();
                }
            }
            bool conditionNot = false;

            // IfChange takes the next word as a relation name in its original case, and passes
            // true with it where expression conditions pass false and an empty name.
            if (command == "IFCHANGE")
            {
                commandPointer++;
                string relationName = "";
                if (wordCount > commandPointer)
                {
                    relationName = words[commandPointer];
                }
                conditions.AddCondition(command, true, relationName, "", conditionNot);
                commandPointer++;
                ParseLineConditions(dfParser, lineIndex, ref commandPointer, ref conditions);
                return;
            }
            else if((command == "IF")|| (command == "IFNOT"))
            {
                // ifType keeps whether the line said If or IfNot, because command is reused for
                // the operand.
                string ifType = command;
                commandPointer++;
                // With no word after If, command stays "IF" and becomes the condition text below,
                // and ParseLines then finds no statement word and reports "Invalid If".
                if (wordCount > commandPointer)
                {
                    command = words[commandPointer].ToUpper();
                }

                // An optional Not sets the negation flag for this condition only, since
                // conditionNot starts false on every call.
                if(command == "NOT")
                {
                    conditionNot = true;
                    commandPointer++;
                    if (wordCount > commandPointer)
                    {
                        command = words[commandPointer].ToUpper();
                    }
                }
                // "If Status Orders" is stored like IfChange, with the relation name and the true
                // flag, but under ifType.
                if (command == "STATUS")
                {
                    commandPointer++;
                    string relationName = "";
                    if (wordCount > commandPointer)
                    {
                        relationName = words[commandPointer];
                    }
                    conditions.AddCondition(ifType, true, relationName, "", conditionNot);
                    commandPointer++;
                    ParseLineConditions(dfParser, lineIndex, ref commandPointer, ref conditions);
                    return;
                }
                else
                {
                    string subCommand = "";
                    // The comparator is looked for one word past the left operand, so each operand
                    // must be a single word.
                    if (wordCount > commandPointer+1)
                    {
                        subCommand = words[commandPointer + 1].ToUpper();
                    }
                    // A comparator forms the text "LEFT OP right": the left operand and the
                    // operator are upper-cased and the right operand keeps its case. Three words
                    // are consumed.
                    if( (subCommand == "LT")|| (subCommand == "LE")|| (subCommand == "EQ")|| (subCommand == "GE")|| (subCommand == "GT")|| (subCommand == "NE")|| (subCommand == "IN"))
                    {
                        commandPointer++;
                        commandPointer++;
                        string rightOperand = "";
                        if (wordCount > commandPointer)
                        {
                            rightOperand = words[commandPointer];
                        }
                        // A missing right operand leaves an empty string, and the pointer still
                        // moves past where it would have been.
                        commandPointer++;
                        conditions.AddCondition(ifType, false, "", command + " " + subCommand + " " + rightOperand, conditionNot);
                        ParseLineConditions(dfParser, lineIndex, ref commandPointer, ref conditions);
                        return;
                    }
                    else
                    {
                        // Without a comparator the single word is the whole condition, as in "If
                        // bDone".
                        commandPointer++;
                        conditions.AddCondition(ifType, false, "", command, conditionNot);
                        ParseLineConditions(dfParser, lineIndex, ref commandPointer, ref conditions);
                        return;
                    }
                }

            }
            else if (command == "ELSE")
            {
                string ifType = command;

                conditions.AddCondition(ifType, false, "", "", false);
                commandPointer++;
                ParseLineConditions(dfParser, lineIndex, ref commandPointer, ref conditions);
                return;
            }
        }

        /// <summary>
        /// Parses lines from startLine until the closing keyword of this item's type or the end of
        /// input, and returns the index of the next line the caller should read. Nested constructs
        /// get child items, and each child's parse method returns where this loop continues.
        /// Closing keywords usually set LastLine and return the line after them. An Image ending at
        /// "/" and a case label ending at another label or Case End instead return the same index,
        /// so the enclosing item reads that line again.
        /// </summary>
        public long ParseLines(DataFlexParser dfParser, long startLine, bool forceNoIndent = false)
        {
            // The dfParser parameter shadows the field for the rest of this method.
            List<DataFlexSourceLine> sourceLines = dfParser.Lines;
            bool finished = false;
            long i = startLine;

            // Starting past the end skips the loop but still runs the end-of-input checks below.
            if(startLine >= sourceLines.Count())
            {
                finished = true;
            }
            // Lines in this call that carried conditions, in order, which the Else check looks
            // back through. The list is local, so an Else is matched only against conditions read
            // by the same call.
            List<DataFlexSourceLine> currentConditionSegment = new List<DataFlexSourceLine>();

            while (!finished && i < sourceLines.Count())
            {
                DataFlexSourceLine dfLine = sourceLines[(int)i];

                if(dfLine.exclamationEncountered)
                {
                    // Exclamation marks are accepted anywhere under a #Command item, including its
                    // nested items.
                    if (AmIChildOf(DataFlexCodeItemType.Command) == null)
                    {
                        if (dfParser.WarningFlags[(int)WarningFlag.ExclamationMarks])
                        {
                            dfParser.AddErorrOrWarning(dfLine, i, "Invalid use of exclamation outside of command", true);
                        }
                    }
                }

                // Applies to each line this call visits, overriding any indent set earlier.
                if (forceNoIndent)
                {
                    dfLine.Indent = IndentMode.NeverIndent;
                }

                string[] words = dfLine.GetLineWords;
                
                // Any exception while handling a line becomes an error on that line and the line
                // is skipped, so one bad line does not stop the parse.
                try
                {
                    if (words.Count() > 0)
                    {
                        int commandPointer = 0;

                        // This first word drives the body modes below, which run before any
                        // conditions are read.
                        string command = words[commandPointer].ToUpper();

                        string fcommand = "";
                        if (command.Length > 0)
                        {
                            fcommand = command.Substring(0, 1);
                        }

                        // Inside an image every line is raw text until one starting with "/",
                        // which falls through to the switch and ends the image.
                        if (ItemType == DataFlexCodeItemType.Image)
                        {
                            if (fcommand != "/")
                            {
                                i++;
                                continue;
                            }
                        }

                        // Inside a Struct every line other than End_Struct is a member handed to
                        // AddMemberFromLine; no conditions or other keywords are recognised there.
                        if (ItemType == DataFlexCodeItemType.Struct)
                        {
                            if (!command.Equals("END_STRUCT"))
                            {
                                DataFlexStruct sItem = this as DataFlexStruct;
                                if (sItem != null)
                                {
                                    sItem.AddMemberFromLine(i);
                                }

                                i++;
                                continue;
                            }
                        }

                        // Type bodies are handled the same way, up to End_Type.
                        if (ItemType == DataFlexCodeItemType.Type)
                        {
                            if (!command.Equals("END_TYPE"))
                            {
                                DataFlexType tItem = this as DataFlexType;
                                if (tItem != null)
                                {
                                    tItem.AddMemberFromLine(i);
                                }

                                i++;
                                continue;
                            }
                        }

                        // A #Command body is skipped wholesale until #ENDCOMMAND, so nothing
                        // inside it creates items.
                        if (ItemType == DataFlexCodeItemType.Command)
                        {
                            if (!command.Equals("#ENDCOMMAND"))
                            {
                                i++;
                                continue;
                            }
                        }

                        // Fills the line's Conditions and moves commandPointer past them; a line
                        // without conditions leaves it at 0.
                        dfLine.Conditions = RequestParseLineConditions(dfParser, i, ref commandPointer);
                        if(dfLine.Conditions.HasAny)
                        {
                            currentConditionSegment.Add(dfLine);
                        }

                        // The Else line sits at the end of the segment, so the condition line
                        // before it is taken from Count-2. An error is reported when there is no
                        // earlier condition line or when the earlier one is a plain Else; an
                        // earlier Else-If counts as an If. For "If a Send X", "Else Send Y", "Else
                        // Send Z", the third line sees a plain Else before it and is reported.
                        if(dfLine.Conditions.IsElse)
                        {
                            if(i == 0)
                            {
                                dfParser.AddErorrOrWarning(dfLine, i, "Else without If", true);
                            }
                            else
                            {
                                int lastSegmentIndex = currentConditionSegment.Count();

                                if (lastSegmentIndex <= 1)
                                {
                                    dfParser.AddErorrOrWarning(dfLine, i, "Else without If", true);
                                }
                                else
                                {
                                    DataFlexSourceLine previouslyAddedConditionSegment = currentConditionSegment[lastSegmentIndex-2];
                                    // An earlier condition line marked as an End is not checked
                                    // further.
                                    if(!previouslyAddedConditionSegment.Conditions.IsEnd)
                                    {
                                        string ifCond = previouslyAddedConditionSegment.Conditions.Conditions[0].conditionType;
                                        if (ifCond == "ELSE")
                                        {
                                            if (previouslyAddedConditionSegment.Conditions.Conditions.Count() > 1)
                                            {
                                                if (previouslyAddedConditionSegment.Conditions.Conditions[1].conditionType == "IF")
                                                {
                                                    ifCond = "ELSEIF";
                                                }
                                            }
                                        }

                                        if (ifCond == "ELSE")
                                        {
                                            dfParser.AddErorrOrWarning(dfLine, i, "Else without If", true);
                                        }
                                    }
                                }
                            }
                        }

                        // The statement word is the one after the conditions. A line made only of
                        // conditions, such as "If bOk", has none left, so it is reported and then
                        // falls to the default case.
                        if (words.Count() > commandPointer)
                        {
                            command = words[commandPointer].ToUpper();

                            fcommand = "";
                            if (command.Length > 0)
                            {
                                fcommand = command.Substring(0, 1);
                            }

                            if (fcommand == "/")
                            {
                                if (command.Length > 1)
                                {
                                    if (command.Substring(0, 2) == "/*")
                                    {
                                        command = "/*";
                                    }
                                    else
                                    {
                                        command = "/";
                                    }
                                }
                                else
                                {
                                    command = "/";
                                }
                            }
                        }
                        else
                        {
                            dfParser.AddErorrOrWarning(dfLine, i, "Invalid If", true);
                            command = "";
                        }

                        //Check for array indication
                        if (command.Length >  1)
                        {
                            if( command.Substring(command.Length - 2) == "[]")
                            {
                                command = command.Substring(0, command.Length - 2);
                            }
                        }


                        // Each case either hands the line to a new child and continues at the
                        // index the child returns, ends this item by returning, or reports and
                        // moves on by one line.
                        switch (command)
                        {
                            case "/*":
                            case "/":
                                dfLine.Indent = IndentMode.NeverIndent;

                                // Inside an image the slash line closes it. LastLine is set to the
                                // line before it, and i is returned unchanged so the caller reads
                                // the slash line itself.
                                if (ItemType == DataFlexCodeItemType.Image)
                                {
                                    LastLine = i - 1;
                                    return i;
                                }
                                else
                                {
                                    if (command != "/*")
                                    {
                                        DataFlexImage codeItem = new DataFlexImage(dfParser, this);
                                        Items.Add(codeItem);
                                        i = codeItem.ParseImage(i);
                                    }
                                    else
                                    {
                                        i++;
                                    }
                                }
                                break;
                            case "LOCAL":
                            case "GLOBAL_VARIABLE":
                            case "BOOLEAN":
                            case "DATE":
                            case "INTEGER":
                            case "NUMBER":
                            case "REAL":
                            case "ROWID":
                            case "STRING":
                            case "VARIANT":
                            case "ADDRESS":
                            case "BIGINT":
                            case "CHAR":
                            case "CURRENCY":
                            case "DATETIME":
                            case "DECIMAL":
                            case "DWORD":
                            case "FLOAT":
                            case "HANDLE":
                            case "POINTER":
                            case "SHORT":
                            case "TIME":
                            case "TIMESPAN":
                            case "UBIGINT":
                            case "UCHAR":
                            case "UINTEGER":
                            case "USHORT":
                                // The checks run in the order Global, Method, Object, each over
                                // the whole ancestor chain. Only when no Global or Method is above
                                // does the Object branch force the names global, and with none of
                                // the three the line is rejected. The variables are stored on this
                                // item, which may be a loop or block inside the method.
                                if (AmIChildOf(DataFlexCodeItemType.Global) != null)
                                {
                                    AddVriablesFromLine(i);
                                    i++;
                                }
                                else if (AmIChildOf(DataFlexCodeItemType.Method) != null)
                                {
                                    AddVriablesFromLine(i);
                                    i++;
                                }
                                else if (AmIChildOf(DataFlexCodeItemType.Object) != null)
                                {
                                    AddVriablesFromLine(i, true);
                                    i++;
                                }
                                else
                                {
                                    dfParser.AddErorrOrWarning(dfLine, i, "Invalid Variable Declaration", true);
                                    i++;
                                }
                                break;
                            case "OPEN":
                            case "DECLARE_DATAFILE":
                                // Open and Declare_Datafile both create a table item; the keyword
                                // picks which parse method reads the line.
                                DataFlexTable tableItem = new DataFlexTable(dfParser, this);
                                Items.Add(tableItem);
                                if(command.Equals("OPEN"))
                                {
                                    i = tableItem.ParseOpen(i);
                                }
                                else
                                {
                                    i = tableItem.ParseDeclareDataFile(i);
                                }
                                break;
                            case "GOTO":
                            case "GOSUB":
                                // Goto and Gosub are always reported, with no warning flag to turn
                                // it off.
                                dfParser.AddErorrOrWarning(dfLine, i, "Use of Goto/Gosub", false);
                                i++;
                                break;
                            case "IMPORT_CLASS_PROTOCOL":
                                // Protocol imports go to this item when it is an object, otherwise
                                // to the parser's GlobalObject, and this item is passed along
                                // either way.
                                DataFlexObject owner = this as DataFlexObject;
                                if (owner == null)
                                {
                                    owner = dfParser.GlobalObject;
                                }
                                owner.ParseImportClassProtocol(i, this);
                                i++;
                                break;
                            case "CLASS":
                                dfLine.Indent = IndentMode.IndentAfter;
                                // A class nested in a class is reported but still parsed as a
                                // class.
                                switch (ItemType)
                                {
                                    case DataFlexCodeItemType.Class:
                                        dfParser.AddErorrOrWarning(dfLine, i, "Class inside class", true);
                                        break;
                                    default:
                                        break;
                                }

                                DataFlexObject codeClass = new DataFlexObject(dfParser, this, true);
                                Items.Add(codeClass);
                                i = codeClass.ParseClass(i);
                                break;
                            case "#COMMAND":
                                dfLine.Indent = IndentMode.IndentAfter;
                                DataFlexCommand commandItem = new DataFlexCommand(dfParser, this);
                                Items.Add(commandItem);
                                i = commandItem.ParseCommand(i);
                                break;
                            case "STRUCT":
                                dfLine.Indent = IndentMode.IndentAfter;
                                DataFlexStruct structItem = new DataFlexStruct(dfParser, this);
                                Items.Add(structItem);
                                i = structItem.ParseStruct(i);

                                break;
                            case "END_STRUCT":
                                dfLine.Outdent = OutdentMode.OutdentLine;
                                if (ItemType == DataFlexCodeItemType.Struct)
                                {
                                    // The struct closes on this line and the line after it is
                                    // returned to the caller.
                                    LastLine = i;
                                    i++;
                                    return i;
                                }
                                else
                                {
                                    dfParser.AddErorrOrWarning(dfLine, i, "End_Struct outside of a struct definition", true);
                                    i++;
                                }
                                break;
                            case "TYPE":
                                dfLine.Indent = IndentMode.IndentAfter;
                                // The TYPE block is still parsed after the deprecation warning.
                                if (dfParser.WarningFlags[(int)WarningFlag.TypeVars])
                                {
                                    dfParser.AddErorrOrWarning(dfLine, i, "TYPE variables deprecated - Use Struct instead", false);
                                }
                                DataFlexType typeItem = new DataFlexType(dfParser, this);
                                Items.Add(typeItem);
                                i = typeItem.ParseType(i);
                                break;
                            case "END_TYPE":
                                dfLine.Outdent = OutdentMode.OutdentLine;
                                if (ItemType == DataFlexCodeItemType.Type)
                                {
                                    LastLine = i;
                                    i++;
                                    return i;
                                }
                                else
                                {
                                    dfParser.AddErorrOrWarning(dfLine, i, "End_Type outside of a type definition", true);
                                    i++;
                                }
                                break;
                            case "FORWARD":
                                // Forward goes to the nearest method ancestor with the word
                                // position after any conditions; outside any method the line is
                                // silently skipped.
                                DataFlexMethod methodItemForward = AmIChildOf(DataFlexCodeItemType.Method) as DataFlexMethod;
                                if (methodItemForward != null)
                                {
                                    methodItemForward.ParseForward(i, commandPointer);
                                }
                                i++;
                                break;
                            case "PROCEDURE":
                            case "PROCEDURE_SECTION":
                            case "BEGIN_CONSTRAINTS":
                                // Procedure, Procedure_Section and Begin_Constraints all become
                                // method items.
                                dfLine.Indent = IndentMode.IndentAfter;
                                DataFlexMethod methodItem = new DataFlexMethod(dfParser, this);
                                Items.Add(methodItem);
                                i = methodItem.ParseMethod(i);
                                // Runs after ParseMethod so the new method's name, type and
                                // parameters are already known; its boolean result is not used.
                                HasDuplicateMethod(methodItem);
                                break;
                            case "FUNCTION":
                                dfLine.Indent = IndentMode.IndentAfter;
                                DataFlexMethod methodItemF = new DataFlexMethod(dfParser, this);
                                Items.Add(methodItemF);
                                i = methodItemF.ParseMethod(i);
                                HasDuplicateMethod(methodItemF);

                                // This check covers methods known to the whole parser, not just
                                // this item's children.
                                if (dfParser.WarningFlags[(int)WarningFlag.FunctionWithDifferentReturn])
                                {
                                    if (AnyDuplicateFunctionWithDifferentReturn(methodItemF))
                                    {
                                        dfParser.AddErorrOrWarning(dfParser.Lines[(int)methodItemF.LineNumber], methodItemF.LineNumber, "Function with same name but different return type detected", false);
                                    }
                                }
                                
                                break;
                            case "FOR":
                                // For, While and Repeat each get a loop item whose parse method
                                // receives the word position after any conditions.
                                dfLine.Indent = IndentMode.IndentAfter;
                                DataFlexLoop loopItemFor = new DataFlexLoop(dfParser, this);
                                Items.Add(loopItemFor);
                                i = loopItemFor.ParseFor(i, commandPointer);
                                break;

                            case "WHILE":
                                dfLine.Indent = IndentMode.IndentAfter;
                                DataFlexLoop loopItemWhile = new DataFlexLoop(dfParser, this);
                                Items.Add(loopItemWhile);
                                i = loopItemWhile.ParseWhile(i, commandPointer);
                                break;

                            case "REPEAT":
                                dfLine.Indent = IndentMode.IndentAfter;
                                DataFlexLoop loopItemRepeat = new DataFlexLoop(dfParser, this);
                                Items.Add(loopItemRepeat);
                                i = loopItemRepeat.ParseRepeat(i, commandPointer);
                                break;

                            case "REREAD":
                            case "LOCK":
                            case "BEGIN_TRANSACTION":
                                dfLine.Indent = IndentMode.IndentAfter;
                                // Reread, Lock and Begin_Transaction open a transaction item;
                                // Unlock and End_Transaction below are separate items that handle
                                // the closing side.
                                DataFlexTransaction itemTran = new DataFlexTransaction(dfParser, this);
                                Items.Add(itemTran);
                                i = itemTran.ParseTransaction(i, commandPointer);
                                break;

                            case "END_TRANSACTION":
                            case "UNLOCK":
                                dfLine.Outdent = OutdentMode.OutdentLine;
                                DataFlexTransaction itemTranEnd = new DataFlexTransaction(dfParser, this);
                                Items.Add(itemTranEnd);
                                i = itemTranEnd.ParseTransactionEnd(i, commandPointer);
                                break;
                            case "ABORT_TRANSACTION":
                                dfLine.Outdent = OutdentMode.OutdentLine;
                                // The check uses the nearer of the closest Method and the closest
                                // Object; with neither above, the line is accepted without checks.
                                DataFlexCodeItem parentMethod = AmIChildOfEither(DataFlexCodeItemType.Method, DataFlexCodeItemType.Object);
                                if (parentMethod != null)
                                {
                                    DataFlexTransaction parentTran = parentMethod.GetCurrentTransaction();
                                    if(parentTran == null)
                                    {
                                        dfParser.AddErorrOrWarning(dfLine, i, "Abort_Transaction outside of a transaction", true);
                                    }
                                    else
                                    {
                                        // Only Begin_Transaction may be on top, so an open Lock or
                                        // Reread there is reported.
                                        if (parentTran.Type != DataFlexTransactionType.Begin_Transaction)
                                        {
                                            dfParser.AddErorrOrWarning(dfLine, i, "Abort_Transaction not inside a Begin/End Transaction", true);
                                        }
                                    }
                                }
                                i++;
                                break;
                            case "LOOP":
                                dfLine.Outdent = OutdentMode.OutdentLine;
                                // Loop closes a Loop item and returns the line after it; anywhere
                                // else it is an error and parsing continues.
                                switch (ItemType)
                                {
                                    case DataFlexCodeItemType.Loop:
                                        i++;
                                        return i;
                                    default:
                                        dfParser.AddErorrOrWarning(dfLine, i, "Loop without For", true);
                                        i++;
                                        break;
                                }
                                break;
                            case "UNTIL":
                                dfLine.Outdent = OutdentMode.OutdentLine;
                                switch (ItemType)
                                {
                                    case DataFlexCodeItemType.Loop:
                                        // Until after For or While is warned about but still
                                        // closes the block.
                                        DataFlexLoop thisLoop = this as DataFlexLoop;
                                        if (thisLoop.LoopType == DataFlexLoopType.For)
                                        {
                                            dfParser.AddErorrOrWarning(dfLine, i, "until used for For", false);
                                        }
                                        if (thisLoop.LoopType == DataFlexLoopType.While)
                                        {
                                            dfParser.AddErorrOrWarning(dfLine, i, "until used for While", false);
                                        }
                                        i++;
                                        return i;
                                    default:
                                        // Outside a loop Until is reported and the line is
                                        // skipped.
                                        dfParser.AddErorrOrWarning(dfLine, i, "Until without Repeat", false);
                                        i++;
                                        break;
                                }
                                break;
                            case "BEGIN":
                                dfLine.Indent = IndentMode.IndentAfter;
                                DataFlexBegin beginItem = new DataFlexBegin(dfParser, this);
                                // Marks the line's conditions as opening a Begin block before the
                                // Begin item parses up to its End.
                                dfLine.Conditions.IsBegin = true;
                                Items.Add(beginItem);
                                i = beginItem.ParseBegin(i, commandPointer);
                                break;

                            case "CASE":
                                // Case needs a second word to pick its form; without one the line
                                // is reported and skipped.
                                if (words.Count() <= commandPointer + 1)
                                {
                                    dfParser.AddErorrOrWarning(dfLine, i, "invalid case", true);
                                    i++;
                                    break;
                                }

                                string subCommand = words[commandPointer+1].ToUpper();

                                switch(subCommand)
                                {
                                    case "BEGIN":
                                        dfLine.Indent = IndentMode.IndentAfter;
                                        DataFlexCase caseBeginItem = new DataFlexCase(dfParser, this);
                                        Items.Add(caseBeginItem);
                                        i = caseBeginItem.ParseCase(i, commandPointer);
                                        break;
                                    case "END":
                                        dfLine.Outdent = OutdentMode.OutdentLine;
                                        // Case End inside a case label whose IsBegin is false
                                        // returns the same index, so the enclosing case item reads
                                        // the line again and consumes it. For Case Begin making
                                        // item A, then "Case 1" making label B under A, at Case
                                        // End B returns i unchanged and A then returns i+1.
                                        // Outside any case item the line is only reported.
                                        DataFlexCase currentCase = this as DataFlexCase;
                                        if (currentCase == null)
                                        {
                                            dfParser.AddErorrOrWarning(dfLine, i, "Case " + subCommand + " not allowed outside case statement", false);
                                            i++;
                                        }
                                        else
                                        {
                                            if(currentCase.IsBegin == false)
                                            {
                                                return i;
                                            }
                                            else
                                            {
                                                i++;
                                                return i;
                                            }
                                        }
                                        break;
                                    // Case Else becomes a child of the current item without first
                                    // returning from a current label, which a new label below
                                    // does.
                                    case "ELSE":
                                        dfLine.Indent = IndentMode.IndentAfter;
                                        DataFlexCase caseElseItem = new DataFlexCase(dfParser, this);
                                        Items.Add(caseElseItem);
                                        i = caseElseItem.ParseCaseItem(i, commandPointer);
                                        break;
                                    case "BREAK":
                                        // Case Break ends whichever item is being parsed,
                                        // consuming the line, and marks the indent to drop after
                                        // it.
                                        dfLine.Outdent = OutdentMode.OutdentAfter;
                                        i++;
                                        return i;
                                    default:
                                        // A new label while a label is being parsed ends that
                                        // label: the same index is returned, so the enclosing case
                                        // item reads this line and starts a sibling label from it.
                                        // Otherwise a new label item is created here.
                                        dfLine.Indent = IndentMode.IndentAfter;
                                        DataFlexCase caseItem = this as DataFlexCase;
                                        if(caseItem != null)
                                        {
                                            if(caseItem.IsBegin==false)
                                            {
                                                dfLine.Outdent = OutdentMode.OutdentLine;
                                                return i;
                                            }
                                        }

                                        DataFlexCase caseLabelItem = new DataFlexCase(dfParser, this);
                                        Items.Add(caseLabelItem);
                                        i = caseLabelItem.ParseCaseItem(i, commandPointer);
                                        break;
                                }
                                break;

                            case "END":
                                dfLine.Outdent = OutdentMode.OutdentLine;
                                // Marks the line as an End for the Else check.
                                dfLine.Conditions.IsEnd = true;

                                // End closes a Loop, with an optional warning, or a Begin;
                                // anywhere else it is an error and the line is skipped.
                                switch (ItemType)
                                {
                                    case DataFlexCodeItemType.Loop:
                                        if (dfParser.WarningFlags[(int)WarningFlag.EndUsedForLoop])
                                        {
                                            dfParser.AddErorrOrWarning(dfLine, i, "End used for Loop", false);
                                        }
                                        i++;
                                        return i;
                                    case DataFlexCodeItemType.Begin:
                                        i++;
                                        return i;
                                    default:
                                        dfParser.AddErorrOrWarning(dfLine, i, "End outside of a condition", true);
                                        i++;
                                        break;
                                }
                                break;
                            case "DEFERRED_VIEW":
                                // Deferred views and sz sections become object items as Object
                                // does; inside a class they are reported but still parsed.
                                DataFlexObject objectDeferred = new DataFlexObject(dfParser, this, false);
                                Items.Add(objectDeferred);
                                switch (ItemType)
                                {
                                    case DataFlexCodeItemType.Class:
                                        dfParser.AddErorrOrWarning(dfLine, i, "Object inside class", true);
                                        break;
                                    default:
                                        break;
                                }

                                i = objectDeferred.ParseDeferredView(i);
                                break;
                            case "SZDEFINE_SECTION":
                                dfLine.Indent = IndentMode.IndentAfter;
                                DataFlexObject objectsz = new DataFlexObject(dfParser, this, false);
                                Items.Add(objectsz);
                                switch (ItemType)
                                {
                                    case DataFlexCodeItemType.Class:
                                        dfParser.AddErorrOrWarning(dfLine, i, "Object inside class", true);
                                        break;
                                    default:
                                        break;
                                }

                                i = objectsz.ParseszSection(i);
                                break;
                            case "CD_POPUP_OBJECT":
                            case "OBJECT":
                                dfLine.Indent = IndentMode.IndentAfter;
                                DataFlexObject objectItem = new DataFlexObject(dfParser, this, false);
                                // The popup flag is set before ParseObject runs, so nested items
                                // already find it through AmIChildOfCDPopup.
                                if (command.Equals("CD_POPUP_OBJECT"))
                                {
                                    objectItem.isCDPopupObject = true;
                                }
                                Items.Add(objectItem);
                                switch (ItemType)
                                {
                                    case DataFlexCodeItemType.Class:
                                        dfParser.AddErorrOrWarning(dfLine, i, "Object inside class", true);
                                        break;
                                    default:
                                        break;
                                }

                                i = objectItem.ParseObject(i);
                                break;

                            case "USE":
                            case "#INCLUDE":
                                // Use and #Include are only warned about inside a deferred view or
                                // a CD popup object, and they are parsed in every case.
                                if(AmIChildOfDeferredObject() != null)
                                {
                                    dfParser.AddErorrOrWarning(dfLine, i,  "USE inside deferred view", false);
                                }

                                if (AmIChildOfCDPopup() != null)
                                {
                                    dfParser.AddErorrOrWarning(dfLine, i, "USE inside CD Popup object", false);
                                }

                                DataFlexUseOrInclude useItem = new DataFlexUseOrInclude(dfParser, this);
                                Items.Add(useItem);
                                i = useItem.ParseUse(i);
                                break;
                            case "PROPERTY":
                                DataFlexProperty propertyItem = new DataFlexProperty(dfParser, this);
                                // A property found in an Object belongs to it. Anywhere else it is
                                // attached to the direct Parent, one level up, even though it was
                                // constructed with this item.
                                if (ItemType == DataFlexCodeItemType.Object)
                                {
                                    Items.Add(propertyItem);
                                }
                                else
                                {
                                    //Adding property that has just been discovered to the parent object
                                    Parent.Items.Add(propertyItem);
                                }

                                i = propertyItem.ParseProperty(i);
                                break;
                            case "ENTRY_ITEM":
                                DataFlexEntryItem entryItemItem = new DataFlexEntryItem(dfParser, this);
                                // Entry_Item is kept only under a non-global object; anywhere else
                                // it is reported but still parsed, so its lines are consumed.
                                if (ItemType == DataFlexCodeItemType.Object)
                                {
                                    if ((this as DataFlexObject).isGlobal==false)
                                    {
                                        Items.Add(entryItemItem);
                                    }
                                    else
                                    {
                                        dfParser.AddErorrOrWarning(dfLine, i, "Entry_Item outside object", true);
                                    }
                                }
                                else
                                {
                                    dfParser.AddErorrOrWarning(dfLine, i, "Entry_Item outside object", true);
                                }

                                i = entryItemItem.ParseEntryItem(i);
                                break;

                            case "EXTERNAL_FUNCTION":
                                DataFlexExternalFunction externalFunctionItem = new DataFlexExternalFunction(dfParser, this);
                                Items.Add(externalFunctionItem);
                                i = externalFunctionItem.ParseExternalFunction(i);
                                break;

                            case "END_CLASS":
                                dfLine.Outdent = OutdentMode.OutdentLine;
                                // End_Class closes only a Class, setting LastLine and returning
                                // the line after it.
                                if (ItemType == DataFlexCodeItemType.Class)
                                {
                                    LastLine = i;
                                    i++;
                                    return i;
                                }
                                else
                                {
                                    dfParser.AddErorrOrWarning(dfLine, i, "End_Class outside of a class definition", true);
                                    i++;
                                }
                                break;
                            case "END_PROCEDURE":
                            case "END_CONSTRAINTS":
                                dfLine.Outdent = OutdentMode.OutdentLine;
                                // Closing a method runs its end checks in order: CheckAtEnd, a
                                // Function closed by End_Procedure, a needed Forward that never
                                // came, length, and open transactions. It then returns the line
                                // after.
                                if (ItemType == DataFlexCodeItemType.Method)
                                {
                                    LastLine = i;
                                    DataFlexMethod method = this as DataFlexMethod;
                                    if(method != null)
                                    {
                                        method.CheckAtEnd(i);
                                    }

                                    if(method.Type == DataFlexMethodType.Function)
                                    {
                                        if(dfParser.WarningFlags[(int)WarningFlag.FunctionEndsWithEndProcedure])
                                        {
                                            dfParser.AddErorrOrWarning(dfLine, i, "Function ends with End_Procedure", false);
                                        }
                                    }

                                    // The warning appears only when the method item says a forward
                                    // is needed and none was seen.
                                    if (method.NeedsForward)
                                    {
                                        if (!method.Forwarded)
                                        {
                                            dfParser.AddErorrOrWarning(dfLine, i, "Method requires forward", false);
                                        }
                                    }

                                    // A MaxMethodLinesWarning of zero or less turns this check
                                    // off. With a limit of 200, startLine 100 and LastLine 350,
                                    // the difference of 250 exceeds it and "Method with 250 lines"
                                    // is reported against startLine.
                                    if ((dfParser.MaxMethodLinesWarning > 0) && ( (LastLine-startLine) > dfParser.MaxMethodLinesWarning))
                                    {
                                        dfParser.AddErorrOrWarning(dfLine, startLine, $"Method with {LastLine - startLine} lines", false);
                                    }

                                    ShowErrorsForOpenTransactions();
                                    i++;
                                    return i;
                                }
                                else
                                {
                                    dfParser.AddErorrOrWarning(dfLine, i, "End_Procedure outside of a procedure definition", true);
                                    i++;
                                }
                                break;
                            case "END_FUNCTION":
                                dfLine.Outdent = OutdentMode.OutdentLine;
                                // End_Function also closes a method. A procedure closed this way
                                // is warned about, and a function is checked for a Function_Return
                                // at its end.
                                if (ItemType == DataFlexCodeItemType.Method)
                                {
                                    LastLine = i;
                                    DataFlexMethod method = this as DataFlexMethod;
                                    if ((method.Type == DataFlexMethodType.Procedure) || (method.Type == DataFlexMethodType.Procedure_Set))
                                    {
                                        if (dfParser.WarningFlags[(int)WarningFlag.ProcedureEndsWithEndFunction])
                                        {
                                            dfParser.AddErorrOrWarning(dfLine, i, "Procedure ends with End_Function", false);
                                        }
                                    }
                                    else
                                    {
                                        if(!method.HasFunctionReturnAtEnd())
                                        {
                                            if (dfParser.WarningFlags[(int)WarningFlag.FunctionWithoutFunctionReturn])
                                            {
                                                dfParser.AddErorrOrWarning(dfLine, i, "Function without Function_Return", false);
                                            }
                                        }
                                    }

                                    ShowErrorsForOpenTransactions();
                                    i++;
                                    return i;
                                }
                                else
                                {
                                    dfParser.AddErorrOrWarning(dfLine, i, "End_Function outside of a function definition", true);
                                    i++;
                                }
                                break;
                            case "FUNCTION_RETURN":
                                // Uses the nearest method ancestor, so a return inside a loop or
                                // block still finds its method.
                                DataFlexMethod methodItemRet = AmIChildOf(DataFlexCodeItemType.Method) as DataFlexMethod;
                                if (methodItemRet != null)
                                {
                                    if ((methodItemRet.Type == DataFlexMethodType.Procedure) || (methodItemRet.Type == DataFlexMethodType.Procedure_Set))
                                    {
                                        if (dfParser.WarningFlags[(int)WarningFlag.FunctionReturnInsideProcedure])
                                        {
                                            dfParser.AddErorrOrWarning(dfLine, i, "Function_Return inside Procedure", false);
                                        }
                                    }
                                    i++;
                                }
                                else
                                {
                                    dfParser.AddErorrOrWarning(dfLine, i, "Function_Return outside of a function definition", true);
                                    i++;
                                }
                                break;
                            case "PROCEDURE_RETURN":
                                // Same lookup as Function_Return, with the procedure and function
                                // roles swapped.
                                DataFlexMethod methodItemRetP = AmIChildOf(DataFlexCodeItemType.Method) as DataFlexMethod;
                                if (methodItemRetP != null)
                                {
                                    if (methodItemRetP.Type == DataFlexMethodType.Function)
                                    {
                                        if (dfParser.WarningFlags[(int)WarningFlag.ProcedureReturnInsideFunction])
                                        {
                                            dfParser.AddErorrOrWarning(dfLine, i, "Procedure_Return inside Function", false);
                                        }
                                    }
                                    i++;
                                }
                                else
                                {
                                    dfParser.AddErorrOrWarning(dfLine, i, "Procedure_Return outside of a procedure definition", true);
                                    i++;
                                }
                                break;
                            case "#ENDCOMMAND":
                                dfLine.Outdent = OutdentMode.OutdentLine;
                                // Normally reached only as the closing line, since the other lines
                                // inside a command are skipped earlier.
                                if (ItemType == DataFlexCodeItemType.Command)
                                {
                                    LastLine = i;
                                    i++;
                                    return i;
                                }
                                else
                                {
                                    dfParser.AddErorrOrWarning(dfLine, i, "#ENDCOMMAND outside of a command definition", true);
                                    i++;
                                }
                                break;
                            case "END_OBJECT":
                            case "CD_END_OBJECT":
                            case "SZEND_SECTION":
                                dfLine.Outdent = OutdentMode.OutdentLine;
                                // Any of the three end keywords closes any object whose isGlobal
                                // is false; they are not matched to the keyword that opened it. An
                                // object with isGlobal set cannot be closed this way.
                                if (ItemType == DataFlexCodeItemType.Object)
                                {
                                    if ((this as DataFlexObject).isGlobal == false)
                                    {
                                        LastLine = i;
                                        i++;
                                        // Open transactions are reported before returning, even
                                        // though i has already moved past the end line.
                                        ShowErrorsForOpenTransactions();
                                        return i;
                                    }
                                    else
                                    {
                                        dfParser.AddErorrOrWarning(dfLine, i, "End_Object outside of an object definition", true);
                                        i++;
                                    }
                                }
                                else
                                {
                                    dfParser.AddErorrOrWarning(dfLine, i, "End_Object outside of an object definition", true);
                                    i++;
                                }
                                break;
                            default:
                                // Any other statement word, including the empty one left after an
                                // Invalid If, is consumed as one ordinary line.
                                i++;
                                break;
                        }
                    }
                    else
                    {
                        // Lines with no words are skipped.
                        i++;
                    }
                }
                catch (Exception e)
                {
                    dfParser.AddErorrOrWarning(dfLine, i, $"Exception: {e.Message}", true);
                    i++;
                }

                // Ends the loop once the index runs off the end, whether a child consumed the
                // remaining lines or this loop did.
                if (i >= sourceLines.Count())
                {
                    finished = true;
                }
            }

            // Reached only when the input ran out before a closing keyword returned. Open
            // transactions are reported first. Each listed block type then gets a missing-end
            // error on the line at startLine - 1, so startLine must be at least 1 here. LastLine
            // becomes the line count. A global object and types not listed report nothing.
            if (i >= sourceLines.Count())
            {
                ShowErrorsForOpenTransactions();

                switch (ItemType)
                {
                    case DataFlexCodeItemType.Transaction:
                        LastLine = i;
                        dfParser.AddErorrOrWarning(sourceLines[(int)startLine-1], startLine-1, "Transaction Without End", true);
                        break;
                    case DataFlexCodeItemType.Command:
                        LastLine = i;
                        dfParser.AddErorrOrWarning(sourceLines[(int)startLine-1], startLine-1, "Command Without End_Command", true);
                        break;
                    case DataFlexCodeItemType.Struct:
                        LastLine = i;
                        dfParser.AddErorrOrWarning(sourceLines[(int)startLine - 1], startLine - 1, "Struct Without End_Struct", true);
                        break;
                    case DataFlexCodeItemType.Type:
                        LastLine = i;
                        dfParser.AddErorrOrWarning(sourceLines[(int)startLine - 1], startLine - 1, "Type Without End_Type", true);
                        break;
                    case DataFlexCodeItemType.Loop:
                        LastLine = i;
                        dfParser.AddErorrOrWarning(sourceLines[(int)startLine - 1], startLine-1, "Loop Without End", true);
                        break;
                    case DataFlexCodeItemType.IfElse:
                        LastLine = i;
                        dfParser.AddErorrOrWarning(sourceLines[(int)startLine - 1], startLine - 1, "Condition Without End", true);
                        break;
                    case DataFlexCodeItemType.Begin:
                        LastLine = i;
                        dfParser.AddErorrOrWarning(sourceLines[(int)startLine - 1], startLine - 1, "Begin Without End", true);
                        break;
                    case DataFlexCodeItemType.Class:
                        LastLine = i;
                        dfParser.AddErorrOrWarning(sourceLines[(int)startLine - 1], startLine - 1, "Class without End_Class", true);
                        break;
                    case DataFlexCodeItemType.Case:
                        LastLine = i;
                        dfParser.AddErorrOrWarning(sourceLines[(int)startLine - 1], startLine - 1, "Case without End", true);
                        break;
                    case DataFlexCodeItemType.Object:
                        LastLine = i;
                        if ((this as DataFlexObject).isGlobal == false)
                        {
                            dfParser.AddErorrOrWarning(sourceLines[(int)startLine - 1], startLine - 1, "Object without End_Object", true);
                        }
                        break;
                    case DataFlexCodeItemType.Method:
                        LastLine = i;
                        dfParser.AddErorrOrWarning(sourceLines[(int)startLine - 1], startLine - 1, "Method without End", true);
                        break;
                    default:
                        break;
                }
            }
            return i;
        }

        /// <summary>
        /// Returns a new list of the direct children whose ItemType equals itemType, or all direct
        /// children for Any; grandchildren are not included.
        /// </summary>
        public List<DataFlexCodeItem> GetAllCodeItems(DataFlexCodeItemType itemType)
        {
            List<DataFlexCodeItem> items = new List<DataFlexCodeItem>();

            foreach (DataFlexCodeItem child in Items)
            {
                if (child.ItemType == itemType || itemType == DataFlexCodeItemType.Any)
                {
                    items.Add(child);
                }
            }
            return items;
        }

        public List<DataFlexCodeItem> GetAllMethods()
        {
            return GetAllCodeItems(DataFlexCodeItemType.Method);
        }

        public List<DataFlexCodeItem> GetAllProperties()
        {
            return GetAllCodeItems(DataFlexCodeItemType.Property);
        }

        /// <summary>
        /// Builds a fresh list on every read, so adding to or removing from it does not change
        /// Items.
        /// </summary>
        public List<DataFlexCodeItem> Methods
        {
            get
            {
                return GetAllMethods();
            }
        }
        /// <summary>
        /// Also rebuilt on every read from the direct children of type Property.
        /// </summary>
        public List<DataFlexCodeItem> Properties
        {
            get
            {
                return GetAllProperties();
            }
        }
    }
}
