/*
 * Holds a shared list of lowercase language codes, mostly two-letter ones plus regional and script
 * variants such as pt-br and zh-hant.
 */
using System.Collections.Generic;

namespace Norvomex.ViewModel
{
    public class Consts
    {
        public Consts() { }

        public static readonly List<string> LanguageStrConst = new List<string>()
        {
            "ar", "bg", "bn", "cs", "da", "de", "el", "es", "et", "fi", "fr", "he", "hr", "hu",
            "id", "it", "ja", "ko", "lt", "lv", "ms", "nb", "nl", "pl", "pt", "pt-br", "en", "ro",
            "ru", "sk", "sl", "sv", "sr", "th", "tr", "uk", "vi", "zh-hans", "zh-hant", "zh-hk"
        };
    }
}
