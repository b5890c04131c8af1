using Autodesk.Das.Shared.Models;
using Autodesk.Das.Shared.Utility;

namespace Autodesk.Das.Shared.V1.Tests;

public class VariableExpanderTests
{
    /// <summary>
    /// Resolves names from fixed dictionaries and paths as "kind:name".
    /// </summary>
    private class Context : VariableExpander.IContext
    {
        public Dictionary<string, IBoundArgument> Arguments = new();
        public Dictionary<string, ISetting> Settings = new();

        public IBoundArgument GetArgumentAt(string name) => Arguments.GetValueOrDefault(name);
        public Job.BoundDownloadable GetAppBundleAt(string name) =>
            name == "App" ? new Job.BoundDownloadable(VersionId.Parse("acme.App!1"), new Uri("http://example.com")) : null;
        public ISetting GetSettingAt(string name) => Settings.GetValueOrDefault(name);
        public string GetPathFor(string name, StringArgument arg) => "text:" + name;
        public string GetPathFor(string name, BoundXrefTreeArgument arg) => "xref:" + name;
        public string GetPathFor(string name, StringSetting setting) => "setting:" + name;
        public string GetPathFor(string name, UrlSetting setting) => "url:" + name;
        public string GetPathFor(string name, Job.BoundDownloadable code) => "app:" + name;
        public string GetPathFor(string name, Job.BoundDownloadableEngine code) => "engine/";
    }

    [Fact]
    public void PlaceholdersExpandAgainstTheContext()
    {
        var context = new Context();
        context.Arguments["in"] = new BoundXrefTreeArgument(new Uri("http://example.com/in"), null, Verb.Get, null);
        context.Arguments["t"] = new StringArgument("hello");
        context.Settings["s"] = new StringSetting("sv");
        context.Settings["u"] = new UrlSetting(new Uri("http://example.com/u"), null, Verb.Get);

        Assert.Equal("xref:in text:t hello setting:s sv url:u app:App engine/x",
            VariableExpander.ExpandVariables(context,
                "$(args[in].path) $(args[t].path) $(args[t].value) $(settings[s].path) $(settings[s].value) $(settings[u].path) $(appbundles[App].path) $(engine.path)x"));

        var error = Assert.Throws<ArgumentException>(() =>
            new VariableExpander(context).ExpandVariables("$(args[in].value) $(args[none].path) $(engine[x].path) $(args.path) $(args[in])"));
        var lines = error.Message.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(5, lines.Length);
        Assert.Contains("action 'value'", lines[0]);
        Assert.Contains("index 'none'", lines[1]);
        Assert.Contains("should not have an indexer", lines[2]);
        Assert.Contains("requires an indexer", lines[3]);
        Assert.Contains("requires an action", lines[4]);
    }

    [Fact]
    public void CommandLineIsValidatedAgainstTheActivity()
    {
        var parameters = new Dictionary<Name, Parameter>
        {
            [new Name("in")] = new Parameter(Verb.Get, null, null),
            [new Name("text")] = new Parameter(Verb.Read, null, null),
        };
        var settings = new Dictionary<Name, ISetting> { [new Name("s")] = new StringSetting("v") };
        var apps = new[] { AliasId.Parse("acme.App+prod") };
        var good = new Activity("acme.A+prod", null, null, AliasId.Parse("acme.Eng+prod"),
            new[] { "$(engine.path) $(args[in].path) $(args[text].value) $(settings[s].value) $(appbundles[App].path)" }, parameters, settings, apps);
        VariableExpander.ValidateCommandLine(good);

        var bad = new Activity("acme.A+prod", null, null, AliasId.Parse("acme.Eng+prod"),
            new[] { "$(nope[x].path) $(args[missing].path)", "$(args[in].value) $(appbundles[Other].path)" }, parameters, settings, apps);
        var error = Assert.Throws<ArgumentException>(() => VariableExpander.ValidateCommandLine(bad));
        Assert.Equal("commandLine", error.ParamName);
        Assert.Contains("category 'nope'", error.Message);
        Assert.Contains("index 'missing'", error.Message);
        Assert.Contains("action 'value'", error.Message);
        Assert.Contains("index 'Other'", error.Message);
    }
}

public class JobHelperTests
{
    private static readonly Dictionary<Name, Parameter> Parameters = new()
    {
        [new Name("input")] = new Parameter(Verb.Get, null, "in.txt", required: true),
        [new Name("output")] = new Parameter(Verb.Put, null, "out.txt", zip: true, onDemand: true),
        [new Name("text")] = new Parameter(Verb.Read, null, null),
    };

    private static XrefTreeArgument Url(Verb verb, string localName = null, Multipart multiparts = null) =>
        new(new Uri("http://example.com/x"), null, verb, localName, multiparts: multiparts);

    [Fact]
    public void ArgumentsAreBoundToTheirParameters()
    {
        var bound = JobHelper.CreateBoundArguments(Parameters, new Dictionary<string, IArgument>
        {
            ["input"] = Url(Verb.Head),
            ["output"] = Url(Verb.Post, "mine.txt", new Multipart { ["field"] = "v" }),
            ["text"] = new StringArgument("hello"),
            ["onProgress"] = Url(Verb.Post),
        });

        var input = (BoundXrefTreeArgument)bound["input"];
        Assert.Equal((Verb.Head, "in.txt", false), (input.Verb, input.LocalName, input.Zip));
        var output = (BoundXrefTreeArgument)bound["output"];
        Assert.Equal((Verb.Post, "mine.txt", true, true), (output.Verb, output.LocalName, output.Zip, output.OnDemand));
        Assert.Equal("hello", ((StringArgument)bound["text"]).Value);
        var progress = (BoundXrefTreeArgument)bound["onProgress"];
        Assert.True(progress.Optional && progress.OnDemand);
        Assert.Empty(JobHelper.CreateBoundArguments(null, null));
    }

    [Fact]
    public void ArgumentsThatDoNotFitAreRefused()
    {
        void Refused(string expected, Dictionary<string, IArgument> args) =>
            Assert.Contains(expected, Assert.Throws<ArgumentException>(() => JobHelper.CreateBoundArguments(Parameters, args)).Message);

        Refused("Required parameter 'input'", new() { ["text"] = new StringArgument("t") });
        Refused("Invalid verb", new() { ["input"] = Url(Verb.Put) });
        Refused("Multiparts is only supported for POST", new() { ["input"] = Url(Verb.Get), ["output"] = Url(Verb.Put, multiparts: new Multipart()) });
        Refused("must be matched by a string argument", new() { ["input"] = Url(Verb.Get), ["text"] = Url(Verb.Get) });
        Refused("must be matched by an url argument", new() { ["input"] = new StringArgument("t") });
        Refused("has the wrong format", new() { ["input"] = Url(Verb.Get), ["onComplete"] = new StringArgument("t") });
        Refused("matched no parameters: extra", new() { ["input"] = Url(Verb.Get), ["extra"] = Url(Verb.Get) });
    }
}
