/*
 * Represents DataFlex objects and classes, including deferred views and report sections, and
 * parses their header lines. Each parse method reads the object or class name and the class or
 * superclass from fixed word positions, records syntax errors on the line, and then parses the
 * following lines as the body through ParseLines. When isGlobal is set, the object, deferred-view
 * and section methods skip the header and start ParseLines on the start line itself, while
 * ParseClass only skips the header checks. ParseImportClassProtocol records which classes an item
 * imports, refusing duplicates, and looks classes up by title through the parser's GetAllClasses.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataFlex
{
    public class DataFlexObject : DataFlexCodeItem
    {
        private string _objectName;

        /// <summary>
        /// For an object, setting ObjectName also sets Title; for a class it leaves Title alone,
        /// because isClass decides which of the two names is the title.
        /// </summary>
        public string ObjectName
        {
            get { return _objectName; }
            set { _objectName = value; if (!isClass) Title = value; }
        }

        private string _className;

        /// <summary>
        /// For a class, ClassName is the title; ParseClass sets it to "" first, so a missing name
        /// leaves an empty title.
        /// </summary>
        public string ClassName
        {
            get { return _className; }
            set { _className = value; if (isClass) Title = value; }
        }

        public string SuperClassName { get; set; }
        public bool isGlobal = false;
        public bool isClass = false;
        public bool isDeferredView = false;
        /// <summary>
        /// Names of classes brought in through Import_Class_Protocol, compared case-insensitively
        /// when checking for duplicates.
        /// </summary>
        public List<string> ImportedClasses;
        public string ActivationMethod = "";
        public bool isCDPopupObject = false;

        public DataFlexObject(DataFlexParser parser, DataFlexCodeItem parent,bool isAclass)
        {
            ImportedClasses = new List<string>();
            dfParser = parser;
            Parent = parent;
            if (isAclass)
            {
                ItemType = DataFlexCodeItemType.Class;
            }
            else
            {
                ItemType = DataFlexCodeItemType.Object;
            }
            isClass = isAclass;
        }

        /// <summary>
        /// Handles a line of the form Import_Class_Protocol source [dest]. With no destination the
        /// source class is added to this item's imports; with one, it is added to the named
        /// destination class's imports instead. An unknown source class is reported but the import
        /// still goes ahead, while an unknown destination stops it.
        /// </summary>
        public void ParseImportClassProtocol(long startLine,DataFlexCodeItem parentItem)
        {
            string sourceClass = "";
            string destClass = "";
            var packageParent = parentItem as DataFlexObject;
            var sl = dfParser.Lines[(int)startLine];
            try
            {
                string[] words = sl.GetLineWords;
                if (words.Count() > 1)
                {
                    sourceClass = words[1];
                }
                if (words.Count() > 2)
                {
                    destClass = words[2];
                }
                if(string.IsNullOrEmpty(sourceClass))
                {
                    dfParser.AddErorrOrWarning(sl, startLine, "Import_Class_Protocol Missing Class Name", true);
                    return;
                }
                // Class lookup compares Title case-insensitively, so "cMyButton" matches a class
                // titled "CMYBUTTON".
                List<DataFlexCodeItem> Classes = (dfParser.GetAllClasses().ToList()).Where(ci => ci.Title.ToUpper().Equals(sourceClass.ToUpper())).ToList();
                if(Classes.Count() == 0)
                {
                    dfParser.AddErorrOrWarning(sl, startLine, string.Format("Class {0} does not exist", sourceClass), true);
                }
                if(string.IsNullOrEmpty(destClass))
                {
                    // When parentItem is not a DataFlexObject, its ItemType must be Object or
                    // Class; when it is one, this item's own ItemType is checked instead.
                    if(packageParent==null)
                    {
                        if(parentItem.ItemType!=DataFlexCodeItemType.Object && parentItem.ItemType != DataFlexCodeItemType.Class)
                        {
                            dfParser.AddErorrOrWarning(sl, startLine, "Import_Class_Protocol outside class or object", true);
                            return;
                        }
                    }
                    else if(ItemType != DataFlexCodeItemType.Object && ItemType != DataFlexCodeItemType.Class)
                    {
                        dfParser.AddErorrOrWarning(sl, startLine, "Import_Class_Protocol outside class or object", true);
                        return;
                    }
                    // A repeated import of the same class, in any letter case, is reported and not
                    // added again.
                    if(ImportedClasses.Where(e => e.ToUpper() == sourceClass.ToUpper()).Count()>0)
                    {
                        dfParser.AddErorrOrWarning(sl, startLine, string.Format("Class {0} Imported Multiple Times", sourceClass), true);
                        return;
                    }
                    ImportedClasses.Add(sourceClass);
                }
                else
                {
                    Classes = (dfParser.GetAllClasses().ToList()).Where(ci => ci.Title.ToUpper().Equals(destClass.ToUpper())).ToList();
                    // The destination lookup uses the same case-insensitive title match, and a
                    // destination with no match ends the import before anything is added.
                    if (Classes != null && Classes.Count() == 0)
                    {
                        dfParser.AddErorrOrWarning(sl, startLine, string.Format("Class {0} does not exist", destClass), true);
                        return;
                    }
                    // The first class with a matching title receives the import.
                    DataFlexObject destObj = Classes.FirstOrDefault() as DataFlexObject;
                    if (destObj.ImportedClasses.Where(e => e.ToUpper() == sourceClass.ToUpper()).Count() > 0)
                    {
                        dfParser.AddErorrOrWarning(sl, startLine, string.Format("Class {0} Imported Multiple Times", sourceClass), true);
                        return;
                    }
                    destObj.ImportedClasses.Add(sourceClass);
                }
            }
            catch(Exception e)
            {
                dfParser.AddErorrOrWarning(sl, startLine, e.Message, true);
                return;
            }
        }

        /// <summary>
        /// With at least eight words w0 to w7, ActivationMethod is w1, ObjectName w4 and ClassName
        /// w7; a shorter line reports the first missing piece and leaves the later ones unset.
        /// </summary>
        public long ParseDeferredView(long startLine)
        {
            isDeferredView = true;
            LineNumber = startLine;
            LastLine = startLine;
            if (!isGlobal)
            {
                var sl = dfParser.Lines[(int)startLine];
                try
                {
                    string[] words = sl.GetLineWords;
                    if (words.Count() > 1)
                    {
                        ActivationMethod = words[1];
                        if (words.Count() > 4)
                        {
                            ObjectName = words[4];
                            if (words.Count() > 7)
                            {
                                ClassName = words[7];
                            }
                            else
                            {
                                dfParser.AddErorrOrWarning(sl, startLine, "Missing Class Name for Object", true);
                            }
                        }
                        else
                        {
                            dfParser.AddErorrOrWarning(sl, startLine, "Missing Object Name", true);
                        }
                        
                    }
                    else
                    {
                        dfParser.AddErorrOrWarning(sl, startLine, "Invalid Syntax for Deferred_View", true);
                    }
                    ParsePriorLines(dfParser);
                }
                catch (Exception e)
                {
                    dfParser.AddErorrOrWarning(sl, startLine, e.Message, true);
                }
                return ParseLines(dfParser, startLine + 1, false);
            }
            else
            {
                return ParseLines(dfParser, startLine, false);
            }
        }
        /// <summary>
        /// ObjectName is word 1 and ClassName word 4 (zero-based), so a header of five or more
        /// words fills both; with two to four words only the name is set and the missing class is
        /// reported.
        /// </summary>
        public long ParseObject(long startLine)
        {
            LineNumber = startLine;
            LastLine = startLine;
            if (!isGlobal)
            {
                var sl = dfParser.Lines[(int)startLine];
                try
                {
                    string[] words = sl.GetLineWords;
                    if (words.Count() > 1)
                    {
                        ObjectName = words[1];
                        if (words.Count() > 4)
                        {
                            ClassName = words[4];
                        }
                        else
                        {
                            dfParser.AddErorrOrWarning(sl, startLine, "Missing Class Name for Object", true);
                        }
                    }
                    else
                    {
                        dfParser.AddErorrOrWarning(sl, startLine, "Missing Object Name", true);
                    }
                }
                catch (Exception e)
                {
                    dfParser.AddErorrOrWarning(sl, startLine, e.Message, true);
                }
                ParsePriorLines(dfParser);
                return ParseLines(dfParser, startLine + 1, false);
            }
            else
            {
                return ParseLines(dfParser, startLine, false);
            }
        }

        /// <summary>
        /// A report section takes its name from word 1 and, when that name is present, gets the
        /// fixed class name cSzReportSection.
        /// </summary>
        public long ParseszSection(long startLine)
        {
            LineNumber = startLine;
            LastLine = startLine;
            if (!isGlobal)
            {
                var sl = dfParser.Lines[(int)startLine];
                try
                {
                    string[] words = sl.GetLineWords;
                    if (words.Count() > 1)
                    {
                        ObjectName = words[1];
                        ClassName = "cSzReportSection";
                    }
                    else
                    {
                        dfParser.AddErorrOrWarning(sl, startLine, "Missing Section Name", true);
                    }
                }
                catch (Exception e)
                {
                    dfParser.AddErorrOrWarning(sl, startLine, e.Message, true);
                }
                ParsePriorLines(dfParser);
                return ParseLines(dfParser, startLine + 1, false);
            }
            else
            {
                return ParseLines(dfParser, startLine, false);
            }
        }

        /// <summary>
        /// Reads a class header with the class name at word 1 and the superclass at word 4; both
        /// are cleared first, so a short line reports each missing name separately.
        /// </summary>
        public long ParseClass(long startLine)
        {
            LineNumber = startLine;
            LastLine = startLine;
            ClassName = "";
            SuperClassName = "";
            if (!isGlobal)
            {
                var item = dfParser.Lines[(int)startLine];
                string[] words = item.GetLineWords;
                if (words.Count() > 4)
                {
                    SuperClassName = words[4];
                }
                if (words.Count() > 1)
                {
                    ClassName = words[1];
                }
                
                if(string.IsNullOrEmpty(SuperClassName))
                {
                    dfParser.AddErorrOrWarning(item, startLine, "Missing SuperClass Name", true);
                }
                if(string.IsNullOrEmpty(ClassName))
                {
                    dfParser.AddErorrOrWarning(item, startLine, "Missing Class Name", true);
                }
                else
                {
                    // The lookup is case-insensitive over all classes the parser returns, and more
                    // than one match is reported as a duplicate definition.
                    List<DataFlexCodeItem> Classes = dfParser.GetAllClasses().ToList().Where(ci => ci.Title.ToUpper().Equals(ClassName.ToUpper())).ToList();
                    if(Classes!=null && Classes.Count()>1)
                    {
                        dfParser.AddErorrOrWarning(item, startLine, "Duplicate Class Definition", true);
                    }
                }
            }
            // Unlike the other parse methods, the class path calls ParsePriorLines and starts the
            // body after the start line even when isGlobal is set.
            ParsePriorLines(dfParser);
            return ParseLines(dfParser, startLine + 1, false);
        }

    }

}
