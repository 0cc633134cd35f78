/*
 * Turns an expression string into a flat list of tokens, each tagged as operator, bracket or
 * operand. The constructor calls Parse, which resets the read position and runs ParseNext.
 * ParseNext pulls tokens one at a time from getNext and stores each through Consume, recursing at
 * every opening bracket so that brackets must close in matching kinds. getNext and
 * IsOperatorAtPosition share parsePosition, parsedValue, eofOp and the val* flags as scratch
 * state, so each token must be stored before the next getNext call overwrites it. Malformed
 * brackets make the constructor throw.
 */
using System;
using System.Collections.Generic;
namespace DataFlex
{
    /// <summary>
    /// One token of a parsed expression: its text and its kind. The dot helpers split the text at
    /// its first '.', so "Orders.Total" gives object "Orders" and property "Total"; with no dot the
    /// object is the whole text and the property is empty.
    /// </summary>
    public class DataFlexExpressionComponent
    {
        public string content { get; set; }
        public DataFlexExpressionComponentType Type { get; set; }
        public bool IsDotNotation()
        {
            // A null content throws a NullReferenceException here, as it does in both helpers
            // below.
            if (content.Contains("."))
            {
                return true;
            }
            return false;
        }
        public string DotNotationObject()
        {
            if (content.Contains("."))
            {
                return content.Substring(0, content.IndexOf('.'));
            }
            return content;
        }
        public string DotNotationProperty()
        {
            if (content.Contains("."))
            {
                // Only the first dot splits, so "a.b.c" yields "b.c" as the property.
                return content.Substring(content.IndexOf('.') + 1);
            }
            return "";
        }

    }
    public class DataFlexExpression
    {
        public string ExpressionText;
        /// <summary>
        /// Index of the next unread character; getNext advances it and IsOperatorAtPosition reads
        /// from it.
        /// </summary>
        private int parsePosition;
        /// <summary>
        /// Text of the token just read; after a recursive call returns, ParseNext compares it with
        /// the expected closing bracket.
        /// </summary>
        private string parsedValue;
        /// <summary>
        /// True once the current token has its first character, so a following blank, comma,
        /// bracket or operator ends that token instead of joining it.
        /// </summary>
        private bool valueFound;
        private bool bEoEx;
        /// <summary>
        /// Kind of the token just read; Consume maps these to the component type, and Parse checks
        /// valIsParen to detect an early return on an unmatched closer.
        /// </summary>
        private bool valIsOperator;
        private bool valIsParen;
        private bool valIsString;
        /// <summary>
        /// Tokens in reading order with brackets included; nesting is not stored, and only the
        /// bracket tokens mark it.
        /// </summary>
        public List<DataFlexExpressionComponent> Components;

        private int eofOp;
        public DataFlexExpression(string expcontent)
        {
            Components = new List<DataFlexExpressionComponent>();
            ExpressionText = expcontent;
            // Parsing runs in the constructor, so malformed text such as "(a" or "a) b" makes
            // construction throw.
            this.Parse();
        }

        /// <summary>
        /// A word operator of the given length at parsePosition stands alone only where no name
        /// character (letter, digit or _) touches it on either side.
        /// </summary>
        private bool IsWordOperatorAt(int length)
        {
            return !IsNameCharAt(parsePosition - 1) && !IsNameCharAt(parsePosition + length);
        }

        private bool IsNameCharAt(int position)
        {
            // Positions outside the text count as non-name characters, so an operator at the very
            // start or end of the text still stands alone.
            return (position >= 0) && (position < ExpressionText.Length) && (char.IsLetterOrDigit(ExpressionText[position]) || (ExpressionText[position] == '_'));
        }
        /// <summary>
        /// Sets eofOp to the index of the operator's last character, so a match at position 4 of
        /// "MAX" leaves eofOp at 6. "&lt;=", "&gt;=" and "&lt;&gt;" come back as one operator.
        /// </summary>
        private bool IsOperatorAtPosition()
        {
            // -1 means no operator was found; it keeps that value only when false is returned.
            eofOp = -1;
            string b1 = ExpressionText.Substring(parsePosition, 1);
            string allOp = "+-*/^=<>";
            if ((allOp.Contains(b1)))
            {
                eofOp = parsePosition;
                // The pair check is skipped when only one character is left, so the
                // single-character match stands.
                string b2 = (ExpressionText.Length > (parsePosition + 1)) ? ExpressionText.Substring(parsePosition, 2) : "";
                // Only these three pairs combine; "=<" is read as "=" and then "<".
                if ((b2 == "<=") || (b2 == ">=") || (b2 == "<>"))
                {
                    eofOp = parsePosition + 1;
                }
                return true;
            }
            else
            {
                // Two characters must remain for OR to match, and three for the three-letter
                // words.
                if ((((ExpressionText.Length) > (parsePosition + 1))))
                {
                    b1 = ExpressionText.Substring(parsePosition, 2);
                    // Trim lets "OR" match with a leading or trailing blank, and ToUpper lets it
                    // match in any case; inside a word such as "ORDER" it does not match.
                    string s = b1.Trim().ToUpper();
                    if((s == "OR") && IsWordOperatorAt(2))
                    {
                        eofOp = parsePosition + 1;
                        return true;
                    }
                }
                if ((((ExpressionText.Length) > (parsePosition + 2))))
                {
                    b1 = ExpressionText.Substring(parsePosition, 3);
                    string s = b1.Trim().ToUpper();
                    // Words such as CONTAINS or MATCHES are not matched here and stay inside one
                    // operand token.
                    if(((s == "MAX") || (s == "MIN") || (s == "NOT") || (s == "AND")) && IsWordOperatorAt(3))
                    {
                        eofOp = parsePosition + 2;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reads one token from parsePosition and leaves it in parsedValue with the val* flags.
        /// Returns false when no token is left, blanks at the end included; a token that runs to
        /// the end still returns true.
        /// </summary>
        private bool getNext()
        {
            // Every call clears the previous token's text and flags first, so callers must read
            // them before calling again.
            valueFound = false;
            valIsOperator = false;
            valIsParen = false;
            parsedValue = "";
            valIsString = false;
            if (parsePosition >= ExpressionText.Length)
            {
                bEoEx = true;
                return false;
            }
            // While inString is set, every character, blanks and brackets included, joins the
            // token until the matching quote arrives.
            bool inString = false;
            int needStringMatch = 0;    // 0 = not needed, 1 = needs ', 2 = needs "
            bool foundValue = false;
            while (!foundValue)
            {
                if (parsePosition >= ExpressionText.Length)
                {
                    bEoEx = true;
                    foundValue = true;
                    // Reached only when the text ends mid-token or after trailing blanks or
                    // commas; a string with no closing quote is returned as far as it was read.
                    return (parsedValue.Length > 0);
                }
                var thisC = this.ExpressionText.Substring(parsePosition, 1);
                if (inString)
                {
                    // A closing quote ends the token at once, even with no blank after it, so 'a'b
                    // gives 'a' and then b.
                    if ((needStringMatch == 1) && (thisC == "'"))
                    {
                        parsedValue += thisC;
                        parsePosition = parsePosition + 1;
                        foundValue = true;
                        inString = false;
                        return true;
                    }
                    else if ((needStringMatch == 2) && (thisC == "\""))
                    {
                        parsedValue += thisC;
                        parsePosition = parsePosition + 1;
                        foundValue = true;
                        inString = false;
                        return true;
                    }
                    else
                    {
                        parsedValue += thisC;
                        parsePosition = parsePosition + 1;
                    }
                }
                else if ((thisC == "'"))
                {
                    parsedValue += thisC;
                    valueFound = true;
                    valIsString = true;
                    parsePosition = parsePosition + 1;
                    inString = true;
                    needStringMatch = 1;
                }
                else if ((thisC == "\""))
                {
                    needStringMatch = 2;
                    parsedValue += thisC;
                    parsePosition = parsePosition + 1;
                    inString = true;
                }
                else if (( ((Char.IsWhiteSpace(thisC.ToCharArray()[0]) ) || ( thisC == ",") )))
                {
                    parsePosition = parsePosition + 1;
                    if (valueFound)
                    {
                        foundValue = true;
                        return true;
                    }
                }
                else
                {
                    // A bracket ends a token in progress without being consumed, so the next call
                    // returns the bracket on its own.
                    if ((thisC == "(") || (thisC == ")") || (thisC == "[") || (thisC == "]"))
                    {
                        if (valueFound)
                        {
                            foundValue = true;
                            return true;
                        }
                        else
                        {
                            parsePosition = parsePosition + 1;
                            valueFound = true;
                            parsedValue = thisC;
                            foundValue = true;
                            valIsParen = true;
                            return true;
                        }
                    }
                    // An operator is handled the same way: "x+1" gives x, then + on the next call,
                    // then 1.
                    if (IsOperatorAtPosition())
                    {
                        if (valueFound)
                        {
                            foundValue = true;
                            return true;
                        }
                        valIsOperator = true;
                        // eofOp marks the operator's last character, so a two-character operator
                        // takes both: for "<=" at position 3, eofOp is 4 and the length is 2.
                        parsedValue = this.ExpressionText.Substring(parsePosition, ((eofOp - parsePosition) + 1));
                        parsePosition = eofOp + 1;
                        valueFound = true;
                        foundValue = true;
                        return true;
                    }
                    else
                    {
                        valueFound = true;
                        parsedValue += this.ExpressionText.Substring(parsePosition, 1);
                        parsePosition = parsePosition + 1;
                        // A token that reaches the end leaves the loop here and returns true; the
                        // next call then returns false.
                        if ((parsePosition >= ExpressionText.Length))
                        {
                            bEoEx = true;
                            foundValue = true;
                        }
                    }
                }
            }
            return true;
        }
        private void Consume()
        {
            // Stores the current token as a component; a quoted string is typed as an operand.
            DataFlexExpressionComponent newComponent = new DataFlexExpressionComponent();
            if ((valIsOperator))
            {
                newComponent.Type = DataFlexExpressionComponentType.Operator;
            }
            else if ((valIsParen))
            {
                newComponent.Type = DataFlexExpressionComponentType.Parenthesis;
            }
            else
            {
                newComponent.Type = DataFlexExpressionComponentType.Operand;
            }
            newComponent.content = parsedValue;
            this.Components.Add(newComponent);
        }
        /// <summary>
        /// Recursive descent: an opening bracket recurses, and the recursion returns after
        /// consuming the first closing bracket. On return parsedValue holds that closer, which is
        /// checked against the opener, so "(a]" throws. A closer with no opener returns early, and
        /// Parse throws when any text follows it.
        /// </summary>
        private void ParseNext()
        {
            while ((this.getNext()))
            {
                if (this.valIsParen)
                {
                    if ((this.parsedValue == "("))
                    {
                        this.Consume();
                        this.ParseNext();
                        // This also throws when the text ends first: for "(a" the recursion stops
                        // with getNext false and parsedValue empty.
                        if ((this.parsedValue != ")"))
                        {
                            throw new Exception("Error in expression");
                        }
                    }
                    else if ((this.parsedValue == "["))
                    {
                        this.Consume();
                        this.ParseNext();
                        if ((this.parsedValue != "]"))
                        {
                            throw new Exception("Error in expression");
                        }
                    }
                    else
                    {
                        if ((this.parsedValue == ")"))
                        {
                            this.Consume();
                            return;
                        }
                        else if ((this.parsedValue == "]"))
                        {
                            this.Consume();
                            return;
                        }
                    }
                }
                else if ((this.valIsOperator))
                {
                    // Operators and operands are stored alike, and their order is not checked, so
                    // "a + + b" parses.
                    this.Consume();
                }
                else
                {
                    this.Consume();
                }
            }
        }
        public void Parse()
        {
            this.bEoEx = false;
            this.parsePosition = 0;
            this.ParseNext();
            // After a full parse the last getNext returned false and cleared valIsParen, so this
            // fires only when ParseNext returned early on an unmatched closer: "a)" passes and
            // keeps ")" as a component, while "a) b" throws.
            if (this.valIsParen && this.getNext())
            {
                throw new Exception("Error in expression");
            }
        }
    }
}
