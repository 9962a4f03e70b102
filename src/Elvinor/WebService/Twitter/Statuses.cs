/*
 * Parses a list of statuses: every status element at any depth of the parsed XML becomes a Status,
 * in document order, and input without any status element gives an empty array.
 */
using System.Linq;
using System.Xml.Linq;

namespace Elvinor.WebService.Twitter
{
    /// <summary>
    /// Twitterでツイートするデータです。
    /// </summary>
    public   class Statuses : DataBase
    {
        internal Statuses(string xml)
            : base(xml)
        {

            var array = from item in XElement.Descendants("status")
                        select new Status(item);




            StatusList = array.ToArray();
        }

        /// <summary>
        /// Status（ツイート）の配列
        /// </summary>
        public Status[] StatusList { get; private set; }
    }
}
