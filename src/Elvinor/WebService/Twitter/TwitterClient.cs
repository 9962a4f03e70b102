/*
 * Holds the shared endpoint settings: a base URL taken from the TWITTER_URL variable or a default,
 * and a template that yields base + path + ".xml".
 */
using System.Web;

namespace Elvinor.WebService.Twitter
{
    public abstract class TwitterClient
    {
        // 接続先は環境変数TWITTER_URLで変更できる
        internal static readonly string TwitterBaseURL = System.Environment.GetEnvironmentVariable("TWITTER_URL") ?? @"https://twitter.com/";
        /// <summary>
        /// Must stay after TwitterBaseURL, because static fields initialise in text order. A custom
        /// base URL needs a trailing slash, since paths are appended to it directly.
        /// </summary>
        internal static readonly string TwitterURL = TwitterBaseURL + "{0}.{1}";

        public TwitterClient()
        {
        }


        public string APIFormatString { get { return "xml"; } }

    }
}
