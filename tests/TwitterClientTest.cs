/*
 * Exercises OAuthTwitterClient end to end over HTTP: each test gets its own client through the PIN
 * flow, then calls timeline, direct message or update endpoints and checks the returned IDs and
 * fields against fixed expected values. The PIN flow must run in order: GetOAuthToken gives the
 * authorize URL, ReadPin fetches that page, and only then can GetOAuthAccessTokenWithPIN exchange
 * the PIN for the access token. IDs flattens a Statuses reply to its ID array, so the expected
 * order (newest first) can be asserted in one comparison.
 */
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Elvinor.WebService.Twitter;
using Xunit;

/// <summary>
/// OAuthTwitterClient against the Twitter stand-in (stubs/with-stand-ins.sh starts it).
/// </summary>
public class TwitterClientTest
{
    internal const string ConsumerKey = "YOUR_TWITTER_CONSUMER_KEY";
    internal const string ConsumerSecret = "YOUR_TWITTER_CONSUMER_SECRET";

    /// <summary>
    /// The PIN that the authorize page shows to the person who opens it.
    /// </summary>
    internal static string ReadPin(string authorizeURL)
    {
        string page = new WebClient { Encoding = Encoding.UTF8 }.DownloadString(authorizeURL);
        // If the page has no such element, Groups[1].Value is an empty string, so an empty PIN
        // reaches the exchange instead of an exception being thrown here.
        return Regex.Match(page, @"id=""oauth_pin"">(\d+)<").Groups[1].Value;
    }

    static OAuthTwitterClient Authorize()
    {
        var client = new OAuthTwitterClient(ConsumerKey, ConsumerSecret);
        client.GetOAuthAccessTokenWithPIN(ReadPin(client.GetOAuthToken()));
        return client;
    }

    /// <summary>
    /// Keeps the order of StatusList, so assertions also check that results come newest first.
    /// </summary>
    static long[] IDs(Statuses statuses)
    {
        return statuses.StatusList.Select(status => status.ID).ToArray();
    }

    [Fact]
    public void PinAuthorizationGivesTokensThatCanBeReused()
    {
        var client = new OAuthTwitterClient(ConsumerKey, ConsumerSecret);
        string url = client.GetOAuthToken();
        Assert.Contains("/oauth/authorize?oauth_token=", url);
        // The request token alone never fills OAuthAccessToken; only the PIN exchange does.
        Assert.Null(client.OAuthAccessToken);

        client.GetOAuthAccessTokenWithPIN(ReadPin(url));

        // A client built from just the saved token and secret must work without repeating the PIN
        // flow.
        var saved = new OAuthTwitterClient(ConsumerKey, ConsumerSecret, client.OAuthAccessToken, client.OAuthAccessTokenSecret);
        Assert.StartsWith("5001-", saved.OAuthAccessToken);
        Assert.Equal("taro_photo", saved.API_Statuses_UserTimeline().StatusList[0].User.ScreenName);
    }

    [Fact]
    public void PostedStatusIsReadBack()
    {
        var client = Authorize();

        // The text mixes non-ASCII characters with &, =, % and +, which must survive form encoding
        // and the OAuth signature unchanged.
        Status posted = client.API_Statuses_Update("新しい写真 & a=b 100% + more");

        Assert.Equal("新しい写真 & a=b 100% + more", posted.Text);
        Assert.Equal("taro_photo", posted.User.ScreenName);
        Status read = client.API_Statuses_UserTimeline().StatusList[0];
        Assert.Equal(posted.ID, read.ID);
        Assert.Equal(posted.Text, read.Text);

        var oAuth = new OAuthTwitterClient.OAuthTwitter(ConsumerKey, ConsumerSecret) { Token = client.OAuthAccessToken, TokenSecret = client.OAuthAccessTokenSecret };
        // The body is escaped by hand and sent through the inner OAuthTwitter, so a pre-escaped +
        // must be read back as + and not as a space.
        string reply = oAuth.OAuthWebRequest2(Method.POST, string.Format(TwitterClient.TwitterURL, "statuses/update", "xml"), "status=" + System.Uri.EscapeDataString("1+1=2"));
        Assert.Equal("1+1=2", new Status(reply).Text);
    }

    [Fact]
    public void HomeTimelineHoldsOwnAndFollowedStatuses()
    {
        Statuses home = Authorize().API_Statuses_HomeTimeline(maxID: 7007);

        // 7004 is absent here but shows up in the mentions timeline.
        Assert.Equal(new long[] { 7006, 7005, 7003, 7002, 7001 }, IDs(home));
        // Index 3 is 7002, the reply to 7001.
        Status reply = home.StatusList[3];
        Assert.Equal("7001", reply.InReplyToStatusID);
        Assert.Equal("taro_photo", reply.InReplyToScreenName);
        Assert.Equal(32400, reply.User.UTCOffset);
        Assert.True(reply.User.Following);
        Assert.Contains("新しいカメラ", home.StatusList[1].RetweetedStatus);
        Assert.Equal(0, home.StatusList[2].User.UTCOffset);
    }

    [Fact]
    public void PagingParametersAreSent()
    {
        var client = Authorize();

        // Worked trace: excluding 7001 and capping at 7006 leaves 7006, 7005, 7003, 7002; pages of
        // two put 7003 and 7002 on page 2, so sinceID is exclusive and maxID inclusive.
        Assert.Equal(new long[] { 7003, 7002 }, IDs(client.API_Statuses_HomeTimeline(sinceID: 7001, maxID: 7006, count: 2, page: 2)));
        // Mentions are 7006, 7004 and 7002; since 7002 and max 7005 leave only 7004.
        Assert.Equal(new long[] { 7004 }, IDs(client.API_Statuses_Mentions(sinceID: 7002, maxID: 7005)));
        // A single result shows count is applied together with page.
        Assert.Single(IDs(client.API_Statuses_Replies(page: 2, count: 1)));
    }

    [Fact]
    public void OtherTimelines()
    {
        var client = Authorize();

        Assert.Equal(new long[] { 7006, 7004, 7002 }, IDs(client.API_Statuses_Mentions(maxID: 7007)));
        Assert.Equal(new long[] { 7005 }, IDs(client.API_Statuses_RetweetedByMe()));
        Assert.Equal(new long[] { 7006 }, IDs(client.API_Statuses_RetweetedToMe()));
        Assert.Equal(new long[] { 7001 }, IDs(client.API_Statuses_RetweetesOfMe()));
    }

    [Fact]
    public void DirectMessagesReceivedAndSent()
    {
        var client = Authorize();

        DirectMessage[] received = client.API_DirectMessages().DirectMessageList;
        DirectMessage[] sent = client.API_DirectMessage_Sent().DirectMessageList;

        // Received messages come newest first; 9002 appears only in the sent list.
        Assert.Equal(new long[] { 9003, 9001 }, received.Select(message => message.ID));
        Assert.Equal("jiro_tw", received[0].SenderScreenName);
        Assert.Equal("カメラ貸して", received[0].Text);
        Assert.Equal(5003, received[0].Sender.ID);
        Assert.Equal("taro_photo", received[0].Recipient.ScreenName);
        Assert.Equal(new long[] { 9002 }, sent.Select(message => message.ID));
        Assert.Equal("hanako_tw", sent[0].RecipientScreenName);
    }

    [Fact]
    public void RateLimitFiguresComeFromTheReply()
    {
        var client = Authorize();
        client.API_Statuses_HomeTimeline();
        // The figures are read from each reply, so remaining is taken only after a call has been
        // made, and the next call must lower it by exactly one.
        int remaining = client.APIRateLimitRemaining;
        client.API_Statuses_HomeTimeline();

        Assert.Equal(150, client.APIRateLimit);
        Assert.Equal(remaining - 1, client.APIRateLimitRemaining);
    }

    [Fact]
    public void ErrorReplyIsRaisedAsTwitterException()
    {
        // 141 characters is one more than 140, which makes the server refuse the update.
        var error = Assert.Throws<TwitterException>(() => Authorize().API_Statuses_Update(new string('あ', 141)));

        Assert.Equal(TwitterAPIResponseDescription.Forbidden, error.ErrorDescription);
        Assert.Equal(HttpStatusCode.Forbidden, error.HttpStatusCode);
        Assert.Equal("リクエストは理解されましたが、拒否されました。", error.Message);
    }

    [Fact]
    public void UnknownTokenIsRefused()
    {
        // This token never came out of a PIN exchange, so every call with it is refused.
        var client = new OAuthTwitterClient(ConsumerKey, ConsumerSecret, "5001-unknown", "secret");

        var error = Assert.Throws<TwitterException>(() => client.API_Statuses_HomeTimeline());

        Assert.Equal(HttpStatusCode.Unauthorized, error.HttpStatusCode);
        // Even the refused reply updates the rate limit figures.
        Assert.Equal(150, client.APIRateLimit);
    }
}
