/*
 * Holds the three values needed to generate a class and checks that each one is filled in.
 */
namespace DataFlexSouceExplorer.CodeGenerationModels
{
    public class CodeGen_Class_Model : CodeGen_Model
    {
        public string PackageFile { get; set; }
        public string ClassName { get; set; }
        public string SuperClassName { get; set; }
        

        /// <summary>
        /// Checks run in order: package file, class name, base class, so only the first missing
        /// field is reported. Null and empty strings fail but whitespace passes, and on success
        /// errorMessage is left empty.
        /// </summary>
        public bool ValidateModel(ref string errorMessage)
        {
            errorMessage = "";

            if (string.IsNullOrEmpty(PackageFile))
            {
                errorMessage = "Package File required";
                return false;
            }

            if (string.IsNullOrEmpty(ClassName))
            {
                errorMessage = "Class Name required";
                return false;
            }

            if (string.IsNullOrEmpty(SuperClassName))
            {
                errorMessage = "Base Class Name required";
                return false;
            }

            return true;
        }
    }
}
