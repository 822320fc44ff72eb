/*
 * Plain value type holding a country's name and its alpha-2, alpha-3 and numeric codes.
 */
using System;
using System.Resources;

namespace RalviDor.Core
{
    public struct Country
    {
        public String Name;
        public String Alpha2;
        public String Alpha3;
        public Int32 Numeric;

        /// <summary>
        /// The parameter order puts alpha2 before name, which differs from the field order.
        /// </summary>
        public Country(String alpha2, String name, String alpha3, Int32 numeric)
        {
            this.Name = name;
            this.Alpha2 = alpha2;
            this.Alpha3 = alpha3;
            this.Numeric = numeric;
        }
    }
}
