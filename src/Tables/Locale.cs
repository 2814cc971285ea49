/*
 * Pairs a language with its text; ToString joins the two with a hyphen.
 */
using System;

namespace Launcher.Tables
{
    [Serializable]
    public class Locale
    {
        public Language Language;
        public string Value = string.Empty;

        public override string ToString()
        {
            return $"{Language}-{Value}";
        }
    }
}
