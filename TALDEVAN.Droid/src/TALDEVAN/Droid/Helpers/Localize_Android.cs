/*
 * Turns the Android default locale into a .NET CultureInfo, falling back to en-GB, and applies a
 * given locale name to the current thread's cultures.
 */
using System;
using System.Globalization;
using Java.Util;

using TALDEVAN.Interfaces;


namespace TALDEVAN.Droid.Helpers {
	public class Localize_Android: ILocalize {
		#region ILocalize implementation
		public CultureInfo GetCurrentCultureInfo() {
			try {
				// A Java locale such as "zh_TW" becomes "zh-TW".
				string cultureName = Locale.Default.ToString().Replace("_", "-");
				switch (cultureName) {
				case "zh-TW": cultureName = "zh-Hant";
					break;
				case "zh-MO": cultureName = "zh-Hant";
					break;
				case "zh-HK": cultureName = "zh-Hant";
					break;
				}
				return new CultureInfo(cultureName);
			} catch {
				return new CultureInfo("en-GB");
			}
		}
		public void SetLocale(string locale) {
			var cultureName = locale.Replace("_", "-");
			// An unknown name throws here and is swallowed, so both thread cultures stay
			// unchanged.
			try {
				var culture = new CultureInfo(cultureName);
				System.Threading.Thread.CurrentThread.CurrentCulture = culture;
				System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
			} catch {}
		}
		#endregion
	}
}
