using System.Text;

namespace DataFlexSouceExplorer.ViewModels
{
    /// <summary>
    /// A text encoding offered in the options dialog, under the name that the settings store.
    /// </summary>
    public class EncodingOption
    {
        public EncodingOption(string name, Encoding encoding)
        {
            Name = name;
            Encoding = encoding;
        }

        public string Name { get; set; }
        public Encoding Encoding { get; set; }
    }
}
