/*
 * Holds a named constant's name and value together with the source line it came from.
 */
namespace DataFlex
{
    public class DataFlexConstants
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public DataFlexSourceLine Line { get; set; }
    }
}
