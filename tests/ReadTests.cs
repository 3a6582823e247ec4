/*
 * Checks that HTML read into a HyperTextWindow lands in its Tern editor as the expected text,
 * fonts, paragraphs, lists, table cells, pictures, links and form controls. It also checks that
 * the window's read, open, clear and new-file calls leave the right document behind. Small private
 * helpers look a piece of text up by line and character and return its font id, its style bits or
 * the per-line dump that Describe builds, so the assertions test what the editor holds rather than
 * the HTML. Reads run inside TestUtil.Answering, whose second argument answers the message boxes
 * the read raises. The sources are files, buffers, a loopback HttpListener and the open-file
 * dialog.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CalvoTia.HT;
using CalvoTia.TE;
using Xunit;

// Reading HTML into the editor, through HyperTextWindow over the stand-in Tern.
public class ReadTests
{
	const string Page =
		"<html><head><title>Test Page</title><base href=\"http://example.com/docs/\">" +
		"<meta http-equiv=\"Content-Type\" content=\"text/html; charset=windows-1251\">" +
		"<style>\n@import url(none.css);\n.red { color: #ff0000 }\n.mid { text-align: center; text-indent: 18pt }\n</style></head>" +
		"<body bgcolor=\"#ffffcc\">" +
		"<h1>Header One</h1><h2>Two</h2><h3>Three</h3>" +
		"<p>Plain <b>bold</b> <i>it</i> <u>un</u> x<sup>2</sup> H<sub>2</sub>O <strike>st</strike></p>" +
		"<p><font size=\"5\" color=\"#0000ff\" face=\"Arial\">big blue</font> <span class=\"red\">red</span> " +
		"<font size=\"\" color=\"rgb(300,-5,0)\">over</font></p>" +
		"<p class=\"mid\" style=\"margin-left:36pt; border:1px solid\">boxed</p>" +
		"<ul><li style=\"font-size:20pt; font-family:Courier New\">one<ul><li>inner</li></ul></li><li>two</li></ul><ol><li>first</li></ol>" +
		"<table border=1><tr><td>a</td><td>b</td></tr><tr><td>c</td><td>d</td></tr></table>" +
		"<p><a href=\"other.htm\">link text</a> <a name=\"here\">anchor</a> <img src=\"pic.png\" usemap=\"\"></p>" +
		"<hr>" +
		"<p>caf&eacute; &amp; &nbsp;x &#65; a&;b</p>" +
		"<form action=\"x.cgi\"><input type=text name=t value=v><input type=password name=p>" +
		"<input type=checkbox name=c checked><input type=radio name=r value=1>" +
		"<select name=s><option>o1<option selected>o2</select><input type=submit></form>" +
		"</body></html>";

	/// <summary>
	/// The folder TestUtil.TempFile writes into, found by writing an empty x.txt and taking its
	/// directory, so MakePicture and the Picture handlers can put files beside the test pages.
	/// </summary>
	static string Dir
	{
		get { return Path.GetDirectoryName(TestUtil.TempFile("x.txt", "")); }
	}

	/// <summary>
	/// Writes a blank PNG, width pixels wide and 10 high, under name in Dir and returns its full
	/// path; the widths 20 and 30 later tell which file a read loaded.
	/// </summary>
	static string MakePicture(string name, int width)
	{
		string path = Path.Combine(Dir, name);
		using (Bitmap bmp = new Bitmap(width, 10)) bmp.Save(path, ImageFormat.Png);
		return path;
	}

	/// <summary>
	/// Per-character font ids of one editor line, with the text discarded.
	/// </summary>
	static int[] Fonts(Tern tern, int line)
	{
		string text;
		int[] ids;
		tern.TerGetLine(line, out text, out ids);
		return ids;
	}

	/// <summary>
	/// Index of the first line, from 0 to TotalLines-1, whose text contains part, or -1 when none
	/// does; callers choose part strings so that the first match is the one meant.
	/// </summary>
	static int LineOf(HyperTextWindow h, string part)
	{
		TextControl.StrTerField f;
		h.tern.GetTerFields(out f);
		for (int line = 0; line < f.TotalLines; line++)
		{
			string text;
			int[] ids;
			h.tern.TerGetLine(line, out text, out ids);
			if (text.Contains(part)) return line;
		}
		return -1;
	}

	// the font id of the first character of a piece of text
	static int FontOf(HyperTextWindow h, string part)
	{
		// IndexOf finds the first occurrence in the line, so a character that repeats needs
		// context: in x2 H2O a bare "2" would always hit the superscript.
		int line = LineOf(h, part);
		string text;
		int[] ids;
		h.tern.TerGetLine(line, out text, out ids);
		return ids[text.IndexOf(part)];
	}

	/// <summary>
	/// Style bits of a font id; face and size are ignored.
	/// </summary>
	static int Style(Tern tern, int font)
	{
		string face;
		int size, style;
		tern.GetFontInfo(font, out face, out size, out style);
		return style;
	}

	// Every line with its characters' look and its paragraph, for comparing two documents.
	static string Describe(Tern tern)
	{
		StringBuilder s = new StringBuilder();
		TextControl.StrTerField f;
		tern.GetTerFields(out f);
		for (int line = 0; line < f.TotalLines; line++)
		{
			string text, face, code;
			int[] ids;
			int size, style, li, ri, fi, tab, box, aux, shade, pf, sb, sa, sbw, flags, flags2, cell, len, blt;
			Color fg, bg;
			tern.TerGetLine(line, out text, out ids);
			tern.TerGetParaInfo(line, out li, out ri, out fi, out tab, out box, out aux, out shade, out pf, out sb, out sa, out sbw, out flags);
			// TerGetLineInfo writes li, fi and ri again, so the indents printed are the line's,
			// while aux and flags keep the values from TerGetParaInfo.
			tern.TerGetLineInfo(line, out li, out fi, out ri, out box, out cell, out len, out flags2, out blt);
			s.AppendFormat("{0}|{1},{2},{3},{4},{5},{6}|", text, li, fi, aux, flags, flags2, blt);
			foreach (int id in ids)
			{
				tern.GetFontInfo(id, out face, out size, out style);
				tern.TerGetTextColor(id, out fg, out bg);
				tern.TerGetFontFieldCode(id, out code);
				// Face, size, style, hex ARGB colour and field code for each character, so two
				// reads that differ in any of these no longer compare equal.
				s.AppendFormat("{0},{1},{2},{3:x},{4};", face, size, style, fg.ToArgb(), code);
			}
			s.AppendLine();
		}
		return s.ToString();
	}

	[Fact]
	public void PageFromFileAndFromBufferGiveTheSameDocument()
	{
		// pic.png must exist for hf, whose Picture handler points the page's relative name at Dir.
		// h's handler swaps in a fresh 30-pixel-wide other.png instead. Describe leaves picture
		// size out, so the two documents still compare equal.
		MakePicture("pic.png", 20);
		string file = TestUtil.TempFile("page.htm", Page);
		HyperTextWindow h = TestUtil.NewWindow(), hf = TestUtil.NewWindow();
		string title = null, docBase = null;
		h.FileTitle += (s, t) => title = t;
		h.DocBase += (s, b) => docBase = b;
		hf.Picture += (object s, ref string pict) => { pict = Path.Combine(Dir, pict); return 1; };
		h.Picture += (object s, ref string pict) => { pict = MakePicture("other.png", 30); return 1; };
		bool rc = false;
		// hf reads the file and h the same markup as a buffer through TestUtil.Read; the title and
		// base are caught through h's events.
		TestUtil.Answering(() => rc = hf.HtsRead(HtmlEngine.HTML_FILE, file, null, null), TestUtil.TrialOnly);
		Assert.True(rc);
		Assert.True(TestUtil.Read(h, Page));
		Tern t = h.tern;

		Assert.Equal(Describe(hf.tern), Describe(t));
		Assert.StartsWith("Header One\u0015Two\u0015Three\u0015Plain bold it un x2 H2O st\u0015big blue red over\u0015boxed\u0015", TestUtil.Text(h));
		Assert.Contains("caf\u00e9 & \u000ex A a&;b\u0015", TestUtil.Text(h));
		Assert.Equal("Test Page", title);
		Assert.Equal("http://example.com/docs/", docBase);
		// bgcolor #ffffcc becomes an editor back colour of 255,255,204.
		Assert.Equal(Color.FromArgb(255, 255, 255, 204).ToArgb(), t.BackColor.ToArgb());
		// The meta charset windows-1251 is kept as given and mapped to the Windows Russian
		// character set.
		Assert.Equal("windows-1251", h.DocHtmlCharSet);
		Assert.Equal(TextControl.RUSSIAN_CHARSET, h.DocWinCharSet);

		// headers: their slot fonts and header levels in the paragraph aux id
		string face;
		int size, style, aux, skip;
		for (int level = 1; level <= 3; level++)
		{
			// The level-n header uses the n-th text and must be 24, 18 or 14 points; the bold bit
			// is required, while other style bits are allowed.
			int line = LineOf(h, new[] { "Header One", "Two", "Three" }[level - 1]);
			t.GetFontInfo(Fonts(t, line)[0], out face, out size, out style);
			Assert.Equal(new[] { 24, 18, 14 }[level - 1], size);
			Assert.Equal(TextControl.STYLE_BOLD, style & TextControl.STYLE_BOLD);
			t.TerGetParaInfo(line, out skip, out skip, out skip, out skip, out skip, out aux, out skip, out skip, out skip, out skip, out skip, out skip);
			Assert.Equal(level, h.edit.GetFlagHdr(aux));
		}

		// character styles
		Assert.Equal(0, Style(t, FontOf(h, "Plain")));
		Assert.Equal((int)TextControl.FS.BOLD, Style(t, FontOf(h, "bold")));
		Assert.Equal((int)TextControl.FS.ITALIC, Style(t, FontOf(h, "it ")));
		Assert.Equal((int)TextControl.FS.UNDERLINE, Style(t, FontOf(h, "un ")));
		// The two 2s are told apart by what follows them: "2 H" is the superscript and "2O" the
		// subscript.
		Assert.Equal((int)TextControl.FS.SUPER, Style(t, FontOf(h, "2 H")));
		Assert.Equal((int)TextControl.FS.SUB, Style(t, FontOf(h, "2O")));
		Assert.Equal((int)TextControl.FS.STRIKE, Style(t, FontOf(h, "st\u0015")));

		// font size, colour and face; a style block applied by class
		Color fg, bg;
		t.GetFontInfo(FontOf(h, "big blue"), out face, out size, out style);
		t.TerGetTextColor(FontOf(h, "big blue"), out fg, out bg);
		Assert.Equal("Arial", face);
		// size="5" only has to come out larger than the window's first font slot, not at a set
		// point size.
		Assert.True(size > h.HtsFont[0].PointSize);
		Assert.Equal(Color.Blue.ToArgb(), fg.ToArgb());
		t.TerGetTextColor(FontOf(h, "red "), out fg, out bg);
		Assert.Equal(Color.Red.ToArgb(), fg.ToArgb());
		// an empty size is no size, an rgb part past 0..255 is clamped
		t.GetFontInfo(FontOf(h, "over"), out face, out size, out style);
		t.TerGetTextColor(FontOf(h, "over"), out fg, out bg);
		Assert.Equal(h.HtsFont[0].PointSize, size);
		// rgb(300,-5,0) clamps to 255,0,0, which is Color.Red, the same colour the .red class gave
		// the span above.
		Assert.Equal(Color.Red.ToArgb(), fg.ToArgb());

		// a class centres and indents a paragraph and keeps its border; a point is 20 twips
		int li, fi, paraFlags;
		t.TerGetParaInfo(LineOf(h, "boxed"), out li, out skip, out fi, out skip, out skip, out skip, out skip, out skip, out skip, out skip, out skip, out paraFlags);
		// margin-left:36pt gives 36 × 20 = 720 twips of left indent, and text-indent:18pt gives 18
		// × 20 = 360 on the first line.
		Assert.Equal(720, li);
		Assert.Equal(360, fi);
		Assert.Equal(0x100F0 | (int)TextControl.FJ.CENTER, paraFlags);

		// nested lists: bullets at levels 0 and 1 of one list, a numbered list apart
		bool IsBullet;
		int NumType, level0, level1, start, ListOr0, ListOr1, ListOr2;
		// The outer ul item and the inner ul item share one list id and are told apart by their
		// levels, 0 and 1.
		Assert.NotEqual(0, t.TerGetBulletInfo2(0, LineOf(h, "one"), out IsBullet, out NumType, out level0, out start, out ListOr0, out skip));
		Assert.Equal(23, NumType);
		Assert.NotEqual(0, t.TerGetBulletInfo2(0, LineOf(h, "inner"), out IsBullet, out NumType, out level1, out start, out ListOr1, out skip));
		Assert.Equal(0, level0);
		Assert.Equal(1, level1);
		Assert.Equal(ListOr0, ListOr1);
		// the first item's size and face are its bullet's alone: the inner list's text keeps its own
		t.GetFontInfo(FontOf(h, "inner"), out face, out size, out style);
		Assert.Equal(h.HtsFont[0].typeface, face);
		Assert.Equal(h.HtsFont[0].PointSize, size);
		// The ol item reports a numbering type other than the bullets' and a list id of its own.
		Assert.NotEqual(0, t.TerGetBulletInfo2(0, LineOf(h, "first"), out IsBullet, out NumType, out level0, out start, out ListOr2, out skip));
		Assert.NotEqual(23, NumType);
		Assert.NotEqual(ListOr0, ListOr2);

		// a 2x2 table: four cells, a row mark after each row
		int[] cellIds = new[] { "a\u0013", "b\u0013", "c\u0013", "d\u0013" }.Select(c =>
		{
			int cell, flags;
			t.TerGetLineInfo(LineOf(h, c), out skip, out skip, out skip, out skip, out cell, out skip, out flags, out skip);
			Assert.Equal(2, flags & 2);
			return cell;
		}).ToArray();
		Assert.Equal(4, cellIds.Distinct().Count());
		Assert.DoesNotContain(0, cellIds);
		Assert.Contains("b\u0013\u0012c\u0013d\u0013\u0012", TestUtil.Text(h));

		// a link carrying its href, a named anchor, the picture loaded from the file the Picture
		// event chose, keeping the name the page gave
		string code;
		// The link's href and the anchor's name are carried in the field code of their characters'
		// font, and the link font also has bit 16384 in its style.
		t.TerGetFontFieldCode(FontOf(h, "link text"), out code);
		Assert.Contains("href=\"other.htm\"", code);
		Assert.Equal(16384, Style(t, FontOf(h, "link text")) & 16384);
		t.TerGetFontFieldCode(FontOf(h, "anchor"), out code);
		Assert.Contains("name=\"here\"", code);
		int pict = FontOf(h, "\u0018");
		Rectangle rect;
		int flags1;
		Assert.True(t.TerGetPictInfo(pict, out flags1, out rect, out skip, out skip));
		Assert.Equal(128, flags1 & 128);
		// A width of 30 is other.png's, so the picture came from the file h's Picture handler
		// chose, while its link name stays the page's pic.png.
		Assert.Equal(30, rect.Width);
		string pictFile = "";
		Assert.True(t.TerPictLinkName(pict, true, ref pictFile));
		Assert.Equal("pic.png", pictFile);

		// a rule
		int ruleFlags;
		// The hr is the line just before the entity paragraph.
		t.TerGetLineInfo(LineOf(h, "caf") - 1, out skip, out skip, out skip, out skip, out skip, out skip, out ruleFlags, out skip);
		Assert.Equal(256, ruleFlags & 256);

		// a form: its fields are child controls standing in the text
		Assert.Equal(6, h.TotalFields);
		Assert.Equal(new[] { "TextBox", "TextBox", "CheckBox", "RadioButton", "ComboBox", "Button" },
			t.Controls.Cast<Control>().Select(c => c.GetType().Name).ToArray());
		Assert.Equal("v", t.Controls[0].Text);
		Assert.Equal('*', ((TextBox)t.Controls[1]).PasswordChar);
		Assert.Equal("o2", t.Controls[4].Text);
		Assert.Same(h.InField[0].ctl, t.Controls[0]);
		Assert.Contains("\u0018\u0018\u0018\u0018\u0018\u0018", TestUtil.Text(h));
	}

	[Fact]
	public void DestinationNamePutsTheCursorAtTheAnchor()
	{
		HyperTextWindow h = TestUtil.NewWindow();
		// The third argument names the anchor to land on; after the read the cursor sits on the
		// line holding that anchor's text.
		Assert.True(TestUtil.Read(h, "<p>top</p><p>middle</p><p><a name=\"there\">here</a></p><p>end</p>", "there"));
		TextControl.StrTerField f;
		h.tern.GetTerFields(out f);
		Assert.Equal(LineOf(h, "here"), f.CurLine);
	}

	[Fact]
	public void ReadsAPageServedOverHttp()
	{
		// Binding port 0 and stopping the listener yields a free loopback port for the
		// HttpListener.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		using (HttpListener server = new HttpListener())
		{
			server.Prefixes.Add("http://127.0.0.1:" + port + "/");
			server.Start();
			// Serves one request, answering with the same page whatever path is asked for.
			Thread serve = new Thread(() =>
			{
				HttpListenerContext ctx = server.GetContext();
				byte[] body = Encoding.ASCII.GetBytes("<html><body><p>served <b>page</b></p></body></html>");
				ctx.Response.OutputStream.Write(body, 0, body.Length);
				ctx.Response.Close();
			});
			serve.Start();
			HyperTextWindow h = TestUtil.NewWindow();
			bool rc = false;
			TestUtil.Answering(() => rc = h.HtsRead(HtmlEngine.HTML_FILE, "http://127.0.0.1:" + port + "/page.htm", null, null), TestUtil.TrialOnly);
			// Waits at most five seconds for the serving thread before checking what the read
			// produced.
			serve.Join(5000);
			Assert.True(rc);
			Assert.Equal("served page\u0015", TestUtil.Text(h));
			Assert.Equal((int)TextControl.FS.BOLD, Style(h.tern, FontOf(h, "page")));
		}
	}

	[Fact]
	public void ReadFromTerReadsAFileAndABuffer()
	{
		HyperTextWindow h = TestUtil.NewWindow();
		string file = TestUtil.TempFile("fromter.htm", "<p>from <i>file</i></p>");
		bool rc = false;
		// true reads the named file, after which HtsGetFileName returns that path; false reads the
		// buffer argument instead.
		TestUtil.Answering(() => rc = h.HtsReadFromTer(true, file, null, null), TestUtil.TrialOnly);
		Assert.True(rc);
		Assert.Equal("from file\u0015", TestUtil.Text(h));
		Assert.Equal(file, h.HtsGetFileName());
		Assert.True(h.HtsClearWindow());
		TestUtil.Answering(() => rc = h.HtsReadFromTer(false, null, "<p>from buffer</p>", null), TestUtil.TrialOnly);
		Assert.True(rc);
		Assert.Equal("from buffer\u0015", TestUtil.Text(h));
		TextControl.StrTerField f;
		h.tern.GetTerFields(out f);
		// A buffer read leaves the document unmodified.
		Assert.False(f.modified);
	}

	[Fact]
	public void NewFileAndClearWindowEmptyTheWindow()
	{
		HyperTextWindow h = TestUtil.NewWindow();
		Assert.True(TestUtil.Read(h, "<p>some text</p><form><input type=text name=a></form>"));
		// The form input is the only child control, and clearing removes it along with the text.
		Assert.Single(h.tern.Controls);
		Assert.True(h.HtsClearWindow());
		Assert.Equal("", TestUtil.Text(h));
		Assert.Empty(h.tern.Controls);
		Assert.True(TestUtil.Read(h, "<p>more text</p>"));
		// HtsNewFile empties the text and resets the file name to an empty string.
		Assert.True(h.HtsNewFile());
		Assert.Equal("", TestUtil.Text(h));
		Assert.Equal("", h.HtsGetFileName());
	}

	[Fact]
	public void OpenFileReadsTheFileChosenInItsDialog()
	{
		HyperTextWindow h = TestUtil.NewWindow();
		string file = TestUtil.TempFile("opened.htm", "<p>opened</p>");
		bool rc = false;
		// The handler dismisses the trial notice with OK and treats any other box as the file
		// dialog.
		TestUtil.Answering(() => rc = h.HtsOpenFile(), box =>
		{
			if (box.Text.StartsWith("Evaluation"))
			{
				box.DialogResult = DialogResult.OK;
				return;
			}
			// Mono's file dialog: the file name box and the Open button
			box.Controls.OfType<ComboBox>().First(c => !c.Text.Contains("*.")).Text = file;
			TestUtil.Press(box, "Open");
		});
		Assert.True(rc);
		Assert.Equal("opened\u0015", TestUtil.Text(h));
		Assert.Equal(file, h.HtsGetFileName());
	}

	[Fact]
	public void AMissingFileOrAnEmptyNameKeepsTheDocument()
	{
		HyperTextWindow h = TestUtil.NewWindow();
		Assert.True(TestUtil.Read(h, "<p>kept</p>"));
		bool rc = true;
		// A path that doesn't exist and a name of a single space both return false, and the
		// earlier document's text stays.
		TestUtil.Answering(() => rc = h.HtsRead(HtmlEngine.HTML_FILE, Path.Combine(Dir, "none.htm"), null, null), TestUtil.TrialOnly);
		Assert.False(rc);
		TestUtil.Answering(() => rc = h.HtsRead(HtmlEngine.HTML_FILE, " ", null, null), TestUtil.TrialOnly);
		Assert.False(rc);
		Assert.Equal("kept\u0015", TestUtil.Text(h));
	}

	[Fact]
	public void TheTrialNoticeShowsOnEverySixthRead()
	{
		HyperTextWindow h = TestUtil.NewWindow();
		var seen = TestUtil.Answering(() =>
		{
			// Six buffer reads in a row raise exactly one box, the trial notice.
			for (int i = 0; i < 6; i++) Assert.True(h.HtsRead(HtmlEngine.HTML_BUF, null, "<p>x</p>", null));
		});
		Assert.Equal(new[] { "Evaluation Message" }, seen);
	}
}
