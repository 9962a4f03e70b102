using System.Web;

namespace Elvinor.WebService.Twitter
{
    public abstract class TwitterClient
    {
        internal const string TwitterURL = @"https://twitter.com/{0}.{1}";

        public TwitterClient()
        {
        }


        public string APIFormatString { get { return "xml"; } }

    }
}
