/*
 * Serialization tests for SElement trees parsed from XML or JSON and mapped to and from objects.
 * Sample gathers the value types the mapper must handle, from scalars and enums to versions,
 * colours, time spans and collections, and AssertSample checks every field after each conversion.
 * In the XML, attributes hold simple values while child elements carry collections, with their
 * property name and values in the meta namespace. Further tests convert between the two formats,
 * edit trees in place and check which exception each kind of bad input raises.
 */
using System.Drawing;
using BradaVan.Collections;
using BradaVan.IO.Serialization;
using Xunit;
using Xunit.Abstractions;

namespace BradaVan.Tests;

public enum Mood { Calm, Busy }

/// <summary>
/// One property per value kind, with non-null defaults so collection elements can fill existing
/// instances.
/// </summary>
public class Sample
{
    public string Name { get; set; } = "";
    public int Count { get; set; }
    public double Ratio { get; set; }
    public bool Enabled { get; set; }
    public Mood Mood { get; set; }
    public Guid Id { get; set; }
    public Version Version { get; set; } = new(0, 0);
    public VersionInfo Release { get; set; } = new(new Version(0, 0));
    public Color Tint { get; set; }
    public TimeSpan Delay { get; set; }
    public List<string> Tags { get; set; } = new();
    public Dictionary<string, int> Scores { get; set; } = new();
    public DataMap Extra { get; set; } = new();
}

public class SerializationTests
{
    /// <summary>
    /// Delay is in ticks, so 10000000 is one second; Tint is #AARRGGBB, giving alpha 0x80 and RGB
    /// 1, 2, 3; Release is a version followed by a tag.
    /// </summary>
    private const string SampleXml = """
        <Sample xmlns:m="meta" Name="n" Count="3" Ratio="1.5" Enabled="True" Mood="Busy" Id="4fbbf159-d5ea-470d-8c81-03cb808ab445"
                Version="1.2.3" Release="0.4.5 beta" Tint="#80010203" Delay="10000000">
          <List m:Name="Tags"><String m:Value="a" /><String m:Value="b" /></List>
          <Dictionary m:Name="Scores"><Int32 m:Name="x" m:Value="1" /></Dictionary>
          <DataMap m:Name="Extra"><Int32 m:Name="k" m:Value="7" /><String m:Name="s" m:Value="str" /></DataMap>
        </Sample>
        """;

    private static void AssertSample(Sample sample)
    {
        // Compares the scalar fields as one tuple so a failure shows them all at once.
        Assert.Equal(("n", 3, 1.5, true, Mood.Busy), (sample.Name, sample.Count, sample.Ratio, sample.Enabled, sample.Mood));
        Assert.Equal(Guid.Parse("4fbbf159-d5ea-470d-8c81-03cb808ab445"), sample.Id);
        Assert.Equal(new Version(1, 2, 3), sample.Version);
        Assert.Equal(new VersionInfo(new Version(0, 4, 5), "beta"), sample.Release);
        Assert.Equal(Color.FromArgb(0x80, 1, 2, 3), sample.Tint);
        Assert.Equal(TimeSpan.FromSeconds(1), sample.Delay);
        Assert.Equal(new[] { "a", "b" }, sample.Tags);
        Assert.Equal(1, sample.Scores["x"]);
        Assert.Equal(7, sample.Extra.Get<int>("k"));
        Assert.Equal("str", sample.Extra.Get<string>("s"));
    }

    [Fact]
    public void ObjectsRoundTripThroughXmlAndJson()
    {
        Sample sample = SElement.ParseXML(SampleXml).ToObject<Sample>()!;
        AssertSample(sample);
        string xml = SElement.FromObject(sample).ToXMLString();
        // The XML text begins at its first character, with no leading whitespace or byte order
        // mark.
        Assert.Equal('<', xml[0]);
        AssertSample(SElement.ParseXML(xml).ToObject<Sample>()!);
        // Also goes object → JSON → object, so both formats carry every Sample field.
        AssertSample(SElement.ParseJSON(SElement.FromObject(sample).ToJSONString()).ToObject<Sample>()!);
    }

    [Fact]
    public void JsonConvertsToXmlAndBack()
    {
        // The value "a" is a JSON string, yet Get<int> reads it as 1 after the XML and JSON round
        // trip.
        SElement json = SElement.ParseJSON("""{"a": "1", "list": ["x", "y"], "inner": {"b": true}}""");
        SElement back = SElement.ParseJSON(SElement.ParseXML(json.ToXMLString()).ToJSONString());
        Assert.Equal(1, back.Get<int>("a"));
        Assert.Equal(new List<string> { "x", "y" }, back.Get<List<string>>("list"));
        Assert.True(back["inner"].Get<bool>("b"));
        Assert.True(back.TryGetValue<int>("a", out int a) && a == 1);
        // A missing key returns the given default instead of throwing.
        Assert.Equal("none", back.Get("missing", "none"));
    }

    [Fact]
    public void ValuesWrapAndReadBack()
    {
        // An empty Dictionary root, to which typed values are added by name.
        SElement element = SElement.ParseXML("""<Dictionary xmlns:m="meta"/>""");
        element.Add("when", new VersionInfo(new Version(2, 0)));
        element.Add("color", Color.FromArgb(255, 0x12, 0x34, 0x56));
        // An opaque colour is written as #RRGGBB, with no alpha digits, unlike the #80010203
        // above.
        Assert.Equal("#123456", element["color"].Value);
        // VersionInfo built from 2.0 equals the parsed "2.0" after an XML round trip.
        Assert.Equal(VersionInfo.Parse("2.0"), SElement.ParseXML(element.ToXMLString()).Get<VersionInfo>("when"));
        Assert.Equal(Color.FromArgb(255, 0x12, 0x34, 0x56), SElement.ParseXML(element.ToXMLString()).Get<Color>("color"));
    }

    [Fact]
    public void WrappedTreesEditInPlace()
    {
        SElement list = SElement.ParseXML("""<List xmlns:m="meta"><String m:Value="a" /><String m:Value="b" /></List>""");
        SElement other = SElement.ParseXML("""<List xmlns:m="meta"><String m:Value="c" /></List>""");
        // An element from another tree is not removed, and its own tree keeps its child.
        Assert.False(list.Remove(other[0]));
        Assert.Equal(1, other.Count);

        SElement obj = SElement.ParseXML("""<Dictionary xmlns:m="meta" a="1"><String m:Name="b" m:Value="2" /></Dictionary>""");
        // Attribute values and named child values are listed together, attribute first.
        Assert.Equal(new[] { "1", "2" }, obj.Values.Select(v => v.Value));
        Assert.True(obj.Remove("a"));
        Assert.False(obj.ContainsKey("a"));
        // The __Type key sets the element type rather than becoming a member, so only x is listed.
        SElement named = SElement.ParseJSON("""{"__Type": "List", "x": "1"}""");
        Assert.Equal(new[] { "x" }, named.AsObject().Select(p => p.Key));
        Assert.Equal("1", SElement.ParseXML(named.ToXMLString())["x"].Value);

        // The type is changed several times, including to the array default; only the last value
        // must survive the JSON round trip.
        SElement array = SElement.ParseJSON("[1]");
        array.Type = "Items";
        array.Type = SArray.DefaultType;
        array.Type = "Other";
        Assert.Equal("Other", SElement.ParseJSON(array.ToJSONString()).Type);
    }

    [Fact]
    public void ErrorsAreReported()
    {
        // An unknown root type fails on ToObject with TypeResolutionException.
        Assert.Throws<TypeResolutionException>(() => SElement.ParseXML("""<Unknown xmlns:m="meta"/>""").ToObject<Sample>());
        // A number attribute that cannot be parsed raises a SerializationException or subclass.
        Assert.ThrowsAny<System.Runtime.Serialization.SerializationException>(() => SElement.ParseXML("""<Sample Count="three"/>""").ToObject<Sample>());
        // A null list item cannot be written as XML.
        Assert.Throws<BradaVan.IO.Serialization.XML.XMLSerializationException>(() => SElement.FromObject(new List<string?> { null }).ToXMLString());
        Assert.Throws<KeyNotFoundException>(() => SElement.ParseJSON("{}").Get<int>("missing"));
        // Unclosed XML fails while parsing, before any object mapping.
        Assert.Throws<BradaVan.IO.Serialization.XML.XMLSerializationException>(() => SElement.ParseXML("<unclosed>"));
    }
}
