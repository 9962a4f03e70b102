/*
 * Wraps the nested OAuth helper in a Twitter client. The constructors create the helper with the
 * consumer credentials and, optionally, a saved access token pair. The properties pass proxy, user
 * agent, timeout and rate-limit values through to it. For a new user, GetOAuthToken must run first
 * to get the authorization link and keep the request token; GetOAuthAccessTokenWithPIN then
 * exchanges that token and the user's PIN, after which OAuthAccessToken and OAuthAccessTokenSecret
 * hold values worth saving. Each API method collects only its non-default parameters into a
 * dictionary, and WebRequest joins them, builds the .xml address and returns the reply for
 * parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace Elvinor.WebService.Twitter
{
    public partial  class OAuthTwitterClient : TwitterClient
    {
        #region フィールド / Field
        /// <summary>
        /// The single helper that holds the consumer credentials and the current token pair; every
        /// request from this class goes through it.
        /// </summary>
        private OAuthTwitter oAuth;
        #endregion

        /// <summary>
        /// OAuth認証を行う場合に指定してください。
        /// </summary>

        //APIキーを取得するには
        //http://twitter.com/apps/new
        //    からアクセスして取得してください。

        //ClientName……Twitter
        //ClientURL……http://twitter.comを指定してください。
        //BrowserWidgetURL……http://twitter.comを指定してください。
        //Type……指定してください。
        //Application Rate Limit Status……PHP3600にしておいてください。
        public OAuthTwitterClient(string consumerKey, string consumerSecret)
        {
            // Token and TokenSecret start unset here, so the OAuth exchange must run before calls
            // can be signed for a user.
            oAuth = new OAuthTwitter(consumerKey, consumerSecret);
        }

        /// <summary>
        /// 確定したOAuthConsumerを利用する場合に指定してください。
        /// </summary>
        /// <param name="consumerKey"></param>
        /// <param name="consumerSecret"></param>
        /// <param name="oAuthAccessToken"></param>
        /// <param name="oAuthAccessTokenSecret"></param>

        public OAuthTwitterClient(string consumerKey, string consumerSecret, string oAuthAccessToken, string oAuthAccessTokenSecret)
        {
            // Restores a pair read earlier from OAuthAccessToken and OAuthAccessTokenSecret, so
            // API calls can be signed without repeating the PIN exchange.
            oAuth = new OAuthTwitter(consumerKey, consumerSecret);
            oAuth.Token = oAuthAccessToken;
            oAuth.TokenSecret = oAuthAccessTokenSecret;
        }

        /// <summary>
        /// ユーザーのOAuthAccessTokenを取得します。
        /// </summary>
        public string OAuthAccessToken
        {
            get
            {
                // This holds an access token only after a successful PIN exchange or the
                // four-argument constructor; during the exchange it briefly holds the request
                // token.
                return oAuth.Token;
            }
        }

        /// <summary>
        /// ユーザーのOAuthAccessTokenSecretを取得します。
        /// </summary>
        public string OAuthAccessTokenSecret
        {
            get
            {
                return oAuth.TokenSecret;
            }
        }

        /// <summary>
        /// アクセスされるためのプロキシを取得または設定します。
        /// </summary>
        public IWebProxy AccessProxy
        {
            get
            {
                return oAuth.AccessProxy;
            }
            set
            {
                oAuth.AccessProxy = value;
            }
        }

        /// <summary>
        /// アクセス時のUserAgentを取得または設定します。
        /// </summary>
        public string AccessUserAgent
        {
            get
            {
                return oAuth.AccessUserAgent;
            }
            set
            {
                oAuth.AccessUserAgent = value;
            }
        }

        /// <summary>
        /// アクセス時のTimeoutを取得または設定します。
        /// </summary>
        public int AccessTimeout
        {
            get
            {
                return oAuth.AccessTimeout;
            }
            set
            {
                // WebRequest applies this value only when it differs from 100000.
                oAuth.AccessTimeout = value;
            }
        }

        /// <summary>
        /// 現在1時間当たりにアクセスすることができるAPI回数。通常は150回です。
        /// </summary>
        public int APIRateLimit
        {
            get
            {
                // Stays 0 until a response has carried an X-RateLimit-Limit header that parses as
                // an integer.
                return oAuth.APIRateLimit;
            }
        }

        /// <summary>
        /// 残り回数。
        /// </summary>
        public int APIRateLimitRemaining
        {
            get
            {
                return oAuth.APIRateLimitRemaining;
            }
        }

        #region ユーザー認証 / OAuth
        /// <summary>
        /// 認証用のURLを取得します。
        /// 取得に失敗した時はnullを返します。
        /// </summary>
        /// <returns></returns>
        public string GetOAuthToken()
        {
            // Also stores the request token inside the helper, and GetOAuthAccessTokenWithPIN
            // depends on that.
            return oAuth.AuthorizationLinkGet();
        }

        /// <summary>
        /// PINで認証した場合は、GetOAuthTokenで取得したトークンを使用します。
        /// </summary>
        /// <param name="pin">PIN</param>
        public void GetOAuthAccessTokenWithPIN(string pin)
        {
            // Calling this before GetOAuthToken passes a null request token.
            oAuth.AccessTokenGetWithPIN(pin, oAuth.OAuthToken);
        }
        #endregion

        #region API
        #region タイムライン関連
        /// <summary>
        /// ログインしているユーザーをフォローしている人のタイムラインを表示します。
        /// </summary>
        /// <param name="sinceID"></param>
        /// <param name="maxID"></param>
        /// <param name="count"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public Statuses API_Statuses_HomeTimeline(long sinceID = 0, long maxID = 0, int count = 20, int page = 0)
        {
            // Parameters are added only when they differ from the defaults. For example, sinceID
            // 0, count 20 and page 1 send nothing, while count 50 and page 2 send count=50&page=2.
            Dictionary<string, string> postData = new Dictionary<string, string>();
            if (sinceID > 0) postData.Add("since_id", sinceID.ToString());
            if (maxID > 0) postData.Add("max_id", maxID.ToString());
            if (count > 0 && count != 20) postData.Add("count", count.ToString());
            if (page > 1) postData.Add("page", page.ToString());

            // A GET goes through OAuthWebRequest2, which appends these pairs to
            // .../statuses/home_timeline.xml.
            string stringStatus = this.WebRequest(Method.GET, "statuses/home_timeline", postData);
            return new Statuses(stringStatus);
        }

        /// <summary>
        /// ユーザのタイムラインを表示します。
        /// </summary>
        /// <param name="sinceID"></param>
        /// <param name="maxID"></param>
        /// <param name="count"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public Statuses API_Statuses_UserTimeline(long sinceID = 0, long maxID = 0, int count = 20, int page = 0)
        {
            Dictionary<string, string> postData = new Dictionary<string, string>();
            if (sinceID > 0) postData.Add("since_id", sinceID.ToString());
            if (maxID > 0) postData.Add("max_id", maxID.ToString());
            if (count > 0 && count != 20) postData.Add("count", count.ToString());
            if (page > 1) postData.Add("page", page.ToString());

            string stringStatus = this.WebRequest(Method.GET, "statuses/user_timeline", postData);
            return new Statuses(stringStatus);
        }

        /// <summary>
        /// ログインしているユーザーへの返信を表示します。
        /// </summary>
        /// <param name="page"></param>
        /// <param name="count"></param>
        /// <param name="since"></param>
        /// <param name="sinceID"></param>
        /// <returns></returns>
        public Statuses API_Statuses_Replies(int page = 0, int count = 20, string since = null, long sinceID = 0)
        {
            Dictionary<string, string> postData = new Dictionary<string, string>();
            if (page > 1) postData.Add("page", page.ToString());
            if (count > 0 && count != 20) postData.Add("count", count.ToString());
            // since is sent exactly as given, with no URL encoding.
            if (since != null) postData.Add("since", since);
            if (sinceID > 0) postData.Add("since_id", sinceID.ToString());
            string stringStatus = this.WebRequest(Method.GET, "statuses/replies", postData);
            return new Statuses(stringStatus);
        }

        /// <summary>
        /// ログインしているユーザーへの言及を表示します。
        /// </summary>
        /// <param name="sinceID"></param>
        /// <param name="maxID"></param>
        /// <param name="page"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public Statuses API_Statuses_Mentions(long sinceID = 0, long maxID = 0, int page = 0, int count = 200)
        {
            Dictionary<string, string> postData = new Dictionary<string, string>();
            if (sinceID > 0) postData.Add("since_id", sinceID.ToString());
            if (maxID > 0) postData.Add("max_id", maxID.ToString());
            if (page > 1) postData.Add("page", page.ToString());
            // The default count here is 200, which is not 20, so a plain call sends count=200.
            if (count > 0 && count != 20) postData.Add("count", count.ToString());

            string stringStatus = this.WebRequest(Method.GET, "statuses/mentions", postData);
            return new Statuses(stringStatus);
        }

        /// <summary>
        /// ログインしているユーザーがRTしたタイムラインを表示します。
        /// </summary>
        /// <param name="sinceID"></param>
        /// <param name="maxID"></param>
        /// <param name="page"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public Statuses API_Statuses_RetweetedByMe(long sinceID = 0, long maxID = 0, int page = 0, int count = 20)
        {
            Dictionary<string, string> postData = new Dictionary<string, string>();
            if (sinceID > 0) postData.Add("since_id", sinceID.ToString());
            if (maxID > 0) postData.Add("max_id", maxID.ToString());
            if (page > 1) postData.Add("page", page.ToString());
            // Same filtering as the other timelines: page 0 or 1 and count 20 are left out.
            if (count > 0 && count != 20) postData.Add("count", count.ToString());

            string stringStatus = this.WebRequest(Method.GET, "statuses/retweeted_by_me", postData);
            return new Statuses(stringStatus);
        }

        /// <summary>
        /// ログインしているユーザーがRetweetedされたタイムラインを表示します。
        /// </summary>
        /// <param name="sinceID"></param>
        /// <param name="maxID"></param>
        /// <param name="page"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public Statuses API_Statuses_RetweetedToMe(long sinceID = 0, long maxID = 0, int page = 0, int count = 20)
        {
            Dictionary<string, string> postData = new Dictionary<string, string>();
            if (sinceID > 0) postData.Add("since_id", sinceID.ToString());
            if (maxID > 0) postData.Add("max_id", maxID.ToString());
            if (page > 1) postData.Add("page", page.ToString());
            if (count > 0 && count != 20) postData.Add("count", count.ToString());

            string stringStatus = this.WebRequest(Method.GET, "statuses/retweeted_to_me", postData);
            return new Statuses(stringStatus);
        }

        /// <summary>
        /// ログインしているユーザーがRetweetした、そしてそのRetweetされたタイムラインを表示します。
        /// </summary>
        /// <param name="sinceID"></param>
        /// <param name="maxID"></param>
        /// <param name="page"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public Statuses API_Statuses_RetweetesOfMe(long sinceID = 0, long maxID = 0, int page = 0, int count = 20)
        {
            Dictionary<string, string> postData = new Dictionary<string, string>();
            if (sinceID > 0) postData.Add("since_id", sinceID.ToString());
            if (maxID > 0) postData.Add("max_id", maxID.ToString());
            if (page > 1) postData.Add("page", page.ToString());
            if (count > 0 && count != 20) postData.Add("count", count.ToString());

            string stringStatus = this.WebRequest(Method.GET, "statuses/retweets_of_me", postData);
            return new Statuses(stringStatus);
        }
        #endregion

        #region つぶやき関連
        /// <summary>
        /// ログインしているユーザーのTwitterを更新します。
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public Status API_Statuses_Update(string message)
        {
            // Encoded once here so that characters such as & or = stay inside the status value.
            // OAuthWebRequest decodes it with ParseQueryString and re-encodes it for signing; for
            // example, "a&b" goes in as status=a%26b.
            string statusValue = HttpUtility.UrlEncode(message);

            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData.Add("status", statusValue);
            //リクエストを送信する。
            var result = this.WebRequest(Method.POST, "statuses/update", postData);
            // The reply is parsed as a single status.
            return new Status(result);
        }
        #endregion


        #region ダイレクトメッセージ
        /// <summary>
        /// ログイン中のユーザーが受け取ったダイレクトメッセージを取得します。
        /// </summary>
        /// <param name="since">この日付以降のすべての書き込みを取得します。</param>
        /// <param name="sinceID">since_idを使用するとsince_idより大きいID番号の書き込みを返します。</param>
        /// <param name="maxID"></param>
        /// <param name="count">一回のリクエストで取得する記事数を指定できます。 既定值は20です。最大値は200です。</param>
        /// <param name="page">ページ</param>
        /// <returns></returns>
        public DirectMessages API_DirectMessages(string since = null, long sinceID = 0, long maxID = 0, int count = 20, int page = 0)
        {
            Dictionary<string, string> postData = new Dictionary<string, string>();
            if (since != null) postData.Add("since", since);
            if (sinceID > 0) postData.Add("since_id", sinceID.ToString());
            if (maxID > 0) postData.Add("max_id", maxID.ToString());
            if (count > 0 && count != 20) postData.Add("count", count.ToString());
            if (page > 1) postData.Add("page", page.ToString());


            // The reply is parsed into DirectMessages instead of Statuses.
            string stringStatus = this.WebRequest(Method.GET, "direct_messages", postData);
            return new DirectMessages(stringStatus);
        }

        /// <summary>
        /// 送信したダイレクトメッセージを取得します。
        /// </summary>
        /// <param name="since"></param>
        /// <param name="sinceID"></param>
        /// <param name="maxID"></param>
        /// <param name="count"></param>
        /// <param name="page"></param>
        /// <returns></returns>
        public DirectMessages API_DirectMessage_Sent(string since = null, long sinceID = 0, long maxID = 0, int count = 20, int page = 0)
        {
            Dictionary<string, string> postData = new Dictionary<string, string>();
            if (since != null) postData.Add("since", since);
            if (sinceID > 0) postData.Add("since_id", sinceID.ToString());
            if (maxID > 0) postData.Add("max_id", maxID.ToString());
            if (count > 0 && count != 20) postData.Add("count", count.ToString());
            if (page > 1) postData.Add("page", page.ToString());

            string stringStatus = this.WebRequest(Method.GET, "direct_messages/sent", postData);
            return new DirectMessages(stringStatus);
        }
        #endregion
        #endregion


        /// <summary>
        /// リクエストを送信する実行用のメソッド
        /// </summary>
        /// <param name="accessMethod">アクセス方式</param>
        /// <param name="apiURL">APIのURL。</param>
        /// <param name="postDataList">Postデータのディクショナリオブジェクト</param>
        /// <returns></returns>
        string WebRequest(Method accessMethod, string apiURL, Dictionary<string, string> postDataList)
        {
            //リクエスト用のデータを生成する。
            StringBuilder postData = new StringBuilder();
            //データを生成し始める
            foreach (KeyValuePair<string, string> pair in postDataList)
            {
                //最初の場合は省略
                if (postData.Length > 0)
                {
                    postData.Append("&");
                }
                // Values are appended as stored, so callers must encode any text that may contain
                // & or =.
                postData.AppendFormat("{0}={1}", pair.Key, pair.Value);
            }



            //リクエストを送信する。
            string url = string.Format(TwitterURL, apiURL, APIFormatString);
            // POST uses OAuthWebRequest, which moves the fields into the signed form body; every
            // other method uses OAuthWebRequest2, which puts them in the query. For example,
            // apiURL "direct_messages/sent" becomes the base URL followed by
            // direct_messages/sent.xml.
            return (accessMethod == Method.POST) ? oAuth.OAuthWebRequest(accessMethod, url, postData.ToString()) :
                oAuth.OAuthWebRequest2(accessMethod, url, postData.ToString());
        }


    }
}
