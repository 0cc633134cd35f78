/*
 * Turns DataFlex source text into a list of logical lines and then into a code tree rooted at
 * GlobalObject. RequestParseFile or RequestParseTextReader reads input through DoRead, which cuts
 * off // comments, joins lines continued with a semicolon and hands each logical line to
 * AddSourceLine. That method records constants, enumeration values and compiler-condition nesting,
 * and reads a newly named include file found in the source folders at once, so the included lines
 * follow the line that named the file. ParseAllLines then builds the tree, which the GetAll
 * methods walk, while ProcessReferences scans Lines for words.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace DataFlex
{
    public class DataFlexParser
    {
        #region Public Members

		// Non-Essential Options
		public bool SkipAllIncludes = false;
		
		// Reference Scan Status and request cancelation
		public bool ProcessingReferences = false;
		/// <summary>
		/// ProcessReferences reads this at the start of each line, so a request takes effect
		/// between lines; ProcessReferences clears it when it starts, and
		/// ReqeustCancelReferenceScan sets it only while a scan is running.
		/// </summary>
		public bool CancelReferenceScan = false;
		/// <summary>
		/// Set when a scan stops early on request; ReferenceScanCompleted is set in that case as
		/// well, so this flag is what tells a partial result from a full one.
		/// </summary>
		public bool ReferenceScanCancelled = false;
		public bool ReferenceScanCompleted = false;

		public int MaxMethodLinesWarning = 200;

		/// <summary>
		/// Cleared and refilled by each ProcessReferences call, so it only holds the words from the
		/// most recent scan.
		/// </summary>
		public DataFlexCodeReferenceHandler codeReferences = new DataFlexCodeReferenceHandler();

		/// <summary>
		/// Filled by AddSourceLine from #REPLACE and DEFINE lines, with names upper-cased; nothing
		/// checks for an existing name, so a second definition of a name adds a second entry and
		/// does not replace the first.
		/// </summary>
		public List<DataFlexConstants> Constants { get; set; }

        /// <summary>
        /// One entry per logical line, in read order across all files: the lines of an included
        /// file come directly after the USE or #INCLUDE line that read it. An entry's index in this
        /// list is the line number given to errors and dependency details.
        /// </summary>
        public List<DataFlexSourceLine> Lines = new List<DataFlexSourceLine>();
        /// <summary>
        /// Null until ParseAllLines runs; while it is null the GetAll methods return empty lists.
        /// </summary>
        public DataFlexObject GlobalObject = null;

		/// <summary>
		/// Searched in list order for include files; the first folder that holds the file wins, and
		/// that file is read into Lines.
		/// </summary>
		public List<string> SourceFolders = new List<string>();
		/// <summary>
		/// Searched only when no source folder has the file; a match here is listed as Skipped with
		/// its path but is not read.
		/// </summary>
		public List<string> IgnoreFolders = new List<string>();

		/// <summary>
		/// Gets an entry for the first USE of each file name and for every #INCLUDE, whether the
		/// file is then read, skipped or not found; later USE lines of the same name only add to
		/// that entry's Details.
		/// </summary>
		public List<DataFlexFileDependency> UsedFiles { get; set; }
		
		public bool AllowEmptyLineBeforePriorComments = false;

        /// <summary>
        /// Read failures are stored here and in ErrorEncountered and are not thrown; the two
        /// RequestParse methods reset both at the start, so check them after those calls return.
        /// </summary>
        public Exception LastException = null;
        public bool ErrorEncountered = false;

		/// <summary>
		/// Holds every error and warning that AddErorrOrWarning reports, across all files read,
		/// each one also attached to the line it concerns.
		/// </summary>
		public List<DataFlexErrorOrWarning> errorsAndWarnings { get; set; }

		/// <summary>
		/// Callers in this class pass the line's index in Lines as lineNumber, while lineInFile
		/// comes from the line's own sourceLineNumber, so each entry carries a position in the
		/// whole read and a position within its file. The error flag separates hard errors from
		/// warnings such as the possible recursive include. The line must not be null, because its
		/// fields are read when the entry is built.
		/// </summary>
		public void AddErorrOrWarning(DataFlexSourceLine line, long lineNumber, string errorMessage, bool error)
        {
            DataFlexErrorOrWarning norw = new DataFlexErrorOrWarning() { errorMessage = errorMessage, isError = error, lineNum = lineNumber, filePath = line.FilePath, lineInFile = line.sourceLineNumber };
            errorsAndWarnings.Add(norw);
            line.AddError(norw);
        }

		/// <summary>
		/// Indexed by (int)WarningFlag and sized to WarningFlag.MaxWarningFlags by the constructor;
		/// a caller switches a warning on or off by setting its entry after construction and before
		/// parsing.
		/// </summary>
		public bool[] WarningFlags;		

        /// <summary>
        /// Enumeration-list state lives on the parser, not per file, so a list opened in one file
        /// stays open while an included file is read in the middle of it.
        /// </summary>
        private bool IsInEnumList = false;
        /// <summary>
        /// Value the next bare DEFINE inside an enumeration list receives; it is set to 0 at each
        /// list start and moved on by each DEFINE inside the list.
        /// </summary>
        private int CurrentEnumValue = 0;

		// Evnt fired when Info is added to the parser
		public event ParserInfoDelegate InfoEvent;

		#endregion
		#region Enum Constants

		/// <summary>
		/// Open #IF-family and #ELSE lines, innermost last, pushed and popped by AddSourceLine. It
		/// is shared by all files read, so lines still on it after reading are conditions with no
		/// matching #ENDIF anywhere in the read.
		/// </summary>
		public List<DataFlexSourceLine> CompilerConditionStack = new List<DataFlexSourceLine>();

		public bool ProcessXMLDocComments = true;
		#endregion
		#region Variable Naming Convention

		/// <summary>
		/// Naming patterns, a local and a global one per variable type, which CheckVariableName
		/// tests through the compiled VarNameReg fields. Most are a prefix anchored at the start of
		/// the name: with ^s.* a local String named sName passes and Name fails. Some types share a
		/// pattern, such as String and Short. A change to these strings has no effect until
		/// CreateVarNameRegex runs again.
		/// </summary>
		public string VarName_String = "^s.*";
        public string VarName_GlobalString = "^gs.*";
        public string VarName_Integer = "^i|ho|e.*";
        public string VarName_GlobalInteger = "^gi|gho|ge.*";
        public string VarName_Number = "^n.*";
        public string VarName_GlobalNumber = "^gn.*";
        public string VarName_Date = "^d.*";
        public string VarName_GlobalDate = "^gd.*";
        public string VarName_Real = "^r.*";
        public string VarName_GlobalReal = "^gr.*";
        public string VarName_Address = "^a|p.*";
        public string VarName_GlobalAddress = "^ga|gp.*";
        public string VarName_Variant = "^v.*";
        public string VarName_GlobalVariant = "^gv.*";
        public string VarName_Handle = "^h.*";
        public string VarName_GlobalHandle = "^gh.*";
        public string VarName_RowId = "^ri.*";
        public string VarName_GlobalRowId = "^gri.*";
        public string VarName_Boolean = "^b.*";
        public string VarName_GlobalBoolean = "^gb.*";
        public string VarName_BigInt = "^i.*";
        public string VarName_GlobalBigInt = "^gi.*";
        public string VarName_LongPtr = "^p.*";
        public string VarName_GlobalLongPtr = "^gp.*";
        public string VarName_DWord = "^dw.*";
        public string VarName_GlobalDWord = "^gdw.*";
        public string VarName_Pointer = "^p|lp.*";
        public string VarName_GlobalPointer = "^gp|glp.*";
        public string VarName_UInteger = "^i|u.*";
        public string VarName_GlobalUInteger = "^gi|gu.*";
        public string VarName_Float = "^f.*";
        public string VarName_GlobalFloat = "^gf.*";
        public string VarName_DateTime = "^d.*";
        public string VarName_GlobalDateTime = "^gd.*";
        public string VarName_TimeSpan = "^ts.*";
        public string VarName_GlobalTimeSpan = "^gts.*";
        public string VarName_Short = "^s.*";
        public string VarName_GlobalShort = "^gs.*";
        public string VarName_UChar = "^uc.*";
        public string VarName_GlobalUChar = "^guc.*";
        public string VarName_UBigInt = "^ui.*";
        public string VarName_GlobalUBigInt = "^gui.*";
        public string VarName_UShort = "^us.*";
        public string VarName_GlobalUShort = "^gus.*";
        public string VarName_Decimal = "^d.*";
        public string VarName_GlobalDecimal = "^gd.*";
        public string VarName_Currency = "^c.*";
        public string VarName_GlobalCurrency = "^gc.*";
        public string VarName_Char = "^c.*";
        public string VarName_GlobalChar = "^gc.*";
        public string VarName_Time = "^t.*";
        public string VarName_GlobalTime = "^gt.*";

        /// <summary>
        /// Null until CreateVarNameRegex builds them from the VarName strings; the constructor does
        /// not call it, so it has to run before CheckVariableName is used.
        /// </summary>
        public Regex VarNameReg_String;
        public Regex VarNameReg_GlobalString;
        public Regex VarNameReg_Integer;
        public Regex VarNameReg_GlobalInteger;
        public Regex VarNameReg_Number;
        public Regex VarNameReg_GlobalNumber;
        public Regex VarNameReg_Date;
        public Regex VarNameReg_GlobalDate;
        public Regex VarNameReg_Real;
        public Regex VarNameReg_GlobalReal;
        public Regex VarNameReg_Address;
        public Regex VarNameReg_GlobalAddress;
        public Regex VarNameReg_Variant;
        public Regex VarNameReg_GlobalVariant;
        public Regex VarNameReg_Handle;
        public Regex VarNameReg_GlobalHandle;
        public Regex VarNameReg_RowId;
        public Regex VarNameReg_GlobalRowId;
        public Regex VarNameReg_Boolean;
        public Regex VarNameReg_GlobalBoolean;
        public Regex VarNameReg_BigInt;
        public Regex VarNameReg_GlobalBigInt;
        public Regex VarNameReg_LongPtr;
        public Regex VarNameReg_GlobalLongPtr;
        public Regex VarNameReg_DWord;
        public Regex VarNameReg_GlobalDWord;
        public Regex VarNameReg_Pointer;
        public Regex VarNameReg_GlobalPointer;
        public Regex VarNameReg_UInteger;
        public Regex VarNameReg_GlobalUInteger;
        public Regex VarNameReg_Float;
        public Regex VarNameReg_GlobalFloat;
        public Regex VarNameReg_DateTime;
        public Regex VarNameReg_GlobalDateTime;
        public Regex VarNameReg_TimeSpan;
        public Regex VarNameReg_GlobalTimeSpan;
        public Regex VarNameReg_Short;
        public Regex VarNameReg_GlobalShort;
        public Regex VarNameReg_UChar;
        public Regex VarNameReg_GlobalUChar;
        public Regex VarNameReg_UBigInt;
        public Regex VarNameReg_GlobalUBigInt;
        public Regex VarNameReg_UShort;
        public Regex VarNameReg_GlobalUShort;
        public Regex VarNameReg_Decimal;
        public Regex VarNameReg_GlobalDecimal;
        public Regex VarNameReg_Currency;
        public Regex VarNameReg_GlobalCurrency;
        public Regex VarNameReg_Char;
        public Regex VarNameReg_GlobalChar;
        public Regex VarNameReg_Time;
        public Regex VarNameReg_GlobalTime;

		#endregion

		/// <summary>
		/// A handler's exception is not caught here and passes up to the caller; in
		/// RequestParseFile that happens before any file is read.
		/// </summary>
		public void RaiseInfoEvent(ParserInfoDelegate_Type type, string message)
		{
			// See if there is a event registered on the Info Event
			if (InfoEvent != null)
			{
				// This will loop thru all registered functions
				InfoEvent(type, message);
			}
		}
		/// <summary>
		/// The file or label given to the last RequestParse call; files read through includes are
		/// named on their own lines and in UsedFiles instead.
		/// </summary>
		public string FilePath { get; set; }
        /// <summary>
        /// Starts every list empty and sets the naming patterns to the same defaults as the field
        /// initializers, then the warning switches; the patterns are left uncompiled until
        /// CreateVarNameRegex is called.
        /// </summary>
        public DataFlexParser()
        {
            Constants = new List<DataFlexConstants>();
			Lines = new List<DataFlexSourceLine>();
            SourceFolders = new List<string>();
			IgnoreFolders = new List<string>();
			UsedFiles = new List<DataFlexFileDependency>();
			ProcessXMLDocComments = true;
			errorsAndWarnings = new List<DataFlexErrorOrWarning>();
            CompilerConditionStack = new List<DataFlexSourceLine>();

            VarName_Address = "^a|p.*";
            VarName_GlobalAddress = "^ga|gp.*";
            VarName_BigInt = "^i.*";
            VarName_GlobalBigInt = "^gi.*";
            VarName_Boolean = "^b.*";
            VarName_GlobalBoolean = "^gb.*";
            VarName_Date = "^d.*";
            VarName_GlobalDate = "^gd.*";
            VarName_DateTime = "^d.*";
            VarName_GlobalDateTime = "^gd.*";
            VarName_DWord = "^dw.*";
            VarName_GlobalDWord = "^gdw.*";
            VarName_Float = "^f.*";
            VarName_GlobalFloat = "^gf.*";
            VarName_Handle = "^h.*";
            VarName_GlobalHandle = "^gh.*";
            VarName_Integer = "^i|ho|e.*";
            VarName_GlobalInteger = "^gi|gho|ge.*";
            VarName_LongPtr = "^p.*";
            VarName_GlobalLongPtr = "^gp.*";
            VarName_Number = "^n.*";
            VarName_GlobalNumber = "^gn.*";
            VarName_Pointer = "^p|lp.*";
            VarName_GlobalPointer = "^gp|glp.*";
            VarName_Real = "^r.*";
            VarName_GlobalReal = "^gr.*";
            VarName_RowId = "^ri.*";
            VarName_GlobalRowId = "^gri.*";
            VarName_Short = "^s.*";
            VarName_GlobalShort = "^gs.*";
            VarName_String = "^s.*";
            VarName_GlobalString = "^gs.*";
            VarName_TimeSpan = "^ts.*";
            VarName_GlobalTimeSpan = "^gts.*";
            VarName_UInteger = "^i|u.*";
            VarName_GlobalUInteger = "^gi|gu.*";
            VarName_Variant = "^v.*";
            VarName_GlobalVariant = "^gv.*";
            VarName_UChar = "^uc.*";
            VarName_GlobalUChar = "^guc.*";
            VarName_UBigInt = "^ui.*";
            VarName_GlobalUBigInt = "^gui.*";
            VarName_UShort = "^us.*";
            VarName_GlobalUShort = "^gus.*";
            VarName_Decimal = "^d.*";
            VarName_GlobalDecimal = "^gd.*";
            VarName_Currency = "^c.*";
            VarName_GlobalCurrency = "^gc.*";
            VarName_Char = "^c.*";
            VarName_GlobalChar = "^gc.*";
            VarName_Time = "^t.*";
            VarName_GlobalTime = "^gt.*";

			// Warning switches indexed by WarningFlag. RecursiveUseOfInclude,
			// FunctionWithDifferentReturn and VariableNameForType are off by default and all others
			// are on.
			WarningFlags = new bool[(int)WarningFlag.MaxWarningFlags];
			WarningFlags[(int)WarningFlag.PropertyPublic] = true;
			WarningFlags[(int)WarningFlag.PropertyPrivate] = true;
			WarningFlags[(int)WarningFlag.VariableLocal] = true;
			WarningFlags[(int)WarningFlag.FunctionEndsWithEndProcedure] = true;
			WarningFlags[(int)WarningFlag.EndUsedForLoop] = true;
			WarningFlags[(int)WarningFlag.FunctionReturnInsideProcedure] = true;
			WarningFlags[(int)WarningFlag.GlobalVarWithoutKeyword] = true;
			WarningFlags[(int)WarningFlag.ProcedureReturnInsideFunction] = true;
			WarningFlags[(int)WarningFlag.ProcedureEndsWithEndFunction] = true;
			WarningFlags[(int)WarningFlag.DuplicateMethod] = true;
			WarningFlags[(int)WarningFlag.DuplicateMethodName] = true;
			WarningFlags[(int)WarningFlag.FunctionWithoutFunctionReturn] = true;
			WarningFlags[(int)WarningFlag.ForwardGetNotInFunction] = true;
			WarningFlags[(int)WarningFlag.ForwardSetNotInProcSet] = true;
			WarningFlags[(int)WarningFlag.ForwardSendNotInProc] = true;
			WarningFlags[(int)WarningFlag.ForwardDifferentMethod] = true;
			WarningFlags[(int)WarningFlag.RecursiveUseOfInclude] = false;
			WarningFlags[(int)WarningFlag.FunctionWithDifferentReturn] = false;
			WarningFlags[(int)WarningFlag.VariableNameForType] = false;
			WarningFlags[(int)WarningFlag.ExclamationMarks] = true;
			WarningFlags[(int)WarningFlag.TypeVars] = true;
		}
		
		/// <summary>
		/// Compiles each VarName pattern into its VarNameReg field with default options, so
		/// matching is case-sensitive: ^b.* accepts bDone but not BDone. A malformed pattern makes
		/// the Regex constructor throw ArgumentException, and the fields after it in this list keep
		/// their earlier values.
		/// </summary>
		public void CreateVarNameRegex()
        {
            VarNameReg_String = new Regex(VarName_String);
            VarNameReg_GlobalString = new Regex(VarName_GlobalString);
            VarNameReg_Integer = new Regex(VarName_Integer);
            VarNameReg_GlobalInteger = new Regex(VarName_GlobalInteger);
            VarNameReg_Number = new Regex(VarName_Number);
            VarNameReg_GlobalNumber = new Regex(VarName_GlobalNumber);
            VarNameReg_Address = new Regex(VarName_Address);
            VarNameReg_GlobalAddress = new Regex(VarName_GlobalAddress);
            VarNameReg_Date = new Regex(VarName_Date);
            VarNameReg_GlobalDate = new Regex(VarName_GlobalDate);
            VarNameReg_Real = new Regex(VarName_Real);
            VarNameReg_GlobalReal = new Regex(VarName_GlobalReal);
            VarNameReg_Variant = new Regex(VarName_Variant);
            VarNameReg_GlobalVariant = new Regex(VarName_GlobalVariant);
            VarNameReg_Handle = new Regex(VarName_Handle);
            VarNameReg_GlobalHandle = new Regex(VarName_GlobalHandle);
            VarNameReg_RowId = new Regex(VarName_RowId);
            VarNameReg_GlobalRowId = new Regex(VarName_GlobalRowId);
            VarNameReg_Boolean = new Regex(VarName_Boolean);
            VarNameReg_GlobalBoolean = new Regex(VarName_GlobalBoolean);
            VarNameReg_BigInt = new Regex(VarName_BigInt);
            VarNameReg_GlobalBigInt = new Regex(VarName_GlobalBigInt);
            VarNameReg_LongPtr = new Regex(VarName_LongPtr);
            VarNameReg_GlobalLongPtr = new Regex(VarName_GlobalLongPtr);
            VarNameReg_DWord = new Regex(VarName_DWord);
            VarNameReg_GlobalDWord = new Regex(VarName_GlobalDWord);
            VarNameReg_Pointer = new Regex(VarName_Pointer);
            VarNameReg_GlobalPointer = new Regex(VarName_GlobalPointer);
            VarNameReg_UInteger = new Regex(VarName_UInteger);
            VarNameReg_GlobalUInteger = new Regex(VarName_GlobalUInteger);
            VarNameReg_Float = new Regex(VarName_Float);
            VarNameReg_GlobalFloat = new Regex(VarName_GlobalFloat);
            VarNameReg_DateTime = new Regex(VarName_DateTime);
            VarNameReg_GlobalDateTime = new Regex(VarName_GlobalDateTime);
            VarNameReg_TimeSpan = new Regex(VarName_TimeSpan);
            VarNameReg_GlobalTimeSpan = new Regex(VarName_GlobalTimeSpan);
            VarNameReg_Short = new Regex(VarName_Short);
            VarNameReg_GlobalShort = new Regex(VarName_GlobalShort);
            VarNameReg_UChar = new Regex(VarName_UChar);
            VarNameReg_GlobalUChar = new Regex(VarName_GlobalUChar);
            VarNameReg_UBigInt = new Regex(VarName_UBigInt);
            VarNameReg_GlobalUBigInt = new Regex(VarName_GlobalUBigInt);
            VarNameReg_UShort = new Regex(VarName_UShort);
            VarNameReg_GlobalUShort = new Regex(VarName_GlobalUShort);
            VarNameReg_Decimal = new Regex(VarName_Decimal);
            VarNameReg_GlobalDecimal = new Regex(VarName_GlobalDecimal);
            VarNameReg_Currency = new Regex(VarName_Currency);
            VarNameReg_GlobalCurrency = new Regex(VarName_GlobalCurrency);
            VarNameReg_Char = new Regex(VarName_Char);
            VarNameReg_GlobalChar = new Regex(VarName_GlobalChar);
            VarNameReg_Time = new Regex(VarName_Time);
            VarNameReg_GlobalTime = new Regex(VarName_GlobalTime);
        }

        /// <summary>
        /// Splits a line into words at whitespace that is outside quotes and outside parentheses or
        /// square brackets, dropping that whitespace. For Send Foo "a b" (x, y) the result is Send,
        /// Foo, "a b" and (x, y). Runs of whitespace give no empty words, an empty line gives an
        /// empty array, and a null line throws on its Length.
        /// </summary>
        public static string[] SplitLine(string line)
        {
            List<string> allwords = new List<string>();
            string curr = "";
            // Depth counters for parentheses and square brackets; whitespace only ends a word when
            // their sum is zero or less and no quote is open.
            int nParanth = 0;
            int nSquareParanth = 0;
            bool dblQuotes = false;
            bool sngQuotes = false;
            for (int i = 0; i < line.Length; i++)
            {
                bool addchar = true;
                string chars = line.Substring(i, 1);
                char c = chars[0];
                switch (c)
                {
                    // A double quote toggles only outside single-quoted text, so in 'say "hi"' the
                    // inner double quotes do not end or start anything.
                    case '"':
                        if (!sngQuotes)
                        {
                            dblQuotes = !dblQuotes;
                        }
                        break;
                    case '\'':
                        if (!dblQuotes)
                        {
                            sngQuotes = !sngQuotes;
                        }
                        break;
                    // Brackets inside quotes are not counted, so "(" in a string leaves the depth
                    // alone and cannot keep the rest of the line in one word.
                    case '[':
                        if (!sngQuotes && !dblQuotes)
                        {
                            nSquareParanth++;
                        }
                        break;
                    case ']':
                        if (!sngQuotes && !dblQuotes)
                        {
                            nSquareParanth--;
                        }
                        break;
                    case '(':
                        if (!sngQuotes && !dblQuotes)
                        {
                            nParanth++;
                        }
                        break;
                    case ')':
                        if (!sngQuotes && !dblQuotes)
                        {
                            nParanth--;
                        }
                        break;  
                }
                // The whitespace that ends a word is not added to it, and the finished word is
                // stored only if it holds something, which is how repeated spaces are absorbed.
                if (!sngQuotes && !dblQuotes && Char.IsWhiteSpace(c) && (nParanth + nSquareParanth) <= 0)
                {
                    addchar = false;
                    if (!string.IsNullOrEmpty(curr))
                    {
                        allwords.Add(curr);
                    }
                    curr = "";
                }
                if (addchar)
                {
                    curr += chars;
                }
            }
            // The last word has no whitespace after it, so it is flushed here.
            if (!string.IsNullOrEmpty(curr))
            {
                allwords.Add(curr);
            }
            return allwords.ToArray();
        }
        /// <summary>
        /// Tests a variable name against the local or the global pattern for its declared type; the
        /// type is upper-cased first, so boolean and Boolean select the same case. Array
        /// declarations pass without any test. Example: local Boolean bOk is matched by ^b.* and
        /// gives true, while Ok gives false. For a type with no case here the result is false with
        /// isUnknownType set, which is how a caller tells an unknown type from a name that breaks
        /// the rule.
        /// </summary>
        public bool CheckVariableName(string varname, bool bGlobal, string variableType, bool isArrayDec, ref bool isUnknownType)
        {
            // Cleared on every call so that an unknown flag from an earlier call never sticks to
            // this result.
            isUnknownType = false;
            if (isArrayDec)
            {
                return true;
            }
            switch (variableType.ToUpper())
            {
                case "STRING":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalString.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_String.IsMatch(varname);
                        }
                    }
                case "INTEGER":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalInteger.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_Integer.IsMatch(varname);
                        }
                    }
                case "NUMBER":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalNumber.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_Number.IsMatch(varname);
                        }
                    }
                case "ADDRESS":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalAddress.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_Address.IsMatch(varname);
                        }
                    }
                case "DATE":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalDate.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_Date.IsMatch(varname);
                        }
                    }
                case "REAL":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalReal.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_Real.IsMatch(varname);
                        }
                    }
                case "VARIANT":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalVariant.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_Variant.IsMatch(varname);
                        }
                    }
                case "HANDLE":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalHandle.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_Handle.IsMatch(varname);
                        }
                    }
                case "ROWID":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalRowId.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_RowId.IsMatch(varname);
                        }
                    }
                case "BOOLEAN":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalBoolean.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_Boolean.IsMatch(varname);
                        }
                    }
                case "BIGINT":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalBigInt.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_BigInt.IsMatch(varname);
                        }
                    }
                case "LONGPTR":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalLongPtr.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_LongPtr.IsMatch(varname);
                        }
                    }
                case "DWORD":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalDWord.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_DWord.IsMatch(varname);
                        }
                    }
                case "POINTER":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalPointer.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_Pointer.IsMatch(varname);
                        }
                    }
                case "UINTEGER":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalUInteger.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_UInteger.IsMatch(varname);
                        }
                    }
                case "FLOAT":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalFloat.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_Float.IsMatch(varname);
                        }
                    }
                case "DATETIME":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalDateTime.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_DateTime.IsMatch(varname);
                        }
                    }
                case "TIMESPAN":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalTimeSpan.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_TimeSpan.IsMatch(varname);
                        }
                    }
                case "SHORT":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalShort.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_Short.IsMatch(varname);
                        }
                    }
                case "UCHAR":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalUChar.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_UChar.IsMatch(varname);
                        }
                    }
                case "UBIGINT":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalUBigInt.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_UBigInt.IsMatch(varname);
                        }
                    }
                case "USHORT":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalUShort.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_UShort.IsMatch(varname);
                        }
                    }
                case "DECIMAL":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalDecimal.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_Decimal.IsMatch(varname);
                        }
                    }
                case "CURRENCY":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalCurrency.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_Currency.IsMatch(varname);
                        }
                    }
                case "CHAR":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalChar.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_Char.IsMatch(varname);
                        }
                    }
                case "TIME":
                    {
                        if (bGlobal)
                        {
                            return VarNameReg_GlobalTime.IsMatch(varname);
                        }
                        else
                        {
                            return VarNameReg_Time.IsMatch(varname);
                        }
                    }
                // Unknown types reach the shared false result below with the flag set.
                default:
                    {
                        isUnknownType = true;
                        break;
                    }
            }
            return false;
        }

        /// <summary>
        /// Walks the item tree depth first, adding each matching item before its children, so a
        /// class comes before the methods it holds. The same list is passed down and returned at
        /// each level, and DataFlexCodeItemType.Any selects every item. Each visited item's Items
        /// collection is iterated, so it must not be null.
        /// </summary>
        public List<DataFlexCodeItem> GetCodeItems(List<DataFlexCodeItem> classes, List<DataFlexCodeItem> items, DataFlexCodeItemType itemType)
        {
            foreach (DataFlexCodeItem dfci in items)
            {
                if (dfci.ItemType == itemType || itemType == DataFlexCodeItemType.Any)
                {
                    classes.Add(dfci);
                }
                // Children are searched whether or not the parent matched, so a method inside an
                // unmatched class is still found.
                classes = this.GetCodeItems(classes, dfci.Items, itemType);
            }
            return classes;
        }

        /// <summary>
        /// Same walk as GetCodeItems, but each selected item goes through Convert.ChangeType to T.
        /// ChangeType hands back an item unchanged when its run-time type is exactly T and
        /// otherwise needs it to implement IConvertible, throwing InvalidCastException if it does
        /// not, which ends the whole walk; so T should match the run-time type of the items that
        /// itemType selects.
        /// </summary>
        public List<T> GetTypedCodeItems<T>(List<T> codeitems, List<DataFlexCodeItem> items, DataFlexCodeItemType itemType)
        {
            foreach (DataFlexCodeItem dfci in items)
            {
                if (dfci.ItemType == itemType || itemType == DataFlexCodeItemType.Any)
                {
                    T typedItem = (T)Convert.ChangeType(dfci, typeof(T));
                    if (typedItem != null)
                    {
                        codeitems.Add(typedItem);
                    }
                }
                codeitems = this.GetTypedCodeItems<T>(codeitems, dfci.Items, itemType);
            }
            return codeitems;
        }

        /// <summary>
        /// Starts the typed walk at the children of GlobalObject, so the global root itself never
        /// appears in the result; before ParseAllLines has run the list is empty.
        /// </summary>
        public List<T> GetAllTypedCodeItems<T>(DataFlexCodeItemType itemType)
        {
            List<T> items = new List<T>();
            if (this.GlobalObject != null)
            {
                items = this.GetTypedCodeItems<T>(items, this.GlobalObject.Items, itemType);
            }
            return items;
        }
        /// <summary>
        /// Untyped form of GetAllTypedCodeItems; GetAllClasses, GetAllMethods and GetAllProperties
        /// are fixed-type shortcuts over it.
        /// </summary>
        public List<DataFlexCodeItem> GetAllCodeItems(DataFlexCodeItemType itemType)
        {
            List<DataFlexCodeItem> items = new List<DataFlexCodeItem>();
            if (this.GlobalObject != null)
            {
                items = this.GetCodeItems(items, this.GlobalObject.Items, itemType);
            }
            return items;
        }
        public List<DataFlexCodeItem> GetAllClasses()
        {
            return this.GetAllCodeItems(DataFlexCodeItemType.Class);
        }
        public List<DataFlexCodeItem> GetAllMethods()
        {
            return this.GetAllCodeItems(DataFlexCodeItemType.Method);
        }
        public List<DataFlexCodeItem> GetAllProperties()
        {
            return this.GetAllCodeItems(DataFlexCodeItemType.Property);
        }
        /// <summary>
        /// Parses with a fresh parser's defaults: no source or ignore folders, so each USE or
        /// #INCLUDE naming a new file other than UI is reported as not found, and the naming
        /// patterns stay uncompiled. The parser is returned even when the file is missing or
        /// unreadable, so its ErrorEncountered and LastException show whether the read worked.
        /// </summary>
        public static DataFlexParser ParseFromFile(string filePath)
        {
            DataFlexParser p = new DataFlexParser();
            p.RequestParseFile(filePath);
            return p;
        }

        /// <summary>
        /// Returns the first listed folder that exists and holds the file, the folder itself and
        /// not the combined path, or an empty string when no folder does.
        /// </summary>
        private string FindFileInFolders(string[] folders, string filename)
        {
            foreach (string f in folders)
            {
                if (Directory.Exists(f))
                {
                    if (File.Exists(Path.Combine(f, filename)))
                    {
                        return f;
                    }
                }
            }
            return "";
        }
        
        /// <summary>
        /// Resolves an include name to a full path with the same search order AddSourceLine uses,
        /// source folders first and ignore folders second. A name with no extension gets .pkg, so
        /// cMyView is looked up as cMyView.pkg. A name found nowhere gives an empty string, and so
        /// does any exception thrown during the search.
        /// </summary>
        public string FindFIleNameInPaths(string fileName)
        {
            try
            {
                if (string.IsNullOrEmpty(Path.GetExtension(fileName)))
                {
                    fileName += ".pkg";
                }
                foreach (string folder in this.SourceFolders)
                {
                    string fn = Path.Combine(folder, fileName);
                    if (File.Exists(fn))
                    {
                        return fn;
                    }
                }
                foreach (string folder in this.IgnoreFolders)
                {
                    string fn = Path.Combine(folder, fileName);
                    if (File.Exists(fn))
                    {
                        return fn;
                    }
                }
                return "";
            }
            catch (Exception)
            {
                return "";
            }
        }
       

        /// <summary>
        /// Stores one logical line and reacts to its first word: enumeration-list markers,
        /// #REPLACE, DEFINE, compiler conditions, and USE or #INCLUDE. The line is added to Lines
        /// before anything else, so Lines.Count() - 1 is its own index in every error and
        /// dependency record below. Reading an include file from here calls back into this method
        /// for each of that file's lines, so they are all stored before this call returns and
        /// before the caller's next line.
        /// </summary>
        public void AddSourceLine(string srcFilePath, long startPos, long endPos, long lineNum, List<DataFlexLineContent> lines, bool bExclamationEncountered)
        {
            DataFlexSourceLine sline = new DataFlexSourceLine();
            sline.exclamationEncountered = bExclamationEncountered;
            sline.FilePath = srcFilePath;
            sline.sourceLineNumber = lineNum;
            sline.LineContent = lines;
            sline.sourceStartPos = startPos;
            sline.sourceEndPos = endPos;
            this.Lines.Add(sline);
            // A line that yields no words is still stored but triggers none of the checks below.
            string[] words = sline.GetLineWords;
            
            if (words.Count() > 0)
            {
                
                
                string firstword = words.First();
                // Empty when the line has a single word, so the UI test below then sees nothing to
                // match.
                string secondword = words.Count() > 1 ? words[1] : "";
                #region ENUM_LIST Handling
                // Keywords are compared upper-cased, so Enum_List and ENUM_LIST behave alike. A
                // nested list start is reported as an error but still restarts the counter at 0.
                if (firstword.ToUpper().Equals("ENUMERATION_LIST") || firstword.ToUpper().Equals("ENUM_LIST"))
                {
                    if (this.IsInEnumList)
                    {
                        AddErorrOrWarning(sline, (Lines.Count() - 1), "Nested Enumeration Lists", true);
                    }
                    this.IsInEnumList = true;
                    this.CurrentEnumValue = 0;
                }
                // The list is marked closed even when none was open, after the error is recorded.
                if (firstword.ToUpper().Equals("END_ENUMERATION_LIST") || firstword.ToUpper().Equals("END_ENUM_LIST"))
                {
                    if (!this.IsInEnumList)
                    {
                        AddErorrOrWarning(sline, (Lines.Count() - 1), "END_ENUMERATION_LIST outside of Enumeration List", true);
                    }
                    this.IsInEnumList = false;
                }
                #endregion

                // Needs a name and a value: #REPLACE MAX_ROWS 100 stores MAX_ROWS with value 100.
                // Words after the third are ignored, and the value is kept exactly as written, not
                // upper-cased.
                if (firstword.ToUpper().Equals("#REPLACE"))
                {
                    if (words.Count() < 3)
                    {
                        AddErorrOrWarning(sline, (Lines.Count() - 1), "Invalid #REPLACE", true);
                    }
                    else
                    {
                        this.Constants.Add(new DataFlexConstants()
                        {
                            Name = words[1].ToUpper(),
                            Value = words[2],
                            Line = sline
                        });
                    }
                }

                #region Constant Handling - ENUM & DEFINE
                // Inside an enumeration list a bare name takes the running counter and a name with
                // a value takes the fourth word; outside a list the fourth word is the value too.
                // In both cases the third word, such as for in Define C_MAX for 50, is never read,
                // so C_MAX gets 50. Any exception in this block is swallowed and the line is
                // simply left without a constant.
                if (firstword.ToUpper().Equals("DEFINE"))
                {
                    try
                    {
                        if (this.IsInEnumList)
                        {
                            // In a fresh list, Define eRed followed by Define eGreen gives eRed 0
                            // and eGreen 1.
                            if (words.Count() == 2)
                            {
                                this.Constants.Add(new DataFlexConstants()
                                {
                                    Name = words[1].ToUpper(),
                                    Value = this.CurrentEnumValue.ToString(),
                                    Line = sline
                                });
                                this.CurrentEnumValue++;
                            }
                            else if (words.Count() < 4)
                            {
                                AddErorrOrWarning(sline, (Lines.Count() - 1), "Invalid DEFINE", true);
                            }
                            else
                            {
                                this.Constants.Add(new DataFlexConstants()
                                {
                                    Name = words[1].ToUpper(),
                                    Value = words[3],
                                    Line = sline
                                });
                                // When the explicit value parses as an integer, counting carries
                                // on after it: Define eBlue for 10 makes the next bare name 11.
                                try
                                {
                                    if (Int32.TryParse(words[3], out CurrentEnumValue))
                                    {
                                        this.CurrentEnumValue++;
                                    }
                                }
                                catch (Exception)
                                {
                                    // In case string from Words is not an Integer value
                                }
                            }
                        }
                        else
                        {
                            // A DEFINE with no name at all is an error.
                            if (words.Count() < 2)
                            {
                                AddErorrOrWarning(sline, (Lines.Count() - 1), "Invalid DEFINE", true);
                            }
                            else if (words.Count() < 4)
                            {
                                // #2216 Don't actually need return/end definitions so we can force them to 1 as constatn has to have a value
                                this.Constants.Add(new DataFlexConstants()
                                {
                                    Name = words[1].ToUpper(),
                                    Value = "1",
                                    Line = sline
                                });
                            }
                            else
                            {
                                this.Constants.Add(new DataFlexConstants()
                                {
                                    Name = words[1].ToUpper(),
                                    Value = words[3],
                                    Line = sline
                                });
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                #endregion

				#region Compiler Conditions Processing
				// Each #IF-family line is pushed with its upper-cased keyword and first argument;
				// #IFIND is the one opener allowed with no expression. #ELSE replaces the top
				// entry with itself, so the following #ENDIF pops the #ELSE line. #ENDIF pops one
				// entry.
				switch (firstword.ToUpper())
				{
					case "#IF":
					case "#IFDEF":
					case "#IFNDEF":
					case "#IFCLASS":
					case "#IFSAME":
					case "#IFIND":
					case "#IFTYPE":
					case "#IFSUB":
                        sline.IsCompileCondition = true;
                        sline.CompileCondition = firstword.ToUpper();
                        // Only the second word becomes the expression; any further words are not
                        // kept on the line.
                        if (words.Count() > 1)
						{
                            sline.CompileConditionExpression = words[1];
						} else
						{
                            sline.CompileConditionExpression = "";
                            if (firstword.ToUpper() != "#IFIND")
							{
                                AddErorrOrWarning(sline, (Lines.Count() - 1), firstword.ToUpper() + " without expression", true);
							}
						}
						// Pushed even when the expression is missing, so the matching #ENDIF still
						// balances the stack.
						CompilerConditionStack.Add(sline);
						break;
					case "#ELSE":
						if (CompilerConditionStack.Count() > 0)
						{
							var LastCondition = CompilerConditionStack.Last();
							CompilerConditionStack.Remove(LastCondition);
						} else
						{
							AddErorrOrWarning(sline, (Lines.Count() - 1), "#ELSE without #IF", true);
						}
						// The #ELSE line is pushed even after a missing #IF was reported, so a
						// later #ENDIF still has an entry to pop.
						CompilerConditionStack.Add(sline);
						sline.IsCompileCondition = true;
						break;
					case "#ENDIF":
						if (CompilerConditionStack.Count() > 0)
						{
							var LastCondition = CompilerConditionStack.Last();
							CompilerConditionStack.Remove(LastCondition);
						}
						else
						{
							AddErorrOrWarning(sline, (Lines.Count() - 1), "#ENDIF without #IF", true);
						}
						sline.IsCompileCondition = true;
						break;
				}
				#endregion

				// USE or #INCLUDE alone on the line names no file; the code tree reports it.
				if ((firstword.ToUpper().Equals("USE") || firstword.ToUpper().Equals("#INCLUDE")) && (words.Count() > 1))
                {
                    // The second word, trimmed and stripped of surrounding double quotes, names
                    // the file: Use "cMyView" and Use cMyView both name cMyView.pkg.
                    string includeFile = words.ElementAt(1).Trim();
                    bool bParse = true;
                    if (SkipAllIncludes)
                    {
                        bParse = false;
                    }
                    includeFile = includeFile.Trim(new char[] { '\"' });
                    // Only USE lines get the UI exemption, the default .pkg extension and the
                    // check against files already listed; each #INCLUDE line adds a new dependency
                    // and reads its file again, unless SkipAllIncludes is set.
                    if (firstword.ToUpper().Equals("USE"))
                    {
                        // USE UI names nothing to read, so the name gets no extension and no
                        // dependency is recorded.
                        if (includeFile.Trim().ToUpper().Equals("UI"))
                        {
                            bParse = false;
                        }
                        else if (string.IsNullOrEmpty(Path.GetExtension(includeFile)))
                        {
                            // A name that already has an extension, such as cMyView.dg, is kept as
                            // written.
                            includeFile += ".pkg";
                        }
                        // This test looks at the raw second word, before the quotes were stripped.
                        if (secondword.Trim().ToUpper().Equals("UI"))
                        {
                            bParse = false; 
                        }
                        else
                        {
                            // Matching is by file name, case-insensitive. A file already listed is
                            // not parsed again, and this use is added to its Details. If the file
                            // is still Parsing, the include chain has come back to it, and the
                            // RecursiveUseOfInclude warning (off by default) reports it.
                            var ExistingFiles = UsedFiles.Where(ef => ef.FileName.ToUpper().Equals(includeFile.ToUpper()));
                            if (ExistingFiles.Count() > 0)
                            {
                                if (ExistingFiles.First().Status == DataFlexFileDependencyStatus.Parsing)
                                {
                                    if (WarningFlags[(int)WarningFlag.RecursiveUseOfInclude])
                                    {
                                        this.AddErorrOrWarning(sline, (Lines.Count() - 1), "Possible Recursive Include", false);
                                    }
                                }
                                bParse = false;
                                ExistingFiles.First().Details.Add(new DataFlexFileDependencyDetail
                                {
                                    FileName = sline.FileName,
                                    LineNumber = (Lines.Count() - 1L),
                                    SourceLineNumber = lineNum
                                });
                            }
                        }
                    }
                    // A new file is listed before it is read and marked Parsing during the read,
                    // which is what lets a USE of the same name inside it be seen as recursive.
                    // DoReadFile catches its own failures, so the status becomes Parsed even when
                    // the read failed; ErrorEncountered tells the two apart.
                    if (bParse) 
                    {
                        var DepFile = new DataFlexFileDependency() { FileName = includeFile };
                        UsedFiles.Add(DepFile);
                        // Details records where the file was asked for: the including file's name,
                        // this line's index in Lines and its physical line number in that file.
                        DepFile.Details.Add(new DataFlexFileDependencyDetail { FileName = sline.FileName, LineNumber = (Lines.Count() - 1L), SourceLineNumber = lineNum });
                        sline.includeFile = includeFile;
                        bool foundFile = false;
                        // The file's lines are appended to Lines during this call, through
                        // DoReadFile, DoRead and this method in turn, right after the current
                        // line.
                        foreach (string folder in this.SourceFolders)
                        {
                            string fn = Path.Combine(folder, includeFile);
                            if (File.Exists(fn))
                            {
                                DepFile.Status = DataFlexFileDependencyStatus.Parsing;
                                DepFile.FilePath = fn;
                                this.DoReadFile(fn);
                                DepFile.Status = DataFlexFileDependencyStatus.Parsed;
                                foundFile = true;
                                break;
                            }
                        }
                        if (!foundFile)
                        {
                            foreach (string folder in this.IgnoreFolders)
                            {
                                string fn = Path.Combine(folder, includeFile);
                                if (File.Exists(fn))
                                {
                                    DepFile.FilePath = fn;
                                    // Found only in an ignore folder: its path is recorded but its
                                    // lines are never read, so its contents are absent from Lines
                                    // and from the tree.
                                    DepFile.Status = DataFlexFileDependencyStatus.Skipped;
                                    foundFile = true;
                                    break;
                                }
                            }
                        }
                        // A missing file is reported once: later USE lines of the same name find
                        // the NotFound entry and only add a detail to it.
                        if (!foundFile)
                        {
                            // File was not found
                            DepFile.Status = DataFlexFileDependencyStatus.NotFound;
                            AddErorrOrWarning(sline, (Lines.Count() - 1), "Include file not found", true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds where an end-of-line comment starts, ignoring // inside single- or double-quoted
        /// text, where a quote of one kind inside the other kind's text does not toggle. For Move
        /// "a//b" to sVal // note it returns 20, the position of the second //; with no // outside
        /// quotes, or none at all, it returns -1.
        /// </summary>
        public int eolCommentPos(string line)
        {
            // Quick exit for the common line with no // at all, before the character-by-character
            // scan.
            int pos = line.IndexOf("//");
            if (pos == -1)
            {
                return pos;
            }
            bool inSnglQuotes = false;
            bool inDblQuotes = false;
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == '\"')
                {
                    if (!inSnglQuotes)
                    {
                        if (inDblQuotes)
                        {
                            inDblQuotes = false;
                        }
                        else
                        {
                            inDblQuotes = true;
                        }
                    }
                }
                else if (line[i] == '\'')
                {
                    if (!inDblQuotes)
                    {
                        if (inSnglQuotes)
                        {
                            inSnglQuotes = false;
                        }
                        else
                        {
                            inSnglQuotes = true;
                        }
                    }
                }
                
                if (line[i] == '/' && !inSnglQuotes && !inDblQuotes)
                {
                    // A / in the last position cannot start a comment, and this bounds test keeps
                    // line[i + 1] inside the string.
                    if (line.Count() > (i + 1))
                    {
                        if (line[i + 1] == '/')
                        {
                            return i;
                        }
                    }
                }
            }
            return -1;
        }
        
        /// <summary>
        /// Opens the file with StreamReader's default UTF-8 reading with byte-order-mark detection
        /// and hands it to DoRead. An open or read failure is stored in LastException and
        /// ErrorEncountered rather than thrown, so an unreadable include does not stop the read of
        /// the file that named it.
        /// </summary>
        public void DoReadFile(string filePath)
        {
            try
            {
                using (TextReader reader = new StreamReader(filePath))
                {
                    this.DoRead(filePath, reader);
                }
            }
            catch (Exception e)
            {
                this.LastException = e;
                this.ErrorEncountered = true;
            }
        }

        /// <summary>
        /// Character-by-character counterpart of DoRead that also tracks character positions: it
        /// cuts comments, joins semicolon-continued lines and flags ! sequences, then passes each
        /// logical line to AddSourceLine. A carriage return ends a physical line, and a line feed
        /// right after it is consumed with it. The reader it is given is disposed when it finishes.
        /// </summary>
        public void DoReadChars(string filePath, TextReader reader)
        {
            long lineNumber = 0L;
            string fullline;
            string comment;
            long pos = 0L;
            long linestart = 0L;

            // Matches the one character that, following a !, marks the logical line as having an
            // exclamation sequence; DoRead tests the same pair with a single pattern.
            Regex termReg = new Regex("[a-zA-Z0-9?$@]" , RegexOptions.Compiled);
            char[] charBuffer = new char[1];
            try
            {
                using (reader)
                {
                    bool isEOF = false;
                    while (!isEOF)
                    {
                        // Count of physical lines read before this logical line, so orgLine + 1 is
                        // the 1-based line where it starts.
                        long orgLine = lineNumber;
                        bool prevIsExcl = false;
                        bool hasExcl = false;
                        bool isEOL = false;
                        bool hasData = false;
                        List<DataFlexLineContent> currSource = new List<DataFlexLineContent>();
                        comment = "";
                        while (!isEOL)
                        {
                            bool newlineReached = false;
                            fullline = "";
                            linestart = pos;
                            while(!newlineReached)
                            {
                                
                                // Read returns 0 at end of input; a final line with no line break
                                // is still collected and processed before the next empty pass ends
                                // the file.
                                if (reader.Read(charBuffer, 0, 1) > 0)
                                {
                                    // prevIsExcl carries over between single-character reads so
                                    // the ! and the following character are seen as a pair; it is
                                    // reset at each new logical line, not at each physical one.
                                    if (prevIsExcl && termReg.IsMatch(charBuffer[0].ToString()))
                                    {
                                        hasExcl = true;
                                    }
                                    if (charBuffer[0] == '!')
                                    {
                                        prevIsExcl= true;
                                    } else
                                    {
                                        prevIsExcl = false;
                                    }
                                    if (charBuffer[0] == '\r')
                                    {
                                        if (reader.Peek() == '\n')
                                        {
                                            pos += reader.Read(charBuffer, 0, 1);
                                        }
                                        newlineReached = true;
                                    }
                                    else
                                    {
                                        pos++;
                                        fullline += charBuffer[0].ToString();
                                    }
                                } else
                                {
                                    newlineReached = true;
                                    // An empty pass at end of input becomes null, the signal the
                                    // code below uses to stop reading.
                                    if (String.IsNullOrEmpty(fullline))
                                    {
                                        fullline = null;
                                    }
                                }
                            }
                            if (fullline != null)
                            {
                                int commentpos = eolCommentPos(fullline);
                                if (commentpos != -1)
                                {
                                    // The comment text, // included, is kept apart from the code
                                    // before it and stored alongside it in the line content.
                                    comment = fullline.Substring(commentpos);
                                    if (commentpos > 0)
                                    {
                                        fullline = fullline.Substring(0, commentpos);
                                    }
                                    else
                                    {
                                        fullline = "";
                                    }
                                }
                                bool lineHasSemicolon = false;

                                // A line whose trimmed text ends in ; carries on to the next
                                // physical line: the ; and any whitespace after it are cut, and
                                // the next physical line joins the same logical line as another
                                // content entry. The comment is cut first, so Send Foo ; // note
                                // still continues.
                                if (fullline.TrimEnd().Length > 0 && fullline.TrimEnd().Substring(fullline.TrimEnd().Length -1,1).Equals(";"))
                                {
                                    fullline = fullline.Substring(0, fullline.TrimEnd().Length - 1);
                                    lineHasSemicolon = true;
                                }
                                currSource.Add(new DataFlexLineContent { lineContent = fullline, lineComment = comment });
                                hasData = true;
                                lineNumber ++;

                                if (!lineHasSemicolon)
                                {
                                    isEOL = true;
                                }
                            }
                            else
                            {
                                isEOL = true;
                                isEOF = true;
                            }
                            
                        }
                        // hasData is false only when input ended before any physical line of this
                        // logical line, so no empty line is added at the end of the file.
                        if (hasData)
                        {
                            AddSourceLine(filePath, linestart, pos, orgLine + 1, currSource, hasExcl);
                            fullline = null;
                        }
                    }
                    
                    while ((fullline = reader.ReadLine()) != null)
                    {
                        lineNumber += 1L;
                    }
                }
            }
            catch (Exception e)
            {
                this.LastException = e;
                this.ErrorEncountered = true;
            }
        }

        /// <summary>
        /// Reads whole physical lines and groups them into logical lines for AddSourceLine. A
        /// trailing ; carries the logical line on, and while it is carried on, a line holding only
        /// a comment keeps carrying it: Send Foo 1 ;, then // note, then 2 make one logical line of
        /// three contents. The reader is disposed at the end, and a failure mid-read is stored in
        /// LastException after the lines already read were added.
        /// </summary>
        public void DoRead(string filePath, TextReader reader)
        {
            // A ! followed by a letter, digit, ?, $ or @ anywhere on the physical line, inside
            // comments and quoted text as well, marks the logical line.
            Regex termReg = new Regex("![a-zA-Z0-9?$@]", RegexOptions.Compiled);
            long lineNumber = 0L;
            string fullline;
            string comment;
            long pos = 0L;
            
            try
            {
                using (reader)
                {
                    bool isEOF = false;
                    while (!isEOF)
                    {
                        long orgLine = lineNumber;
                        bool isEOL = false;
                        bool hasExcl = false;
                        bool hasData = false;
                        comment = "";
                        List<DataFlexLineContent> currSource = new List<DataFlexLineContent>();
                        // True when the previous physical line carried the logical line on,
                        // through a ; or through the comment rule below.
                        bool prevIsComment = false;
                        while (!isEOL)
                        {
                            fullline = reader.ReadLine();
                            if (fullline != null)
                            {
                                bool isSemicolon = false;
                                if (termReg.IsMatch(fullline))
                                {
                                    hasExcl = true;
                                }
                                int commentpos = eolCommentPos(fullline);
                                if (commentpos != -1)
                                {
                                    // The comment text, // included, is stored next to the code
                                    // before it.
                                    comment = fullline.Substring(commentpos);
                                    if (commentpos > 0)
                                    {
                                        fullline = fullline.Substring(0, commentpos);
                                        // Only whitespace comes before the comment, so the line is
                                        // handled like a comment-only line and keeps an open
                                        // continuation going.
                                        if (string.IsNullOrEmpty(fullline.Trim()))
                                        {
                                            if (prevIsComment)
                                            {
                                                isSemicolon = true;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        fullline = "";
                                        if (prevIsComment)
                                        {
                                            isSemicolon = true;
                                        }
                                    }
                                }
                                // Checked after the comment is cut, so a ; just before // still
                                // continues the line.
                                if (fullline.TrimEnd().Length > 0 && fullline.TrimEnd().Substring(fullline.TrimEnd().Length - 1, 1).Equals(";"))
                                {
                                    fullline = fullline.Substring(0, fullline.TrimEnd().Length - 1);
                                    isSemicolon = true;
                                }
                                currSource.Add(new DataFlexLineContent { lineContent = fullline, lineComment = comment });
                                hasData = true;
                                lineNumber += 1L;
                                if (!isSemicolon)
                                {
                                    isEOL = true;
                                }
                                prevIsComment = isSemicolon;
                                
                            }
                            else
                            {
                                isEOL = true;
                                isEOF = true;
                            }
                        }
                        if (hasData)
                        {
                            // orgLine + 1 is the 1-based number of the first physical line: after
                            // a first logical line spanning two physical lines, the next one
                            // starts at 3.
                            AddSourceLine(filePath, pos, pos + 5L, orgLine + 1L, currSource, hasExcl);
                        }
                    }
                    
                    while ((fullline = reader.ReadLine()) != null)
                    {
                        lineNumber += 1L;
                    }
                }
            }
            catch (Exception e)
            {
                this.LastException = e;
                this.ErrorEncountered = true;
            }
        }


        /// <summary>
        /// Resets the error state, reads the file and its includes into Lines, then builds the
        /// tree. A missing file returns false with ErrorEncountered set; otherwise the result is
        /// true even when reading failed, so check ErrorEncountered as well. Lines, Constants,
        /// UsedFiles and errorsAndWarnings are not cleared here, so a second call on the same
        /// parser adds to the first call's results.
        /// </summary>
        public bool RequestParseFile(string filePath)
        {
			RaiseInfoEvent(ParserInfoDelegate_Type.Progress, "Parsing " + filePath);
			this.ErrorEncountered = false;
            this.LastException = null;
            if (!System.IO.File.Exists(filePath))
            {
                this.ErrorEncountered = true;
                this.LastException = new Exception("File not found");
                return false;
            }
            this.FilePath = filePath;
            this.DoReadFile(filePath);
            this.ParseAllLines();
			return true;
        }
        /// <summary>
        /// Parses text from any reader; filePath is only the name stored on the lines and in
        /// FilePath and is not checked on disk. DoRead disposes the reader, so the caller cannot
        /// use it afterwards. Include lines are still resolved against the source and ignore
        /// folders, and the result is always true, so check ErrorEncountered.
        /// </summary>
        public bool RequestParseTextReader(string filePath, TextReader reader)
        {
			this.RaiseInfoEvent(ParserInfoDelegate_Type.Progress, "Parsing From Reader " + filePath);
            
			this.ErrorEncountered = false;
            this.LastException = null;
            this.FilePath = filePath;
            this.DoRead(filePath, reader);
            this.ParseAllLines();
            return true;
        }

        /// <summary>
        /// Replaces GlobalObject with a new global root and has it parse from line index 0 of
        /// Lines, so it must come after the reading step; the GetAll methods read the Items of this
        /// root.
        /// </summary>
        public void ParseAllLines()
        {
            this.GlobalObject = new DataFlexObject(this, null, false)
            {
                isGlobal = true,
                ObjectName = "Global",
                LineNumber = 0L,
                LastLine = 0L
            };
            this.GlobalObject.ParseObject(0L);
		}

        /// <summary>
        /// Attaches a reference to every code item whose Title matches a word of a line, comparing
        /// trimmed and upper-cased, over all lines or only those whose FilePath equals filePath
        /// exactly. The first word of a line is never matched. Here a listed keyword or a word
        /// under four characters ends the scan of the rest of that line, while ProcessReferences
        /// skips only that word: in Send DoCalc of hoObj, DoCalc is matched and hoObj is not.
        /// </summary>
        public void ProcessReferencesOld(string filePath)
        {
			var globalItems = this.GetAllCodeItems(DataFlexCodeItemType.Any);
			
			IEnumerable<DataFlexSourceLine> linesInScope = this.Lines;
			if (!string.IsNullOrEmpty(filePath))
			{
				linesInScope = Lines.Where(lp => lp.FilePath == filePath);
			}
			foreach (DataFlexSourceLine line in linesInScope)
			{
				var wordComponents = line.content.SplitSourceLine();
                bool isFirst = true;
                // global line
                foreach (DataFlexSourceLineComponent comp in wordComponents)
                {
                    if (!isFirst) // We will never need to set reference to the FIRST word on a line
                    {
						// Skip common wordss
						if (comp.content.ToUpper().Equals("OF")) break;
						if (comp.content.ToUpper().Equals("ITEM")) break;
						if (comp.content.ToUpper().Equals("TO")) break;
						if (comp.content.ToUpper().Equals("RETURNS")) break;
						if (comp.content.ToUpper().Equals("STRING")) break;
						if (comp.content.ToUpper().Equals("INTEGER")) break;
						if (comp.content.ToUpper().Equals("HANDLE")) break;
						if (comp.content.ToUpper().Equals("NUMBER")) break;
						if (comp.content.ToUpper().Equals("BEGIN")) break;
						if (comp.content.ToUpper().Equals("END")) break;
						if (comp.content.Length < 4) break; // Skip common shorthand method calls such as End_Method
                        // Throw all other words at the global collection to check for matching method calls (Even Variables in case of Function pointers)
                        try
                        {
                            if (comp.isExpression)
                            {
								// An expression word is broken into its parts, and each part is
								// matched against the item titles on its own.
								var components = new DataFlexExpression(comp.content);
                                foreach (DataFlexExpressionComponent expcomp in components.Components)
								{
									var myCandidates = globalItems.Where(e => e.Title != null).Where(e => e.Title.Trim().ToUpper() == expcomp.content.Trim().ToUpper());
									if (myCandidates != null)
									{
										foreach (DataFlexCodeItem ci in myCandidates)
										{
											ci.References.Add(new DataFlexCodeReference { Line = line });
										}
									}
								}
                            } else
                            {
								// Items with no Title are left out before comparing, so they never
								// collect references.
								var myCandidates = globalItems.Where(e => e.Title != null).Where(e => e.Title.Trim().ToUpper() == comp.content.Trim().ToUpper()).ToList();
								if (myCandidates != null)
								{
									if (myCandidates.Count > 0)
									{
										foreach (DataFlexCodeItem ci in myCandidates)
										{
											ci.References.Add(new DataFlexCodeReference { Line = line });
										}
									}
								}
							}
						}
						catch (System.Exception)
						{
						}
					}
					
					isFirst = false;
					
				}
			}
        }

		/// <summary>
		/// Has an effect only while ProcessReferences is running; the scan notices the request at
		/// its next line and stops with ReferenceScanCancelled set.
		/// </summary>
		public void ReqeustCancelReferenceScan()
		{
			if (this.ProcessingReferences)
			{
				this.CancelReferenceScan = true;
			}
		}

        /// <summary>
        /// Fills codeReferences with the lines on which each word appears, over all lines or only
        /// those whose FilePath equals filePath exactly. The first word of a line, a short list of
        /// common keywords and any word shorter than four characters are skipped one by one while
        /// the rest of the line is still scanned. The status flags are reset at the start, so a
        /// cancel request left from an earlier scan cannot stop this one.
        /// </summary>
        public void ProcessReferences(string filePath)
        {
			this.ProcessingReferences = true;
			this.CancelReferenceScan = false;
			this.ReferenceScanCancelled = false;
			this.ReferenceScanCompleted = false;

			// Results of the previous scan are dropped, so after a scan limited to one file
			// codeReferences holds only that file's words.
			codeReferences.Clear();

            var globalItems = this.GetAllCodeItems(DataFlexCodeItemType.Any);

			IEnumerable<DataFlexSourceLine> linesInScope = this.Lines;
			if (!string.IsNullOrEmpty(filePath))
			{
				linesInScope = Lines.Where(lp => lp.FilePath == filePath);
			}
			foreach (DataFlexSourceLine line in linesInScope)
			{
				// Checked once per line, so a cancel request waits for the current line to finish.
				if (this.CancelReferenceScan)
				{
					this.ReferenceScanCancelled = true;
					break;
				}
				var wordComponents = line.content.SplitSourceLine();
				bool isFirst = true;
				// global line
				foreach (DataFlexSourceLineComponent comp in wordComponents)
				{
					if (!isFirst) // We will never need to set reference to the FIRST word on a line
					{
						// Skip common wordss
						bool OkToProcessComponent = true;
						if (comp.content.ToUpper().Equals("OF")) OkToProcessComponent = false;
						if (comp.content.ToUpper().Equals("ITEM")) OkToProcessComponent = false;
						if (comp.content.ToUpper().Equals("TO")) OkToProcessComponent = false;
						if (comp.content.ToUpper().Equals("RETURNS")) OkToProcessComponent = false;
						if (comp.content.ToUpper().Equals("STRING")) OkToProcessComponent = false;
						if (comp.content.ToUpper().Equals("INTEGER")) OkToProcessComponent = false;
						if (comp.content.ToUpper().Equals("HANDLE")) OkToProcessComponent = false;
						if (comp.content.ToUpper().Equals("NUMBER")) OkToProcessComponent = false;
						if (comp.content.ToUpper().Equals("BEGIN")) OkToProcessComponent = false;
						if (comp.content.ToUpper().Equals("END")) OkToProcessComponent = false;
						if (comp.content.ToUpper().Equals("IS")) OkToProcessComponent = false;
						if (comp.content.ToUpper().Equals("A")) OkToProcessComponent = false;
						// Four or more characters are needed: End or Foo is skipped while Send is
						// kept, and the short keywords above are covered by this test as well.
						if (comp.content.Length < 4) OkToProcessComponent = false; // Skip common shorthand method calls such as End_Method

						if (OkToProcessComponent)
						{
							// Throw all other words at the global collection to check for matching method calls (Even Variables in case of Function pointers)
							try
							{
								if (comp.isExpression)
								{
									// An expression is split into components, and each is recorded
									// as a word of its own against this line.
									var components = new DataFlexExpression(comp.content);
									foreach (DataFlexExpressionComponent expcomp in components.Components)
									{
										codeReferences.AddReference(expcomp.content, line);
									}
								}
								else
								{
									codeReferences.AddReference(comp.content, line);
								}
							}
							catch (System.Exception)
							{
							}
						}
					}

					isFirst = false;

				}
			}
			// Reached after a cancelled break as well, so ReferenceScanCompleted is true either
			// way and ReferenceScanCancelled is what tells the two endings apart.
			ProcessingReferences = false;
			ReferenceScanCompleted = true;
        }
    }
}
