/*
 * Checks that a stored activation survives serialization inside a version-1 wrapper, and that
 * malformed, null, wrong-version, missing or incomplete activation JSON is refused with a
 * non-empty reason and no parsed value.
 */
using WindowThis.Core;
using WindowThis.Services;

namespace WindowThis.Core.Tests;

public class ActivationPersistenceTests
{
    private static readonly StoredActivation Stored = new(
        "KEY-1", "instance-1", "DESK-1", new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero),
        101, 202, Edition.Business, LicenseKind.Volume);

    [Fact]
    public void RoundTripsInsideTheFormatVersionWrapper()
    {
        var json = ActivationPersistence.Serialize(Stored);

        Assert.Contains("\"formatVersion\": 1", json);
        Assert.True(ActivationPersistence.TryParse(json, out var parsed, out _));
        Assert.Equal(Stored, parsed);
    }

    /// <summary>
    /// Each row breaks one layer: JSON syntax, a null root, an unknown version, an absent
    /// activation, and an activation holding only a key.
    /// </summary>
    [Theory]
    [InlineData("{")]
    [InlineData("null")]
    [InlineData("""{ "formatVersion": 2, "activation": {} }""")]
    [InlineData("""{ "formatVersion": 1 }""")]
    [InlineData("""{ "formatVersion": 1, "activation": { "licenseKey": "KEY-1" } }""")]
    public void CorruptFileIsRefusedWithAReason(string json)
    {
        Assert.False(ActivationPersistence.TryParse(json, out var parsed, out var status));
        Assert.Null(parsed);
        Assert.False(string.IsNullOrWhiteSpace(status));
    }
}
