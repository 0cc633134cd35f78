/*
 * Holds one method parameter's name, type and by-reference flag.
 */
using System;

namespace DataFlex
{
    public class DataFLexMethodParameter
    {
        public String Name { get; set; }
        public String Type { get; set; }
        public bool Byref { get; set; }
    }
}
