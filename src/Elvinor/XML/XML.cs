/*
 * Offers extension methods that read the text of a named child element with a fallback. Both
 * overloads work the same way; the XDocument one can only find the root element, because that is a
 * document's only element child.
 */
using System.Xml.Linq;

namespace Elvinor.XML
{
    public static class XML
    {
        /// <summary>
        /// 指定したXElement（XMLの１要素を表すオブジェクト）から
        /// 指定した要素の値を取り出します。要素が見つからない場合は第３引数の値を返します。第4引数をtrueにした場合はnullまたはEmptyの場合も第３引数の値を返します
        /// </summary>
        /// <param name="element"></param>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <param name="isNullOrEmpty"></param>
        /// <returns></returns>
        public static string GetElementValue(this XElement element, string name, string defaultValue = null, bool isNullOrEmpty = false)
        {
            // Element returns the first direct child with this name, not a deeper descendant.
            XElement childElement = element.Element(name);
            if (childElement == null)
                return defaultValue;
            // Value joins all descendant text; for an empty element it is "", never null.
            string result = childElement.Value;
            // Example: for <a><b/></a>, name b and default "x", this returns "" when isNullOrEmpty
            // is false and "x" when it is true. A missing b returns "x" either way.
            if (isNullOrEmpty && string.IsNullOrEmpty(result))
                return defaultValue;

            return result;
        }
        /// <summary>
        /// 指定したXDocument（XMLのルート要素を表すオブジェクト）から
        /// 指定した要素の値を取り出します。要素が見つからない場合は第３引数の値を返します。第4引数をtrueにした場合はnullまたはEmptyの場合も第３引数の値を返します
        /// </summary>
        /// <param name="element"></param>
        /// <param name="name"></param>
        /// <param name="defaultValue"></param>
        /// <param name="isNullOrEmpty"></param>
        /// <returns></returns>
        public static string GetElementValue(this XDocument element, string name, string defaultValue = null, bool isNullOrEmpty = false)
        {
            XElement childElement = element.Element(name);
            if (childElement == null)
                return defaultValue;
            string result = childElement.Value;
            if (isNullOrEmpty && string.IsNullOrEmpty(result))
                return defaultValue;

            return result;
        }
    }
}
