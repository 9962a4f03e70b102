/*
 * Wraps a Twitter WebException as its inner exception and maps it to a
 * TwitterAPIResponseDescription derived from its HTTP status. Message is that value's Description
 * text, or its name or number when it has none. HttpStatusCode casts the same value back to
 * HttpStatusCode.
 */
using System;

using Elvinor.Net;

namespace Elvinor.WebService.Twitter
{
	/// <summary>
	/// Twitter系のWebExceptionを格納して取り出せるようにする
	/// </summary>
	public class TwitterException : Exception
	{
		#region 構築

		/// <summary>
		/// WebExceptionを格納して、エラーコードを取り出せるようにする
		/// </summary>
		/// <param name="webException">格納するWebException</param>
		internal TwitterException( System.Net.WebException webException )
			: base ( null, webException )
		{
			// This cast keeps the numeric status, so a status that is not defined in the enum
			// still round-trips through HttpStatusCode.
			ErrorDescription = (TwitterAPIResponseDescription)Elvinor.Net.Net.WebExceptionToStatusCode( webException );
		}

		#endregion // 構築

		/// <summary>
		/// エラーの取得
		/// Description属性のものを返す
		/// </summary>
		public TwitterAPIResponseDescription ErrorDescription
		{
			get;
			private set;
		}

		/// <summary>
		/// エラー情報の取得
		/// エラー内容をDescription属性の文字列で返す
		/// </summary>
		public override string Message
		{
			get
			{
				return ErrorDescription.GetDescription();
			}

		}

		/// <summary>
		/// エラーをHTTPステータスコードとして取得する
		/// </summary>
		public System.Net.HttpStatusCode HttpStatusCode
		{
			get
			{
				return (System.Net.HttpStatusCode)ErrorDescription;
			}
		}
	}
}
