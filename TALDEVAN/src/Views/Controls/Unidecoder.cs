/*
 * Converts non-ASCII text to ASCII by looking up each character in a table keyed by its high byte
 * and indexed by its low byte. Both extension methods share the `characters` table. The string
 * overload can also re-romanize each table entry through `CnTranslate`, using the current user's
 * RomanizeLanguage setting. Characters whose section has no table produce nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace TALDEVAN.Views.Controls
{
    public static partial class Unidecoder
    {
        /// <summary>
        /// Maps a character's high byte (its section) to an array of replacement strings, indexed
        /// by the character's low byte.
        /// </summary>
        private static readonly Dictionary<int, string[]> characters;
        /// <summary>
        /// Rows of equivalent romanizations, matched by their Hanyu value and read out in the
        /// chosen scheme's column.
        /// </summary>
        private static readonly List<CN_Translate> CnTranslate;

        public static string Unidecode(this string input, int? tempStringBuilderCapacity = null)
        {
            if (string.IsNullOrEmpty(input))
            {
                // A null input also returns an empty string, not null.
                return "";
            }
            // When every character is ASCII, the input is returned unchanged and no builder is
            // allocated.
            if (input.ToCharArray().All(x => { return x < 128;}))
            {
                return input;
            }
            var sb =
              new StringBuilder(tempStringBuilderCapacity ?? input.Length * 2);
            foreach (var c in input)
            {
                if (c < 128)
                {
                    sb.Append(c);
                    continue;
                }

                var section = c >> 8;
                var position = c % 256;
                if (characters.TryGetValue(section, out var t))
                {
                    if (Services.WebApi.AuthenticationService.Instance.RomanizeLanguage != null)
                    {
                        // The table entry is lowercased and trimmed so it can match a Hanyu value.
                        string trans = t[position].ToLower().Trim();
                        string result = null;
                        switch (Services.WebApi.AuthenticationService.Instance.RomanizeLanguage)
                        {
                            case "Hanyu":
                                // Every case matches on the Hanyu column and differs only in the
                                // column it returns.
                                result = CnTranslate.Where(x => x.Hanyu == trans).FirstOrDefault()?.Hanyu;
                                break;
                            case "MPSII":
                                result = CnTranslate.Where(x => x.Hanyu == trans).FirstOrDefault()?.MPSII;
                                break;
                            case "Yale":
                                result = CnTranslate.Where(x => x.Hanyu == trans).FirstOrDefault()?.Yale;
                                break;
                            case "Tongyong":
                                result = CnTranslate.Where(x => x.Hanyu == trans).FirstOrDefault()?.Tongyong;
                                break;
                            case "Wade":
                                result = CnTranslate.Where(x => x.Hanyu == trans).FirstOrDefault()?.Wade;
                                break;
                            // An unrecognized scheme name falls back to the Hanyu column.
                            default:
                                result = CnTranslate.Where(x => x.Hanyu == trans).FirstOrDefault()?.Hanyu;
                                break;
                        }
                        // A match is appended with a trailing space. With no match, the raw table
                        // entry is appended, neither trimmed nor lowercased.
                        if (result?.Length > 0)
                        {
                            sb.Append(result + " ");
                        }
                        else
                        {
                            sb.Append(t[position]);
                        }
                    }
                    else
                    {
                        sb.Append(t[position]);
                    }
                   
                }
            }
            return sb.ToString();
        }

        public static string Unidecode(this char c)
        {
            if (c < 128)
            {
                return new string(c, 1);
            }

            var section = c >> 8;
            var position = c % 256;
            if (characters.TryGetValue(section, out var t))
            {
                return t[position];
            }
            else
            {
                // A character whose section has no table yields an empty string.
                return "";
            }
        }
    }
}
