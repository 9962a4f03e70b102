/*
 * Client for the Photozou REST API, built around a mail address and password that are sent as
 * credentials on every call. Nop and GetPhotoAlbumList send a GET through a WebClient whose base
 * address is the API URL. PhotoAdd builds a multipart/form-data POST by hand, writing a header
 * part, the photo bytes and a closing delimiter. Every response goes through ResultAnalysis, which
 * returns the <rsp> element or throws PhotozouException when stat is "fail". When a WebException
 * carries a response body, GetWebException reads that body, so an error page becomes a
 * PhotozouException instead of the raw WebException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.IO;
using System.Net;

using System.Xml.Linq;

using Elvinor.XML;

namespace Elvinor.WebService.PhotozouAPI
{
	/// <summary>
	/// フォト蔵に接続してアップロードするAPI
	/// </summary>
	public class PhotozouAPI
	{
		/// <summary>
		/// This value is read once, when the type initializes. API names are appended to it
		/// directly and resolved against it as a base address, so it must end with "/". Example:
		/// the base plus "nop" gives ".../rest/nop".
		/// </summary>
		private static readonly string APIURL = Environment.GetEnvironmentVariable( "PHOTOZOU_API_URL" ) ?? "https://api.photozou.jp/rest/";	// フォト蔵のAPI（環境変数で変更できる）

		/// <summary>
		/// アルバムのURLを返す
		/// </summary>
		/// <param name="userID">ユーザーID</param>
		/// <param name="albumID">アルバムID</param>
		/// <returns>アルバムのURL</returns>
		public static string GetAlbumURL( string userID, string albumID )
		{
			if ( userID == null )
			{
				throw new ArgumentNullException( "userID" );
			}

			if ( albumID == null )
			{
				throw new ArgumentNullException( "albumID" );
			}

			return string.Format( "http://photozou.jp/photo/list/{0}/{1}", userID, albumID );
		}

		#region 構築

		/// <summary>
		/// ログイン情報を設定する
		/// </summary>
		/// <param name="mailAddress">フォト蔵に登録してあるメールアドレス</param>
		/// <param name="password">フォト蔵に登録してあるパスワード</param>
		public PhotozouAPI( string mailAddress, string password )
		{
			if ( mailAddress == null )
			{
				throw new ArgumentNullException( "mailAddress" );
			}

			if ( password == null )
			{
				throw new ArgumentNullException( "password" );
			}

			// Both values are kept unchanged and turned into a NetworkCredential for each request.
			this.MailAddress = mailAddress;
			this.Password = password;
		}

		#endregion // 構築

		#region プロパティ

		/// <summary>
		/// フォト蔵に登録してあるメールアドレス
		/// </summary>
		public string MailAddress
		{
			get;
			private set;
		}

		/// <summary>
		/// フォト蔵に登録してあるパスワード
		/// </summary>
		public string Password
		{
			get;
			private set;
		}

		#endregion // プロパティ

		/// <summary>
		/// 挨拶する
		/// </summary>
		/// <returns>ログインしたユーザーID</returns>
		public long Nop()
		{
			XElement xml = PostGetAccess( "nop" );

			// A successful nop returns the user's ID. A login failure throws before this point, so
			// callers can use the call as a credential check.
			return long.Parse( xml.Element( "info" ).Element( "user_id" ).Value );
		}

		/// <summary>
		/// アルバムの一覧を取得する
		/// </summary>
		/// <returns>アルバムの一覧</returns>
		public Album[] GetPhotoAlbumList()
		{
			XElement xml = PostGetAccess( "photo_album" );

			// Each <album> child of <info> becomes one Album, in document order.
			return
				xml.Element( "info" ).Elements( "album" ).Select(
					item => new Album( item )
				).ToArray();
		}

		/// <summary>
		/// 写真のアップロードを行う
		/// </summary>
		/// <param name="stream">写真データのストリーム</param>
		/// <param name="fileName">ファイル名</param>
		/// <param name="contentType">コンテンツタイプ</param>
		/// <param name="albumID">アルバムID</param>
		/// <param name="photoTitle">タイトル</param>
		/// <param name="tags">タグ</param>
		/// <returns>画像IDとURL等のDictionary</returns>
		public Dictionary<string, string> PhotoAdd(
			Stream stream,
			string fileName,
			string contentType,
			string albumID,
			string photoTitle,
			string[] tags
		)
		{
			if ( stream == null )
			{
				throw new ArgumentNullException( "stream" );
			}

			if ( fileName == null )
			{
				throw new ArgumentNullException( "fileName" );
			}

			if ( contentType == null )
			{
				throw new ArgumentNullException( "contentType" );
			}

			if ( albumID == null )
			{
				throw new ArgumentNullException( "albumID" );
			}

			// バウンダリー用の値を生成
			string boundary = Environment.TickCount.ToString();

			// 接続先URLに合わせてHttpWebRequestを作る
			HttpWebRequest request = ( HttpWebRequest )WebRequest.Create( APIURL + "photo_add" );

			// POST, multipart/form-data, バウンダリーを設定する
			request.Method = "POST";
			// The boundary is the digits of Environment.TickCount. Every part below is opened by
			// "--" plus this boundary.
			request.ContentType = "multipart/form-data; boundary=" + boundary;

			// headerの設定をしていく
			// 1つのpostで複数行にわたるので、StringBuilderで生成
			StringBuilder stringBuilder = new StringBuilder();

			stringBuilder.AppendFormat( "--{0}\r\n", boundary );
			// album_id is always the first part. photo_title and tag are added only when given,
			// and the photo part is always the last.
			stringBuilder.AppendFormat( "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}\r\n", "album_id", albumID );

			// 値がnullに対応する
			if ( photoTitle != null )
			{
				stringBuilder.AppendFormat( "--{0}\r\n", boundary );
				stringBuilder.AppendFormat( "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}\r\n", "photo_title", photoTitle );
			}

			// タグが複数あることもある
			if ( tags != null )
			{
				// Non-empty tags are joined with single spaces. Example: {"cat", "", "dog"}
				// becomes "cat dog". If every tag is empty, the tag part is still sent, with an
				// empty value.
				StringBuilder tagListBuilder = new StringBuilder();

				foreach ( string tag in tags )
				{
					if ( string.IsNullOrEmpty( tag ) == false )
					{
						tagListBuilder.AppendFormat( "{0} ", tag );
					}
				}

				// 最後のスペースは削除（空のタグだけなら何もない）
				if ( tagListBuilder.Length > 0 )
				{
					tagListBuilder.Remove( tagListBuilder.Length - 1, 1 );
				}

				stringBuilder.AppendFormat( "--{0}\r\n", boundary );
				stringBuilder.AppendFormat( "Content-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}\r\n", "tag", tagListBuilder.ToString() );
			}

			stringBuilder.AppendFormat( "--{0}\r\n", boundary );
			// The file name is inserted as given, inside quotes.
			stringBuilder.AppendFormat( "Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n", "photo", fileName );
			stringBuilder.AppendFormat( "Content-Type: {0}\r\n", contentType ?? "application/octet-stream" );
			stringBuilder.AppendFormat( "Content-Transfer-Encoding: binary\r\n\r\n" );

			// 値をPOST
			byte[] headerDataBinary = Encoding.UTF8.GetBytes( stringBuilder.ToString() );

			// 最後にもう一回
			stringBuilder.Length = 0;
			// The closing delimiter follows the file's bytes on a new line and ends with "--", as
			// a multipart body requires.
			stringBuilder.AppendFormat( "\r\n--{0}--\r\n", boundary );

			// こっちはこのまま
			byte[] footerDataBinary = Encoding.UTF8.GetBytes( stringBuilder.ToString() );

			// コンテンツの長さを算出しておく
			request.ContentLength =
				headerDataBinary.Length +
				footerDataBinary.Length +
				stream.Length;

			// 認証情報を設定しておく
			request.Credentials = new NetworkCredential( this.MailAddress, this.Password );

			// This is filled either by the success body or, through GetWebException, by the error
			// body, and the two are parsed the same way.
			string resultXML = null;

			try
			{
				// 開始
				// 内部ストリームを生成する
				using ( Stream body = request.GetRequestStream() )
				{
					// ヘッダーをつけて
					body.Write( headerDataBinary, 0, headerDataBinary.Length );

					// 本体をつける
					byte[] buffer = new byte[4096];
					// The loop copies from the stream's current position until Read returns 0.
					// ContentLength was computed from stream.Length, so the stream must support
					// Length and start at position 0 for the byte counts to match.
					int readCount = 0;

					while ( true )
					{
						readCount = stream.Read( buffer, 0, buffer.Length );

						if ( readCount == 0 )
						{
							break;
						}

						body.Write( buffer, 0, readCount );
					}

					// 一気に込んだら忘れず閉じる
					stream.Close();

					// ▼下の方の値をつけて終わり
					body.Write( footerDataBinary, 0, footerDataBinary.Length );
					// The request body must be complete, with exactly ContentLength bytes, before
					// GetResponse is called.
					body.Close();

					// 結果を取得して問題ないかを確認する
					HttpWebResponse webResponse = ( HttpWebResponse )request.GetResponse();

					using ( Stream result = webResponse.GetResponseStream() )
					using ( StreamReader streamReader = new StreamReader( result ) )
					{
						resultXML = streamReader.ReadToEnd();

						// 落とすのも一応ね
						streamReader.Close();
					}
				}
			}
			catch ( WebException e )
			{
				// 失敗したらエラーコードが帰ってくるページを作っているので、html/xml前提でパースする
				resultXML = GetWebException( e );
			}

			// XMLのデータを取得して、エラーチェックをして、結果を返却する
			XElement xml = ResultAnalysis( resultXML );

			// Each of these four elements must be present in the success <rsp>. A missing element
			// throws NullReferenceException.
			return new Dictionary<string, string>()
			{
				{ "photo_id",	xml.Element( "photo_id" ).Value },
				{ "url",		xml.Element( "url" ).Value },
				{ "large_tag",	xml.Element( "large_tag" ).Value },
				{ "medium_tag",	xml.Element( "medium_tag" ).Value },
			};
		}

		/// <summary>
		/// nopとかphoto_albumとかpostとgetで行けるもの
		/// </summary>
		/// <param name="apiName">API名</param>
		/// <returns>結果の&lt;rsp&gt;要素</returns>
		private XElement PostGetAccess( string apiName )
		{
			string resultXML = null;

			// どっちでもGET形式なのでWebClientを使用
			using ( WebClient webClient = GetWebClient() )
			{
				try
				{
					// The relative API name is resolved against BaseAddress. Example:
					// "photo_album" becomes APIURL + "photo_album", sent as a GET with the stored
					// credentials.
					resultXML = webClient.DownloadString( apiName );
				}
				catch ( WebException e )
				{
					// 失敗したらエラーコードが帰ってくるページを作っているので、html/xml前提でパースする
					resultXML = GetWebException( e );
				}
			}

			// Error bodies from GetWebException also go through this call, so a failure reported
			// by the server surfaces as a PhotozouException.
			return ResultAnalysis( resultXML );
		}

		/// <summary>
		/// WebClientを新規生成する
		/// </summary>
		/// <returns>WebClient</returns>
		private WebClient GetWebClient()
		{
			// 毎回の通信で共通の情報を設定しておく
			return new WebClient()
			{
				Proxy = HttpWebRequest.GetSystemWebProxy(),
				Encoding = Encoding.UTF8,
				BaseAddress = PhotozouAPI.APIURL,
				Credentials = new NetworkCredential( this.MailAddress, this.Password )
			};
		}


		/// <summary>
		/// ダウンロードした結果を解析する
		/// </summary>
		/// <param name="result">ダウンロードした結果</param>
		/// <returns>パースしたXMLの結果の&lt;rsp&gt;のXDocument内の情報</returns>
		/// <exception cref="PhotozouException">フォト蔵側から返却されたエラー情報</exception>
		private XElement ResultAnalysis( string result )
		{
			// The text must parse as XML with a root <rsp> that has a stat attribute. Otherwise
			// this throws an XmlException or a NullReferenceException.
			XElement rootElement = XDocument.Parse( result ).Element( "rsp" );

			if ( rootElement.Attribute( "stat" ).Value == "fail" )
			{
				throw new PhotozouException( rootElement );
			}

			return rootElement;
		}

		/// <summary>
		/// エラーを受信する
		/// </summary>
		/// <param name="webException">WebException</param>
		/// <returns>取得した文字列</returns>
		private string GetWebException( WebException webException )
		{
			// 返ってくる内容pageがない場合は、そのままエラーを返す
			if ( webException.Response == null || webException.Response.ContentLength == 0 )
			{
				// Rethrows the original WebException when there is no body to parse;
				// "throw webException" resets its stack trace.
				throw webException;
			}

			// 受信したエラーのデータを返す
			using ( StreamReader stream = new StreamReader( webException.Response.GetResponseStream() ) )
			{
				// A ContentLength of -1, meaning the length is unknown, still reaches this point,
				// and its body is read to the end.
				return stream.ReadToEnd();
			}
		}
	}
}
