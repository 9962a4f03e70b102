using System.Xml.Linq;

namespace Elvinor.WebService.Twitter
{
    /// <summary>
    /// APIから返されたXMLを格納するデータの基底クラスです。
    /// </summary>
    public abstract class DataBase
    {
        /// <summary>
        /// XMLの文字列から生成します。
        /// </summary>
        /// <param name="xml">XMLの文字列</param>
        protected DataBase(string xml)
            : this(XElement.Parse(xml))
        {
        }

        /// <summary>
        /// XMLの要素から生成します。
        /// </summary>
        /// <param name="element">XMLの要素</param>
        protected DataBase(XElement element)
        {
            XElement = element;
        }

        /// <summary>
        /// 元になったXMLの要素
        /// </summary>
        protected XElement XElement { get; private set; }
    }
}
