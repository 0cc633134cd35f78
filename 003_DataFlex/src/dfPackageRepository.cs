/*
 * Holds a package repository's address as one settable string.
 */
using System;

namespace DataFlex
{
    public class dfPackageRepository
    {
        public String Address { get; set; }
    }
}
