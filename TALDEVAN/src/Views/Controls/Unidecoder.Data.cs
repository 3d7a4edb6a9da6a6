using System.Collections.Generic;
using System.Linq;
using AnyAscii;

namespace TALDEVAN.Views.Controls
{
    /// <summary>
    /// One Chinese syllable in each romanization style.
    /// </summary>
    public class CN_Translate
    {
        public string Hanyu { get; set; }
        public string MPSII { get; set; }
        public string Yale { get; set; }
        public string Tongyong { get; set; }
        public string Wade { get; set; }
    }

    public static partial class Unidecoder
    {
        /// <summary>
        /// The ASCII tables come from AnyAscii (Chinese in Hanyu pinyin). No served package holds
        /// the other romanization styles, so the syllable list is empty and Unidecode keeps pinyin.
        /// </summary>
        static Unidecoder()
        {
            characters = Enumerable.Range(0, 256).ToDictionary(section => section,
                section => Enumerable.Range(0, 256).Select(position => ((char)(section << 8 | position)).ToString().Transliterate()).ToArray());
            CnTranslate = new List<CN_Translate>();
        }
    }
}
