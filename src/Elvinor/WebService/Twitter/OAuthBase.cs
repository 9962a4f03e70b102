/*
 * Builds OAuth 1.0 HMAC-SHA1 signatures. GenerateSignature collects the URL's query pairs plus the
 * oauth_ protocol parameters, encodes and sorts them into one string, and normalizes the base URL.
 * It then signs METHOD&url&params with the key consumerSecret&tokenSecret. UrlEncode does every
 * encoding step, and GenerateNonce and GenerateTimeStamp supply the per-request values that
 * callers pass back in. The class holds no state, so one instance can sign any number of requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Elvinor.WebService.Twitter
{
    /// <summary>
    /// OAuth 1.0 (RFC 5849) のHMAC-SHA1署名を行うための基底クラスです。
    /// </summary>
    internal class OAuthBase
    {
        /// <summary>
        /// トークンのパラメータ名
        /// </summary>
        protected const string OAuthTokenKey = "oauth_token";

        /// <summary>
        /// トークンシークレットのパラメータ名
        /// </summary>
        protected const string OAuthTokenSecretKey = "oauth_token_secret";

        /// <summary>
        /// エンコードしない文字（RFC 3986の非予約文字）
        /// </summary>
        private const string UnreservedChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-._~";

        /// <summary>
        /// UTF-8でRFC 3986のパーセントエンコードを行います。
        /// </summary>
        public string UrlEncode(string value)
        {
            return UrlEncode(value, Encoding.UTF8);
        }

        /// <summary>
        /// 指定した文字コードでRFC 3986のパーセントエンコードを行います。16進数は大文字です。
        /// </summary>
        public string UrlEncode(string value, Encoding encoding)
        {
            StringBuilder result = new StringBuilder();
            // Works on encoded bytes rather than chars, so a non-ASCII character becomes one %XX
            // per UTF-8 byte; for example, 'あ' gives %E3%81%82. A null value encodes to an empty
            // string.
            foreach (byte b in encoding.GetBytes(value ?? string.Empty))
            {
                // Only ASCII bytes can be unreserved. Everything else, space included, is escaped,
                // so a space becomes %20 and never +.
                if (b < 0x80 && UnreservedChars.IndexOf((char)b) >= 0)
                {
                    result.Append((char)b);
                }
                else
                {
                    result.AppendFormat("%{0:X2}", b);
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// リクエストごとに異なるnonceを生成します。
        /// </summary>
        public string GenerateNonce()
        {
            // Format "N" gives 32 hex digits without hyphens, so the nonce needs no escaping.
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// 1970年1月1日(UTC)からの秒数をタイムスタンプとして生成します。
        /// </summary>
        public string GenerateTimeStamp()
        {
            // The cast drops the fractional part, so the value is whole seconds.
            return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString();
        }

        /// <summary>
        /// 署名を生成します。
        /// </summary>
        public string GenerateSignature(Uri url, string consumerKey, string consumerSecret, string token, string tokenSecret, string httpMethod, string timeStamp, string nonce, out string normalizedUrl, out string normalizedRequestParameters)
        {
            // Passes a null pin, so no oauth_verifier joins the signed set.
            return GenerateSignature(url, consumerKey, consumerSecret, token, tokenSecret, httpMethod, timeStamp, nonce, null, out normalizedUrl, out normalizedRequestParameters);
        }

        /// <summary>
        /// PINをoauth_verifierとして加えて署名を生成します。
        /// </summary>
        /// <param name="normalizedUrl">クエリを除いた正規化したURL</param>
        /// <param name="normalizedRequestParameters">oauth_とクエリのパラメータをすべて並べた、送信できる形の文字列</param>
        /// <returns>Base64の署名</returns>
        public string GenerateSignature(Uri url, string consumerKey, string consumerSecret, string token, string tokenSecret, string httpMethod, string timeStamp, string nonce, string pin, out string normalizedUrl, out string normalizedRequestParameters)
        {
            List<KeyValuePair<string, string>> parameters = new List<KeyValuePair<string, string>>();

            // Query pairs are unescaped here and re-encoded by UrlEncode below, so %2b in the URL
            // comes out as %2B. A segment without '=' gets an empty value, and empty segments from
            // "&&" are dropped.
            foreach (string pair in url.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int index = pair.IndexOf('=');
                string key = index < 0 ? pair : pair.Substring(0, index);
                string value = index < 0 ? string.Empty : pair.Substring(index + 1);
                parameters.Add(new KeyValuePair<string, string>(Uri.UnescapeDataString(key), Uri.UnescapeDataString(value)));
            }

            parameters.Add(new KeyValuePair<string, string>("oauth_consumer_key", consumerKey));
            parameters.Add(new KeyValuePair<string, string>("oauth_nonce", nonce));
            parameters.Add(new KeyValuePair<string, string>("oauth_signature_method", "HMAC-SHA1"));
            parameters.Add(new KeyValuePair<string, string>("oauth_timestamp", timeStamp));
            parameters.Add(new KeyValuePair<string, string>("oauth_version", "1.0"));
            // A null or empty token leaves oauth_token out entirely, so a request can be signed
            // with the consumer key alone. The pin likewise becomes oauth_verifier only when one
            // is given.
            if (!string.IsNullOrEmpty(token))
            {
                parameters.Add(new KeyValuePair<string, string>(OAuthTokenKey, token));
            }
            if (!string.IsNullOrEmpty(pin))
            {
                parameters.Add(new KeyValuePair<string, string>("oauth_verifier", pin));
            }

            // 名前、値の順にエンコード後のバイト順で並べる
            normalizedRequestParameters = string.Join("&", parameters
                .Select(item => new KeyValuePair<string, string>(UrlEncode(item.Key), UrlEncode(item.Value)))
                .OrderBy(item => item.Key, StringComparer.Ordinal)
                .ThenBy(item => item.Value, StringComparer.Ordinal)
                .Select(item => item.Key + "=" + item.Value));

            // Scheme and host are lowercased. A non-default port is kept, so port 8080 on http
            // appears as host:8080 while 443 on https is left off. The query is excluded because
            // its pairs are already in the parameter string.
            normalizedUrl = url.Scheme.ToLowerInvariant() + "://" + url.Host.ToLowerInvariant();
            if (!url.IsDefaultPort)
            {
                normalizedUrl += ":" + url.Port;
            }
            normalizedUrl += url.AbsolutePath;

            // Both parts are encoded a second time. The '&' between parameters becomes %26, and a
            // %20 inside a value becomes %2520. httpMethod must not be null.
            string signatureBase = httpMethod.ToUpperInvariant() + "&" + UrlEncode(normalizedUrl) + "&" + UrlEncode(normalizedRequestParameters);

            // With no token secret the key still ends in '&', because UrlEncode turns null into an
            // empty string. Every piece is already ASCII after encoding.
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(UrlEncode(consumerSecret) + "&" + UrlEncode(tokenSecret))))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(signatureBase)));
            }
        }
    }
}
