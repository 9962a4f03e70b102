/*
 * Drives the upload plug-in the way its host does: ShowConfigurationSettings with its login and
 * settings dialogs, then PublishItem per item, against running services. Answering runs each call
 * while a WinForms timer polls the open forms. The login dialog gets fixed credentials or is
 * cancelled, the settings dialog gets a scripted step, and any other form is recorded by its title
 * and closed. Each test starts with a fresh plug-in, session and persist document. It checks what
 * lands in PublishParameters, the saved settings, album photo counts and the Twitter timeline.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Elvinor.WebService.PhotozouAPI;
using Elvinor.WebService.Twitter;
using PhotozouUploadPlugin;
using Xunit;

/// <summary>
/// The plug-in as the host drives it, against both stand-ins (stubs/with-stand-ins.sh starts them).
/// </summary>
public class PublishPluginTest
{
    /// <summary>
    /// Four items: a PNG image with a title and keywords, a text document, a TIFF image and a JPEG
    /// image. PublishParameters starts empty.
    /// </summary>
    const string NewSession =
        "<PhotoGalleryPublishSession><PublishParameters /><ItemSet>" +
        "<Item id=\"1\"><OriginalFileName>sunset.png</OriginalFileName><OriginalFileExtension>.PNG</OriginalFileExtension><PerceivedType>image</PerceivedType><Title>夕焼け</Title><KeywordSet><Keyword>空</Keyword><Keyword>夕方</Keyword></KeywordSet></Item>" +
        "<Item id=\"2\"><OriginalFileName>notes.txt</OriginalFileName><OriginalFileExtension>.txt</OriginalFileExtension><PerceivedType>document</PerceivedType><Title></Title><KeywordSet /></Item>" +
        "<Item id=\"3\"><OriginalFileName>scan.tif</OriginalFileName><OriginalFileExtension>.tif</OriginalFileExtension><PerceivedType>image</PerceivedType><Title></Title><KeywordSet /></Item>" +
        "<Item id=\"4\"><OriginalFileName>beach.jpg</OriginalFileName><OriginalFileExtension>.jpg</OriginalFileExtension><PerceivedType>image</PerceivedType><Title></Title><KeywordSet /></Item>" +
        "</ItemSet></PhotoGalleryPublishSession>";

    readonly PhotozouUploadPlugin.PhotozouUploadPlugin plugin = new PhotozouUploadPlugin.PhotozouUploadPlugin();
    readonly XmlDocument session = new XmlDocument();
    readonly XmlDocument persist = new XmlDocument();
    readonly List<string> messageBoxes = new List<string>();
    /// <summary>
    /// Address the login dialog showed before the timer overwrote it, used to check the prefill.
    /// </summary>
    string prefilledMailAddress;

    public PublishPluginTest()
    {
        session.LoadXml(NewSession);
    }

    static T Find<T>(Form form, string name) where T : Control
    {
        // Single fails the lookup if a name is missing or duplicated, and the true argument
        // searches nested controls.
        return (T)form.Controls.Find(name, true).Single();
    }

    /// <summary>
    /// Runs a call of the plug-in while a timer answers each dialog as a person would; message
    /// boxes are noted and closed.
    /// </summary>
    T Answering<T>(string password, Action<SettingForm> setting, Func<T> run)
    {
        // Handled forms are remembered, so a form still open on a later tick is not answered
        // twice.
        var seen = new HashSet<Form>();
        // A WinForms Timer fires through the message loop that the modal dialogs pump while run
        // blocks, so ticks reach the dialogs.
        using (var timer = new Timer { Interval = 50 })
        {
            timer.Tick += (sender, e) =>
            {
                // Only visible forms count. ToArray takes a snapshot because answering closes
                // forms during the loop.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(form => form.Visible && seen.Add(form)).ToArray())
                {
                    if (form is LoginSettingForm)
                    {
                        prefilledMailAddress = Find<TextBox>(form, "mailAddressTextBox").Text;
                        Find<TextBox>(form, "mailAddressTextBox").Text = "taro@example.com";
                        Find<TextBox>(form, "passwordTextBox").Text = password;
                        // A null password means cancel, letting a test abandon the login.
                        Find<Button>(form, password == null ? "cancelButton" : "okButton").PerformClick();
                    }
                    else if (form is SettingForm)
                    {
                        // Answered after this tick, so that the timer can close a message box that a
                        // step opens; a step that throws cancels the dialog instead of leaving it open.
                        form.BeginInvoke((Action)(() =>
                        {
                            try
                            {
                                setting((SettingForm)form);
                            }
                            catch (Exception)
                            {
                                form.Close();
                            }
                        }));
                    }
                    else
                    {
                        // Every other visible form is recorded by its title and closed.
                        messageBoxes.Add(form.Text);
                        form.Close();
                    }
                }
            };
            timer.Start();
            return run();
        }
    }

    bool Configure(string password, Action<SettingForm> setting)
    {
        // Runs configuration with this fixture's session and persist documents, which later calls
        // reuse.
        return Answering(password, setting, () => plugin.ShowConfigurationSettings(null, session, persist, null));
    }

    /// <summary>
    /// Chooses the album, authorizes Twitter with the PIN from the authorize page, and says OK.
    /// </summary>
    static Action<SettingForm> Choose(long albumID, bool isTwitterPost)
    {
        return form =>
        {
            var albums = Find<ComboBox>(form, "albumComboBox");
            // Single throws when the album is not listed, which makes Answering close the dialog.
            albums.SelectedItem = albums.Items.Cast<Album>().Single(album => album.AlbumID == albumID);
            if (isTwitterPost)
            {
                Find<Button>(form, "authorizeButton").PerformClick();
                // The PIN is read from the authorize URL the dialog shows, so the authorize click
                // must already have filled urlTextBox.
                Find<TextBox>(form, "pinTextBox").Text = TwitterClientTest.ReadPin(Find<TextBox>(form, "urlTextBox").Text);
                Find<Button>(form, "pinButton").PerformClick();
            }
            // The check box is set after authorizing, and OK then closes with DialogResult.OK.
            Find<CheckBox>(form, "twitterPostCheckBox").Checked = isTwitterPost;
            Find<Button>(form, "okButton").PerformClick();
        };
    }

    XElement Parameters()
    {
        // Reparses the host session to see what the plug-in wrote under PublishParameters.
        return XDocument.Parse(session.InnerXml).Root.Element("PublishParameters");
    }

    bool Publish(string id)
    {
        // Publishing needs no dialog answers; a four-byte stream serves as the file.
        return Answering(null, null, () => plugin.PublishItem(null, id, new MemoryStream(new byte[] { 0x89, 0x50, 0x4E, 0x47 }), session, null, null, null));
    }

    static int PhotoCount(long albumID)
    {
        // Logs in afresh each time, so the count reflects the service's current state.
        return new PhotozouAPI("taro@example.com", "taro-pass").GetPhotoAlbumList().Single(album => album.AlbumID == albumID).PhotoNum;
    }

    [Fact]
    public void ConfigureWritesSessionAndSettings()
    {
        Assert.True(Configure("taro-pass", Choose(2002, true)));

        XElement parameters = Parameters();
        Assert.Equal("taro@example.com", parameters.Element("MailAddress").Value);
        Assert.Equal("taro-pass", parameters.Element("Password").Value);
        Assert.Equal("1001", parameters.Element("UserID").Value);
        Assert.Equal("2002", parameters.Element("AlbumID").Value);
        Assert.Equal("true", parameters.Element("IsTwitterPost").Value);
        // UploadCount starts at zero, and persist keeps the same access token as the session.
        Assert.Equal("0", parameters.Element("UploadCount").Value);
        PhotozouUploadPluginSetting saved = PhotozouUploadPluginSetting.SettingLoad(persist);
        Assert.Equal(2002, saved.AlbumID);
        Assert.True(saved.IsTwitterPost);
        Assert.Equal(parameters.Element("TwitterOAuthAccessToken").Value, saved.TwitterOAuthAccessToken);
        Assert.StartsWith("5001-", saved.TwitterOAuthAccessToken);
    }

    [Fact]
    public void SavedSettingsPrefillTheNextConfiguration()
    {
        Assert.True(Configure("taro-pass", Choose(2002, true)));
        // First run: nothing is saved yet, so the login box starts empty.
        Assert.Equal("", prefilledMailAddress);
        string token = PhotozouUploadPluginSetting.SettingLoad(persist).TwitterOAuthAccessToken;
        session.LoadXml(NewSession);
        Album album = null;
        bool isTwitterPost = false;

        Assert.True(Configure("taro-pass", form =>
        {
            album = form.SelectAlbum;
            isTwitterPost = form.IsTwitterPost;
            Find<Button>(form, "okButton").PerformClick();
        }));

        Assert.Equal("taro@example.com", prefilledMailAddress);
        Assert.Equal(2002, album.AlbumID);
        Assert.True(isTwitterPost);
        // Accepting without re-authorizing carries the saved token into the new session.
        Assert.Equal(token, Parameters().Element("TwitterOAuthAccessToken").Value);

        // Authorizing again over the saved token gives a new one.
        session.LoadXml(NewSession);
        Assert.True(Configure("taro-pass", Choose(2002, true)));
        // Authorizing over a saved token raises no error box and yields a different token.
        Assert.Empty(messageBoxes);
        string newToken = PhotozouUploadPluginSetting.SettingLoad(persist).TwitterOAuthAccessToken;
        Assert.StartsWith("5001-", newToken);
        Assert.NotEqual(token, newToken);
    }

    [Fact]
    public void PublishUploadsEachPhotoAndTweetsOnce()
    {
        Assert.True(Configure("taro-pass", Choose(2002, true)));
        int before = PhotoCount(2002);

        // Assert.Equal enumerates the Select, so items are published in order. Items 2 and 3
        // return false, and 1 and 4 upload.
        Assert.Equal(new[] { true, false, false, true }, new[] { "1", "2", "3", "4" }.Select(Publish));

        Assert.Equal(before + 2, PhotoCount(2002));
        XElement parameters = Parameters();
        // UploadCount counts only uploaded items, and FirstUploadItem holds the first photo's page
        // URL.
        Assert.Equal("2", parameters.Element("UploadCount").Value);
        string firstURL = parameters.Element("FirstUploadItem").Value;
        Assert.Matches(@"^http://photozou\.jp/photo/show/1001/\d+$", firstURL);
        var twitter = new OAuthTwitterClient(TwitterClientTest.ConsumerKey, TwitterClientTest.ConsumerSecret, parameters.Element("TwitterOAuthAccessToken").Value, parameters.Element("TwitterOAuthAccessTokenSecret").Value);
        // The newest status holds the album URL, the first photo's URL and the number of further
        // photos, here one, on lines joined by "\n".
        Assert.Equal(
            string.Format("フォト蔵に写真を投稿しました。{0}アルバム：http://photozou.jp/photo/list/1001/2002{0}最初の写真：{1}{0}他1枚", "\n", firstURL),
            twitter.API_Statuses_UserTimeline().StatusList[0].Text);
        Assert.Empty(messageBoxes);
    }

    [Fact]
    public void OtherTypesAreSkipped()
    {
        Assert.True(Configure("taro-pass", Choose(2001, false)));
        int before = PhotoCount(2001);

        // Items that are not uploaded return false and leave both the album and the session
        // untouched; without an upload, UploadCount is never written.
        Assert.False(Publish("2"));
        Assert.False(Publish("3"));

        Assert.Equal(before, PhotoCount(2001));
        Assert.Null(Parameters().Element("UploadCount"));
    }

    [Fact]
    public void FailedLoginOrCancelSavesNothing()
    {
        // A wrong password shows one box titled Error and makes configuration return false.
        Assert.False(Configure("wrong", Choose(2001, false)));
        Assert.Equal(new[] { "Error" }, messageBoxes);

        // Cancelling at the login or at the settings dialog also returns false.
        Assert.False(Configure(null, Choose(2001, false)));
        Assert.False(Configure("taro-pass", form => Find<Button>(form, "cancelButton").PerformClick()));

        // After all three failures, persist is still empty and PublishParameters has no children.
        Assert.Equal("", persist.InnerXml);
        Assert.Empty(Parameters().Elements());
    }

    [Fact]
    public void AlbumPageIsOffered()
    {
        Assert.True(Configure("taro-pass", Choose(2001, false)));

        // After configuring, the plug-in reports results to launch. LaunchPublishResults is only
        // required not to throw.
        Assert.True(plugin.HasPublishResults(session));
        plugin.LaunchPublishResults(session);
    }
}
