/*
 * Loads each theme resource dictionary from the Themes folder beside the test binaries. It then
 * checks that the keys the main window reads exist there with the expected element kinds.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace FileRenamerWPF.Tests;

public class ThemeTests
{
    /// <summary>
    /// x:Key is an attribute in this namespace, so lookups must qualify it with this namespace.
    /// </summary>
    private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

    [Theory]
    [InlineData("LightTheme.xaml")]
    [InlineData("DarkTheme.xaml")]
    public void ThemeDefinesTheKeysMainWindowReads(string file)
    {
        var doc = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Themes", file));
        // Single throws if a key is missing or defined twice, so each lookup also asserts exactly
        // one entry.
        XElement Key(string key) => doc.Root!.Elements().Single(e => (string?)e.Attribute(X + "Key") == key);

        Assert.EndsWith("Brush", Key("ThemeSubtitle").Name.LocalName);
        var icon = Key("ThemeIcon");
        Assert.Equal("String", icon.Name.LocalName);
        // The icon string must hold visible text, not merely exist.
        Assert.False(string.IsNullOrWhiteSpace(icon.Value));
    }
}
