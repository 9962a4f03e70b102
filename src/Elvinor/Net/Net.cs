using System.Net;

namespace Elvinor.Net
{
	/// <summary>
	/// ネットワーク関連の補助
	/// </summary>
	public static class Net
	{
		/// <summary>
		/// WebExceptionの応答からHTTPステータスコードを取り出す
		/// </summary>
		/// <param name="webException">応答を持つWebException</param>
		/// <returns>HTTPステータスコード</returns>
		public static int WebExceptionToStatusCode( WebException webException )
		{
			return ( int )( ( HttpWebResponse )webException.Response ).StatusCode;
		}
	}
}
