/*
 * Wraps LocalizationManager.GetTermTranslation. The shorter Get overloads default FixForRTL to
 * false and maxLineLengthForRTL to 0. The two properties look up fixed tutorial terms on every
 * read.
 */
using UnityEngine;

namespace I2.Loc
{
    public static class ScriptLocalization
    {
        public static string Get(string Term)   { return Get(Term, false, 0); }
        public static string Get(string Term, bool FixForRTL)    { return Get(Term, FixForRTL, 0); }
        public static string Get(string Term, bool FixForRTL, int maxLineLengthForRTL)    { return LocalizationManager.GetTermTranslation( Term, FixForRTL, maxLineLengthForRTL ); }
        public static string Tut_text_1        { get { return Get ("Tut_text_1"); } }
        public static string Tut_text_2        { get { return Get ("Tut_text_2"); } }
    }
}
