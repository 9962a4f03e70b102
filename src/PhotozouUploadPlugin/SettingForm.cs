/*
 * Settings dialog for uploads. The constructor fetches the album list from an already logged-in
 * PhotozouAPI and preselects the previous album, and the Twitter section runs a PIN-based OAuth
 * flow. AuthorizeButton_Click gets an authorize URL, opens it and only then enables the PIN
 * controls. PinButton_Click exchanges the PIN for an access token and, on success, replaces
 * TwitterClient with that new client. The caller reads SelectAlbum, IsTwitterPost and
 * TwitterClient after the dialog returns OK.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Elvinor.WebService.PhotozouAPI;
using Elvinor.WebService.Twitter;

namespace PhotozouUploadPlugin
{
	/// <summary>
	/// アップロード先のアルバムとTwitter連携を設定するダイアログ
	/// </summary>
	public class SettingForm : Form
	{
		private ComboBox albumComboBox;
		private CheckBox twitterPostCheckBox;
		private Label twitterStateLabel;
		private TextBox urlTextBox;
		private TextBox pinTextBox;
		private Button pinButton;
		/// <summary>
		/// Client in the middle of authorization. It is kept apart from TwitterClient, so a failed
		/// or abandoned PIN step leaves the existing client untouched.
		/// </summary>
		private OAuthTwitterClient authorizingClient;

		/// <summary>
		/// アルバムの一覧を取得してダイアログを生成する
		/// </summary>
		/// <param name="photozouAPI">ログイン済みのフォト蔵API</param>
		/// <param name="albumID">前回選択したアルバムID</param>
		/// <param name="isTwitterPost">Twitterに投稿するか</param>
		/// <param name="twitterClient">Twitterのクライアント</param>
		public SettingForm( PhotozouAPI photozouAPI, long albumID, bool isTwitterPost, OAuthTwitterClient twitterClient )
		{
			// Must be set before ShowTwitterState runs at the end of the constructor, which reads
			// TwitterClient.OAuthAccessToken; a null client would throw there.
			TwitterClient = twitterClient;

			Text = "フォト蔵アップロードの設定";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size( 400, 235 );

			// アルバム一覧を取得して、前回のアルバムを選択しておく
			Album[] albums = photozouAPI.GetPhotoAlbumList();

			// DisplayMember shows each album's Name, while SelectedItem stays the Album object
			// that SelectAlbum casts back.
			albumComboBox = new ComboBox() { Name = "albumComboBox", DropDownStyle = ComboBoxStyle.DropDownList, DisplayMember = "Name", Location = new Point( 100, 15 ), Width = 285 };
			albumComboBox.Items.AddRange( albums );
			// Falls back to the first album when the saved ID is not listed. With an empty list
			// nothing is selected, and SelectAlbum then returns null.
			albumComboBox.SelectedItem = albums.FirstOrDefault( album => album.AlbumID == albumID ) ?? albums.FirstOrDefault();

			twitterPostCheckBox = new CheckBox() { Name = "twitterPostCheckBox", Text = "アップロードしたらTwitterに投稿する", Checked = isTwitterPost, Location = new Point( 10, 55 ), AutoSize = true };
			twitterStateLabel = new Label() { Location = new Point( 10, 90 ), AutoSize = true };

			Button authorizeButton = new Button() { Name = "authorizeButton", Text = "Twitter認証", Location = new Point( 295, 85 ), Width = 90 };
			authorizeButton.Click += AuthorizeButton_Click;

			urlTextBox = new TextBox() { Name = "urlTextBox", ReadOnly = true, Location = new Point( 100, 122 ), Width = 285 };
			// The PIN box and button stay disabled until an authorize URL has been fetched,
			// because PinButton_Click uses authorizingClient, which is null until then.
			pinTextBox = new TextBox() { Name = "pinTextBox", Enabled = false, Location = new Point( 100, 157 ), Width = 185 };
			pinButton = new Button() { Name = "pinButton", Text = "PIN確定", Enabled = false, Location = new Point( 295, 155 ), Width = 90 };
			pinButton.Click += PinButton_Click;

			Button okButton = new Button() { Name = "okButton", Text = "OK", DialogResult = DialogResult.OK, Location = new Point( 220, 200 ) };
			Button cancelButton = new Button() { Name = "cancelButton", Text = "キャンセル", DialogResult = DialogResult.Cancel, Location = new Point( 310, 200 ) };

			Controls.Add( new Label() { Text = "アルバム", Location = new Point( 10, 18 ), AutoSize = true } );
			Controls.Add( albumComboBox );
			Controls.Add( twitterPostCheckBox );
			Controls.Add( twitterStateLabel );
			Controls.Add( authorizeButton );
			Controls.Add( new Label() { Text = "認証URL", Location = new Point( 10, 125 ), AutoSize = true } );
			Controls.Add( urlTextBox );
			Controls.Add( new Label() { Text = "PIN", Location = new Point( 10, 160 ), AutoSize = true } );
			Controls.Add( pinTextBox );
			Controls.Add( pinButton );
			Controls.Add( okButton );
			Controls.Add( cancelButton );

			AcceptButton = okButton;
			CancelButton = cancelButton;

			ShowTwitterState();
		}

		/// <summary>
		/// 選択されたアルバム
		/// </summary>
		public Album SelectAlbum
		{
			get { return ( Album )albumComboBox.SelectedItem; }
		}

		/// <summary>
		/// Twitterに投稿するか
		/// </summary>
		public bool IsTwitterPost
		{
			get { return twitterPostCheckBox.Checked; }
		}

		/// <summary>
		/// 認証したTwitterのクライアント
		/// </summary>
		public OAuthTwitterClient TwitterClient
		{
			get;
			private set;
		}

		/// <summary>
		/// 認証の状態を表示する
		/// </summary>
		private void ShowTwitterState()
		{
			// "Authorized" means only that an access token string is present; the token is not
			// checked against Twitter.
			bool isAuthorized = string.IsNullOrEmpty( TwitterClient.OAuthAccessToken ) == false;

			twitterStateLabel.Text = isAuthorized ? "Twitter：認証済み" : "Twitter：未認証（投稿するには認証してください）";
		}

		/// <summary>
		/// 認証の失敗を表示する
		/// </summary>
		private void ShowTwitterError( Exception exception )
		{
			MessageBox.Show( "Twitterの認証に失敗しました。\nエラーメッセージ：" + exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
		}

		/// <summary>
		/// 認証ページをブラウザで開いて、PINを入力できるようにする
		/// </summary>
		private void AuthorizeButton_Click( object sender, EventArgs e )
		{
			try
			{
				// リクエストトークンは保存済みのトークンを使わず、コンシューマーキーだけで取得する
				authorizingClient = new OAuthTwitterClient( Properties.Resources.TwitterConsumerKey, Properties.Resources.TwitterConsumerSecret );
				// A null URL means no request token was obtained; the method returns before
				// enabling the PIN controls.
				string url = authorizingClient.GetOAuthToken();

				if ( url == null )
				{
					MessageBox.Show( "Twitterの認証URLを取得できませんでした。", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
					return;
				}

				urlTextBox.Text = url;
				pinTextBox.Enabled = true;
				pinButton.Enabled = true;
			}
			catch ( Exception exception )
			{
				ShowTwitterError( exception );
				return;
			}

			// ブラウザを開けなかったときは、表示したURLを開いてもらう
			try
			{
				// Runs after the PIN controls are enabled, so they stay usable even when no
				// browser opens.
				Process.Start( urlTextBox.Text );
			}
			catch ( Exception )
			{
			}
		}

		/// <summary>
		/// 入力されたPINでアクセストークンを取得する
		/// </summary>
		private void PinButton_Click( object sender, EventArgs e )
		{
			try
			{
				// Trim drops spaces or line breaks pasted along with the PIN. If the exchange
				// throws, TwitterClient keeps its previous value.
				authorizingClient.GetOAuthAccessTokenWithPIN( pinTextBox.Text.Trim() );
				TwitterClient = authorizingClient;
			}
			catch ( Exception exception )
			{
				ShowTwitterError( exception );
			}

			// Runs on both success and failure, so the label always reflects the current
			// TwitterClient.
			ShowTwitterState();
		}
	}
}
