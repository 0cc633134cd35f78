/*
 * Holds the settings for generating a DataFlex web control class with its JavaScript and CSS side.
 * The constructor takes folder and namespace defaults from application settings. InitFromDFClass
 * fills the base-class fields from a chosen dfWebClass, and setting BaseName derives the three
 * class names from it. ValidateModel is then called to check that the required names are filled in
 * before anything is generated.
 */
using DataFlexSouceExplorer.Properties;
using System.Windows;
using System.Windows.Controls;

namespace DataFlexSouceExplorer.CodeGenerationModels
{
    public class CodeGen_zalvabexWebControl_Model : CodeGen_Model
    {
        public CodeGen_zalvabexWebControl_Model()
        {
            jsSubFolder = Settings.Default.JSSubfolder;
            cssSubFolder = Settings.Default.CSSSubfolder;
            DFJSNameSpace = Settings.Default.DFJSNameSpace;

 
            // The base-class fields start empty, so ValidateModel fails until InitFromDFClass or
            // the user supplies them.
            DFBaseClassName = "";
            DFBaseClassPackage = "";
           
            // CreateJSFile, CreateCSSFile and CreateSampleHtmlPage are not set here, so they start
            // false.
            CreateDFCSSFile = true;
            CreateSampleView = true;
        }

        /// <summary>
        /// The three properties are plain auto-properties that raise nothing, so each change is
        /// announced by hand with RaisePropertyChanged.
        /// </summary>
        public void InitFromDFClass( dfWebClass src)
        {
            DFBaseClassPackage = src.dfPackage;
            DFBaseClassName = src.dfClassName;
            JSBaseClassName = src.jsClassName;

            RaisePropertyChanged("DFBaseClassPackage");
            RaisePropertyChanged("DFBaseClassName");
            RaisePropertyChanged("JSBaseClassName");
        }

        string _basename;
        public string BaseName
        {
            get { return _basename; }
            set
            {
                _basename = value;
                
                // Each name is a settings prefix joined to the base name; with a prefix "c" and
                // BaseName "Grid", DFClassName becomes "cGrid".
                DFClassName = Settings.Default.DFClassPrefix + _basename;
                DFJSClassName = Settings.Default.DFJSClassPrefix + _basename;
                JSClassName = Settings.Default.JSClassPrefix  + _basename;

                // Only the derived names are announced here; no notification is raised for
                // BaseName itself.
                RaisePropertyChanged("DFClassName");
                RaisePropertyChanged("DFJSClassName");
                RaisePropertyChanged("JSClassName");
            }
        }


        public string jsSubFolder { get; set; }
        public string cssSubFolder { get; set; }
        public string DFBaseClassPackage { get; set; }
        public string DFBaseClassName { get; set; }
        public string DFClassName { get; set; }
        public string DFJSNameSpace { get; set; }
        public string DFJSClassName { get; set; }
        public string JSBaseClassName { get; set; }

        public bool CreateDFCSSFile { get; set; }
        public bool CreateSampleView { get; set; }
        public bool CreateJSFile { get; set; }
        public string JSClassName { get; set; }
        public bool CreateCSSFile { get; set; }
        public bool CreateSampleHtmlPage { get; set; }

        /// <summary>
        /// The checks run in a fixed order and stop at the first failure, whose message is returned
        /// through errorMessage. On success the message stays the empty string.
        /// </summary>
        public bool ValidateModel(ref string errorMessage)
        {
            errorMessage = "";
            if (string.IsNullOrEmpty(DFBaseClassName))
            {
                errorMessage = "Base Class Name required";
                return false;
            }
            if (string.IsNullOrEmpty(DFJSClassName))
            {
                errorMessage = "Javascript Class Name required";
                return false;
            }
            if (string.IsNullOrEmpty(JSBaseClassName))
            {
                errorMessage = "Javascript Base Class Name required";
                return false;
            }
            if (string.IsNullOrEmpty(DFClassName))
            {
                errorMessage = "Class Name required";
                return false;
            }
            if (string.IsNullOrEmpty(DFBaseClassPackage))
            {
                errorMessage = "Base Class Package required";
                return false;
            }
            // JSClassName is required only when a JavaScript file is to be created.
            if (CreateJSFile && string.IsNullOrEmpty(JSClassName))
            {
                errorMessage = "Java Script Class Name required";
                return false;
            }
            return true;
        }
    }
}
