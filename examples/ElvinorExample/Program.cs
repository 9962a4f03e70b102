// A short example of the Elvinor library: logs in to Photozou, lists the albums, uploads a file
// to the first one, then authorizes the Twitter client with a PIN, posts a status and prints the
// home timeline, the mentions, the received direct messages and the rate-limit figures.
//   ElvinorExample.exe MAIL_ADDRESS PASSWORD PHOTO_FILE [CONSUMER_KEY CONSUMER_SECRET]
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;

using Elvinor.WebService.PhotozouAPI;
using Elvinor.WebService.Twitter;

static class Program
{
	static int Main( string[] args )
	{
		if ( args.Length != 3 && args.Length != 5 )
		{
			Console.Error.WriteLine( "usage: ElvinorExample.exe MAIL_ADDRESS PASSWORD PHOTO_FILE [CONSUMER_KEY CONSUMER_SECRET]" );
			return 2;
		}

		PhotozouAPI photozou = new PhotozouAPI( args[0], args[1] );
		Console.WriteLine( "Photozou user_id: {0}", photozou.Nop() );

		Album[] albums = photozou.GetPhotoAlbumList();
		foreach ( Album album in albums )
		{
			Console.WriteLine( "album {0}: {1} ({2} photos)", album.AlbumID, album.Name, album.PhotoNum );
		}

		Dictionary<string, string> photo = photozou.PhotoAdd(
			File.OpenRead( args[2] ),
			Path.GetFileName( args[2] ),
			MimeMapping.GetMimeMapping( args[2] ),
			albums[0].AlbumID.ToString(),
			Path.GetFileNameWithoutExtension( args[2] ),
			new[] { "example" }
		);
		Console.WriteLine( "uploaded: {0}", photo["url"] );

		OAuthTwitterClient twitter = args.Length == 5
			? new OAuthTwitterClient( args[3], args[4] )
			: new OAuthTwitterClient( "YOUR_TWITTER_CONSUMER_KEY", "YOUR_TWITTER_CONSUMER_SECRET" );
		Console.WriteLine( "Open this page and type the PIN it shows: {0}", twitter.GetOAuthToken() );
		Console.Write( "PIN: " );
		twitter.GetOAuthAccessTokenWithPIN( Console.ReadLine().Trim() );

		Status posted = twitter.API_Statuses_Update( "写真をアップロードしました。" + photo["url"] );
		Console.WriteLine( "posted {0}: {1}", posted.ID, posted.Text );

		Console.WriteLine( "home timeline:" );
		foreach ( Status status in twitter.API_Statuses_HomeTimeline().StatusList )
		{
			Console.WriteLine( "  {0} @{1}: {2}", status.ID, status.User.ScreenName, status.Text );
		}

		Console.WriteLine( "mentions:" );
		foreach ( Status status in twitter.API_Statuses_Mentions().StatusList )
		{
			Console.WriteLine( "  {0} @{1}: {2}", status.ID, status.User.ScreenName, status.Text );
		}

		Console.WriteLine( "direct messages:" );
		foreach ( DirectMessage message in twitter.API_DirectMessages().DirectMessageList )
		{
			Console.WriteLine( "  {0} from @{1}: {2}", message.ID, message.SenderScreenName, message.Text );
		}

		Console.WriteLine( "rate limit: {0} of {1} left", twitter.APIRateLimitRemaining, twitter.APIRateLimit );
		return 0;
	}
}
