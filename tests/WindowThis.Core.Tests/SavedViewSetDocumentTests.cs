/*
 * Round-trips a set of saved views through the versioned JSON document, and checks that parsing
 * throws JsonException for another format version or a view whose payload does not fit its kind.
 */
using System.Text.Json;
using WindowThis.Core;

namespace WindowThis.Core.Tests;

public class SavedViewSetDocumentTests
{
    [Fact]
    public void RoundTripKeepsEveryView()
    {
        // The padded name is trimmed on creation, and the parsed area view must equal the original
        // in full.
        var area = SavedView.CreateArea("  Desk  ",
            new AreaSpec(new PhysicalRegion(10, 20, 800, 600), new PhysicalRegion(0, 0, 1920, 1080)),
            new DateTime(2026, 3, 1, 8, 0, 0, DateTimeKind.Utc));
        var windows = SavedView.CreateComposition("Demo",
            new CompositionSpec([new WindowMatcher("code", "Chrome_WidgetWin_1", "^Demo", 0)], true, 1600, 900),
            new DateTime(2026, 3, 2, 8, 0, 0, DateTimeKind.Utc));

        var json = SavedViewSetDocument.Create([area, windows]).Serialize();
        var parsed = SavedViewSetDocument.Parse(json);

        // The view kind is written as its name, not as a number.
        Assert.Contains("\"kind\": \"Composition\"", json);
        Assert.Equal(area, parsed.Views[0]);
        Assert.Equal("Desk", parsed.Views[0].Name);
        var composition = parsed.Views[1].Composition!;
        Assert.Equal(windows.Composition!.Windows, composition.Windows);
        Assert.Equal((true, 1600, 900), (composition.MatchWindowTitles, composition.OutputWidth, composition.OutputHeight));
    }

    /// <summary>
    /// The rows give an Area view only a composition, a Composition view only an area, and an Area
    /// view a null area.
    /// </summary>
    [Theory]
    [InlineData("Area", "\"composition\": { \"windows\": [], \"matchWindowTitles\": false, \"outputWidth\": 8, \"outputHeight\": 8 }")]
    [InlineData("Composition", "\"area\": { \"region\": { \"x\": 0, \"y\": 0, \"width\": 8, \"height\": 8 }, \"monitor\": { \"x\": 0, \"y\": 0, \"width\": 8, \"height\": 8 } }")]
    [InlineData("Area", "\"area\": null")]
    public void ViewWhosePayloadDoesNotMatchItsKindIsRejected(string kind, string payload)
    {
        // The rest of the view is well formed, so the mismatched payload is the only reason to
        // reject.
        var json = $$"""
            { "formatVersion": 1, "views": [ { "id": "{{Guid.NewGuid()}}", "name": "X",
              "created": "2026-03-01T08:00:00Z", "kind": "{{kind}}", {{payload}} } ] }
            """;
        Assert.Throws<JsonException>(() => SavedViewSetDocument.Parse(json));
    }

    [Fact]
    public void OtherFormatVersionIsRejected() =>
        Assert.Throws<JsonException>(() => SavedViewSetDocument.Parse("""{ "formatVersion": 2, "views": [] }"""));
}
