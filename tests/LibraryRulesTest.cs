/*
 * Pins down the enum helpers GetFlagList, GetDescription and GetIsSetFlag, and the XML helper
 * GetElementValue. Access has a zero member and both described and undescribed flags. NoZero has
 * no zero member, a byte base and two names for the value 2, exposing how those cases are handled.
 * The Twitter status enum covers a non-flags enum.
 */
using System;
using System.ComponentModel;
using System.Xml.Linq;
using Elvinor;
using Elvinor.WebService.Twitter;
using Elvinor.XML;
using Xunit;

/// <summary>
/// EnumUtility and the XML helpers.
/// </summary>
public class LibraryRulesTest
{
    [Flags]
    enum Access
    {
        None = 0,
        [Description("読む")] Read = 1,
        [Description("書く")] Write = 2,
        Execute = 4,
    }

    [Flags]
    enum NoZero : byte
    {
        [Description("一")] One = 1,
        Two = 2,
        Second = 2,
    }

    [Fact]
    public void FlagsEnumIsSplitIntoItsFlags()
    {
        // Flags come back highest value first, so Write precedes Read.
        Assert.Equal(new Enum[] { Access.Write, Access.Read }, (Access.Read | Access.Write).GetFlagList());
        // A zero value yields the zero member when the enum defines one.
        Assert.Equal(new Enum[] { Access.None }, Access.None.GetFlagList());
        // An enum without a zero member gives an empty list for 0.
        Assert.Empty(((NoZero)0).GetFlagList());
        // Bit 4 has no member in NoZero, so 5 yields only One and the unnamed bit is dropped.
        Assert.Equal(new Enum[] { NoZero.One }, ((NoZero)5).GetFlagList());
        // Two and Second share the value 2, and it appears only once in the list.
        Assert.Equal(new Enum[] { NoZero.Two, NoZero.One }, ((NoZero)3).GetFlagList());
    }

    [Fact]
    public void DescriptionsAreJoinedInAscendingOrder()
    {
        // Descriptions are joined with ", " from the lowest flag up, the reverse of GetFlagList's
        // order.
        Assert.Equal("読む, 書く", (Access.Read | Access.Write).GetDescription());
        // An undescribed flag contributes nothing when other set flags have descriptions, while a
        // lone undescribed member falls back to its name.
        Assert.Equal("読む", (Access.Read | Access.Execute).GetDescription());
        Assert.Equal("Execute", Access.Execute.GetDescription());
        Assert.Equal("指定されたURIは存在しないか、ユーザーが見つかりません。", TwitterAPIResponseDescription.NotFound.GetDescription());
    }

    [Fact]
    public void IsSetFlagTestsBitsOnFlagsAndEqualityOtherwise()
    {
        Assert.True((Access.Read | Access.Write).GetIsSetFlag(Access.Write));
        Assert.False(Access.Read.GetIsSetFlag(Access.Write));
        // A non-flags value is returned whole.
        Assert.Equal(new Enum[] { TwitterAPIResponseDescription.OK }, TwitterAPIResponseDescription.OK.GetFlagList());
        Assert.True(TwitterAPIResponseDescription.OK.GetIsSetFlag(TwitterAPIResponseDescription.OK));
        // GetIsSetFlag uses equality here. Bitwise, 502 & 400 is 400, so a bit test would report
        // BadRequest as set.
        Assert.False(TwitterAPIResponseDescription.BadGateway.GetIsSetFlag(TwitterAPIResponseDescription.BadRequest));
    }

    [Fact]
    public void GetElementValueFallsBack()
    {
        // Fixture with a text element, an empty element and an element holding two children.
        XElement user = XElement.Parse("<user><name>太郎</name><geo/><place><a>x</a><b>y</b></place></user>");

        Assert.Equal("太郎", user.GetElementValue("name"));
        // A missing element gives null, or the supplied default.
        Assert.Null(user.GetElementValue("missing"));
        Assert.Equal("0", user.GetElementValue("missing", "0"));
        // An empty element returns its empty value rather than the default, unless the third
        // argument is true.
        Assert.Equal("", user.GetElementValue("geo", "0"));
        Assert.Equal("0", user.GetElementValue("geo", "0", true));
        // Value concatenates all descendant text, so place gives "xy".
        Assert.Equal("xy", user.GetElementValue("place"));
        Assert.Equal("太郎xy", new XDocument(user).GetElementValue("user"));
        // On a document only the root element is matched, so the nested name falls back to the
        // default.
        Assert.Equal("none", new XDocument(user).GetElementValue("name", "none"));
    }
}
