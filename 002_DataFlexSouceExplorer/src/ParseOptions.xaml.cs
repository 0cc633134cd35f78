/*
 * A WPF dialog that sets up a DataFlexParser before a parse, choosing which folders it searches
 * and which warnings it reports. The constructor stores the workspace, the parser and the file
 * path. Window_Loaded builds a check list of libraries from the main window's workspace and copies
 * the parser's warning flags into check boxes. okBtn_Click writes the choices back into the same
 * parser object: each workspace, library and system path goes into either SourceFolders or
 * IgnoreFolders, then the warning flags are copied from the boxes. Cancel closes the dialog and
 * leaves the parser as it was.
 */
using DataFlex;
using System;
using System.Collections.Generic;
using System.Windows;

namespace DataFlexSouceExplorer
{
    /// <summary>
    /// Interaction logic for ParseOptions.xaml
    /// </summary>
    public partial class ParseOptions : Window
    {
        /// <summary>
        /// The parser is changed in place by okBtn_Click, so the caller sees the new settings
        /// without any copy being returned.
        /// </summary>
        DataFlexParser dfParser;
        DataFlexWorkspace dfWorkspace;
        /// <summary>
        /// Used only when there is no workspace; its folder then becomes the parser's only source
        /// folder.
        /// </summary>
        string SourceFilePath;
        /// <summary>
        /// Stays null until Window_Loaded creates it, so FillLibraries must not run before that.
        /// </summary>
        List<CheckedWorkspaceListItem> LibrariesList;

        public ParseOptions(DataFlexWorkspace dfWs, DataFlexParser dfp, string filePath)
        {
            InitializeComponent();
            dfParser = dfp;
            dfWorkspace = dfWs;
            SourceFilePath = filePath;
        }
        /// <summary>
        /// Walks libraries depth first, adding each library and then the libraries of its own
        /// workspace, so a nested tree becomes one flat list. For example, if workspace A uses
        /// library B and B uses C, the list is B, C. A null workspace ends that branch. Entries are
        /// not checked against each other, so a library reached twice is listed twice.
        /// </summary>
        private void FillLibraries(DataFlexWorkspace dfws)
        {
            if (dfws!= null)
            {
                foreach (var ws in dfws.Libraries)
                {
                    LibrariesList.Add(new CheckedWorkspaceListItem() { Name = ws.libraryPath, IsChecked = false, libraryWs = ws });
                    FillLibraries(ws.dfWorkspace);
                }
            }
         }
        /// <summary>
        /// Sets up the controls from the current state each time the window loads; every library
        /// starts unchecked.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            DataFlexWorkspace dfws = MainWindow.thisWindow.viewModel.dfws;
            if (dfws != null)
            {
                // The workspace box is ticked when the main window has a workspace open.
                pathsWorkspaceCk.IsChecked = true;
            }
            if (dfWorkspace != null)
            {
                // The global paths box is usable only when system info reports an installed
                // system. With no workspace, its state stays as the markup sets it.
                if (dfWorkspace.GetDFSystemInfo().Installed)
                {
                    pathsGlobal.IsEnabled = true;
                } else
                {
                    pathsGlobal.IsEnabled = false;
                }
            }
            LibrariesList = new List<CheckedWorkspaceListItem>();
            FillLibraries(dfws);
            // okBtn_Click reads the rows back through ItemsSource, so these same objects carry the
            // user's ticks.
            LibraryWsLB.ItemsSource = LibrariesList;

            // DuplicateMethod, DuplicateMethodName and FunctionWithoutFunctionReturn are not shown
            // in this dialog and keep the parser's values.
            warn_propPrivate.IsChecked = dfParser.WarningFlags[(int)WarningFlag.PropertyPrivate];
            warn_propPublic.IsChecked = dfParser.WarningFlags[(int)WarningFlag.PropertyPublic];
            warn_VariableLocal.IsChecked = dfParser.WarningFlags[(int)WarningFlag.VariableLocal];
            warn_FunctionWithEndProc.IsChecked = dfParser.WarningFlags[(int)WarningFlag.FunctionEndsWithEndProcedure];
            warn_EndForLoop.IsChecked = dfParser.WarningFlags[(int)WarningFlag.EndUsedForLoop];
            warn_FunctionRetInProc.IsChecked = dfParser.WarningFlags[(int)WarningFlag.FunctionReturnInsideProcedure];
            warn_GlobalVarWithoutKeyword.IsChecked = dfParser.WarningFlags[(int)WarningFlag.GlobalVarWithoutKeyword];
            warn_ProcReturnInsideFunc.IsChecked = dfParser.WarningFlags[(int)WarningFlag.ProcedureReturnInsideFunction];
            warn_ProcEndsWithEndFunc.IsChecked = dfParser.WarningFlags[(int)WarningFlag.ProcedureEndsWithEndFunction];
            warn_ForwardGetNotInFunction.IsChecked = dfParser.WarningFlags[(int)WarningFlag.ForwardGetNotInFunction];
            warn_ForwardSetNotInProcSet.IsChecked = dfParser.WarningFlags[(int)WarningFlag.ForwardSetNotInProcSet];
            warn_ForwardSendNotInProc.IsChecked = dfParser.WarningFlags[(int)WarningFlag.ForwardSendNotInProc];
            warn_ForwardDifferentMethod.IsChecked = dfParser.WarningFlags[(int)WarningFlag.ForwardDifferentMethod];
            warn_RecursiveUseOfInclude.IsChecked = dfParser.WarningFlags[(int)WarningFlag.RecursiveUseOfInclude];
            warn_FunctionWithDifferentReturn.IsChecked = dfParser.WarningFlags[(int)WarningFlag.FunctionWithDifferentReturn];
            warn_VarNameForType.IsChecked = dfParser.WarningFlags[(int)WarningFlag.VariableNameForType];
            warn_Exclamation.IsChecked = dfParser.WarningFlags[(int)WarningFlag.ExclamationMarks];
            warn_TypeVariables.IsChecked = dfParser.WarningFlags[(int)WarningFlag.TypeVars];
        }
        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {

            // No DialogResult is set here, so ShowDialog returns false and the parser is not
            // changed.
            this.Close();
        }
        /// <summary>
        /// Folders are appended to whatever the parser already holds; nothing is cleared first.
        /// </summary>
        private void okBtn_Click(object sender, RoutedEventArgs e)
        {
            // Paths are semicolon-separated lists. Because empty entries are removed, "src;;dd;"
            // yields only "src" and "dd".
            char[] delimiters = { ';' };
            string[] srcPath;

            if (dfWorkspace != null)
            {
                // IsChecked is a nullable bool, so an indeterminate state counts as unchecked and
                // the paths are ignored.
                if (pathsWorkspaceCk.IsChecked == true)
                {
                    srcPath = dfWorkspace.AppSrcPath.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string str in srcPath)
                    {
                        dfParser.SourceFolders.Add(dfWorkspace.FullyQualifiedWsPath(str));
                    }
                    srcPath = dfWorkspace.DdSrcPath.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string str in srcPath)
                    {
                        dfParser.SourceFolders.Add(dfWorkspace.FullyQualifiedWsPath(str));
                    }
                }
                else
                {
                    // Unchecked workspace paths are not simply skipped; they are added to
                    // IgnoreFolders so the parser is told to leave them out.
                    srcPath = dfWorkspace.AppSrcPath.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string str in srcPath)
                    {
                        dfParser.IgnoreFolders.Add(dfWorkspace.FullyQualifiedWsPath(str));
                    }
                    srcPath = dfWorkspace.DdSrcPath.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string str in srcPath)
                    {
                        dfParser.IgnoreFolders.Add(dfWorkspace.FullyQualifiedWsPath(str));
                    }
                }
                // A library whose workspace is not opened is skipped entirely and lands in neither
                // SourceFolders nor IgnoreFolders.
                foreach (CheckedWorkspaceListItem pws in LibraryWsLB.ItemsSource)
                {
                    if (pws.libraryWs.dfWorkspace.Opened)
                    {
                        if (pws.IsChecked)
                        {
                            // Library paths are resolved against the library's own workspace, not
                            // against the main one.
                            srcPath = pws.libraryWs.dfWorkspace.AppSrcPath.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string str in srcPath)
                            {
                                dfParser.SourceFolders.Add(pws.libraryWs.dfWorkspace.FullyQualifiedWsPath(str));
                            }
                            srcPath = pws.libraryWs.dfWorkspace.DdSrcPath.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string str in srcPath)
                            {
                                dfParser.SourceFolders.Add(pws.libraryWs.dfWorkspace.FullyQualifiedWsPath(str));
                            }
                        }
                        else
                        {
                            srcPath = pws.libraryWs.dfWorkspace.AppSrcPath.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string str in srcPath)
                            {
                                dfParser.IgnoreFolders.Add(pws.libraryWs.dfWorkspace.FullyQualifiedWsPath(str));
                            }
                            srcPath = pws.libraryWs.dfWorkspace.DdSrcPath.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);

                            foreach (string str in srcPath)
                            {
                                dfParser.IgnoreFolders.Add(pws.libraryWs.dfWorkspace.FullyQualifiedWsPath(str));
                            }
                        }
                    }
                }

                if (dfWorkspace.GetDFSystemInfo().Installed)
                {
                    // System make path entries are added as they stand, without
                    // FullyQualifiedWsPath. Every entry follows the same global box, either all
                    // searched or all ignored.
                    srcPath = dfWorkspace.GetDFSystemInfo().SystemMakePath.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string str in srcPath)
                    {
                        if (pathsGlobal.IsChecked == true)
                        {
                            dfParser.SourceFolders.Add(str);
                        }
                        else
                        {
                            dfParser.IgnoreFolders.Add(str);
                        }
                    }
                }
            }
            else
            {
                // With no workspace, only the folder that holds the source file is searched. For
                // example, "proj/App.src" gives "proj". Library and system paths are not
                // considered in this case.
                dfParser.SourceFolders.Add(System.IO.Path.GetDirectoryName(SourceFilePath));
            }
            // Comparing with true turns a null check state into false.
            dfParser.AllowEmptyLineBeforePriorComments = allowEmptyBeforePriorCk.IsChecked == true;
            // These casts need every box to hold true or false. A null IsChecked would throw
            // InvalidOperationException.
            dfParser.WarningFlags[(int)WarningFlag.PropertyPrivate] = (bool)warn_propPrivate.IsChecked;
            dfParser.WarningFlags[(int)WarningFlag.PropertyPublic] = (bool)warn_propPublic.IsChecked;
            dfParser.WarningFlags[(int)WarningFlag.VariableLocal] = (bool)warn_VariableLocal.IsChecked;
            dfParser.WarningFlags[(int)WarningFlag.FunctionEndsWithEndProcedure] = (bool)warn_FunctionWithEndProc.IsChecked;
            dfParser.WarningFlags[(int)WarningFlag.EndUsedForLoop] = (bool)warn_EndForLoop.IsChecked;
            dfParser.WarningFlags[(int)WarningFlag.FunctionReturnInsideProcedure] = (bool)warn_FunctionRetInProc.IsChecked;
            dfParser.WarningFlags[(int)WarningFlag.GlobalVarWithoutKeyword] = (bool)warn_GlobalVarWithoutKeyword.IsChecked;
            dfParser.WarningFlags[(int)WarningFlag.ProcedureReturnInsideFunction] = (bool)warn_ProcReturnInsideFunc.IsChecked;
            dfParser.WarningFlags[(int)WarningFlag.ProcedureEndsWithEndFunction] = (bool)warn_ProcEndsWithEndFunc.IsChecked;
            dfParser.WarningFlags[(int)WarningFlag.ForwardGetNotInFunction] = (bool)warn_ForwardGetNotInFunction.IsChecked;
            dfParser.WarningFlags[(int)WarningFlag.ForwardSetNotInProcSet] = (bool)warn_ForwardSetNotInProcSet.IsChecked ;
            dfParser.WarningFlags[(int)WarningFlag.ForwardSendNotInProc] = (bool)warn_ForwardSendNotInProc.IsChecked;
            dfParser.WarningFlags[(int)WarningFlag.ForwardDifferentMethod] = (bool)warn_ForwardDifferentMethod.IsChecked;
            dfParser.WarningFlags[(int)WarningFlag.RecursiveUseOfInclude] = (bool)warn_RecursiveUseOfInclude.IsChecked;
            dfParser.WarningFlags[(int)WarningFlag.FunctionWithDifferentReturn] = (bool)warn_FunctionWithDifferentReturn.IsChecked;
            dfParser.WarningFlags[(int)WarningFlag.VariableNameForType] = (bool)warn_VarNameForType.IsChecked;
            dfParser.WarningFlags[(int)WarningFlag.ExclamationMarks] = (bool)warn_Exclamation.IsChecked;
            dfParser.WarningFlags[(int)WarningFlag.TypeVars] = (bool)warn_TypeVariables.IsChecked;
            // Setting DialogResult makes ShowDialog return true. It is only valid when the dialog
            // was opened with ShowDialog and throws otherwise.
            this.DialogResult = true;
            this.Close();
        }

    }
    /// <summary>
    /// One row of the library list. Name shows the library path, IsChecked holds the user's choice,
    /// and libraryWs gives okBtn_Click the workspace whose paths are read.
    /// </summary>
    public class CheckedWorkspaceListItem
    {
        public WorkspaceLibrary libraryWs { get; set; }
        public string Name { get; set; }
        public bool IsChecked { get; set; }
    }
}
