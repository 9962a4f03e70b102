/*
 * Wraps one direct_message XML element. The base class receives the element, and the constructor
 * then reads it through the inherited XElement. It takes the id, text, timestamp and both screen
 * names from child elements, and builds Sender and Recipient from the nested sender and recipient
 * elements. Every property is set once here and has a private setter.
 */
using System;
using System.Xml.Linq;

namespace Elvinor.WebService.Twitter
{
    /// <summary>
    /// １件のダイレクトメッセージを格納するオブジェクトです。
    /// </summary>
    public class DirectMessage : DataBase
    {
        internal DirectMessage(XElement element)
            : base(element)
        {
            // Int64.Parse throws on a non-numeric id, and a missing child element makes .Value
            // throw, so malformed input fails construction instead of producing a partly filled
            // object.
            ID = Int64.Parse(XElement.Element("id").Value);
            Text = XElement.Element("text").Value;
            // CreatedAt keeps the raw text as received; no date parsing happens here.
            CreatedAt = XElement.Element("created_at").Value;
            SenderScreenName = XElement.Element("sender_screen_name").Value;
            RecipientScreenName = XElement.Element("recipient_screen_name").Value;
            Sender = new User(XElement.Element("sender"));
            Recipient = new User(XElement.Element("recipient"));
        }

        /// <summary>
        /// メッセージのID
        /// </summary>
        public long ID { get; private set; }

        /// <summary>
        /// メッセージの文章
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// 送信日時
        /// </summary>
        public string CreatedAt { get; private set; }

        /// <summary>
        /// 送信者のユーザー名
        /// </summary>
        public string SenderScreenName { get; private set; }

        /// <summary>
        /// 受信者のユーザー名
        /// </summary>
        public string RecipientScreenName { get; private set; }

        /// <summary>
        /// 送信者
        /// </summary>
        public User Sender { get; private set; }

        /// <summary>
        /// 受信者
        /// </summary>
        public User Recipient { get; private set; }
    }
}
