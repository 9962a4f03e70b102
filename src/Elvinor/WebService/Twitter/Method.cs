/*
 * HTTP verbs whose names are sent verbatim, so members must stay uppercase.
 */
namespace Elvinor.WebService.Twitter
{
    /// <summary>
    /// HTTPのリクエストメソッド。ToString()がそのまま送信されます。
    /// </summary>
    internal enum Method
    {
        GET,
        POST,
    }
}
