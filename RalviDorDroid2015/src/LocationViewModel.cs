/*
 * Holds a location's id, name and address as plain settable properties.
 */
using System;

namespace RalviDor.Droid2015
{
    public class LocationViewModel
    {
        public Int64 Id { get; set; }
        public String Name { get; set; }
        public String Address { get; set; }
    }
}
