using System;

namespace DataFlex
{
    /// <summary>
    /// Holds the same three fields as DataFLexMethodParameter; nothing reads or writes it.
    /// </summary>
    public class CopyOfDataFLexMethodParameter
    {
        public String Name { get; set; }
        public String Type { get; set; }
        public bool Byref { get; set; }

    }

}
