using Autodesk.Das.Shared.Models;
using Microsoft.AspNetCore.Mvc.Formatters;
using Newtonsoft.Json;

namespace Autodesk.Das.Shared.V1.Tests;

public class IdTests
{
    [Fact]
    public void IdsParseAndPrint()
    {
        var alias = CompositeId.Parse("acme.Box+prod");
        Assert.Equal(("acme", "Box", "prod"), (alias.Owner, alias.Name, alias.Label));
        Assert.Equal("acme.Box+prod", alias.ToString());
        var version = CompositeId.Parse("Box!3");
        Assert.Equal((null, "Box", "3"), (version.Owner, version.Name, version.Label));
        Assert.NotEqual(CompositeId.Parse("Box+3"), version);
        Assert.Null(CompositeId.Parse(" "));

        Assert.Equal("acme.Box+prod", AliasId.Parse("acme", "Box+prod").ToString());
        Assert.Equal("other.Box+$LATEST", AliasId.Parse("acme", "other.Box+$LATEST").ToString());
        Assert.Equal(24, VersionId.Parse("acme.Eng!24").Version);
        Assert.Equal("Box", SimpleId.Parse("Box").ToString());
        Assert.Equal("a_1", new Name("a_1").ToString());
        Assert.True(new[] { new Name("a") }.Contains("a"));
    }

    [Theory]
    [InlineData("a.b.c")]
    [InlineData("Box+")]
    [InlineData("Box+prod!3")]
    [InlineData("Box+aaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaaa")]
    public void BadCompositeIdsAreRefused(string text)
    {
        Assert.Throws<InputFormatterException>(() => CompositeId.Parse(text));
    }

    [Fact]
    public void NarrowerIdsRefuseWhatTheirFormsLack()
    {
        Assert.Throws<InputFormatterException>(() => AliasId.Parse("Box+prod"));
        Assert.Throws<InputFormatterException>(() => AliasId.Parse("acme.$LATEST+prod"));
        Assert.False(AliasId.TryParse(new string('o', 41), "Box+prod", out _));
        Assert.Throws<InputFormatterException>(() => VersionId.Parse("acme.Eng+24"));
        Assert.False(VersionId.TryParse(new string('o', 41), "Eng!24", out _));
        Assert.Throws<InputFormatterException>(() => SimpleId.Parse("acme.Box"));
        Assert.Throws<InputFormatterException>(() => new Name("a-1"));
        Assert.Throws<InputFormatterException>(() => new Name(new string('n', 41)));
    }

    [Fact]
    public void IdsTravelAsJsonStrings()
    {
        Assert.Equal("\"acme.Box+prod\"", JsonConvert.SerializeObject(AliasId.Parse("acme.Box+prod")));
        Assert.Equal(AliasId.Parse("acme.Box+prod"), JsonConvert.DeserializeObject<AliasId>("\"acme.Box+prod\""));
        Assert.Equal(CompositeId.Parse("Box!3"), JsonConvert.DeserializeObject<CompositeId>("\"Box!3\""));
        Assert.Equal("\"acme.Eng!2\"", JsonConvert.SerializeObject(VersionId.Parse("acme.Eng!2")));
        Assert.Equal(SimpleId.Parse("job1"), JsonConvert.DeserializeObject<SimpleId>("\"job1\""));
        Assert.Null(JsonConvert.DeserializeObject<SimpleId>("null"));
        Assert.Throws<InputFormatterException>(() => JsonConvert.DeserializeObject<VersionId>("\"Eng!2\""));
    }
}
