/*
 * Checks that a document read from HTML into a HyperTextWindow is written back as HTML, to a
 * buffer or a file, holding each construct it was read with. Most tests build a window with
 * TestUtil.Doc, change it through the window's Hts calls or the tern's cursor, highlight and
 * modify calls, then look for expected fragments in the saved text. Many also read the saved text
 * into a new window and require an identical second save, so a round trip changes nothing. Output
 * flags set on a window stay set for its later saves. The picture file base is static, so the test
 * that changes it restores it in a finally block.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using CalvoTia.HT;
using CalvoTia.TE;
using Xunit;

// Writing the document as HTML, through HyperTextWindow over the stand-in Tern.
public class WriteTests
{
	/// <summary>
	/// One of each construct the writer handles: head, headings, character styles, a font, nested
	/// lists, a table, a link, an anchor, a picture, a rule, entities and each kind of form field.
	/// PIC is replaced by a real picture path before reading.
	/// </summary>
	const string Page =
		"<html><head><title>Test Page</title><meta name=\"author\" content=\"Me\"></head>" +
		"<body bgcolor=\"#ffffcc\">" +
		"<h1>Header One</h1><h2>Two</h2><h3>Three</h3>" +
		"<p>Plain <b>bold</b> <i>it</i> <u>un</u> x<sup>2</sup> H<sub>2</sub>O <strike>st</strike></p>" +
		"<p><font size=\"5\" color=\"#0000ff\" face=\"Arial\">big blue</font></p>" +
		"<ul><li>one<ul><li>inner</li></ul></li><li>two</li></ul><ol><li>first</li></ol>" +
		"<table border=1><tr><td>a</td><td>b</td></tr><tr><td>c</td><td>d</td></tr></table>" +
		"<p><a href=\"other.htm\">link text</a> <a name=\"here\">anchor</a> <img src=\"PIC\"></p>" +
		"<hr>" +
		"<p>caf&eacute; &amp; &nbsp;x &#65;</p>" +
		"<form action=\"x.cgi\"><p><input type=text name=t value=v><input type=password name=p>" +
		"<input type=checkbox name=c checked><input type=radio name=r value=1 checked>" +
		"<select name=s><option>o1<option selected>o2</select><textarea name=a>text</textarea>" +
		"<input type=hidden name=h value=hv><input type=submit></p></form>" +
		"</body></html>";

	/// <summary>
	/// TempFile creates the folder and an empty file under a fixed name, then the 8 by 6 bitmap
	/// overwrites it as PNG.
	/// </summary>
	static string Picture()
	{
		string path = TestUtil.TempFile("write.png", "");
		using (Bitmap bmp = new Bitmap(8, 6)) bmp.Save(path, ImageFormat.Png);
		return path;
	}

	/// <summary>
	/// All fields are read, the highlight ones changed and all written back, so the fields not set
	/// here keep their values.
	/// </summary>
	static void Select(HyperTextWindow htw, int BegRow, int BegCol, int EndRow, int EndCol)
	{
		TextControl.StrTerField f;
		htw.tern.GetTerFields(out f);
		f.HilightType = 2;
		f.HilightBegRow = BegRow; f.HilightBegCol = BegCol; f.HilightEndRow = EndRow; f.HilightEndCol = EndCol;
		htw.tern.SetTerFields(f);
	}

	[Fact]
	public void SavedPageHoldsTheDocumentAndReadsBackTheSame()
	{
		string pic = Picture();
		// The fragments show how the writer normalizes: attributes quoted, empty elements closed
		// with " />", font attributes reordered to face, size, color, defaults added
		// (method="get", size="20", rows and cols), and &#65; written as A.
		string html = TestUtil.Save(TestUtil.Doc(Page.Replace("PIC", pic)));
		foreach (string part in new string[] { "<title>Test Page</title>", "<meta name=\"author\" content=\"Me\" />",
			"<body bgcolor=\"#ffffcc\">", "<h1>Header One</h1>", "<h2>Two</h2>", "<h3>Three</h3>",
			"<p>Plain <b>bold</b> <i>it</i> <u>un</u> x<sup>2</sup> H<sub>2</sub>O <strike>st</strike></p>",
			"<font face=\"Arial\" size=\"5\" color=\"#0000ff\">big blue</font>", "<ul>\r\n<li>one<ul><li>inner</li></ul></li>",
			"<li>two</li></ul>", "<ol>\r\n<li>first</li></ol>", "<table border=\"1\">\r\n<tr>\r\n<td>\r\n<p>a</p>\r\n</td>",
			"<p>d</p>\r\n</td>\r\n</tr>\r\n</table>", "<a href=\"other.htm\">link text</a> <a name=\"here\">anchor</a>",
			"<img src=\"" + pic + "\" />", "<hr />", "caf&eacute; &amp; &nbsp;x A", "<form action=\"x.cgi\" method=\"get\">",
			"<input type=\"hidden\" name=\"h\" value=\"hv\" />", "<input type=\"text\" name=\"t\" value=\"v\" size=\"20\" />",
			"<input type=\"password\" name=\"p\"", "<input type=\"checkbox\" name=\"c\" checked=\"checked\" />",
			"<input type=\"radio\" name=\"r\" value=\"1\" checked=\"checked\" />",
			"<select name=\"s\" size=\"1\"><option>o1</option><option selected=\"selected\">o2</option></select>",
			"<textarea name=\"a\" rows=\"2\" cols=\"20\">text</textarea>", "<input type=\"submit\" />" })
			Assert.Contains(part, html);
		// Reading the saved text into a new window must give a document that saves to the same
		// text.
		Assert.Equal(html, TestUtil.Save(TestUtil.Doc(html)));
	}

	[Fact]
	public void SaveToFileWritesItAndTheDocumentIsSaved()
	{
		HyperTextWindow htw = TestUtil.Doc("<p>hello</p>");
		string path = TestUtil.TempFile("saved.htm", ""), none;
		// With the cursor in the only paragraph, HtsSetHeader makes it a level 1 heading and marks
		// the document modified; the file save clears that and records the path.
		htw.tern.SetTerCursorPos(0, 0, false);
		Assert.True(htw.HtsSetHeader(1, false));
		Assert.True(htw.HtsModified());
		Assert.True(htw.HtsSave(HtmlEngine.HTML_FILE, path, out none));
		Assert.False(htw.HtsModified());
		Assert.Equal(path, htw.HtsGetFileName());
		Assert.Contains("<h1>hello</h1>", File.ReadAllText(path));
	}

	[Fact]
	public void WriteSelectionWritesOnlyTheHighlightedText()
	{
		HyperTextWindow htw = TestUtil.Doc("<p>first para</p><p>second para</p>");
		string html;
		// In "first para" column 6 is the start of "para"; in "second para" column 6 is the space
		// after "second". So the block is "para" then "second", each in its own paragraph.
		Select(htw, 0, 6, 1, 6);
		// The last argument true asks for the highlighted block only.
		Assert.True(htw.HtsWrite(HtmlEngine.HTML_BUF, null, out html, true));
		Assert.Contains("<p>para</p>\r\n<p>second</p>", html);
		Assert.DoesNotContain("first", html);
		Assert.DoesNotContain("second para", html);
	}

	[Fact]
	public void EditedDocumentIsWrittenWithItsEdits()
	{
		HyperTextWindow htw = TestUtil.Doc("<p>first para</p><p>second para</p><p>third</p>");
		// Column 2 lies inside the first paragraph, and the whole paragraph becomes an h2.
		htw.tern.SetTerCursorPos(0, 2, false);
		Assert.True(htw.HtsSetHeader(2, false));
		// Column 7 of "second para" is the start of "para", so the link is inserted before it.
		htw.tern.SetTerCursorPos(1, 7, false);
		Assert.True(htw.HtsInsertLink("LINK", null, "go.htm", "nm", false, false));
		htw.tern.SetTerCursorPos(2, 0, false);
		Assert.True(htw.HtsInsertRule(false));
		string html = TestUtil.Save(htw);
		Assert.Contains("<h2>first para</h2>", html);
		Assert.Contains("<p>second <a href=\"go.htm\" name=\"nm\">LINK</a>para</p>", html);
		Assert.Contains("<hr />\r\n<p>third</p>", html);
	}

	[Fact]
	public void SavingIntoAMissingFolderFailsWithAMessage()
	{
		HyperTextWindow htw = TestUtil.Doc("<p>x</p>");
		// The tests never create this folder, so the save fails, one box titled Error opens, and
		// the file name stays empty.
		string path = Path.Combine(Path.Combine(Path.GetTempPath(), "hts-no-such-folder"), "x.htm"), none;
		bool rc = true;
		List<string> boxes = TestUtil.Answering(() => rc = htw.HtsSave(HtmlEngine.HTML_FILE, path, out none));
		Assert.False(rc);
		Assert.Equal(new string[] { "Error" }, boxes);
		Assert.Equal("", htw.HtsGetFileName());
	}

	[Fact]
	public void CloseSavesThenDropsTheWindowsForms()
	{
		HyperTextWindow htw = TestUtil.Doc("<form action=\"a\"><p><input name=t></p></form>");
		string path = TestUtil.TempFile("closed.htm", ""), closed = null, none, action, method;
		htw.Close += (sender, file) => closed = file;
		// Closing saves to the file, raises Close with that path, and then HtsGetFormInfo for form
		// 0 returns -1.
		Assert.True(htw.HtsClose(HtmlEngine.HTML_FILE, path, out none));
		Assert.Equal(path, closed);
		Assert.Contains("<input type=\"text\" name=\"t\"", File.ReadAllText(path));
		Assert.Equal(-1, htw.HtsGetFormInfo(0, out action, out method));
	}

	[Fact]
	public void SaveFromTerIsTheEditorsExportCall()
	{
		HyperTextWindow htw = TestUtil.Doc("<p>x <b>y</b></p>");
		string path = TestUtil.TempFile("export.htm", ""), buf;
		// With false the export goes to buf; with true it goes to path.
		Assert.True(htw.HtsSaveFromTer(false, null, out buf, null));
		Assert.Contains("<p>x <b>y</b></p>", buf);
		// Marking the document modified first shows that the file export clears the flag.
		htw.tern.TerSetModify(true);
		Assert.True(htw.HtsSaveFromTer(true, path, out buf, null));
		Assert.Equal(File.ReadAllText(path), TestUtil.Save(htw));
		Assert.False(htw.HtsModified());
	}

	// A row's cell under one spanning rows is the editor's filler, and closing a list makes the
	// reader add an empty paragraph: neither may be written, or each save would grow the document.
	[Fact]
	public void SpannedCellsNestedTablesAndListsReadBackTheSame()
	{
		string page = "<table><tr><td rowspan=2>tall</td><td>b</td></tr><tr><td>c<table border=1><tr><td>in</td></tr></table></td></tr></table>" +
			"<ul><li>a<ul><li>b</li></ul></li><li>c</li></ul><p>after</p>";
		HyperTextWindow first = TestUtil.Doc(page);
		string html = TestUtil.Save(first);
		HyperTextWindow second = TestUtil.Doc(html);
		// Splitting on "<td" gives one piece more than there are cells, so 4 means only tall, b, c
		// and in are written and the filler under the rowspan cell is not.
		Assert.Equal(4, html.Split(new string[] { "<td" }, System.StringSplitOptions.None).Length - 1);
		Assert.Contains("<td rowspan=\"2\">", html);
		// Equal text shows the reread document gained no empty paragraph after the list.
		Assert.Equal(TestUtil.Text(first), TestUtil.Text(second));
		Assert.Equal(html, TestUtil.Save(second));
	}

	[Fact]
	public void PictureWithoutFileIsSavedAndNamedBySavePicture()
	{
		HyperTextWindow htw = TestUtil.Doc("<p><img src=\"" + Picture() + "\"></p>");
		string text, none = "", named = null, html;
		int[] fonts;
		htw.tern.TerGetLine(0, out text, out fonts);
		// fonts[0] is the font id of the line's first character, the picture; the link name is set
		// to the empty string.
		htw.tern.TerPictLinkName(fonts[0], false, ref none);		// as a picture pasted in has no file
		// The handler records the file the writer made for the picture and replaces the name
		// written into src.
		htw.SavePicture += (object sender, ref string file) => { named = file; file = "renamed.png"; };
		HyperTextWindow.HtsSetPictFileBase(Path.Combine(Path.GetTempPath(), "hts-made"));
		try
		{
			html = TestUtil.Save(htw);
		}
		finally
		{
			HyperTextWindow.HtsSetPictFileBase("HTS_");
		}
		Assert.True(File.Exists(named));
		Assert.Contains("hts-made", named);
		Assert.Contains("<img src=\"renamed.png\" />", html);
	}

	[Fact]
	public void OutputFlagsChangeTheOutput()
	{
		// A default save writes the XML declaration, doctype, head, fonts, named entities, <br />
		// and </li>, but no cell widths.
		HyperTextWindow htw = TestUtil.Doc("<html><head><title>T</title></head><body><p><font color=red>r</font> caf&eacute;<br>x</p>" +
			"<ul><li>i</li></ul><table><tr><td width=50>w</td></tr></table></body></html>");
		string html = TestUtil.Save(htw);
		foreach (string part in new string[] { "<?xml version=\"1.0\"?>", "<!DOCTYPE html>", "<title>T</title>", "<font color=\"#ff0000\">",
			"&eacute;", "<br />", "</li>", "<body>" })
			Assert.Contains(part, html);
		Assert.DoesNotContain("width=", html);

		htw.HtsSetFlags(false, HtmlEngine.HFLAG_XML | HtmlEngine.HFLAG_WELL_FORMED);
		htw.HtsSetFlags2(false, HtmlEngine.HFLAG2_DOCTYPE);
		// These flags drop head and fonts, write é as &#233;, and write the cell width 50.
		htw.HtsSetFlags(true, HtmlEngine.HFLAG_NO_HEAD | HtmlEngine.HFLAG_NO_FONT | HtmlEngine.HFLAG_WRITE_NUM_CHAR_CODE | HtmlEngine.HFLAG_SAVE_CELL_WIDTH);
		html = TestUtil.Save(htw);
		foreach (string part in new string[] { "<?xml", "<!DOCTYPE", "<title>", "<font", "&eacute;", "<br />", "</li>" })
			Assert.DoesNotContain(part, html);
		foreach (string part in new string[] { "<html>", "<body>", "&#233;", "<br>", "<td width=\"50\">" })
			Assert.Contains(part, html);

		// NO_HTML and NO_BODY drop the wrappers, so output starts at the first paragraph; the
		// flags set above still apply.
		htw.HtsSetFlags(true, HtmlEngine.HFLAG_NO_HTML | HtmlEngine.HFLAG_NO_BODY);
		Assert.StartsWith("<p>r caf&#233;<br>", TestUtil.Save(htw));
	}

	// A page saved with the flags reads back into a document that saves the same.
	static string SavedWith(int flags, string page)
	{
		// The reread window gets the same flags so both saves use the same output settings.
		HyperTextWindow htw = TestUtil.Doc(page);
		htw.HtsSetFlags(true, flags);
		string html = TestUtil.Save(htw);
		HyperTextWindow again = TestUtil.Doc(html);
		again.HtsSetFlags(true, flags);
		Assert.Equal(html, TestUtil.Save(again));
		return html;
	}

	[Fact]
	public void SaveCellWidthWritesPercentagesAsHeld()
	{
		// Percentages read from HTML are written back as percentages.
		string html = SavedWith(HtmlEngine.HFLAG_SAVE_CELL_WIDTH, "<table width=\"80%\"><tr><td width=\"30%\">a</td><td width=\"70%\">b</td></tr></table>");
		foreach (string part in new string[] { "<table width=\"80%\">", "<td width=\"30%\">", "<td width=\"70%\">" })
			Assert.Contains(part, html);
	}

	[Fact]
	public void SaveCellWidthPctWritesEachCellsShareOfItsRow()
	{
		// With cellpadding 0 the cells hold 100 and 300 of the 400 wide row: 100/400 is 25% and
		// 300/400 is 75%.
		string html = SavedWith(HtmlEngine.HFLAG_SAVE_CELL_WIDTH_PCT, "<table cellpadding=0 width=400><tr><td width=100>a</td><td width=300>b</td></tr></table>");
		Assert.Contains("<td width=\"25%\">", html);
		Assert.Contains("<td width=\"75%\">", html);
	}

	[Fact]
	public void OutputDefFontSizeWritesTheSlotsOwnSize()
	{
		const string page = "<p>plain</p><h2>head</h2>";
		// Without the flag no size attribute is written.
		Assert.DoesNotContain("size=", TestUtil.Save(TestUtil.Doc(page)));
		string html = SavedWith(HtmlEngine.HFLAG_OUTPUT_DEF_FONTSIZE, page);
		Assert.Contains("<font size=\"2\">plain", html);		// 10 points in the size table
		// The heading's size is written relative, as +0.
		Assert.Contains("<font size=\"+0\">head", html);
	}
}
