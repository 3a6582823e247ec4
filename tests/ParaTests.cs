/*
 * Each test sets one kind of paragraph format through a window method and reads it back three
 * ways. Attrib gives the HtsGetParaAttrib values, Para and Bullet give the editor's own paragraph
 * and bullet values, and Html gives the saved body in lower case with no white space, so the
 * regexes stay short. Select fakes a drag by writing the highlight into the fields, and Rereads
 * wraps calls that read the HTML back in. RtfDoc builds the rich-text document the conversion
 * tests share. The reformat test changes a static font-size table and sets it back in finally.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CalvoTia.HT;
using CalvoTia.TE;
using Xunit;

// Paragraph formatting (header, normal, lists, blockquote/address/pre, spacing, form) on the
// cursor's paragraph or the selected ones, and a rich-text document turned into HTML form.
public class ParaTests
{
	// Selects lines first..last as a mouse drag would, the cursor at the end.
	static void Select(Tern tern, int first, int last)
	{
		TextControl.StrTerField f;
		tern.GetTerFields(out f);
		f.HilightType = 2;
		f.HilightBegRow = first;
		f.HilightBegCol = 0;
		f.HilightEndRow = f.CurLine = last;
		// Ending at column 1 of the last line still takes in that line's paragraph.
		f.HilightEndCol = f.CurCol = 1;
		tern.SetTerFields(f);
	}

	// HtsGetParaAttrib with the cursor on the line: header level, list type, list level, aux id, misc type
	static int[] Attrib(HyperTextWindow htw, int line)
	{
		int hdr, type, level, aux, misc;
		// The cursor is moved first because the attributes are read for the cursor's paragraph, so
		// Attrib also moves the cursor.
		htw.tern.SetTerCursorPos(line, 0, false);
		Assert.True(htw.HtsGetParaAttrib(out hdr, out type, out level, out aux, out misc));
		return new[] { hdr, type, level, aux, misc };
	}

	// the editor's paragraph of a line: left and first indent, shading, PFlags, space before and after, flags
	static int[] Para(Tern tern, int line)
	{
		int left, first, shading, PFlags, before, after, flags, skip;
		// skip takes each unneeded output; the seven returned values follow the order in the
		// comment above.
		tern.TerGetParaInfo(line, out left, out skip, out first, out skip, out skip, out skip, out shading, out PFlags, out before, out after, out skip, out flags);
		return new[] { left, first, shading, PFlags, before, after, flags };
	}

	// the bullet id of a line's paragraph (0 none), with its number type and 0-based level
	static int Bullet(Tern tern, int line, out int NumType, out int level)
	{
		bool IsBullet;
		int skip;
		return tern.TerGetBulletInfo2(0, line, out IsBullet, out NumType, out level, out skip, out skip, out skip);
	}

	// a call that reads the document's HTML back in, closing the trial notice if this read shows it
	static bool Rereads(Func<bool> call)
	{
		bool rc = false;
		TestUtil.Answering(() => rc = call(), TestUtil.TrialOnly);
		return rc;
	}

	static string Font(Tern tern, int line, int col)
	{
		string text, face;
		int[] ids;
		int size, style;
		tern.TerGetLine(line, out text, out ids);
		tern.GetFontInfo(ids[col], out face, out size, out style);
		return face + " " + size + " " + style;
	}

	// the saved HTML's body in lower case without white space
	static string Html(HyperTextWindow htw)
	{
		string html = Regex.Replace(TestUtil.Save(htw), @"\s+", "").ToLower();
		// Everything before "<body" is cut off; if "<body" were missing, IndexOf would give -1 and
		// Substring would throw.
		return html.Substring(html.IndexOf("<body"));
	}

	[Fact]
	public void HeaderIsSetOnTheCursorParagraphWithTheHeaderFont()
	{
		HyperTextWindow htw = TestUtil.Doc("<p>one</p><p>two</p>");
		htw.tern.SetTerCursorPos(0, 1, false);
		Assert.True(htw.HtsSetHeader(2, true));
		Assert.Equal(new[] { 2, 0, 0, 2 << 6, 0 }, Attrib(htw, 0));
		Assert.Equal("Times New Roman 18 2", Font(htw.tern, 0, 0));
		Assert.Equal(new int[5], Attrib(htw, 1));
		Assert.False(htw.HtsSetHeader(9, true));		// no such level: nothing changes
		Assert.Equal(new int[5], Attrib(htw, 1));
		Assert.Matches("<h2>one</h2><p>two", Html(htw));

		// a link and an anchor in the paragraph stay what they are
		htw = TestUtil.Doc("<p>see <a href=\"a.htm\">link</a> <a name=\"n\">here</a></p>");
		Assert.True(htw.HtsSetHeader(1, true));
		// With the white space removed, "<a href" appears as "<ahref".
		Assert.Matches("<h1>see<ahref=\"a.htm\">link</a><aname=\"n\">here</a></h1>", Html(htw));
	}

	[Fact]
	public void ParaNormalClearsHeaderListAndBlockquoteOfTheSelection()
	{
		HyperTextWindow htw = TestUtil.Doc("<h3>a</h3><ul><li>b</li></ul><blockquote>c</blockquote><hr><h4>d</h4>");
		Select(htw.tern, 0, 4);			// line 2 is the empty paragraph after the list, 4 the rule
		Assert.True(htw.HtsParaNormal(true));
		int NumType, level;
		for (int line = 0; line < 4; line++)
		{
			Assert.Equal(new int[5], Attrib(htw, line));
			Assert.Equal(0, Bullet(htw.tern, line, out NumType, out level));
			Assert.Equal(0, Para(htw.tern, line)[0]);
		}
		Assert.Equal(3, Attrib(htw, 4)[4]);		// the rule stays one
		Assert.Equal(4, Attrib(htw, 5)[0]);
		Assert.Matches("^<body><p>a</p>.*b.*<p>c</p><hr/><h4>d</h4></body>", Html(htw));
		Assert.DoesNotMatch("<(h3|ul|li|blockquote)", Html(htw));
	}

	[Fact]
	public void NumberedListOverTheSelectionIsOneListAtTheLevel()
	{
		HyperTextWindow htw = TestUtil.Doc("<p>a</p><p>b</p><p>c</p>");
		Select(htw.tern, 0, 1);
		Assert.True(htw.HtsSetListEx(1, 2, 0, 2, true));		// ordered, level 2, numbered I, II, ...
		int NumType, level, NumType1, level1;
		int id = Bullet(htw.tern, 0, out NumType, out level);
		Assert.NotEqual(0, id);
		Assert.Equal(id, Bullet(htw.tern, 1, out NumType1, out level1));
		// Both lines share one bullet with number type 4 at 0-based level 1, the editor's form of
		// level 2.
		Assert.Equal(new[] { 4, 1 }, new[] { NumType, level });
		// The aux value is 8192 + 8 + 2 = 8202.
		Assert.Equal(new[] { 0, 1, 2, 8192 | 1 << 3 | 2, 0 }, Attrib(htw, 0));
		// A 900 left indent with -300 first indent puts the number 300 left of the text.
		Assert.Equal(new[] { 900, -300 }, new[] { Para(htw.tern, 1)[0], Para(htw.tern, 1)[1] });
		Assert.Equal(new int[5], Attrib(htw, 2));
		// Level 8 is refused.
		Assert.False(htw.HtsSetList(1, 8, 0, true));
		// Level 2 is saved as two nested ol elements, both with the type.
		Assert.Matches("<oltype=\"i\"><oltype=\"i\"><li>a</li><li>b</li></ol></ol><p>c</p>", Html(htw));
	}

	[Fact]
	public void BulletListLevelZeroIsOneAndTypeZeroKeepsTheType()
	{
		HyperTextWindow htw = TestUtil.Doc("<p>a</p>");
		Assert.True(htw.HtsSetList(2, 0, 0, true));
		Assert.Equal(new[] { 0, 2, 1 }, Attrib(htw, 0).Take(3));
		Assert.True(htw.HtsSetList(0, 3, 0, true));
		// Level 0 became 1 and type 0 kept type 2, while the level moved to 3.
		Assert.Equal(new[] { 0, 2, 3 }, Attrib(htw, 0).Take(3));
		int NumType, level;
		Assert.NotEqual(0, Bullet(htw.tern, 0, out NumType, out level));
		// List level 3 is 0-based level 2 in the editor.
		Assert.Equal(new[] { 23, 2, 1200 }, new[] { NumType, level, Para(htw.tern, 0)[0] });
		Assert.Matches("<ul><ul><ul><li>a</li></ul></ul></ul>", Html(htw));
	}

	[Fact]
	public void DefinitionTermAndDescriptionHaveNoBullet()
	{
		HyperTextWindow htw = TestUtil.Doc("<ul><li>term</li><li>text</li></ul>");
		htw.tern.SetTerCursorPos(0, 0, false);
		Assert.True(htw.HtsSetList(5, 1, 1, true));
		htw.tern.SetTerCursorPos(1, 0, false);
		Assert.True(htw.HtsSetList(5, 1, 2, true));
		Assert.Equal(new[] { 0, 5, 1, 16384 | 8192 | 5 << 3 | 1, 0 }, Attrib(htw, 0));
		// The term's aux value carries an extra 16384 that the description lacks: 24617 against
		// 8233.
		Assert.Equal(new[] { 0, 5, 1, 8192 | 5 << 3 | 1, 0 }, Attrib(htw, 1));
		int NumType, level;
		for (int line = 0; line < 2; line++)
		{
			Assert.Equal(0, Bullet(htw.tern, line, out NumType, out level));
			// The value 8 is clear in both lines' flags, unlike the bulleted rtf paragraph.
			Assert.Equal(0, Para(htw.tern, line)[6] & 8);
			// The term has a -300 first indent under its 300 left indent; the description has
			// none.
			Assert.Equal(new[] { 300, line == 0 ? -300 : 0 }, Para(htw.tern, line).Take(2));
		}
		Assert.Matches("<dl><dt>term</dt><dd>text</dd></dl>", Html(htw));
	}

	[Fact]
	public void BlockquoteAddressAndPreTakeTheirTypeAndFont()
	{
		HyperTextWindow htw = TestUtil.Doc("<p>q</p><p>a</p><p>p</p>");
		int[] types = { 1, 2, 4 };
		for (int line = 0; line < 3; line++)
		{
			htw.tern.SetTerCursorPos(line, 0, false);
			Assert.True(htw.HtsSetMiscParaType(types[line], true));
			// Misc type n shows as n << 9, so 4 << 9 = 2048 on the third line.
			Assert.Equal(types[line] << 9, Attrib(htw, line)[3]);
		}
		Assert.False(htw.HtsSetMiscParaType(3, true));		// a rule's marker is not set this way
		Assert.Equal("Times New Roman 10 4", Font(htw.tern, 1, 0));
		Assert.Equal("Courier New 10 0", Font(htw.tern, 2, 0));
		// The pre line's PFlags read 16.
		Assert.Equal(16, Para(htw.tern, 2)[3]);
		Assert.Matches("<blockquote>q</blockquote><address>.*a.*</address><pre>p</pre>", Html(htw));
	}

	[Fact]
	public void ParaSpaceIsSetOnPlainParagraphsOnly()
	{
		HyperTextWindow htw = TestUtil.Doc("<p>a</p><h1>b</h1>");
		htw.tern.SetTerCursorPos(0, 0, false);
		Assert.True(htw.HtsSetParaSpace(false, true));
		Assert.Equal(new[] { 0, 0 }, Para(htw.tern, 0).Skip(4).Take(2));
		Assert.True(htw.HtsSetParaSpace(true, true));
		// Off sets space before and after to 0, on sets 40 each.
		Assert.Equal(new[] { 40, 40 }, Para(htw.tern, 0).Skip(4).Take(2));
		htw.tern.SetTerCursorPos(1, 0, false);
		Assert.False(htw.HtsSetParaSpace(false, true));
		// On the h1 line the call fails, and its 60 and 20 stay.
		Assert.Equal(new[] { 60, 20 }, Para(htw.tern, 1).Skip(4).Take(2));
	}

	[Fact]
	public void FormIsSetOnEverySelectedParagraphAndTakenOff()
	{
		HyperTextWindow htw = TestUtil.Doc("<p>a</p><p>b</p><p>c</p>");
		Select(htw.tern, 0, 1);
		Assert.True(htw.HtsSetForm(true, true));
		TextControl.StrTerField f;
		htw.tern.GetTerFields(out f);
		// Setting the form clears the selection's highlight.
		Assert.Equal(0, f.HilightType);
		Assert.Matches("<formmethod=\"get\"><p>a</p><p>b</p></form><p>c</p>", Html(htw));
		for (int line = 0; line < 3; line++)
		{
			Assert.Equal(line < 2 ? 1 << 12 : 0, Attrib(htw, line)[3]);
			// Only the two selected lines carry 1 << 12 = 4096 in aux and shading 5000.
			Assert.Equal(line < 2 ? 5000 : 0, Para(htw.tern, line)[2]);
		}
		// The selection is made again because setting the form cleared it.
		Select(htw.tern, 0, 1);
		Assert.True(htw.HtsSetForm(false, true));
		Assert.Equal(new[] { 0, 0 }, new[] { Attrib(htw, 0)[3], Para(htw.tern, 1)[2] });
	}

	// a title in a larger bold font, body text with a bold run and a line break, a bulleted paragraph
	const string Rtf = @"{\rtf1\ansi\deff0{\fonttbl{\f0 Times New Roman;}}\f0"
		+ @"\pard\fs48\b Title\b0\par"
		+ @"\pard\fs24 Body with \b bold\b0  words\line and more\par"
		+ @"\pard{\pntext\'b7\tab}{\*\pn\pnlvlblt\pnindent360{\pntxtb\'b7}}\fi-360\li720 Item\par"
		+ @"\pard End\par}";

	// The .rtf read into the editor as HtsOpenFile reads it.
	static HyperTextWindow RtfDoc(out string file)
	{
		file = TestUtil.TempFile("para.rtf", Rtf);
		HyperTextWindow htw = TestUtil.NewWindow();
		Assert.True(htw.tern.ReadTerFile(file));
		Assert.Equal("Title\u0015Body with bold words\u000fand more\u0015Item\u0015End\u0015", TestUtil.Text(htw));
		return htw;
	}

	[Fact]
	public void OpenedRtfKeepsItsSizesAndItsBulletBecomesAList()
	{
		string file;
		HyperTextWindow htw = RtfDoc(out file);
		// Item has the value 8 in its flags and the 720 and -360 indents from \li720 and \fi-360.
		Assert.Equal(new[] { 8, 720, -360 }, new[] { Para(htw.tern, 3)[6] & 8, Para(htw.tern, 3)[0], Para(htw.tern, 3)[1] });
		Assert.True(Rereads(() => htw.HtsRtfToHtmlEx(file, 1)));		// as HtsOpenFile: no headers from sizes
		Assert.Equal(new int[5], Attrib(htw, 0));
		Assert.Equal(new[] { 0, 2, 1 }, Attrib(htw, 3).Take(3));
		// Size 24 is \fs48 read as half-points.
		Assert.Equal("Times New Roman 24 2", Font(htw.tern, 0, 0));
		// Each paragraph is saved in a div with a font size: 6 for the title, 3 for the body text.
		Assert.Matches("^<body><div><fontsize=\"6\"><b>title</b></font></div><div><fontsize=\"3\">bodywith<b>bold</b>words<br/>andmore</font></div>"
			+ "<ul><li><fontsize=\"3\">item</font></li></ul><div><fontsize=\"3\">end", Html(htw));
	}

	[Fact]
	public void RtfDocumentTakesHtmlFormWithHeaderListAndRule()
	{
		string file;
		HyperTextWindow htw = RtfDoc(out file);
		int rule = htw.tern.TerCreateParaId(-1, true, 0, 0, 0, 0, 0, 0, 0, 0, 120, 0, -20, 528);	// a thin rule's paragraph
		Assert.True(htw.tern.TerAppendTextEx("\u0015", 0, rule, 0, -1, false));
		Assert.True(Rereads(() => htw.HtsRtfToHtml(file)));
		// HtsRtfToHtml, unlike HtsRtfToHtmlEx with 1, turns the large title into header level 2.
		Assert.Equal(new[] { 2, 0, 0 }, Attrib(htw, 0).Take(3));	// 24 points over a 12 point body
		Assert.Equal(new int[5], Attrib(htw, 1));
		Assert.Equal(new[] { 0, 2, 1 }, Attrib(htw, 3).Take(3));
		// The rule's paragraph gets misc value 3 and is saved as <hr/> at the end.
		Assert.Equal(3, Attrib(htw, 5)[4]);
		Assert.Matches("<h2>.*title.*</h2><div>.*bodywith.*<ul><li>.*item.*</ul>.*end.*<hr/></body>", Html(htw));
	}

	[Fact]
	public void RtfPictureWithoutAFileIsSavedBesideTheDocument()
	{
		string file = TestUtil.TempFile("harbour.rtf", Rtf), dir = Path.GetDirectoryName(file);
		string png = Path.Combine(dir, "harbour-src.png"), saved = Path.Combine(dir, "harb_1.PNG");
		using (Bitmap bmp = new Bitmap(6, 4))
			bmp.Save(png, ImageFormat.Png);
		// The expected file is deleted first, so File.Exists below shows that this run wrote it.
		File.Delete(saved);
		HyperTextWindow htw = TestUtil.NewWindow();
		Assert.True(htw.tern.ReadTerFile(file));
		// a pasted picture: no file of its own
		int pict = htw.tern.TerInsertPictureFile(png, true, 0, true);
		string none = "";
		// An empty name with false leaves the picture with no linked file.
		Assert.True(htw.tern.TerPictLinkName(pict, false, ref none));
		Assert.True(Rereads(() => htw.HtsRtfToHtml(file)));
		// The saved HTML names the new file by its full path.
		Assert.Contains("src=\"" + saved + "\"", TestUtil.Save(htw));
		Assert.True(File.Exists(saved));
	}

	[Fact]
	public void ReformatGivesTheTextTheNewFontAndSizes()
	{
		HyperTextWindow htw = TestUtil.Doc("<p>text <font size=5>big</font></p>");
		try
		{
			Assert.True(htw.HtsSetFont(0, "Arial", 12, 0, Color.Black, Color.White, false));
			Assert.True(HyperTextWindow.HtsSetFontSizeTbl(9, 11, 13, 15, 20, 28, 40));
			// The new base font and size table apply only once HtsReformat reads the HTML back;
			// size 5 takes the fifth table entry, 20.
			Assert.True(Rereads(htw.HtsReformat));
			Assert.Equal("Arial 12 0", Font(htw.tern, 0, 0));
			Assert.Equal("Arial 20 0", Font(htw.tern, 0, 5));
		}
		finally
		{
			// The table is static, so it is reset to these values even when an assert fails.
			HyperTextWindow.HtsSetFontSizeTbl(8, 10, 11, 14, 17, 24, 36);
		}
	}
}
