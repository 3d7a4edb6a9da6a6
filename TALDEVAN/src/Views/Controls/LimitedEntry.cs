/*
 * Rewrites the Entry's text after each change and writes the result back to Text. Reference fields
 * are filtered at once; other fields wait until typing pauses. Steps run in order: reference
 * filtering, then the optional Unidecoder pass, then the MaxLength cut.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TALDEVAN.Tools;
using Xamarin.Forms;

namespace TALDEVAN.Views.Controls {
    public class LimitedEntry : Entry {
        /// <summary>
        /// Counts handler calls still waiting out their delay; only the call that brings it back to
        /// zero carries on.
        /// </summary>
        private int _pendingChangeCount;

        /// <summary>
        /// Default -1 means no limit, since truncation needs MaxLength above zero.
        /// </summary>
        public static readonly BindableProperty MaxLengthProperty = BindableProperty.Create(nameof(MaxLength), typeof(int), typeof(LimitedEntry), -1, BindingMode.OneWay, null, null, null, null, null);
        public int MaxLength {
            set => SetValue(MaxLengthProperty, value);
            get => (int)GetValue(MaxLengthProperty);
        }

        public static readonly BindableProperty AllowSpecialCharactersProperty = BindableProperty.Create(nameof(AllowSpecialCharacters), typeof(bool), typeof(LimitedEntry), false, BindingMode.OneWay, null, null, null, null, null);
        public bool AllowSpecialCharacters {
            set => SetValue(AllowSpecialCharactersProperty, value);
            get => (bool)GetValue(AllowSpecialCharactersProperty);
        }

        public static readonly BindableProperty IsReferenceProperty = BindableProperty.Create(nameof(IsReference), typeof(bool), typeof(LimitedEntry), false, BindingMode.OneWay, null, null, null, null, null);
        public bool IsReference {
            set => SetValue(IsReferenceProperty, value);
            get => (bool)GetValue(IsReferenceProperty);
        }

        public static readonly BindableProperty IsContainerNumberProperty = BindableProperty.Create(nameof(IsContainerNumber), typeof(bool), typeof(LimitedEntry), false, BindingMode.OneWay, null, null, null, null, null);
        public bool IsContainerNumber {
            set => SetValue(IsContainerNumberProperty, value);
            get => (bool)GetValue(IsContainerNumberProperty);
        }

        public static readonly BindableProperty IsContainerNumberInvalidProperty = BindableProperty.Create(nameof(IsContainerNumberInvalid), typeof(bool), typeof(LimitedEntry), false, BindingMode.OneWay, null, null, null, null, null);
        public bool IsContainerNumberInvalid {
            set => SetValue(IsContainerNumberInvalidProperty, value);
            get => (bool)GetValue(IsContainerNumberInvalidProperty);
        }

        public LimitedEntry() {
            TextChanged += LimitedEntry_TextChanged;
        }

        private async void LimitedEntry_TextChanged(object sender, TextChangedEventArgs e) {
            if (!IsReference) {
                // Each change waits 1.5 s. Three quick keystrokes raise the count to 3, and only
                // the last call to finish its delay sees 0 and filters the text.
                _pendingChangeCount++;
                await Task.Delay(1500);
                _pendingChangeCount--;
                if (_pendingChangeCount > 0)
                    return;
            }

            if (!(sender is Entry e1))
                return;

            var txt = e1.Text ?? "";
            if (IsReference) {
                if (IsContainerNumber) {
                    // Keeps only the leading part that fits the pattern: up to three letters, one
                    // letter from the class, then up to seven digits. For example, "abcu1234567x"
                    // becomes "ABCU1234567".
                    txt = Regex.Match(txt.ToUpper(), @"^(?:([A-Z]{1,3})(?:(?:[U,J,Z])(?:([0-9]{1,7}))?)?)").Value;
                    // Empty text is not flagged; other text must be exactly 11 characters and pass
                    // ContainerValidator.
                    IsContainerNumberInvalid = txt.Length > 0 && (txt.Length != 11 || !ContainerValidator.IsValid(txt));
                }
                else {
                    // Lowercase letters also match, so they trigger the rewrite, which uppercases
                    // before stripping other characters.
                    if (Regex.IsMatch(txt, "[^0-9A-Z.\\-\\/]+"))
                        txt = Regex.Replace(txt.ToUpper(), "[^0-9a-zA-Z.\\-\\/]+", string.Empty);
                }
            }

            if (AllowSpecialCharacters)
                txt = Unidecoder.Unidecode(txt);

            // With MaxLength 5, "ABCDEFG" becomes "ABCDE".
            if (MaxLength > 0 && txt.Length > MaxLength)
                txt = txt.Remove(MaxLength);

            e1.Text = txt;
        }
    }
}
