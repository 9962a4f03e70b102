/*
 * Carries out the OAuth exchange and the signed HTTP calls against Twitter endpoints built from
 * TwitterBaseURL. AuthorizationLinkGet fetches a request token and keeps it in OAuthToken.
 * AccessTokenGet or AccessTokenGetWithPIN then trade that token for an access token, overwriting
 * Token and TokenSecret, which every later signed request uses. OAuthWebRequest and
 * OAuthWebRequest2 build and sign a URL or form body and hand it to WebRequest, which sends it
 * with the configured proxy, user agent and timeout. WebResponseGet reads the body and refreshes
 * the rate-limit properties from the response headers, on success and on an HTTP error alike.
 */
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Web;
using System.IO;
using System.Xml.Linq;

namespace Elvinor.WebService.Twitter
{
    public partial class OAuthTwitterClient : TwitterClient
    {
        /// <summary>
        /// OAuth認証操作を行うためのクラスです。
        /// </summary>
        internal class OAuthTwitter : OAuthBase
        {
            /// <summary>
            /// Twitterの各URL
            /// </summary>
            static readonly string REQUEST_TOKEN = TwitterBaseURL + "oauth/request_token";
            /// <summary>
            /// The link returned to the user is this address with the request token appended as
            /// oauth_token.
            /// </summary>
            static readonly string AUTHORIZE = TwitterBaseURL + "oauth/authorize";
            static readonly string ACCESS_TOKEN = TwitterBaseURL + "oauth/access_token";

            /// <summary>
            /// クラスを初期化します。
            /// コンシューマキー、コンシューマシークレットは不用意に
            /// 利用できるペアではないため、～
            /// http://twitter.com/apps/new
            /// から取得してください。
            /// </summary>
            /// <param name="consumerKey">コンシューマキー。</param>
            /// <param name="consumerSecret">コンシューマシークレット</param>
            public OAuthTwitter(string consumerKey, string consumerSecret)
            {
                // Starts from the system default proxy. The timeout of 100000 ms is the value
                // WebRequest treats as "leave the request's own timeout alone".
                AccessProxy = System.Net.WebRequest.DefaultWebProxy;
                AccessTimeout = 100000;

                this.ConsumerKey = consumerKey;
                this.ConsumerSecret = consumerSecret;
            }

            /// <summary>
            /// コンシューマキーを取得します。
            /// </summary>
            public string ConsumerKey { get; private set; }
            /// <summary>
            /// コンシューマシークレットを取得します。
            /// </summary>
            public string ConsumerSecret { get; private set; }
            /// <summary>
            /// oauth_tokenプロパティの値を取得または設定します。
            /// </summary>
            public string OAuthToken { get; set; }

            /// <summary>
            /// アクセストークンの値を取得または設定します。
            /// </summary>
            public string Token { get; set; }
            /// <summary>
            /// oauth_tokenSecretプロパティの値を取得または設定します。
            /// </summary>
            public string TokenSecret { get; set; }
            /// <summary>
            /// PINを取得します。
            /// </summary>
            public string PIN { get; private set; }

            /// <summary>
            /// アクセス時に使用するプロキシを取得または設定します。
            /// </summary>
            public IWebProxy AccessProxy { get; set; }
            /// <summary>
            /// アクセス時のUserAgentの文字列を取得または設定します。
            /// </summary>
            public string AccessUserAgent { get; set; }

            /// <summary>
            /// アクセス時のタイムアウト（読み込みと接続のタイムアウトの合計時間）をミリ秒単位で取得または設定します。
            /// </summary>
            public int AccessTimeout { get; set; }

            /// <summary>
            /// 1時間でリクエスト出来る回数を取得します。通常は150回です
            /// </summary>
            public int APIRateLimit { get; private set; }

            /// <summary>
            /// 繰り返しできる残り回数を取得します。
            /// </summary>
            public int APIRateLimitRemaining { get; private set; }

            /// <summary>
            /// リクエスト処理にかかった時間。
            /// </summary>
            public string APIRuntime { get; private set; }

            /// <summary>
            /// リクエスト方式（筆者も解からないです）
            /// </summary>
            public string APIRateLimitClass { get; private set; }

            /// <summary>
            /// 次のリクエストが可能になる時間を指定します。
            /// </summary>
            public string APIRateLimitReset { get; private set; }

            /// <summary>
            /// 認証を行うＵＲＬを取得します。潜在的に最初に行う処理です。
            /// 取得したURLはAccessTokenGetに渡してください。
            /// </summary>
            /// <returns>認証を行うＵＲＬ。</returns>
            public string AuthorizationLinkGet()
            {
                // Stays null when the reply is empty or has no token key, so callers see null for
                // a failed fetch.
                string strAuthLink = null;
                // The reply is a query string of key=value pairs, parsed below with
                // ParseQueryString.
                string strResponse = OAuthWebRequest(Method.GET, REQUEST_TOKEN, string.Empty);

                if (strResponse.Length > 0)
                {
                    //oauth_token と oauth_token_secret を取得
                    NameValueCollection qs = HttpUtility.ParseQueryString(strResponse);
                    if (qs[OAuthTokenKey] != null)
                    {
                        // Kept so that GetOAuthAccessTokenWithPIN can pass it back as the token to
                        // exchange.
                        this.OAuthToken = qs[OAuthTokenKey];
                        //TwitterURL
                        strAuthLink = AUTHORIZE + "?oauth_token=" + qs[OAuthTokenKey];
                    }
                }
                return strAuthLink;
            }

            /// <summary>
            /// アクセストークンを取得します。
            /// </summary>
            /// <param name="authToken">リクエストトークン。</param>
            public void AccessTokenGet(string authToken)
            {
                // The request token must be in Token before signing, because OAuthWebRequest signs
                // with Token; the reply then replaces it with the access token.
                this.Token = authToken;

                string strResponse = OAuthWebRequest(Method.GET, ACCESS_TOKEN, string.Empty);

                if (strResponse.Length > 0)
                {
                    //Store the Token and Token Secret
                    NameValueCollection qs = HttpUtility.ParseQueryString(strResponse);
                    // Each value is replaced only when its key is present in the reply, so a
                    // missing key leaves the request token or the previous secret in place.
                    if (qs[OAuthTokenKey] != null)
                    {
                        this.Token = qs[OAuthTokenKey];
                    }
                    if (qs[OAuthTokenSecretKey] != null)
                    {
                        this.TokenSecret = qs[OAuthTokenSecretKey];
                    }
                }
            }

            /// <summary>
            /// PINコードを使用してアクセストークンを取得します。
            /// </summary>
            /// <param name="pin">PINコード。</param>
            /// <param name="oAuthToken">OAuthのリクエストトークン。この値はhttp://api.twitter.com/oauth/request_tokenのoauth_tokenにあります。</param>
            public void AccessTokenGetWithPIN(string pin, string oAuthToken)
            {
                // PIN and Token must both be set before OAuthWebRequest2 runs, because it reads
                // both to build the signature.
                this.PIN = pin;
                this.Token = oAuthToken;

                // Uses the PIN-aware signing path instead of OAuthWebRequest.
                string strResponse = OAuthWebRequest2(Method.GET, ACCESS_TOKEN, string.Empty);

                if (strResponse.Length > 0)
                {
                    //Store the Token and Token Secret
                    NameValueCollection qs = HttpUtility.ParseQueryString(strResponse);
                    if (qs[OAuthTokenKey] != null)
                    {
                        this.Token = qs[OAuthTokenKey];
                    }
                    if (qs[OAuthTokenSecretKey] != null)
                    {
                        this.TokenSecret = qs[OAuthTokenSecretKey];
                    }
                }
            }

            /// <summary>
            /// OAuth リクエストを行うメソッド。
            /// </summary>
            /// <param name="method">リクエストメソッド。</param>
            /// <param name="url">リクエストを行うＵＲＬ。</param>
            /// <param name="postData">ポストデータ。rea=xxxx&gh=yyyの文字列です。</param>
            /// <returns>取得できた文字列データ。</returns>
            public string OAuthWebRequest(Method method, string url, string postData)
            {
                // Both strings are filled by GenerateSignature through out parameters: outUrl is
                // the address to send to, and querystring holds the signed parameters.
                string outUrl = "";
                string querystring = "";

                //Setup postData for signing.
                //Add the postData to the querystring.
                if (method == Method.POST)
                {
                    // For POST, the form fields are first folded into the URL so that they take
                    // part in the signature. A null or empty body skips this step.
                    if (postData != null && postData.Length > 0)
                    {

                        //Decode the parameters and re-encode using the oAuth UrlEncode method.
                        NameValueCollection qs = HttpUtility.ParseQueryString(postData);
                        // Example: the body "status=a%26b" parses to status = "a&b" and is rebuilt
                        // as "status=" followed by the OAuth encoding of "a&b".
                        postData = "";
                        foreach (string key in qs.AllKeys)
                        {
                            if (postData.Length > 0)
                            {
                                postData += "&";
                            }
                            // ParseQueryString has already decoded the value once; decoding it
                            // again would turn a + in the text into a space.
                            qs[key] = this.UrlEncode(qs[key], Encoding.UTF8);
                            postData += key + "=" + qs[key];

                        }
                        // IndexOf > 0 detects an existing query, so the fields either join it with
                        // & or start a new one with ?.
                        if (url.IndexOf("?") > 0)
                        {
                            url += "&";
                        }
                        else
                        {
                            url += "?";
                        }
                        url += postData;
                    }
                }

                // The Uri, including its query, is what GenerateSignature normalises and signs.
                Uri uri = new Uri(url);

                string nonce = this.GenerateNonce();
                string timeStamp = this.GenerateTimeStamp();

                //Generate Signature
                string sig = this.GenerateSignature(uri,
                    this.ConsumerKey,
                    this.ConsumerSecret,
                    this.Token,
                    this.TokenSecret,
                    method.ToString(),
                    timeStamp,
                    nonce,
                    out outUrl,
                    out querystring);

                // The signature is URL-encoded so that it stays a single query value.
                querystring += "&oauth_signature=" + HttpUtility.UrlEncode(sig);

                //Convert the querystring to postData
                if (method == Method.POST)
                {
                    // For POST, the signed query string becomes the form body, and the URL is sent
                    // without a query.
                    postData = querystring;
                    querystring = "";
                }

                // A query remains only for non-POST requests, so ? is added only in that case.
                if (querystring.Length > 0)
                {
                    outUrl += "?";
                }

                return WebRequest(method, outUrl + querystring, postData);
            }

            /// <summary>
            /// PINを用いてOAuth リクエストを行うメソッド。
            /// </summary>
            /// <param name="method">リクエストメソッド。</param>
            /// <param name="url">リクエストを行うＵＲＬ。</param>
            /// <param name="postData">ポストデータ。rea=xxxx&gh=yyyの文字列です。</param>
            /// <returns>取得できた文字列データ。</returns>
            public string OAuthWebRequest2(Method method, string url, string postData)
            {
                // Follows the same steps as OAuthWebRequest, but GET data is also appended to the
                // URL and the PIN is passed into signature generation.
                string outUrl = "";
                string querystring = "";

                //Setup postData for signing.
                //Add the postData to the querystring.
                if (method == Method.POST)
                {
                    // Unlike OAuthWebRequest, a POST here needs a non-null postData, because
                    // Length is read without a null check.
                    if (postData.Length > 0)
                    {

                        //Decode the parameters and re-encode using the oAuth UrlEncode method.
                        NameValueCollection qs = HttpUtility.ParseQueryString(postData);
                        postData = "";
                        foreach (string key in qs.AllKeys)
                        {
                            if (postData.Length > 0)
                            {
                                postData += "&";
                            }
                            // ParseQueryString has already decoded the value once.
                            qs[key] = this.UrlEncode(qs[key]);
                            postData += key + "=" + qs[key];

                        }
                        if (url.IndexOf("?") > 0)
                        {
                            url += "&";
                        }
                        else
                        {
                            url += "?";
                        }
                        url += postData;
                    }
                }
                else if (method == Method.GET)
                {
                    // GET fields go into the URL so that they are signed and sent as the query.
                    // Example: .../home_timeline.xml with "since_id=5" becomes
                    // .../home_timeline.xml?since_id=5.
                    if (!string.IsNullOrEmpty(postData))
                        url = url + "?" + postData;
                }

                Uri uri = new Uri(url);

                string nonce = this.GenerateNonce();
                string timeStamp = this.GenerateTimeStamp();

                //Generate Signature
                string sig = this.GenerateSignature(uri,
                    this.ConsumerKey,
                    this.ConsumerSecret,
                    this.Token,
                    this.TokenSecret,
                    method.ToString(),
                    timeStamp,
                    nonce,
                    this.PIN,
                    out outUrl,
                    out querystring);

                querystring += "&oauth_signature=" + HttpUtility.UrlEncode(sig);

                //Convert the querystring to postData
                if (method == Method.POST)
                {
                    // The signed query string already holds the parameters, so it replaces postData.
                    postData = querystring;
                    querystring = "";
                }

                if (querystring.Length > 0)
                {
                    outUrl += "?";
                }

                return WebRequest(method, outUrl + querystring, postData);
            }

            /// <summary>
            /// リクエストを行うメソッドです。
            /// </summary>
            /// <param name="method">リクエストメソッド。</param>
            /// <param name="url">リクエストを行うＵＲＬ。</param>
            /// <param name="postData">POSTを行う場合は指定してください。</param>
            /// <returns>戻り値。</returns>
            public string WebRequest(Method method, string url, string postData)
            {
                // Sends one request and returns the whole response body as a string. HTTP errors
                // surface from WebResponseGet as TwitterException.
                HttpWebRequest webRequest = null;
                StreamWriter requestWriter = null;
                string responseData = "";

                webRequest = System.Net.WebRequest.Create(url) as HttpWebRequest;
                webRequest.Method = method.ToString();
                // Turns off the Expect: 100-continue handshake so that a POST body is sent with
                // the headers instead of waiting for an interim reply. The setting lives on the
                // ServicePoint, which requests to the same host share.
                webRequest.ServicePoint.Expect100Continue = false;
                webRequest.Proxy = this.AccessProxy;

                if (this.AccessUserAgent != null)
                {
                    webRequest.UserAgent = this.AccessUserAgent;
                }

                // 100000 ms is also HttpWebRequest's own default, so only a different value needs
                // to be set. For example, 30000 gives a 30-second timeout.
                if (this.AccessTimeout != 100000)
                {
                    webRequest.Timeout = this.AccessTimeout;
                }

                if (method == Method.POST)
                {
                    // Form encoding matches the key=value&... body that the OAuth methods build.
                    webRequest.ContentType = "application/x-www-form-urlencoded";

                    requestWriter = new StreamWriter(webRequest.GetRequestStream());
                    try
                    {
                        requestWriter.Write(postData);
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        // Closing the writer closes the request stream, which must happen before
                        // GetResponse is called.
                        requestWriter.Close();
                        requestWriter = null;
                    }
                }

                responseData = WebResponseGet(webRequest);

                webRequest = null;

                return responseData;
            }

            /// <summary>
            /// リクエスト後にレスポンスを取得するメソッドです。
            /// </summary>
            /// <param name="webRequest">リクエストのオブジェクト。</param>
            /// <returns>受け取るデータ。</returns>
            public string WebResponseGet(HttpWebRequest webRequest)
            {
                StreamReader responseReader = null;
                string responseData = "";
                WebResponse wr = null;

                try
                {
                    wr = webRequest.GetResponse();
                    responseReader = new StreamReader(wr.GetResponseStream());
                    responseData = responseReader.ReadToEnd();
                }
                catch (WebException wex)
                {
                    // An HTTP error reply still carries headers, so the rate-limit values are
                    // refreshed from it before the exception is wrapped. Failures with no
                    // response, such as a timeout, rethrow the original exception.
                    if (wex.Response != null)
                    {
                        //X-Header
                        this.WebResponseXHeader(wex.Response.Headers);

                        throw new TwitterException(wex);
                    }
                    throw;
                }
                catch
                {
                    throw;
                }
                finally
                {
                    // wr is non-null only after GetResponse has returned, so this reads the
                    // headers of a normal response and then closes its stream.
                    if (wr != null)
                    {
                        //X-Header
                        this.WebResponseXHeader(wr.Headers);

                        if (wr.GetResponseStream() != null)
                        {
                            wr.GetResponseStream().Close();
                        }
                    }
                    if (responseReader != null)
                    {
                        responseReader.Close();
                    }
                    responseReader = null;

                    if (wr != null)
                    {
                        wr.Close();
                    }
                    wr = null;
                }

                // Reached only on success, because every failure path above throws.
                return responseData;
            }

            /// <summary>
            /// WebReponseからXlHeaderを取得するメソッドです。
            /// </summary>
            /// <param name="webHeaderCollection">WebHeaderCollectionオブジェクト。</param>
            private void WebResponseXHeader(WebHeaderCollection webHeaderCollection)
            {
                // A null collection changes nothing, so earlier values are kept.
                if (webHeaderCollection != null)
                {
                    int parseWork = 0;
                    if (int.TryParse(webHeaderCollection["X-RateLimit-Limit"], out parseWork))
                    {
                        this.APIRateLimit = parseWork;
                    }
                    // TryParse fails on a missing header and leaves the previous count. For
                    // example, "X-RateLimit-Remaining: 148" sets 148.
                    if (int.TryParse(webHeaderCollection["X-RateLimit-Remaining"], out parseWork))
                    {
                        this.APIRateLimitRemaining = parseWork;
                    }

                    // These three are copied as text and become null when the header is absent.
                    this.APIRuntime = webHeaderCollection["X-Runtime"];
                    this.APIRateLimitClass = webHeaderCollection["X-RateLimit-Class"];
                    this.APIRateLimitReset = webHeaderCollection["X-RateLimit-Reset"];
                }
            }
        }
    }
}
