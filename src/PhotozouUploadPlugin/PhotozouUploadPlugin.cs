/*
 * Implements IPublishPlugin to upload photos to Photozou and, optionally, tweet a summary.
 * ShowConfigurationSettings collects the login, checks it with Nop, and lets the user pick an
 * album and the Twitter option. It then writes lasting settings to persistXml and this job's
 * parameters, including the password and tokens, into PublishParameters in sessionXml. The host
 * calls PublishItem for each item; it reads those parameters, uploads with PhotoAdd, and records
 * the first URL and an upload count. EndTwitterPost runs after every item but tweets only for the
 * last item in ItemSet. Session state changes by parsing sessionXml into an XDocument, editing it,
 * and loading it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;

using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Windows.Forms;
using System.Threading;

using Microsoft.WindowsLive.PublishPlugins;

using Elvinor.Net;
using Elvinor.XML;

using Elvinor.WebService.PhotozouAPI;
using Elvinor.WebService.Twitter;


namespace PhotozouUploadPlugin
{
	/// <summary>
	/// フォト蔵にアップロードするプラグイン拡張の動作クラス
	/// </summary>
	public class PhotozouUploadPlugin : IPublishPlugin
	{
		#region IPublishPlugin メンバー

		/// <summary>
		/// 設定画面を表示します。
		/// </summary>
		/// <param name="parentWindow">設定ダイアログの親ウィンドウ</param>
		/// <param name="sessionXml">
		///		コンテナ化された各フォトギャラリー接続アドインによって生成されたファイルへの参照（言い換えればXMLセクション）。
		///		基本的に出力ファイルを変更する場合はsessionXmlの参照ではなくpersistXmlのインスタンスを編集して、
		///		sessionXmlに値を格納すること
		/// </param>
		/// <param name="persistXml">保存コンテナのXMLストアの名前が付いた-ファイルを含む、ファイル コレクション</param>
		/// <param name="publishProperties">選択したフォトギャラリープロバイダに関する情報を含むオブジェクト</param>
		/// <returns>設定情報を保存した場合はtrue それ以外の場合はfalse</returns>
		public bool ShowConfigurationSettings( IWin32Window parentWindow, XmlDocument sessionXml, XmlDocument persistXml, IPublishProperties publishProperties )
		{
			PhotozouUploadPluginSetting setting = PhotozouUploadPluginSetting.SettingLoad( persistXml );

			PhotozouAPI photozouAPI;	// 後のログインで使用する

			// Only the mail address is prefilled. The password is taken fresh from the dialog each
			// time and is not put into the persisted setting.
			using ( LoginSettingForm loginSettingForm = new LoginSettingForm( setting.MailAddress ) )
			{
				DialogResult dialogResult = loginSettingForm.ShowDialog();

				if ( dialogResult == DialogResult.OK )
				{
					setting.MailAddress = loginSettingForm.MailAddress;
					photozouAPI = new PhotozouAPI( setting.MailAddress, loginSettingForm.Password );
				}
				else
				{
					return false;
				}
			}

			// ログインチェックを行う
			try
			{
				// Any failure here returns false before persistXml or sessionXml is touched, so
				// earlier settings stay as they were.
				photozouAPI.Nop();
			}
			catch ( Exception exception )
			{
				ShowErrorMessageBox( "ログインに失敗しました。", exception );
				return false;
			}

			OAuthTwitterClient twitterClient;

			// Stored tokens are reused only when both are present. Otherwise the client starts
			// without an access token.
			if ( setting.TwitterOAuthAccessToken == null || setting.TwitterOAuthAccessTokenSecret == null )
			{
				twitterClient = new OAuthTwitterClient(
					Properties.Resources.TwitterConsumerKey,
					Properties.Resources.TwitterConsumerSecret
				);
			}
			else
			{
				twitterClient = new OAuthTwitterClient(
					Properties.Resources.TwitterConsumerKey,
					Properties.Resources.TwitterConsumerSecret,
					setting.TwitterOAuthAccessToken,
					setting.TwitterOAuthAccessTokenSecret
				);
			}

			Album selectAlbum;

			try
			{
				using ( SettingForm settingForm = new SettingForm( photozouAPI, setting.AlbumID, setting.IsTwitterPost, twitterClient ) )
				{
					DialogResult dialogResult = settingForm.ShowDialog();

					twitterClient = settingForm.TwitterClient;
					// Tokens are copied even when the dialog is cancelled, but returning false
					// skips writing persistXml, so such changes are discarded.
					setting.TwitterOAuthAccessToken = twitterClient.OAuthAccessToken;
					setting.TwitterOAuthAccessTokenSecret = twitterClient.OAuthAccessTokenSecret;

					if ( dialogResult == DialogResult.OK )
					{
						selectAlbum = settingForm.SelectAlbum;
						setting.AlbumID = selectAlbum.AlbumID;
						setting.IsTwitterPost = settingForm.IsTwitterPost;
					}
					else
					{
						return false;
					}
				}
			}
			catch ( Exception exception )
			{
				ShowErrorMessageBox( "アルバム設定に失敗しました。", exception );
				return false;
			}

			// session.PhotoGalleryPublishSession.PublishParametersタグを作り、
			// そこに設定を書き込む
			XDocument session = XDocument.Parse( sessionXml.InnerXml );
			// First() throws if the session has no PublishParameters element.
			XElement root = session.Element( "PhotoGalleryPublishSession" ).Elements( "PublishParameters" ).First();

			root.Add( new XElement( "MailAddress", photozouAPI.MailAddress ) );
			root.Add( new XElement( "Password", photozouAPI.Password ) );
			root.Add( new XElement( "UserID", selectAlbum.UserID ) );
			root.Add( new XElement( "AlbumID", selectAlbum.AlbumID ) );
			// A bool is written as "true" or "false", which is the form bool.Parse expects in
			// PublishItem and EndTwitterPost.
			root.Add( new XElement( "IsTwitterPost", setting.IsTwitterPost ) );

			// Twitter連携をしていたら、初回アップロードだけは特殊なので保存しておく
			// また、上限も考慮してアップロードした数も保存する
			if ( setting.IsTwitterPost )
			{
				root.Add( new XElement( "TwitterOAuthAccessToken", twitterClient.OAuthAccessToken ) );
				root.Add( new XElement( "TwitterOAuthAccessTokenSecret", twitterClient.OAuthAccessTokenSecret ) );
				// The count starts at 0. PublishItem adds 1 per successful upload, and
				// EndTwitterPost tweets only when the count is above 0.
				root.Add( new XElement( "UploadCount", 0 ) );
			}

			// Both documents are replaced as a whole. The host keeps persistXml across jobs and
			// passes sessionXml to PublishItem.
			persistXml.LoadXml( setting.ToString() );
			sessionXml.LoadXml( session.ToString() );

			return true;
		}

		/// <summary>
		/// フォト蔵にアップロードを行います。
		/// </summary>
		/// <param name="parentWindow">当該インターフェイスを含むウィンドウ</param>
		/// <param name="mediaObjectId">アイテムを識別する ID</param>
		/// <param name="stream">画像ファイルへのストリーム</param>
		/// <param name="sessionXml">公開されたジョブに関するセッション情報</param>
		/// <param name="publishProperties">選択したフォトギャラリープロバイダに関する情報を含むオブジェクト</param>
		/// <param name="callback">コールバック インターフェイス (進行モード バーを更新するために使用)</param>
		/// <param name="cancelEvent">公開ジョブを中止する必要がある場合に知らせるイベント ハンドル</param>
		/// <returns>アップロードに成功した場合はtrue それ以外の場合はfalse</returns>
		public bool PublishItem( IWin32Window parentWindow, string mediaObjectId, Stream stream, XmlDocument sessionXml, IPublishProperties publishProperties, IPublishProgressCallback callback, EventWaitHandle cancelEvent )
		{
			XDocument session = XDocument.Parse( sessionXml.InnerXml );

			// idが同一のものを探す
			XElement item = session.Elements( "PhotoGalleryPublishSession" ).Elements( "ItemSet" ).Elements( "Item" ).Where( element => element.Attribute( "id" ).Value == mediaObjectId ).First();

			string extension = null;

			// Images get their content type from the file extension below. Videos are sent with
			// the literal "video", and any other type is skipped.
			switch ( item.Element( "PerceivedType" ).Value )
			{
				case "image":
					break;

				case "video":
					extension = "video";
					break;

				default:
					// EndTwitterPost is still called for a skipped item, so if that item is last,
					// the summary tweet for earlier uploads is still sent.
					EndTwitterPost( session, mediaObjectId );
					return false;
			}

			// 画像のContentTypeを取得
			if ( extension == null )
			{
				// The match ignores case. Example: ".JPG" becomes ".jpg" and maps to image/jpeg.
				switch ( item.Element( "OriginalFileExtension" ).Value.ToLower() )
				{
					case ".jpg":
					case ".jpeg":
						extension = "image/jpeg";
						break;

					case ".gif":
						extension = "image/gif";
						break;

					case ".png":
						extension = "image/png";
						break;

					case ".bmp":
						extension = "image/bmp";
						break;

					default:
						EndTwitterPost( session, mediaObjectId );
						return false;
				}
			}

			// ログイン情報を取る
			XElement sessionRoot = session.Element( "PhotoGalleryPublishSession" ).Elements( "PublishParameters" ).First();

			string url = null;

			try
			{
				// それぞれの必要情報を取る
				String[] tags = null;

				// KeywordSet must exist. When it is empty, tags stays null and PhotoAdd sends no
				// tag part.
				if ( item.Element( "KeywordSet" ).IsEmpty == false )
				{
					tags = item.Element( "KeywordSet" ).Elements( "Keyword" ).Select( keyword => keyword.Value ).ToArray();
				}

				PhotozouAPI photozouAPI = new PhotozouAPI( sessionRoot.Element( "MailAddress" ).Value, sessionRoot.Element( "Password" ).Value );

				// dicにアップロード結果が返ってくる
				// ここでエラーが起こった場合はキャッチ
				Dictionary<string, string> dic = photozouAPI.PhotoAdd(
					stream,
					item.GetElementValue( "OriginalFileName", null, false ),
					extension,
					sessionRoot.Element( "AlbumID" ).Value,
					item.GetElementValue( "Title", null, true ),
					tags
				);

				// Only the page URL is used. It becomes FirstUploadItem for the tweet.
				url = dic["url"];
			}
			catch ( Exception exception )
			{
				ShowErrorMessageBox( "アップロード中にエラーが発生しました。", exception );

				// A failed upload does not change UploadCount, but a later item can still trigger
				// the tweet for the uploads that succeeded.
				EndTwitterPost( session, mediaObjectId );

				return false;
			}

			// Twitterで連携をする設定になっていたら、final処理を行う
			if ( bool.Parse( sessionRoot.Element( "IsTwitterPost" ).Value ) )
			{
				string firstUploadItem = sessionRoot.GetElementValue( "FirstUploadItem", null, false );

				if ( firstUploadItem == null )
				{
					// This is set only by the first successful upload in the job, so the tweet
					// links to that photo.
					sessionRoot.Add( new XElement( "FirstUploadItem", url ) );
				}

				// 何枚アップロードしたかを保存しておく
				XElement uploadCount = sessionRoot.Element( "UploadCount" );
				// The count lives in the session XML, so it carries from item to item only because
				// sessionXml is reloaded below.
				uploadCount.SetValue( int.Parse( uploadCount.Value ) + 1 );
			}

			// 最後に保存をする
			sessionXml.LoadXml( session.ToString() );

			// This runs after the reload, and session here already includes this item's count.
			EndTwitterPost( session, mediaObjectId );

			return true;
		}

		/// <summary>
		/// 公開ジョブの生成済ページがあるか返します。
		/// </summary>
		/// <param name="sessionXml">公開されたジョブに関するセッション情報</param>
		/// <returns>ページがある場合はtrue ない場合はfalse。</returns>
		public bool HasPublishResults( XmlDocument sessionXml )
		{
			// Always returning true makes the host offer to open the results, which goes to
			// LaunchPublishResults.
			return true;
		}

		/// <summary>
		/// 生成済ページを表示します。
		/// </summary>
		/// <param name="sessionXml">公開されたジョブに関するセッション情報</param>
		public void LaunchPublishResults( XmlDocument sessionXml )
		{
			// s.PhotoGalleryPublishSession.PublishParametersに設定が保存されているはず
			XDocument session = XDocument.Parse( sessionXml.InnerXml );
			XElement root = session.Element( "PhotoGalleryPublishSession" ).Elements( "PublishParameters" ).First();

			// 開く
			try
			{
				// Starting a URL as a process opens it in the default handler. Any failure is
				// ignored, so no error is shown.
				Process.Start(
					PhotozouAPI.GetAlbumURL( root.Element( "UserID" ).Value, root.Element( "AlbumID" ).Value )
				);
			}
			catch ( Exception )
			{
			}
		}

		/// <summary>
		/// 概要情報を表示するかどうかを決定します。
		/// </summary>
		/// <param name="sessionXml">公開されたジョブに関するセッション情報</param>
		/// <returns>概要情報を表示できる場合はTrue。それ以外の場合はfalse。</returns>
		public bool HasSummaryInformation( XmlDocument sessionXml )
		{
			return false;
		}

		/// <summary>
		/// 概要情報を表示します。
		/// </summary>
		/// <param name="parentWindow">当該インターフェイスを含むウィンドウ。</param>
		/// <param name="sessionXml">公開されたジョブに関するセッション情報</param>
		public void ShowSummaryInformation( IWin32Window parentWindow, XmlDocument sessionXml )
		{
		}

		#endregion // メンバー

		/// <summary>
		/// 必要があればつぶやきます
		/// </summary>
		/// <param name="session">セッション情報</param>
		/// <param name="mediaObjectId">PublishItemから渡されたmediaObjectId</param>
		public void EndTwitterPost( XDocument session, string mediaObjectId )
		{
			// ログイン情報を取る
			XElement sessionRoot = session.Element( "PhotoGalleryPublishSession" ).Elements( "PublishParameters" ).First();

			// ツイートする設定になっているかチェック
			// 投稿終了処理を行えるかチェック
			if ( bool.Parse( sessionRoot.Element( "IsTwitterPost" ).Value ) == false )
			{
				return;
			}

			// The summary is sent only when this item is the last one listed in ItemSet, whether
			// or not that item succeeded.
			string lastMediaObjectId = session.Elements( "PhotoGalleryPublishSession" ).Elements( "ItemSet" ).Elements( "Item" ).Last().Attribute( "id" ).Value;

			if ( lastMediaObjectId != mediaObjectId )
			{
				return;
			}

			string firstUploadUrl = sessionRoot.GetElementValue( "FirstUploadItem", null, false );

			if ( firstUploadUrl == null )
			{
				// With no successful upload, nothing is tweeted.
				return;
			}

			int uploadCount = int.Parse( sessionRoot.Element( "UploadCount" ).Value );

			if ( uploadCount <= 0 )
			{
				return;
			}

			// 終了処理を行う
			OAuthTwitterClient twitterClient = new OAuthTwitterClient(
				Properties.Resources.TwitterConsumerKey,
				Properties.Resources.TwitterConsumerSecret,
				sessionRoot.Element( "TwitterOAuthAccessToken" ).Value,
				sessionRoot.Element( "TwitterOAuthAccessTokenSecret" ).Value
			);

			string messageFormat = "フォト蔵に写真を投稿しました。{0}アルバム：{1}{0}";

			if ( uploadCount > 1 )
			{
				// Example: an UploadCount of 3 gives the first photo's URL followed by "他2枚",
				// meaning 2 more photos. With 1 upload only that photo's URL is shown and {3} goes
				// unused.
				messageFormat += "最初の写真：{2}{0}他{3}枚";
			}
			else
			{
				messageFormat += "写真：{2}";
			}

			string albumURL = PhotozouAPI.GetAlbumURL( sessionRoot.Element( "UserID" ).Value, sessionRoot.Element( "AlbumID" ).Value );

			string message = string.Format(
				messageFormat,
				Environment.NewLine,
				albumURL,
				firstUploadUrl,
				( uploadCount - 1 )
			);

			// 投稿に失敗したらエラーを表示する
			try
			{
				// A failed tweet shows a message box but does not change the item's result.
				twitterClient.API_Statuses_Update( message );
			}
			catch ( Exception exception )
			{
				MessageBox.Show(
					"Twitterの投稿に失敗しました。\nエラーメッセージ：" + exception.Message
				);
			}
		}

		/// <summary>
		/// 例外情報をダイアログで表示します
		/// </summary>
		/// <param name="message">表示するときのエラーメッセージ</param>
		/// <param name="exception">捕まえた内部エラー</param>
		private void ShowErrorMessageBox( string message, Exception exception )
		{
			string format = "{0}\n\n・詳細メッセージ\n{1}";

			// The box shows the caller's summary, then the exception's own message.
			MessageBox.Show(
				string.Format( format, message, exception.Message, exception.StackTrace ),
				"Error",
				MessageBoxButtons.OK,
				MessageBoxIcon.Error
			);
		}
	}
}
