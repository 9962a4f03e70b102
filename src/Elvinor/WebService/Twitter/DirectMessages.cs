/*
 * Takes a response as XML text. Every direct_message element at any depth below the parsed root
 * becomes a DirectMessage, in document order, and a response without any gives an empty array.
 */
using System.Linq;

namespace Elvinor.WebService.Twitter
{
    /// <summary>
    /// ダイレクトメッセージの一覧です。
    /// </summary>
    public class DirectMessages : DataBase
    {
        internal DirectMessages(string xml)
            : base(xml)
        {
            DirectMessageList = XElement.Descendants("direct_message").Select(item => new DirectMessage(item)).ToArray();
        }

        /// <summary>
        /// ダイレクトメッセージの配列
        /// </summary>
        public DirectMessage[] DirectMessageList { get; private set; }
    }
}
