using System.Xml.Linq;

using Elvinor.XML;

namespace Elvinor.WebService.PhotozouAPI
{
	/// <summary>
	/// アルバムの情報
	/// </summary>
	public class Album
	{
		/// <summary>
		/// Albumデータの生成
		/// </summary>
		/// <param name="albumXML">アルバム情報のXML</param>
		internal Album( XElement albumXML )
		{
			AlbumID = long.Parse( albumXML.GetElementValue( "album_id", null, false ) );
			UserID = long.Parse( albumXML.GetElementValue( "user_id", null, false ) );
			Name = albumXML.GetElementValue( "name", null, false );
			Description = albumXML.GetElementValue( "description", null, false );
			PermType = albumXML.GetElementValue( "perm_type", null, false );
			PermType2 = albumXML.GetElementValue( "perm_type2", null, false );
			OrderType = albumXML.GetElementValue( "order_type", null, false );
			PhotoNum = int.Parse( albumXML.GetElementValue( "photo_num", null, false ) );
			PermMessage = albumXML.GetElementValue( "perm_msg", null, false );
			UploadMailAddress = albumXML.GetElementValue( "upload_email", null, false );
		}

		/// <summary>
		/// アルバムID
		/// </summary>
		public long AlbumID
		{
			get;
			private set;
		}

		/// <summary>
		/// ユーザーID
		/// </summary>
		public long UserID
		{
			get;
			private set;
		}

		/// <summary>
		/// 名前
		/// </summary>
		public string Name
		{
			get;
			private set;
		}

		/// <summary>
		/// 説明
		/// </summary>
		public string Description
		{
			get;
			private set;
		}

		/// <summary>
		/// 公開レベル
		/// </summary>
		public string PermType
		{
			get;
			private set;
		}

		/// <summary>
		/// 公開範囲
		/// </summary>
		public string PermType2
		{
			get;
			private set;
		}

		/// <summary>
		/// 表示順序
		/// </summary>
		public string OrderType
		{
			get;
			private set;
		}

		/// <summary>
		/// 写真数
		/// </summary>
		public int PhotoNum
		{
			get;
			private set;
		}

		/// <summary>
		/// 制限する場合のメッセージ
		/// </summary>
		public string PermMessage
		{
			get;
			private set;
		}

		/// <summary>
		/// アップロードメールアドレス
		/// </summary>
		public string UploadMailAddress
		{
			get;
			private set;
		}
	}
}
