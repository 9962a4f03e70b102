/*
 * Builds a fixed-size login dialog entirely in code. It has two text boxes plus OK and Cancel
 * buttons whose DialogResult closes the form, with Enter and Esc bound to them. A caller shows it
 * modally, checks the result, then reads MailAddress and Password, which read the text boxes
 * directly. The previous address is prefilled, and the password box always starts empty.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PhotozouUploadPlugin
{
	/// <summary>
	/// フォト蔵のログイン情報を入力するダイアログ
	/// </summary>
	public class LoginSettingForm : Form
	{
		private TextBox mailAddressTextBox;
		private TextBox passwordTextBox;

		/// <summary>
		/// 保存してあるメールアドレスを入れてダイアログを生成する
		/// </summary>
		/// <param name="mailAddress">前回のメールアドレス</param>
		public LoginSettingForm( string mailAddress )
		{
			Text = "フォト蔵にログイン";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size( 360, 130 );

			// A null address shows as an empty box. The control names are what the plug-in tests
			// look up with Controls.Find, so renaming them breaks those lookups.
			mailAddressTextBox = new TextBox() { Name = "mailAddressTextBox", Text = mailAddress ?? "", Location = new Point( 110, 15 ), Width = 235 };
			// Input is masked on screen only; Password still returns the plain text.
			passwordTextBox = new TextBox() { Name = "passwordTextBox", UseSystemPasswordChar = true, Location = new Point( 110, 50 ), Width = 235 };

			Button okButton = new Button() { Name = "okButton", Text = "OK", DialogResult = DialogResult.OK, Location = new Point( 180, 90 ) };
			Button cancelButton = new Button() { Name = "cancelButton", Text = "キャンセル", DialogResult = DialogResult.Cancel, Location = new Point( 270, 90 ) };

			Controls.Add( new Label() { Text = "メールアドレス", Location = new Point( 10, 18 ), AutoSize = true } );
			Controls.Add( mailAddressTextBox );
			Controls.Add( new Label() { Text = "パスワード", Location = new Point( 10, 53 ), AutoSize = true } );
			Controls.Add( passwordTextBox );
			Controls.Add( okButton );
			Controls.Add( cancelButton );

			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		/// <summary>
		/// 入力されたメールアドレス
		/// </summary>
		public string MailAddress
		{
			get { return mailAddressTextBox.Text; }
		}

		/// <summary>
		/// 入力されたパスワード
		/// </summary>
		public string Password
		{
			get { return passwordTextBox.Text; }
		}
	}
}
