/*
 * Describes a grade mark by an id, image entries and a country code; the array and the code
 * default to empty.
 */
using System;

namespace Launcher.Tables
{
    public class GradeMarkDesc
    {
        public int Id;
        public string[] Images = Array.Empty<string>();
        public string IsoCountryCode = string.Empty;
    }
}
