/*
 * xUnit tests that drive IniUtil's static calls against real files in a fresh temporary directory
 * and check both the returned flags and the exact lines written. They cover defaults for missing
 * keys, int and bool conversion, in-place update with case-insensitive names, deletion, parsing of
 * hand-written files, and rejection of files whose .hash does not match the content or the key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.honeywell.usp.Fog.IniConfig;
using Xunit;

public class IniUtilTests : IDisposable
{
    private const string Entropy = "test-key";
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own directory, which Dispose
    /// removes with every file in it.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory("ini").FullName;

    private string HandWritten(string text)
    {
        // A GUID name keeps files unique; no .hash file is written, so these files open unchecked.
        string path = Path.Combine(dir, Guid.NewGuid() + ".ini");
        File.WriteAllText(path, text);
        return path;
    }

    public void Dispose() => Directory.Delete(dir, true);

    [Fact]
    public void MissingKeyReturnsDefaultAndIsWritten()
    {
        string path = Path.Combine(dir, "new.ini");
        string value = null;
        // The file does not exist yet: GetKey returns false, hands back the default and, as the
        // next assertion shows, creates the file holding it.
        Assert.False(IniUtil.GetKey(Entropy, path, "app", "name", ref value, "fallback"));
        Assert.Equal("fallback", value);
        Assert.Equal(new[] { "[app]", "name=fallback" }, File.ReadAllLines(path));
        value = null;
        // The second read finds the stored value, so the new default 'other' is ignored.
        Assert.True(IniUtil.GetKey(Entropy, path, "app", "name", ref value, "other"));
        Assert.Equal("fallback", value);
    }

    [Fact]
    public void IntAndBoolRoundTripAndBadTextReadsZeroOrFalse()
    {
        string path = HandWritten("[s]\nn=abc\nb=yes\n");
        Assert.True(IniUtil.SetKey(Entropy, path, "s", "count", 42));
        Assert.True(IniUtil.SetKey(Entropy, path, "s", "on", true));
        int number = 0;
        bool flag = false;
        Assert.True(IniUtil.GetKey(Entropy, path, "s", "count", ref number, 7));
        Assert.True(IniUtil.GetKey(Entropy, path, "s", "on", ref flag, false));
        Assert.Equal(42, number);
        Assert.True(flag);
        // Text that does not parse as a number or bool still counts as found, but reads as 0 or
        // false rather than the default.
        Assert.True(IniUtil.GetKey(Entropy, path, "s", "n", ref number, 7));
        Assert.True(IniUtil.GetKey(Entropy, path, "s", "b", ref flag, true));
        Assert.Equal(0, number);
        Assert.False(flag);
    }

    [Fact]
    public void SetKeyUpdatesInPlaceAndWrittenFileOpensAgain()
    {
        string path = Path.Combine(dir, "set.ini");
        IniUtil.SetKey(Entropy, path, "s", "a", "1");
        IniUtil.SetKey(Entropy, path, "s", "b", "2");
        // Section and key differ only in case, so the existing 'a' line is replaced in place with
        // its original spelling.
        Assert.True(IniUtil.SetKey(Entropy, path, "S", "A", "3"));
        Assert.Equal(new[] { "[s]", "a=3", "b=2" }, File.ReadAllLines(path));
        string copy = Path.Combine(dir, "copy.ini");
        File.Copy(path, copy);
        // Copying the .hash too shows the written file and its hash match each other at any path.
        File.Copy(path + ".hash", copy + ".hash");
        string value = null;
        Assert.True(IniUtil.GetKey(Entropy, copy, "s", "b", ref value, "none"));
        Assert.Equal("2", value);
    }

    [Fact]
    public void DeleteKeyAndSectionReturnTrueThenFalse()
    {
        string path = HandWritten("[one]\na=1\nb=2\n[two]\nc=3\n");
        Assert.True(IniUtil.DeleteKey(Entropy, path, "one", "a"));
        Assert.False(IniUtil.DeleteKey(Entropy, path, "one", "a"));
        Assert.True(IniUtil.DeleteSection(Entropy, path, "two"));
        Assert.False(IniUtil.DeleteSection(Entropy, path, "two"));
        Assert.False(IniUtil.DeleteKey(Entropy, path, "two", "c"));
        Assert.Equal(new[] { "[one]", "b=2" }, File.ReadAllLines(path));
    }

    [Fact]
    public void ReadsHandWrittenSectionsInOrder()
    {
        // Mixes a leading comment, blank lines, CRLF endings, a padded key and value, a
        // commented-out key and an '=' inside a value.
        string path = HandWritten("; settings\r\n\r\n[Main]\r\n z = last = first \r\n;a=no\r\na=1\r\n\r\n[Other]\r\nk=v\r\n");
        Assert.True(IniUtil.GetSection(Entropy, path, "main", out List<KeyValuePair<string, string>> keys));
        Assert.Equal(new[] { KeyValuePair.Create("z", "last = first"), KeyValuePair.Create("a", "1") }, keys);
        Assert.True(IniUtil.GetSections(Entropy, path, out var sections));
        Assert.Equal(new[] { "Main", "Other" }, sections.ConvertAll(s => s.Key));
        Assert.Equal(KeyValuePair.Create("k", "v"), Assert.Single(sections[1].Value));
        Assert.False(IniUtil.GetSection(Entropy, path, "missing", out keys));
        Assert.Null(keys);
    }

    [Fact]
    public void UpdateHashSealsFileAgainstEditsAndOtherKeys()
    {
        // UpdateHash seals the hand-written file; its hash is then paired with a copy whose value
        // differs.
        string path = HandWritten("[s]\nk=v\n");
        Assert.True(IniUtil.UpdateHash(Entropy, path));
        string copy = HandWritten("[s]\nk=changed\n");
        File.Copy(path + ".hash", copy + ".hash");
        string value = null;
        // The mismatching copy cannot be opened, so GetKey reports false and gives back the
        // default.
        Assert.False(IniUtil.GetKey(Entropy, copy, "s", "k", ref value, "default"));
        Assert.Equal("default", value);
        // Same file with the wrong key: the HMAC differs, so the write is refused and the file
        // stays as it was, as the read with the right key confirms.
        Assert.False(IniUtil.SetKey("other-key", path, "s", "k", "x"));
        Assert.True(IniUtil.GetKey(Entropy, path, "s", "k", ref value, "default"));
        Assert.Equal("v", value);
    }
}
