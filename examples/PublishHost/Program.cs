// A short host program that does the photo gallery's part for the publish plug-in, and no more:
// it reads a session file in the host's format, keeps persistXml in a file between runs, calls
// ShowConfigurationSettings, then PublishItem for each item with a stream of its file, then
// HasPublishResults and LaunchPublishResults, and prints each result.
//   PublishHost.exe SESSION_FILE [PERSIST_FILE]
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;

using Microsoft.WindowsLive.PublishPlugins;

static class Program
{
	[STAThread]
	static int Main( string[] args )
	{
		if ( args.Length < 1 )
		{
			Console.Error.WriteLine( "usage: PublishHost.exe SESSION_FILE [PERSIST_FILE]" );
			return 2;
		}

		string sessionPath = Path.GetFullPath( args[0] );
		string persistPath = args.Length > 1 ? args[1] : Path.ChangeExtension( sessionPath, ".persist.xml" );

		XmlDocument sessionXml = new XmlDocument();
		sessionXml.Load( sessionPath );

		XmlDocument persistXml = new XmlDocument();
		if ( File.Exists( persistPath ) )
		{
			persistXml.Load( persistPath );
		}

		IPublishPlugin plugin = new PhotozouUploadPlugin.PhotozouUploadPlugin();

		bool configured = plugin.ShowConfigurationSettings( null, sessionXml, persistXml, null );
		Console.WriteLine( "ShowConfigurationSettings: {0}", configured );
		if ( configured == false )
		{
			return 1;
		}
		persistXml.Save( persistPath );

		// The plug-in reloads sessionXml after each item, so the items are read first.
		var items = sessionXml.SelectNodes( "/PhotoGalleryPublishSession/ItemSet/Item" ).Cast<XmlElement>()
			.Select( item => new { ID = item.GetAttribute( "id" ), Name = item["OriginalFileName"].InnerText, Path = Path.Combine( Path.GetDirectoryName( sessionPath ), item["FullFilePath"].InnerText ) } )
			.ToArray();

		using ( ManualResetEvent cancelEvent = new ManualResetEvent( false ) )
		{
			foreach ( var item in items )
			{
				using ( FileStream stream = File.OpenRead( item.Path ) )
				{
					bool published = plugin.PublishItem( null, item.ID, stream, sessionXml, null, null, cancelEvent );
					Console.WriteLine( "PublishItem {0} ({1}): {2}", item.ID, item.Name, published );
				}
			}
		}

		bool hasResults = plugin.HasPublishResults( sessionXml );
		Console.WriteLine( "HasPublishResults: {0}", hasResults );
		if ( hasResults )
		{
			plugin.LaunchPublishResults( sessionXml );
			Console.WriteLine( "LaunchPublishResults: done" );
		}

		return 0;
	}
}
