/*
 * Builds code-folding regions for DataFlex source by scanning the document line by line and
 * looking only at each line's first token, compared case-insensitively. An opening keyword pushes
 * the line's start offset and a label onto two parallel stacks. Each closing keyword pops the most
 * recent opener, whatever its kind, and adds a folding that runs to the end of the closing line.
 * Closers with nothing open are ignored, and openers that are never closed produce no folding.
 * UpdateFoldings hands the sorted result to AvalonEdit's FoldingManager.
 */
using DataFlex;
using ICSharpCode.AvalonEdit.Document;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ICSharpCode.AvalonEdit.Folding
{
    internal sealed class DataFlexFoldStart : NewFolding
    {
        internal int StartLine;
    }

    public class DataFlexFoldingStrategy
    {
        /// <summary>
        ///     Create <see cref="NewFolding" />s for the specified document and updates the folding manager with them.
        /// </summary>
        public void UpdateFoldings(FoldingManager manager, TextDocument document)
        {
            int firstErrorOffset;
            var newFoldings = CreateNewFoldings(document, out firstErrorOffset);
            manager.UpdateFoldings(newFoldings, firstErrorOffset);
        }

        /// <summary>
        ///     Create <see cref="NewFolding" />s for the specified document.
        /// </summary>
        public IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, out int firstErrorOffset)
        {
            var foldings = new List<NewFolding>();
            // The offset and label stacks are always pushed and popped together, so they stay the
            // same depth.
            var foldingStack = new Stack<int>();
            var foldingLabel = new Stack<String>();

            for (int l = 1; l <= document.LineCount; l++)
            {
                DocumentLine line = document.GetLineByNumber(l);
                var lineText = document.GetText(line.Offset, line.Length);
                var tokens = DataFlexParser.SplitLine(lineText);
                // Blank lines and lines that split into no tokens are skipped.
                if (tokens.Count() <= 0) continue;

                switch (tokens[0].ToUpper())
                {
                    case "OBJECT":
                    case "PROCEDURE":
                    case "FUNCTION":
                    case "CLASS":
                        foldingStack.Push(line.Offset);
                        // The label keeps the source casing, for example "Procedure OnClick" for a
                        // line reading "Procedure OnClick Integer i".
                        if (tokens.Count() > 1)
                            foldingLabel.Push(String.Format("{0} {1}", tokens[0], tokens[1]));
                        else
                            foldingLabel.Push(tokens[0]);
                        break;

                    case "CD_END_OBJECT":
                    case "END_OBJECT":
                    case "END_PROCEDURE":
                    case "END_FUNCTION":
                    case "END_CLASS":
                        // Guards against a closer that has no matching opener, which would
                        // otherwise make Pop throw on an empty stack.
                        if (foldingStack.Count > 0)
                        {
                            int endloc = line.Offset + line.Length;
                            int startloc = foldingStack.Pop();
                            var labelstr = foldingLabel.Pop();
                            foldings.Add(new NewFolding(startloc, endloc) { Name = labelstr });
                        }
                        break;
                }
            }

            // Inner blocks close first, so they are added before their parents; an Object at
            // offset 0 holding a Procedure at offset 20 is added second but sorts first.
            // FoldingManager expects foldings ordered by start offset.
            foldings.Sort((a, b) => a.StartOffset.CompareTo(b.StartOffset));
            // -1 reports no error offset, because unbalanced blocks are never treated as errors, so
            // the manager replaces all old foldings.
            firstErrorOffset = -1;
            return foldings;
        }
    }
}
