/*
 * Splits one source line into components by walking it one character at a time through a small
 * state machine. Plain words end at a blank, quoted strings become literals, text from '{' to '}'
 * becomes a meta tag, and a bracket group stays whole, blanks included, as one expression until
 * its outermost bracket closes. Characters read before a quote, '{' or opening bracket join that
 * component, so "Foo(a, b)" is one expression. IsDFDelimiter decides what counts as a blank; the
 * other helpers classify operator and bracket text, and the remaining classes hold a variable's
 * declaration details and a reference to a source line.
 */
using System;
using System.Collections.Generic;


namespace DataFlex
{
    /// <summary>
    /// One piece of a split line; at most one flag is set, and none is set for a plain word.
    /// </summary>
    public class DataFlexSourceLineComponent
    {
        public string content
        {
            get;
            set;
        }
        public bool isExpression
        {
            get;
            set;
        }
        public bool isMetaTag
        {
            get;
            set;
        }
        public bool isLiteral
        {
            get;
            set;
        }
    }

    public static class DataFlexExtensions
    {
        public static bool IsDFParen(string val)
        {
            if ((val == "(") || (val == ")") || (val == "[") || (val == "]"))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// The comparison runs after trimming and upper-casing, so " max " and "Max" both match;
        /// twenty spellings are accepted, among them CONTAINS, MATCHES, IAND and IOR, which the
        /// expression tokenizer does not split out.
        /// </summary>
        public static bool IsDFOperator(string op)
        {
            string sOp = op.Trim().ToUpper();
            switch (sOp)
            {
                case "+":
                    return true;
                case "-":
                    return true;
                case "*":
                    return true;
                case "/":
                    return true;
                case "^":
                    return true;
                case "MAX":
                    return true;
                case "MIN":
                    return true;
                case "=":
                    return true;
                case "<":
                    return true;
                case ">":
                    return true;
                case "<>":
                    return true;
                case "<=":
                    return true;
                case ">=":
                    return true;
                case "CONTAINS":
                    return true;
                case "MATCHES":
                    return true;
                case "AND":
                    return true;
                case "OR":
                    return true;
                case "NOT":
                    return true;
                case "IAND":
                    return true;
                case "IOR":
                    return true;
                default:
                    break;
            }
            return false;
        }
        public static bool IsDFDelimiter(char ch)
        {
            // Only whitespace delimits here; unlike the expression tokenizer, a comma stays inside
            // the word.
            if ((Char.IsWhiteSpace(ch)))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Empty input gives an empty list. For "Move (a + b) to c": Move ends at its blank, the
        /// bracket group is emitted whole when ")" closes, the blank after it is dropped, "to" ends
        /// at its blank, and c is flushed after the loop.
        /// </summary>
        public static List<DataFlexSourceLineComponent> SplitSourceLine(this string str)
        {

            List<DataFlexSourceLineComponent> components = new List<DataFlexSourceLineComponent>();

            bool inString = false;
            int needStringMatch = 0;    // 0 = not needed, 1 = needs ', 2 = needs "
            bool lookingForComment = false;
            bool isComment = false;
            bool isExpression = false;
            bool isMetaTag = false;
            // Depth of open brackets in the current expression; the array keeps the opener at each
            // depth and holds 255 levels, so a 256th nested opener throws
            // IndexOutOfRangeException.
            int expressionBrackets = 0;
            char[] expressionBracketsArray = new char[255];
            // True while a word or quoted text is pending in the buffer; a blank then ends it, and
            // at the end of the line it forces a flush.
            bool suspendWhitespace = false;
            string buffer = "";
            foreach (var ch in str)
            {

                if (inString)
                {
                    // Outside an expression, a single-quoted string is emitted as a literal as
                    // soon as it closes, along with any word characters read before it; inside an
                    // expression it stays in the buffer.
                    if ((needStringMatch == 1) && (ch == '\''))
                    {
                        buffer += ch.ToString();
                        needStringMatch = 0;
                        inString = false;
                        if (!isExpression)
                        {
                            components.Add(new DataFlexSourceLineComponent() { content = buffer, isLiteral = true });
                            suspendWhitespace = false;
                            buffer = "";
                        }
                    }
                    else if ((needStringMatch == 2) && (ch == '\"'))
                    {
                        buffer += ch.ToString();
                        needStringMatch = 0;
                        inString = false;
                        // A double-quoted string inside a meta tag stays in the tag.
                        if ((!isExpression && !isMetaTag))
                        {
                            components.Add(new DataFlexSourceLineComponent() { content = buffer, isLiteral = true });
                            suspendWhitespace = false;
                            buffer = "";
                        }
                    }
                    else
                    {
                        buffer += ch.ToString();
                    }
                }
                else if ((ch == '\"') || (ch == '\''))
                {
                    // This branch comes before the meta tag and expression branches, so a bracket
                    // inside quotes never changes the expression's depth; suspendWhitespace is set
                    // so that an unclosed string is still flushed at the end.
                    buffer += ch.ToString();
                    needStringMatch = (ch == '\'') ? 1 : 2;
                    inString = true;
                    suspendWhitespace = true;
                }
                else if ((IsDFDelimiter(ch)))
                {
                    // Branch order matters: blanks are kept inside meta tags and expressions, end
                    // a pending word otherwise, and are dropped when nothing is pending.
                    if (isMetaTag)
                    {
                        buffer += ch.ToString();
                    }
                    else if ((suspendWhitespace) && !isExpression)
                    {
                        components.Add(new DataFlexSourceLineComponent() { content = buffer });
                        suspendWhitespace = false;
                        buffer = "";
                    }
                    else if ((isExpression))
                    {
                        buffer += ch.ToString();
                    }
                }
                else if ((isMetaTag))
                {
                    if (ch == '}')
                    {
                        buffer += ch.ToString();
                        isMetaTag = false;
                        components.Add(new DataFlexSourceLineComponent() { content = buffer, isMetaTag = true });
                        buffer = "";
                    }
                    else
                    {
                        buffer += ch.ToString();
                    }
                }
                else if ((isExpression))
                {

                    // Round and square brackets count alike, so "(a]" closes the group.
                    if ((ch == '(') || (ch == '['))
                    {
                        expressionBracketsArray[expressionBrackets] = ch;
                        expressionBrackets = expressionBrackets + 1;
                        buffer += ch.ToString();
                    }
                    else if ((ch == ')') || (ch == ']'))
                    {

                        expressionBrackets = expressionBrackets - 1;
                        expressionBracketsArray[expressionBrackets] = ' ';
                        buffer += ch.ToString();
                        if ((expressionBrackets == 0))
                        {
                            // Emitted when the outermost bracket closes; an expression still open
                            // at end of line is flushed below.
                            components.Add(new DataFlexSourceLineComponent() { content = buffer, isExpression = true });
                            buffer = "";
                            isExpression = false;
                            suspendWhitespace = false;
                        }
                    }
                    else
                    {
                        buffer += ch.ToString();
                    }
                }
                else if (ch == '{')
                {
                    // '{' starts a meta tag only outside an expression; everything up to the next
                    // '}' joins the buffer.
                    isMetaTag = true;
                    buffer += ch.ToString();
                }
                else if ((ch == '(') || (ch == '['))
                {
                    // A top-level opener starts an expression at depth 1, and any word already in
                    // the buffer becomes part of it.
                    isExpression = true;
                    expressionBracketsArray[0] = ch;
                    expressionBrackets = 1;
                    buffer += ch.ToString();
                }
                else if ((ch == '/'))
                {
                    // A slash sets lookingForComment, which only an ordinary character clears, not
                    // a blank, quote or bracket; a slash seen while it is set turns isComment on
                    // for the rest of the line, after which slashes are kept as text but blanks,
                    // quotes and brackets are still split as usual.
                    if ((isComment))
                    {
                        buffer += ch.ToString();
                    }
                    else if (lookingForComment)
                    {
                        isComment = true;
                        buffer += ch.ToString();
                    }
                    else
                    {
                        lookingForComment = true;
                        suspendWhitespace = true;
                        buffer += ch.ToString();
                    }
                }
                else
                {
                    // Any other character extends the current word; once isComment is on,
                    // lookingForComment is no longer cleared.
                    if (!isComment)
                    {
                        lookingForComment = false;
                    }

                    buffer += ch.ToString();
                    suspendWhitespace = true;
                }

            }
            // Flushes a trailing word that no blank followed, such as the last token of the line,
            // or an expression whose bracket was not closed.
            if (suspendWhitespace || isExpression)
            {
                // isExpression is passed through, so a flushed plain word carries no flag while an
                // unclosed bracket group is marked as an expression.
                components.Add(new DataFlexSourceLineComponent() { content = buffer, isExpression = isExpression });
                buffer = "";
                suspendWhitespace = false;
            }
            return components;
        }
    }

    public class DataFlexCodeReference
    {
        public DataFlexSourceLine  Line {get;set;}

    }
    /// <summary>
    /// Declaration details of one variable; IsGlobal is false until set.
    /// </summary>
    public class DataFlexVariable
    {
        public DataFlexVariable()
        {
            this.IsGlobal = false;
        }
        public bool IsGlobal { get; set; }
        public string Type { get; set; }
        public string Name { get; set; }
        public Int64 LineNumber { get; set; }
        
    }


}
