/*
 * Type and name of one struct or type member, read from a line.
 */
using System;

namespace DataFlex
{
    public class DataFlexStructMember
    {
        public String MemberType { get; set; }
        public String MemberName { get; set; }
    }
}
