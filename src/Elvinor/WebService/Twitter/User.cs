/*
 * Reads one user element into read-only properties. Most fields come straight from child elements
 * and are parsed where typed, so those children must exist and hold valid text. utc_offset and the
 * flags protected, notifications, geo_enabled, verified, following and contributors_enabled go
 * through GetElementValue with a default instead, so a missing or empty element reads as 0 or
 * False.
 */
using System;
using System.Xml.Linq;

namespace Elvinor.WebService.Twitter
{
    /// <summary>
    /// ユーザー情報を格納するクラスです。
    /// </summary>
    public   class User : DataBase
    {

        /// <summary>
        /// Status passes its user child here.
        /// </summary>
        internal User(XElement elements)
            : base(elements)
        {
            //現在は、とりあえず、特にシリアライズ化を行わない。
            ID = Int64.Parse( XElement.Element("id").Value);
            Name = XElement.Element("name").Value;
            ScreenName = XElement.Element("screen_name").Value;
            Location = XElement.Element("location").Value;
            Description = XElement.Element("description").Value;
            ProfileImageUrl = XElement.Element("profile_image_url").Value;
            Url = XElement.Element("url").Value;
            // Example: <protected></protected> gives "", which is replaced by "False", so
            // Protected is false; <protected>true</protected> gives true.
            Protected = bool.Parse (Elvinor.XML.XML.GetElementValue(XElement, "protected", bool.FalseString, true));
            // The counts use int.Parse directly, so an empty followers_count element throws
            // FormatException rather than reading as 0.
            FollowersCount =int.Parse( XElement.Element("followers_count").Value);
            ProfileBackgroundColor = XElement.Element("profile_background_color").Value;
            ProfileTextColor = XElement.Element("profile_text_color").Value;
            ProfileLinkColor = XElement.Element("profile_link_color").Value;
            ProfileSidebarFillColor = XElement.Element("profile_sidebar_fill_color").Value;
            ProfileSidebarBorderColor = XElement.Element("profile_sidebar_border_color").Value;
            FriendsCount = int.Parse( XElement.Element("friends_count").Value);
            CreatedAt = XElement.Element("created_at").Value;
            FavouritesCount = int.Parse( XElement.Element("favourites_count").Value);
            // A missing or empty utc_offset reads as 0; "-18000" reads as -18000.
            UTCOffset = long.Parse (Elvinor.XML.XML.GetElementValue(XElement, "utc_offset", "0", true));
            TimeZone = XElement.Element("time_zone").Value;
            ProfileBackgroundImageUrl = XElement.Element("profile_background_image_url").Value;
            // Parsed directly, unlike the flags around it, so profile_background_tile has no
            // default.
            ProfileBackgroundTile = bool.Parse (XElement.Element("profile_background_tile").Value);
            Notifications = bool.Parse (Elvinor.XML.XML.GetElementValue(XElement, "notifications", bool.FalseString, true));
            GeoEnabled = bool.Parse(Elvinor.XML.XML.GetElementValue(XElement, "geo_enabled", bool.FalseString, true));
            Verified = bool.Parse (Elvinor.XML.XML.GetElementValue(XElement, "verified", bool.FalseString, true));
            Following = bool.Parse (Elvinor.XML.XML.GetElementValue(XElement, "following", bool.FalseString, true));
            StatusesCount = int.Parse (XElement.Element("statuses_count").Value);
            Lang = XElement.Element("lang").Value;
            ContributorsEnabled = bool.Parse (Elvinor.XML.XML.GetElementValue(XElement, "contributors_enabled", bool.FalseString, true));
        }

        /// <summary>
        /// このユーザーのID
        /// </summary>
        public long ID { get; private set; }

        /// <summary>
        /// ユーザーの名前
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Twitterで使っているユーザー名のこと。
        /// </summary>
        public string ScreenName { get; private set; }

        /// <summary>
        /// ユーザーの位置情報？
        /// </summary>
        public string Location { get; private set; }

        /// <summary>
        /// ユーザーの説明欄に書かれている自己紹介など。
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// プロフィール画像のURL。
        /// </summary>
        public string ProfileImageUrl { get; private set; }

        /// <summary>
        /// Webサイトへのリンク。
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// ユーザーのステータスが保護されているどうか。
        /// </summary>
        public bool Protected { get; private set; }

        /// <summary>
        /// フォロワー数。
        /// </summary>
        public int FollowersCount { get; private set; }

        /// <summary>
        /// The colour fields hold the raw text of their elements.
        /// </summary>
        public string ProfileBackgroundColor { get; private set; }
        public string ProfileTextColor { get; private set; }
        public string ProfileLinkColor { get; private set; }
        public string ProfileSidebarFillColor { get; private set; }
        public string ProfileSidebarBorderColor { get; private set; }
        public int FriendsCount { get; private set; }

        /// <summary>
        /// Twitterの使用を開始した日時
        /// </summary>
        public string CreatedAt { get; private set; }
        public int FavouritesCount { get; private set; }

        /// <summary>
        /// 世界標準時との時差
        /// </summary>
        public long UTCOffset { get; private set; }
        /// <summary>
        /// 地方名
        /// </summary>
        public string TimeZone { get; private set; }
        public string ProfileBackgroundImageUrl { get; private set; }
        public bool ProfileBackgroundTile { get; private set; }
        /// <summary>
        /// Notifications, GeoEnabled and Following are false when their elements are empty or
        /// missing.
        /// </summary>
        public bool Notifications { get; private set; }
        public bool GeoEnabled { get; private set; }
        /// <summary>
        /// Twitterに認証されているかどうか（信じていいのかw）
        /// </summary>
        public bool Verified { get; private set; }
        public bool Following { get; private set; }
        public int StatusesCount { get; private set; }
        public string Lang { get; private set; }
        public bool ContributorsEnabled { get; private set; }
    }
}
