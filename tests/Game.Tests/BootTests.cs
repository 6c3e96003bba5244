/*
 * Tests the start of the program through GameRunner. The boot halts on an error screen with the
 * LicenseError key before any title, and No leads on to the wait screen. Once the check is passed,
 * the title's first button shows. The shipped texts are also checked against the font's glyph
 * list.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using OBTANEX.Screens;
using Xunit;

/// <summary>The start of the program: data loaded, the licence check, the title behind it.</summary>
public class BootTests
{
	[Fact]
	public void TheBootStopsAtTheLicenceErrorWhoseAnswersLeadBackToLoading()
	{
		GameRunner.Boot();
		Assert.Equal("LicenseError", GameRunner.Field(GameRunner.Screen<ErrorScreen>(), "_ErrorMsg"));
		Assert.False(GameRunner.Shown<TitleScreen>());

		GameRunner.TapNo();
		GameRunner.RunUntil(() => GameRunner.Shown<WaitScreen>(), 10);
	}

	[Fact]
	public void BehindTheCheckTheTitleShowsItsNewGameButton()
	{
		GameRunner.BootToTitle();
		Assert.True(GameRunner.Shown<TitleScreen>());
		Assert.True(GameRunner.Button(GameRunner.Screen<TitleScreen>(), 0).IsVisible);
	}

	[Fact]
	public void EveryCharacterOfEveryShippedTextHasAGlyph()
	{
		string res = Path.Combine(System.AppContext.BaseDirectory, "Resources");
		XmlDocument font = new XmlDocument();
		font.Load(Path.Combine(res, "font", "font_multi_m.xml"));
		// Glyphs are the str attribute of each c element, so each character of a text is compared
		// as a one-character string.
		HashSet<string> glyphs = new HashSet<string>(font.SelectNodes("//c").Cast<XmlElement>().Select(c => c.GetAttribute("str")));

		List<string> texts = new List<string>();
		foreach (string line in File.ReadAllLines(Path.Combine(res, "sys", "msg.txt")).Where(l => l.Length > 0 && !l.StartsWith("#")))
		{
			// The first tab-separated column is skipped, and only the columns after it are
			// checked.
			texts.AddRange(line.Split('\t').Skip(1));
		}
		foreach (string file in Directory.GetFiles(Path.Combine(res, "sys"), "*.xml", SearchOption.AllDirectories).Concat(Directory.GetFiles(Path.Combine(res, "tutorial"), "*.xml")))
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(file);
			texts.AddRange(doc.SelectNodes("//text()").Cast<XmlNode>().Select(n => n.Value));
		}
		// Literal backslash-n pairs are dropped and characters below space are ignored, so "A\nB"
		// checks only A and B; each missing character is listed once.
		string missing = new string(texts.SelectMany(t => t.Replace("\\n", "")).Where(ch => ch >= ' ' && !glyphs.Contains(ch.ToString())).Distinct().ToArray());
		Assert.Equal("", missing);
	}
}
