// Compile-only stand-in for AvalonEdit: the types and members that the explorer calls, written from
// those callers. It draws nothing and does nothing; Windows builds take the real AvalonEdit package.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Xml;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : Control
    {
        public static readonly DependencyProperty DocumentProperty = DependencyProperty.Register("Document", typeof(TextDocument), typeof(TextEditor));
        public static readonly DependencyProperty SyntaxHighlightingProperty = DependencyProperty.Register("SyntaxHighlighting", typeof(IHighlightingDefinition), typeof(TextEditor));

        public TextDocument Document { get { return (TextDocument)GetValue(DocumentProperty); } set { SetValue(DocumentProperty, value); } }
        public IHighlightingDefinition SyntaxHighlighting { get { return (IHighlightingDefinition)GetValue(SyntaxHighlightingProperty); } set { SetValue(SyntaxHighlightingProperty, value); } }
        public TextArea TextArea { get; } = new TextArea();
        public TextEditorOptions Options { get; set; }
        public Encoding Encoding { get; set; }
        public bool ShowLineNumbers { get; set; }
        public int CaretOffset { get; set; }
        /// <summary>
        /// Text is not tied to Document in this stub. In AvalonEdit it gets and sets the document's
        /// text.
        /// </summary>
        public string Text { get; set; }
        public string SelectedText { get; set; }
        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }
        public event EventHandler DocumentChanged;

        public void ScrollToLine(int line) { }
        public void Select(int start, int length) { }
        public void Save(string fileName) { }
        public TextViewPosition? GetPositionFromPoint(Point point) { return null; }
        public bool Undo() { return false; }
        public bool Redo() { return false; }
        public void Cut() { }
        public void Copy() { }
        public void Paste() { }
        public void Delete() { }
    }

    public struct TextViewPosition { }

    public class TextEditorOptions
    {
        public bool ConvertTabsToSpaces { get; set; }
        public bool HighlightCurrentLine { get; set; }
        public int IndentationSize { get; set; }
    }
}

namespace ICSharpCode.AvalonEdit.Editing
{
    public class TextArea
    {
        public Caret Caret { get; } = new Caret();
    }

    public class Caret
    {
        public int Line { get; set; }
        public TextViewPosition Position { get; set; }
        public event EventHandler PositionChanged;
        public void BringCaretToView() { }
    }
}

namespace ICSharpCode.AvalonEdit.Document
{
    public class TextDocument
    {
        public TextDocument() { }
        /// <summary>
        /// This stub ignores the text, so LineCount stays 0. AvalonEdit's document holds the text.
        /// </summary>
        public TextDocument(string text) { }
        public int LineCount { get; }
        public event EventHandler<DocumentChangeEventArgs> Changed;
        public event EventHandler TextChanged;
        public DocumentLine GetLineByNumber(int number) { return null; }
        public string GetText(int offset, int length) { return null; }
        public void Replace(int offset, int length, string text) { }
    }

    public class DocumentLine
    {
        public int Offset { get; }
        public int Length { get; }
    }

    public class DocumentChangeEventArgs : EventArgs { }
}

namespace ICSharpCode.AvalonEdit.Folding
{
    public class NewFolding
    {
        public NewFolding() { }
        public NewFolding(int start, int end) { }
        public string Name { get; set; }
        public int StartOffset { get; set; }
    }

    public class FoldingManager
    {
        /// <summary>
        /// Gives null in this stub. AvalonEdit installs a folding manager on the text area and
        /// returns it.
        /// </summary>
        public static FoldingManager Install(TextArea textArea) { return null; }
        public static void Uninstall(FoldingManager manager) { }
        public void UpdateFoldings(IEnumerable<NewFolding> newFoldings, int firstErrorOffset) { }
        public void Clear() { }
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition
    {
        string Name { get; }
    }

    public class HighlightingManager
    {
        public static HighlightingManager Instance { get; } = new HighlightingManager();
        public IHighlightingDefinition GetDefinition(string name) { return null; }
        public void RegisterHighlighting(string name, string[] extensions, IHighlightingDefinition highlighting) { }
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    public static class HighlightingLoader
    {
        public static IHighlightingDefinition Load(XmlReader reader, HighlightingManager resolver) { return null; }
    }
}

namespace ICSharpCode.AvalonEdit.Snippets
{
    public abstract class SnippetElement { }

    public class SnippetTextElement : SnippetElement
    {
        public string Text { get; set; }
    }

    public class SnippetReplaceableTextElement : SnippetTextElement { }

    public class SnippetCaretElement : SnippetElement { }

    public class SnippetBoundElement : SnippetElement
    {
        public SnippetReplaceableTextElement TargetElement { get; set; }
    }

    public class Snippet : SnippetElement
    {
        public IList<SnippetElement> Elements { get; } = new List<SnippetElement>();
        public void Insert(TextArea textArea) { }
    }
}

namespace ICSharpCode.AvalonEdit.Search
{
    public class SearchPanel
    {
        public static SearchPanel Install(TextEditor editor) { return null; }
    }
}

namespace ICSharpCode.AvalonEdit.Utils
{
    public static class FileReader
    {
        public static StreamReader OpenStream(Stream stream, Encoding defaultEncoding) { return null; }
    }
}
