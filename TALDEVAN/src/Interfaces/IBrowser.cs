/*
 * Contract for opening a web view, clearing its cache and setting or reading cookies.
 */
namespace TALDEVAN.Interfaces
{
	public interface IBrowser
	{
		void OpenWebView();

		void ClearWebViewCache();

        void SetCookie(System.Net.CookieCollection cc);

        System.Net.CookieCollection GetCookie(string url);
	}
}
