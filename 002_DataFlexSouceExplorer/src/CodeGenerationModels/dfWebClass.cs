/*
 * Describes a web class by its name, package file and script class name, and derives the last two
 * from the name when they are passed as null or empty.
 */
using System.Linq;

namespace DataFlexSouceExplorer.CodeGenerationModels
{
    public class dfWebClass
    {
        public dfWebClass(string _dfClassName, string _dfPackage, string _jsClassName)
        {
            dfClassName = _dfClassName;

            // Both branches give the class name plus ".pkg", so "cWebButton" becomes
            // "cWebButton.pkg". When this runs, ElementAt(0) throws on a null or empty class name.
            if (string.IsNullOrEmpty(_dfPackage))
            {
                if (_dfClassName.ElementAt(0) == 'c')
                    dfPackage = "c" + _dfClassName.Substring(1) + ".pkg";
                else
                    dfPackage = _dfClassName + ".pkg";
            }
            else
            {
                dfPackage = _dfPackage;
            }

            if (string.IsNullOrEmpty(_jsClassName))
            {
                // A leading lowercase c is dropped, so "cWebButton" gives "df.WebButton" and
                // "WebList" gives "df.WebList".
                if (_dfClassName.ElementAt(0) == 'c')
                    jsClassName = "df." + _dfClassName.Substring(1);
                else
                    jsClassName = "df." + _dfClassName;
            }
            else
            {
                jsClassName = _jsClassName;
            }
        }

        public string dfClassName { get; set; }
        public string dfPackage { get; set; }
        public string jsClassName { get; set; }
    }
}
