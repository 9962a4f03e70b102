/*
 * Runs PhotozouAPI against a running service, covering the Nop login check, album list fields,
 * multipart photo upload, failure replies and album URL building. Parallel runs are disabled for
 * the whole assembly because tests share server-side state, such as the album photo count that
 * PhotoAdd raises.
 */
using System.IO;
using System.Linq;
using System.Text;
using Elvinor.WebService.PhotozouAPI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// PhotozouAPI against the Photozou stand-in (stubs/with-stand-ins.sh starts it).
/// </summary>
public class PhotozouAPITest
{
    /// <summary>
    /// xUnit creates a new instance per test, so each test gets its own API object with the same
    /// valid credentials.
    /// </summary>
    readonly PhotozouAPI api = new PhotozouAPI("taro@example.com", "taro-pass");

    [Fact]
    public void NopReturnsTheLoggedInUser()
    {
        Assert.Equal(1001, api.Nop());
    }

    [Fact]
    public void AlbumListHasEveryField()
    {
        Album[] albums = api.GetPhotoAlbumList();

        // Albums arrive in ID order, and the second carries every field, including an empty
        // description.
        Assert.Equal(new long[] { 2001, 2002 }, albums.Select(album => album.AlbumID));
        Album family = albums[1];
        Assert.Equal(1001, family.UserID);
        Assert.Equal("家族", family.Name);
        Assert.Equal("", family.Description);
        Assert.Equal("deny", family.PermType);
        Assert.Equal("date", family.OrderType);
        Assert.Equal("家族だけに公開", family.PermMessage);
        Assert.Equal("album2002@upload.example.com", family.UploadMailAddress);
    }

    [Fact]
    public void PhotoAddStoresThePhotoInTheAlbum()
    {
        int before = api.GetPhotoAlbumList()[0].PhotoNum;

        // The first body holds text shaped like a multipart boundary line. Both calls pass tag
        // lists with empty or null entries, and the second passes a null description; each must
        // still upload.
        var result = api.PhotoAdd(new MemoryStream(Encoding.ASCII.GetBytes("\r\n--not-a-boundary\r\n")), "海.jpg", "image/jpeg", "2001", "海の写真", new[] { "海", "", "夏" });
        var untagged = api.PhotoAdd(new MemoryStream(new byte[] { 1 }), "空.png", "image/png", "2001", null, new[] { "", null });

        // The page URL sits under user 1001 and ends with the returned photo_id.
        Assert.Matches(@"^http://photozou\.jp/photo/show/1001/\d+$", result["url"]);
        Assert.EndsWith("/" + result["photo_id"], result["url"]);
        Assert.Contains("large", result["large_tag"]);
        Assert.Contains("medium", result["medium_tag"]);
        Assert.NotEqual(result["photo_id"], untagged["photo_id"]);
        // Both uploads count, so the album grows by exactly two.
        Assert.Equal(before + 2, api.GetPhotoAlbumList()[0].PhotoNum);
    }

    [Fact]
    public void FailReplyIsRaisedWithCodeAndMessage()
    {
        // Album 2101 belongs to another user. The failure reply becomes a PhotozouException
        // carrying its code and message, and Message embeds the code.
        var error = Assert.Throws<PhotozouException>(() => api.PhotoAdd(new MemoryStream(new byte[] { 1 }), "a.png", "image/png", "2101", null, null));

        Assert.Equal("ERROR_ALBUM", error.ErrorCode);
        Assert.Equal("album 2101 is not this user's", error.ErrorMessage);
        Assert.Contains("Code:ERROR_ALBUM", error.Message);
    }

    [Fact]
    public void WrongPasswordIsRefused()
    {
        // A bad password surfaces on the first call as ERROR_AUTH.
        var error = Assert.Throws<PhotozouException>(() => new PhotozouAPI("taro@example.com", "wrong").Nop());

        Assert.Equal("ERROR_AUTH", error.ErrorCode);
    }

    [Fact]
    public void AlbumURLNeedsBothIDs()
    {
        // GetAlbumURL joins the user ID and album ID into the list path, and a null ID raises
        // ArgumentNullException.
        Assert.Equal("http://photozou.jp/photo/list/1001/2001", PhotozouAPI.GetAlbumURL("1001", "2001"));
        Assert.Throws<System.ArgumentNullException>(() => PhotozouAPI.GetAlbumURL(null, "2001"));
    }
}
