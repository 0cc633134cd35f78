/*
 * Holds the state of one editor tab bound to the WPF tab control: the file path, the AvalonEdit
 * TextDocument and its detected text encoding, dirty and read-only flags, syntax highlighting and
 * editor options, all reported through ViewModelBase change notifications. The first assignment of
 * FilePath, made while no document exists, loads the file using an encoding picked from its byte
 * order mark. If the file does not exist, it starts an empty document with the main window's
 * default encoding instead. Later assignments only rename. Any edit to the document sets IsDirty,
 * which adds an asterisk to Title. The reference-scan properties are recomputed from the main
 * window's view model on each read, so bindings refresh them only when NotifyReferencesChanged
 * raises their names.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Utils;
using ICSharpCode.AvalonEdit.Document;
using System.Windows;

namespace DataFlexSouceExplorer
{
    public sealed class EditorTabItem : ViewModelBase
    {
        /// <summary>
        /// Detects the byte order mark of a file and returns
        /// an appropriate encoding for the file.
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static System.Text.Encoding GetEncoding(string filename)
        {
            // Read the BOM
            var bom = new byte[4];
            // FileMode.Open throws when the file is missing; the loader in FilePath calls this
            // only after File.Exists has passed.
            using (var file = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                // Read may return fewer than four bytes; the unread entries keep their zero value,
                // so an empty file matches none of the marks and falls through to
                // Encoding.Default.
                file.Read(bom, 0, 4);
            }

            // Analyze the BOM
            if (bom[0] == 0x2b && bom[1] == 0x2f && bom[2] == 0x76) return System.Text.Encoding.UTF7;
            // The UTF-16LE test must stay after the three-byte checks and the UTF-32LE check, whose
            // BOM (FF FE 00 00) starts like the UTF-16LE one.
            if (bom[0] == 0xef && bom[1] == 0xbb && bom[2] == 0xbf) return System.Text.Encoding.UTF8;
            // For example, a file starting FF FE 00 00 returns UTF-32 here, before the two-byte FF
            // FE test below can claim it as UTF-16.
            if (bom[0] == 0xff && bom[1] == 0xfe && bom[2] == 0 && bom[3] == 0) return System.Text.Encoding.UTF32; //UTF-32LE
            if (bom[0] == 0xff && bom[1] == 0xfe) return System.Text.Encoding.Unicode; //UTF-16LE
            if (bom[0] == 0xfe && bom[1] == 0xff) return System.Text.Encoding.BigEndianUnicode; //UTF-16BE
            // The arguments select big-endian byte order and emitting a byte order mark.
            if (bom[0] == 0 && bom[1] == 0 && bom[2] == 0xfe && bom[3] == 0xff) return new System.Text.UTF32Encoding(true, true); //UTF-32BE
            // Files with no recognised mark get the runtime's default encoding.
            return System.Text.Encoding.Default;
        }

        private System.Text.Encoding textEncoding;
        /// <summary>
        /// The setter has no equality check and raises only "TextEncodingString", since that is the
        /// text form bound for display.
        /// </summary>
        public System.Text.Encoding TextEncoding
        {
            get
            {
                return textEncoding;
            }
            set
            {
                textEncoding = value;
                RaisePropertyChanged("TextEncodingString");
            }
        }

        /// <summary>
        /// Gives the encoding's web name, for example "utf-8" for UTF8 or "utf-16" for Unicode, and
        /// an empty string before any encoding is set.
        /// </summary>
        public string TextEncodingString
        {
            get
            {
                if (TextEncoding != null)
                    return TextEncoding.WebName;
                else
                    return "";
            }
        }

        private string _filePath;
        /// <summary>
        /// FileName and Title are derived from the path, so they are re-raised with it.
        /// </summary>
        public string FilePath
        {
            get
            {
                return _filePath;
            }
            set
            {
                // Assigning the same path again does nothing, not even a reload.
                if (_filePath != value)
                {
                    _filePath = value;
                    RaisePropertyChanged("FilePath");
                    RaisePropertyChanged("FileName");
                    RaisePropertyChanged("Title");

                    if (_document == null)  // this is the first time around
                    {
                        _document = new TextDocument();
                        // set the editor contents only if this is the first time
                        // around.  because these are objects databound from the TabControl
                        // and display between tabs, we don't want typed, but unsaved
                        // data to vanish.  instead we set this only when the databinding
                        // is first established, and just assume that saving kills the data
                        // properly and reloading through this function is practically a no-op.

                        // set up a default highlighting scheme (XML) and then load
                        // the document.
                        HighlightDef = HighlightingManager.Instance.GetDefinition("XML");

                        // Writes the field directly, so no IsDirty or Title notification fires for
                        // the fresh document.
                        _isDirty = false;

                        IsReadOnly = false;
                        if (File.Exists(_filePath))
                        {
                            // Only the file's ReadOnly attribute is tested here.
                            if ((File.GetAttributes(_filePath) & FileAttributes.ReadOnly) != 0)
                            {
                                IsReadOnly = true;
                                IsReadOnlyReason = "This file cannot be edited because another process is currently writting to it.\n" +
                                                   "Change the file access permissions or save the file in a different location if you want to edit it.";
                            }

                            // Detection opens and closes the file on its own before the reading
                            // stream below is opened.
                            var selectedEncoding = GetEncoding(_filePath);
                            // FileShare.Read lets other processes keep reading the file while it
                            // is loaded.
                            using (var fileStream = new FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                TextEncoding = selectedEncoding;
                                using (var reader = FileReader.OpenStream(fileStream, selectedEncoding))
                                {
                                    // The loaded document replaces the empty one created above,
                                    // before any handlers are attached.
                                    _document = new TextDocument(reader.ReadToEnd());
                                }
                            }
                        }
                        else
                        {
                            // A path that does not exist yet keeps the empty document and takes
                            // its encoding from the main view model.
                            TextEncoding = MainWindow.thisWindow.viewModel.DefaultEncoding;
                        }

                        // The handlers are attached only after loading, so reading the file into
                        // the document does not mark the tab dirty.
                        _document.Changed += new EventHandler<DocumentChangeEventArgs>(_document_Changed);
                        _document.TextChanged += new EventHandler(_document_TextChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Every text change marks the tab dirty; nothing in this class resets the flag once the
        /// document has been loaded.
        /// </summary>
        private void _document_TextChanged(object sender, EventArgs e)
        {
            IsDirty = true;
        }

        private void _document_Changed(object sender, DocumentChangeEventArgs e)
        {
        }

        /// <summary>
        /// The order matters: clearing the path while a document still exists skips the loading
        /// branch, and nulling the document afterwards lets the next FilePath assignment load a
        /// file afresh.
        /// </summary>
        public void RemoveDocument()
        {
            FilePath = "";
            Document = null;
        }

        /// <summary>
        /// The three reference-scan properties have no setters and read live state, so whoever
        /// changes the scan state must call this for the bindings to update.
        /// </summary>
        public void NotifyReferencesChanged()
        {
            RaisePropertyChanged("FindReferenceMI_IsEnabled");
            RaisePropertyChanged("CancelReferenceScanVisibility");
            RaisePropertyChanged("ScanForReferencesVisibility");
        }

        /// <summary>
        /// Returns only the final path segment, for example "order.src" from a full path ending in
        /// that name, or an empty string when no path is set.
        /// </summary>
        public string FileName
        {
            get
            {
                if (string.IsNullOrEmpty(this.FilePath))
                    return "";
                else
                    return Path.GetFileName(this.FilePath);
            }
        }

        /// <summary>
        /// For example, an edited tab with no path shows "[NEW]*", and a saved file shows just its
        /// name.
        /// </summary>
        public string Title
        {
            get
            {
                string name = FileName;
                if (string.IsNullOrEmpty(name))
                    name = "[NEW]";
                return name + (_isDirty ? "*" : string.Empty);
            }
        }

        private bool _isDirty;
        /// <summary>
        /// Title embeds the dirty marker, so it is re-raised whenever the flag really changes.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                if (_isDirty != value)
                {
                    _isDirty = value;
                    RaisePropertyChanged("IsDirty");
                    RaisePropertyChanged("Title");
                    RaisePropertyChanged("FileName");
                    RaisePropertyChanged("Title");
                }
            }
        }

		private bool mIsReadOnly;
		/// <summary>
		/// The setter is protected; in this class it is only set while FilePath loads a file.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return mIsReadOnly;
			}
			protected set
			{
				if (mIsReadOnly != value)
				{
					mIsReadOnly = value;
					RaisePropertyChanged("IsReadOnly");
				}
			}
		}

		/// <summary>
		/// Starts as an empty string and is filled only when the file is found read-only.
		/// </summary>
		private string mIsReadOnlyReason = String.Empty;
		public string IsReadOnlyReason
		{
			get
			{
				return mIsReadOnlyReason;
			}
			protected set
			{
				if (mIsReadOnlyReason != value)
				{
					mIsReadOnlyReason = value;
					RaisePropertyChanged("IsReadOnlyReason");
				}
			}
		}

		public string Header { get; set; }  // The display text header of the tab page.
        public string Content { get; set; } // The text contents of the actual source code text editor.

        private TextDocument _document;
        /// <summary>
        /// Setting the document does not re-run loading or reattach the change handlers.
        /// </summary>
        public TextDocument Document
        {
            get
            {
                return _document;
            }
            set
            {
                _document = value;
                RaisePropertyChanged("Document");
            }
        }

        /// <summary>
        /// Enabled only when the main view model has a dfp, that dfp is not processing references,
        /// and its reference scan has completed.
        /// </summary>
        public bool FindReferenceMI_IsEnabled
        {
            get
            {
                if (MainWindow.thisWindow.viewModel.dfp == null)
                {
                    return false;
                }
                else
                {
                    if (MainWindow.thisWindow.viewModel.dfp.ProcessingReferences)
                    {
                        return false;
                    }
                    else
                    {
                        if (!MainWindow.thisWindow.viewModel.dfp.ReferenceScanCompleted)
                        {
                            return false;
                        }
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Visible exactly while the dfp is processing references.
        /// </summary>
        public Visibility CancelReferenceScanVisibility
        {
            get
            {
                if (MainWindow.thisWindow.viewModel.dfp == null)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    if (MainWindow.thisWindow.viewModel.dfp.ProcessingReferences)
                    {
                        return Visibility.Visible;
                    }
                    else
                    {
                        return Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Visible only when a dfp exists, is idle and has not completed a scan, so it is never
        /// shown at the same time as the cancel control.
        /// </summary>
        public Visibility ScanForReferencesVisibility
        {
            get
            {
               if (MainWindow.thisWindow.viewModel.dfp == null)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    if (MainWindow.thisWindow.viewModel.dfp.ProcessingReferences)
                    {
                        return Visibility.Collapsed;
                    }
                    else
                    {
                        if (MainWindow.thisWindow.viewModel.dfp.ReferenceScanCompleted)
                        {
                            return Visibility.Collapsed;
                        }
                        else
                        {
                            return Visibility.Visible;
                        }
                    }
                }
            }
        }

        private IHighlightingDefinition _highlightdef;
        /// <summary>
        /// Reassigning the same definition raises nothing.
        /// </summary>
        public IHighlightingDefinition HighlightDef
        {
            get
            {
                return _highlightdef;
            }
            set
            {
                if (_highlightdef != value)
                {
                    _highlightdef = value;
                    RaisePropertyChanged("HighlightDef");
                }
            }
        }

        /// <summary>
        /// A field initializer, so each tab gets its own options object: tabs become four spaces
        /// and the caret line is highlighted.
        /// </summary>
        private TextEditorOptions mTextOptions = new TextEditorOptions
        {
            ConvertTabsToSpaces = true,
            IndentationSize = 4,
            HighlightCurrentLine = true
        };

        public TextEditorOptions TextOptions
        {
            get
            {
                return mTextOptions;
            }
            set
            {
                if (mTextOptions != value)
                {
                    mTextOptions = value;
                    RaisePropertyChanged("TextOptions");
                }
            }
        }
    }
}
