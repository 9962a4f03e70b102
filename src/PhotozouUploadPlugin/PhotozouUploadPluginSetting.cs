/*
 * Stores the upload plugin's settings and moves them to and from XML with XmlSerializer.
 * SettingLoad deserializes the inner XML of a given document and falls back to a fresh instance
 * when that XML is empty or unreadable. ToString writes the current values back as UTF-8 XML text,
 * which can be loaded into a document and read again by SettingLoad.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace PhotozouUploadPlugin
{
    public class PhotozouUploadPluginSetting
    {
        /// <summary>
        /// 指定したXML形式に従って、データを取り出すよ
        /// </summary>
        /// <param name="persistXml"></param>
        /// <returns></returns>
        public static PhotozouUploadPluginSetting SettingLoad(XmlDocument persistXml)
        {
            PhotozouUploadPluginSetting result = null;
            // An empty document skips parsing and yields the defaults: null strings, AlbumID 0 and
            // IsTwitterPost false.
            if (persistXml.InnerXml.Length > 0)
            {
                try
                {
                    // InnerXml is turned back into UTF-8 bytes because the serializer reads from a
                    // stream.
                    using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(persistXml.InnerXml)))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(PhotozouUploadPluginSetting));
                        try
                        {
                            // Deserialize throws InvalidOperationException when the XML does not
                            // match this type; it is swallowed, so result stays null and the
                            // defaults are used.
                            result = (PhotozouUploadPluginSetting)serializer.Deserialize(stream);
                        }
                        catch (InvalidOperationException)
                        {
                        }
                    }
                }
                catch (XmlException)
                {
                }

            }

            //もし取り出すことに失敗したら、データの初期化をする
            if (result == null)
            {
                result = new PhotozouUploadPluginSetting();
            }

            return result;
        }
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create instances while
        /// loading.
        /// </summary>
        public PhotozouUploadPluginSetting(){}

#region プロパティ
        /// <summary>
        /// フォト蔵へのログインに使うメールアドレス
        /// </summary>
        public string MailAddress { get; set; }
        public long AlbumID { get; set; }
        public bool IsTwitterPost { get; set; }

        /// <summary>
        /// TwitterのOAuth認証に成功した時のアクセストークン
        /// </summary>
        public string TwitterOAuthAccessToken { get; set; }

        /// <summary>
        /// TwitterのOAuth認証に成功した時のアクセストークンシークレット
        /// </summary>
        public string TwitterOAuthAccessTokenSecret { get; set; }
#endregion

        /// <summary>
        /// シリアライズを行う
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(PhotozouUploadPluginSetting));
                serializer.Serialize(stream, this);
                // ToArray copies everything written, so the text is complete even though the
                // stream position is at the end.
                return Encoding.UTF8.GetString(stream.ToArray());

            }

        }
    }
}
