using System;
using System.Linq;

namespace DataFlex
{
    /// <summary>
    /// Specifies the type of an element within the code
    /// </summary>
    public enum DataFlexCodeItemType
    {
        Global,
        Object,
        Class,
        Method,
        Property,
        Include,
        Table,
        TableColumn,
        EntryItem,
        Command,
        Image,
        IfElse,
        Loop,
        Struct,
        Transaction,
        Begin,
        Case,
        CompileCondition,
        ExternalFunction,
        Type,
        /// <summary>
        /// Any comes last, after every concrete kind.
        /// </summary>
        Any
    }

    /// <summary>
    /// Specifies the type of an expression created with IF or WHILE
    /// </summary>
    public enum DataFlexConditionType
    {
        If,
        /// <summary>
        /// The Begin variants mark a branch that opens a BEGIN block instead of a single statement.
        /// </summary>
        IfBegin,
        Else,
        ElseBegin,
        ElseIf,
        ElseIfBegin
    }

    /// <summary>
    /// Specifies the type of an expression created with #IF
    /// </summary>
    public enum DataFlexCompileConditionType
    {
        If,
        IfDef,
        IfNDef,
        IfType,
        IfSame,
        IfClass,
        Else
    }

    /// <summary>
    /// Specifies the type of an expression component of a logical expression
    /// </summary>
    public enum DataFlexExpressionComponentType
    {
        Operand,
        Operator,
        Parenthesis
    }

    /// <summary>
    /// Specifies the type of a method defined within a DataFlex code
    /// </summary>
    public enum DataFlexMethodType
    {
        Procedure,
        Function,
        /// <summary>
        /// A procedure that is called with SET.
        /// </summary>
        Procedure_Set
    }

    /// <summary>
    /// Specifies the type of a Transaction 
    /// </summary>
    public enum DataFlexTransactionType
    {
        Begin_Transaction,
        Reread,
        Lock,
        End_Transaction,
        Unlock
    }

    /// <summary>
    /// Specifies the type of a Loop
    /// </summary>
    public enum DataFlexLoopType
    {
        For,
        While,
        Repeat
    }

    /// <summary>
    /// Specifies the type of an INCLUDE or USE statement
    /// </summary>
    public enum DataFlexUseOrIncludeType
    {
        USE,
        INCLUDE
    }

    /// <summary>
    /// Specifies the status of an included or used file
    /// </summary>
    public enum DataFlexFileDependencyStatus
    {
        None,
        Skipped,
        NotFound,
        Parsing,
        Parsed
    }

    /// <summary>
    /// Specifies if an indenting needs to occur to the current line or one line later
    /// </summary>
    public enum IndentMode
    {
        /// <summary>
        /// The values start at 1, so an unset field, which is 0, matches no mode.
        /// </summary>
        NeverIndent = 1,
        IndentAfter = 2,
        IndentLine = 3
    }

    /// <summary>
    /// Specifies if an outdenting needs to occur to the current line or one line later
    /// </summary>
    public enum OutdentMode
    {
        OutdentLine = 1,
        OutdentAfter = 2
    }

    /// <summary>
    /// Represents the method that receives progress and error information from the parser
    /// </summary>
    public delegate bool ParserInfoDelegate(ParserInfoDelegate_Type infoType, string infoMsg);

    /// <summary>
    /// Specifies the type of the current call in the progress delegate
    /// </summary>
    public enum ParserInfoDelegate_Type
    {
        Progress,
        Error
    }

    /// <summary>
    /// Specifies the equivalent commandline parameters for the -W parser option.
    /// </summary>
    public enum WarningFlag
    {
        PropertyPublic,
        PropertyPrivate,
        VariableLocal,
        FunctionEndsWithEndProcedure,
        EndUsedForLoop,
        FunctionReturnInsideProcedure,
        GlobalVarWithoutKeyword,
        ProcedureReturnInsideFunction,
        ProcedureEndsWithEndFunction,
        DuplicateMethod,
        DuplicateMethodName,
        FunctionWithoutFunctionReturn,
        ForwardGetNotInFunction,
        ForwardSetNotInProcSet,
        ForwardSendNotInProc,
        ForwardDifferentMethod,
        RecursiveUseOfInclude,
        FunctionWithDifferentReturn,
        VariableNameForType,
        ExclamationMarks,
        TypeVars,
        /// <summary>
        /// This is not a warning itself; as the last entry its value equals the number of flags
        /// before it, so it can size flag arrays and bound loops.
        /// </summary>
        MaxWarningFlags
    }
}
