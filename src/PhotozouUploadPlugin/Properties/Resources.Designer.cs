using System.Globalization;
using System.Resources;

namespace PhotozouUploadPlugin.Properties
{
	/// <summary>
	/// Resources.resxの文字列を取り出すクラス
	/// </summary>
	internal static class Resources
	{
		private static ResourceManager resourceManager;

		/// <summary>
		/// このクラスで使用するResourceManager
		/// </summary>
		internal static ResourceManager ResourceManager
		{
			get
			{
				if ( resourceManager == null )
				{
					resourceManager = new ResourceManager( "PhotozouUploadPlugin.Properties.Resources", typeof( Resources ).Assembly );
				}

				return resourceManager;
			}
		}

		/// <summary>
		/// 現在のスレッドのカルチャ
		/// </summary>
		internal static CultureInfo Culture { get; set; }

		/// <summary>
		/// Twitterのコンシューマキー
		/// </summary>
		internal static string TwitterConsumerKey
		{
			get { return ResourceManager.GetString( "TwitterConsumerKey", Culture ); }
		}

		/// <summary>
		/// Twitterのコンシューマシークレット
		/// </summary>
		internal static string TwitterConsumerSecret
		{
			get { return ResourceManager.GetString( "TwitterConsumerSecret", Culture ); }
		}
	}
}
