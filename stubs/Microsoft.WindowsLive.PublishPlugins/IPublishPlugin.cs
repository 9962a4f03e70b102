// A stand-in for the interfaces that the desktop photo gallery host hands to a publish plug-in.
// The host's own assembly can't be had here; this holds only the members that the plug-in
// implements or calls, so that the plug-in builds and a small host program can drive it.
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace Microsoft.WindowsLive.PublishPlugins
{
    /// <summary>
    /// What the host calls on a publish plug-in.
    /// </summary>
    public interface IPublishPlugin
    {
        bool ShowConfigurationSettings(IWin32Window parentWindow, XmlDocument sessionXml, XmlDocument persistXml, IPublishProperties publishProperties);

        bool PublishItem(IWin32Window parentWindow, string mediaObjectId, Stream stream, XmlDocument sessionXml, IPublishProperties publishProperties, IPublishProgressCallback callback, EventWaitHandle cancelEvent);

        bool HasPublishResults(XmlDocument sessionXml);

        void LaunchPublishResults(XmlDocument sessionXml);

        bool HasSummaryInformation(XmlDocument sessionXml);

        void ShowSummaryInformation(IWin32Window parentWindow, XmlDocument sessionXml);
    }

    /// <summary>
    /// Information on the chosen provider; the plug-in reads none of it.
    /// </summary>
    public interface IPublishProperties
    {
    }

    /// <summary>
    /// The host's progress callback; the plug-in calls none of it.
    /// </summary>
    public interface IPublishProgressCallback
    {
    }
}
