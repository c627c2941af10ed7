/*
 * Checks that the parser, given lines of number:character text ending in a newline, has collected
 * both characters after one engine frame.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class FontUnicodeParserTests
{
    [Fact]
    public void KeepsTheCharactersOfATextEndingInANewline()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
        Engine.Reset();
        FontUnicodeParser parser = new GameObject("Font").AddComponent<FontUnicodeParser>();
        parser.textAsset = new TextAsset("65:A\n66:B\n");

        Engine.Frame();
        Assert.Equal("AB", parser.chars);
    }
}
