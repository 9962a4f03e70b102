/*
 * Holds one status read from XML. Both constructors pass their input to the base class and then
 * run Initialize, which copies child elements of the parsed element into read-only properties and
 * builds the nested User from the user child.
 */
using System;
using Elvinor.XML;
using System.Linq.Expressions;
using System.Xml.Linq;

namespace Elvinor.WebService.Twitter
{
    /// <summary>
    /// １ツイートのデータを格納するオブジェクトです。
    /// </summary>
    public   class Status : DataBase
    {
        internal Status(string xml)
            : base(xml)
        {
            Initialize();
        }

        internal Status(XElement element)
            : base(element)
        {
            Initialize();
        }

        void Initialize()
        {
            // Every child except retweeted_status is read directly, so each one must be present;
            // retweeted_status yields null when it is absent.
            CreatedAt = XElement.Element("created_at").Value;
            // id, truncated and favorited are parsed, so they must hold an integer or true/false
            // (case-insensitive).
            ID = Int64.Parse(XElement.Element("id").Value);
            Text = XElement.Element("text").Value;
            Source = XElement.Element("source").Value;
            Truncated = bool.Parse(XElement.Element("truncated").Value);
            InReplyToStatusID = XElement.Element("in_reply_to_status_id").Value;
            InReplyToUserID = XElement.Element("in_reply_to_user_id").Value;
            Favorited = bool.Parse(XElement.Element("favorited").Value);
            InReplyToScreenName = XElement.Element("in_reply_to_screen_name").Value;
            RetweetedStatus = Elvinor.XML.XML.GetElementValue(XElement, "retweeted_status");


            // The user child is passed on as an element, and User parses its fields.
            User = new User(XElement.Element("user"));

            // These four are kept as the element's text, which for an element with children is all
            // nested text joined together.
            Geo = XElement.Element("geo").Value;
            Coordinates = XElement.Element("coordinates").Value;
            Place = XElement.Element("place").Value;
            Contributors = XElement.Element("contributors").Value;
        }

        /// <summary>
        /// ツイートのID
        /// </summary>
        public long ID { get; private set; }

        /// <summary>
        /// 投稿日時
        /// </summary>
        public string CreatedAt { get; private set; }

        /// <summary>
        /// ツイート文章。
        /// </summary>
        public string Text { get; private set; }

        /// <summary>
        /// ツイートで使用されているソフトウェア（Webアプリケーションとか含む）
        /// </summary>
        public string Source { get; private set; }

        /// <summary>
        /// 切断しているかどうか。
        /// </summary>
        public bool Truncated { get; private set; }

        public string InReplyToStatusID { get; private set; }
        /// <summary>
        /// 返信元のユーザーのID
        /// </summary>
        public string InReplyToUserID { get; private set; }

        /// <summary>
        /// お気に入り状態かどうか
        /// </summary>
        public bool Favorited { get; private set; }

        /// <summary>
        /// 返信元のユーザー名
        /// </summary>
        public string InReplyToScreenName { get; private set; }

        /// <summary>
        /// Text of the retweeted_status element, or null when there is no such element.
        /// </summary>
        public string RetweetedStatus { get; private set; }

        /// <summary>
        /// ツイートをしたユーザー自身のデータを格納するオブジェクト
        /// </summary>
        public User User { get; private set; }

        //とりあえずstring
        public string Geo { get; private set; }
        public string Coordinates { get; private set; }
        public string Place { get; private set; }
        public string Contributors { get; private set; }
    }
}
