using ICSharpCode.AvalonEdit;

namespace DataFlexSouceExplorer.ViewModels
{
    /// <summary>
    /// What the File Info window shows of an editor tab: its file, encoding and state, the size of
    /// its document and where the caret stands.
    /// </summary>
    public class FileInfo_ViewModel
    {
        public FileInfo_ViewModel(TextEditor txtedit, EditorTabItem tabitem)
        {
            FilePath = tabitem.FilePath;
            Encoding = tabitem.TextEncodingString;
            IsDirty = tabitem.IsDirty;
            IsReadOnly = tabitem.IsReadOnly;
            if (txtedit != null)
            {
                LineCount = txtedit.Document.LineCount;
                Length = txtedit.Text.Length;
                CaretLine = txtedit.TextArea.Caret.Line;
            }
        }

        public string FilePath { get; set; }
        public string Encoding { get; set; }
        public bool IsDirty { get; set; }
        public bool IsReadOnly { get; set; }
        public int LineCount { get; set; }
        public int Length { get; set; }
        public int CaretLine { get; set; }
    }
}
