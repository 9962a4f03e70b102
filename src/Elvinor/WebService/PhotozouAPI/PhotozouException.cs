/*
 * Turns a failed reply from the photo service into an exception. The constructor reads the code
 * and msg attributes of the err child of the given element, and Message combines both values into
 * one Japanese text.
 */
using System;
using System.Xml.Linq;

namespace Elvinor.WebService.PhotozouAPI
{
    public class PhotozouException : Exception
    {
        internal PhotozouException(XElement resultFailedXml)
        {
            if (resultFailedXml == null)
            {
                throw new ArgumentNullException("resultFailedXml");
            }

            XElement errXML = resultFailedXml.Element("err");

            if (errXML == null)
            {
                throw new InvalidOperationException("「err」要素が見つかりません。失敗したときのXMLではありません。");
            }


            // The two values are kept exactly as given and are only combined when Message is read.
            ErrorCode = errXML.Attribute("code").Value;
            ErrorMessage = errXML.Attribute("msg").Value;

        }

        public string ErrorCode { get; private set; }
        public string ErrorMessage { get; private set; }
        public override string Message
        {
            get
            {
                return string.Format("フォト蔵のアクセスに失敗しました。Code:{0} Message:{1}", ErrorCode, ErrorMessage);
            }
        }
    }
}
