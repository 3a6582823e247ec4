/*
 * Each test builds a window, moves the cursor or sets a selection, calls one Hts method, and
 * checks the result through small readers of the editor (Look, Colour, LinkData, Line, PictSize,
 * Rule) and through the saved HTML. Some settings are static and reach every window: the font size
 * table, the default background colour and the picture file base. Tests that change them copy the
 * old value first and put it back in a finally block, so a failing assert cannot leak into later
 * tests. Picture files are blank bitmaps written to one temp folder. Calls that open a box run
 * inside TestUtil.Answering, and the boxes it reports are compared with a list such as { "Error"
 * }.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CalvoTia.HT;
using CalvoTia.TE;
using Xunit;

// Character formatting, fonts, links, pictures and rules, through HyperTextWindow over the
// stand-in editor, read back with the add-on's and the editor's own getters.
public class CharTests
{
	//*************************** helpers ****************************

	static HyperTextWindow Open(string html)
	{
		// The editor gets a fixed 800 by 600 size before the HTML is read. Sizes that depend on
		// the window width then come out the same on every run.
		HyperTextWindow htw = TestUtil.NewWindow();
		htw.tern.Size = new Size(800, 600);
		TestUtil.Read(htw, html);
		return htw;
	}

	/// <summary>
	/// The whole field block is read, patched and written back, so fields not set here keep their
	/// values. The selection stays on one line, and col2 is one past the last selected character:
	/// on "hello link world", Select(htw, 0, 0, 10) restyles "hello link" but not the space after
	/// it, as the saved HTML in the first font test shows.
	/// </summary>
	static void Select(HyperTextWindow htw, int line, int col1, int col2)
	{
		TextControl.StrTerField f;
		htw.tern.GetTerFields(out f);
		f.HilightType = 2;
		f.HilightBegRow = f.HilightEndRow = f.CurLine = line;
		f.HilightBegCol = f.CurCol = col1;
		f.HilightEndCol = col2;
		htw.tern.SetTerFields(f);
	}

	/// <summary>
	/// TerGetLine gives one id per character. For a picture character that id is the picture's own
	/// id, which the picture tests compare with what the insert call returned.
	/// </summary>
	static int FontAt(HyperTextWindow htw, int line, int col)
	{
		string text;
		int[] ids;
		htw.tern.TerGetLine(line, out text, out ids);
		return ids[col];
	}

	static string Line(HyperTextWindow htw, int line)
	{
		string text;
		int[] ids;
		htw.tern.TerGetLine(line, out text, out ids);
		return text;
	}

	// face, point size and style of the character's font
	static string Look(HyperTextWindow htw, int line, int col)
	{
		// The style value is printed as a plain number, so asserts compare the exact bits, such as
		// "Times New Roman 17 0".
		string face;
		int size, style;
		htw.tern.GetFontInfo(FontAt(htw, line, col), out face, out size, out style);
		return face + " " + size + " " + style;
	}

	static Color Colour(HyperTextWindow htw, int line, int col)
	{
		// Only the foreground colour is returned; the background colour is read and dropped.
		Color fg, bg;
		htw.tern.TerGetTextColor(FontAt(htw, line, col), out fg, out bg);
		return fg;
	}

	static string Dir()
	{
		// CreateDirectory returns the existing folder when it is already there, so every test and
		// every run writes into the same place.
		return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "hts-chars")).FullName;
	}

	static string Pict(int width, int height, string ext)
	{
		// The name comes from the size and extension, for example Pict(12, 10, ".bmp") gives
		// "12x10.bmp". Any extension other than ".bmp" is saved as PNG. Tests that need a file
		// that is not a picture append ".none" to a path made here, and no such file is ever
		// written.
		string path = Path.Combine(Dir(), width + "x" + height + ext);
		using (Bitmap bmp = new Bitmap(width, height))
			bmp.Save(path, ext == ".bmp" ? ImageFormat.Bmp : ImageFormat.Png);
		return path;
	}

	static Size PictSize(HyperTextWindow htw, int pict)
	{
		int flags, align, aux;
		Rectangle rect;
		// Only the size of the returned rectangle is kept; the flags, align and aux outputs are
		// dropped.
		htw.tern.TerGetPictInfo(pict, out flags, out rect, out align, out aux);
		return rect.Size;
	}

	static string LinkData(HyperTextWindow htw)
	{
		string href, name, target;
		// This returns null off a link. On a link the parts are joined with '|' and empty parts
		// stay empty, so a link with only an href reads "a.htm||".
		if (!htw.HtsGetLinkDataEx(out href, out name, out target)) return null;
		return href + "|" + name + "|" + target;
	}

	//*************************** fonts ****************************

	[Fact]
	public void FontSizeGoesOnTheSelectionLinksIncluded()
	{
		HyperTextWindow htw = Open("<p>hello <a href=\"a.htm\">link</a> world</p>");
		// The style of "world" is taken before the change, so it can be checked that text past the
		// selection is left as it was.
		string world = Look(htw, 0, 12);
		Select(htw, 0, 0, 10);
		Assert.True(htw.HtsSetFontSize(5, false, true));
		Assert.Equal("Times New Roman 17 0", Look(htw, 0, 0));
		// The link character ends up at the same face and size as the plain text, but with a style
		// number of its own.
		Assert.Equal("Times New Roman 17 16385", Look(htw, 0, 6));
		Assert.Equal(world, Look(htw, 0, 12));
		bool relative;
		// Column 7 is inside "link", so LinkData proves the link survived the restyle.
		// HtsGetFontSize at that spot then reports size 5 as an absolute size.
		htw.tern.SetTerCursorPos(0, 7, false);
		Assert.Equal("a.htm||", LinkData(htw));
		Assert.Equal(5, htw.HtsGetFontSize(out relative));
		Assert.False(relative);
		// In the saved HTML the font tag is split around the anchor: the link gets its own font
		// tag inside the a element, and " world" stays outside both.
		Assert.Contains("<p><font size=\"5\">hello </font><a href=\"a.htm\"><font size=\"5\">link</font></a> world</p>", TestUtil.Save(htw));
	}

	[Fact]
	public void FontSizeWithNoSelectionGoesOnTheNextTyping()
	{
		HyperTextWindow htw = TestUtil.NewWindow();
		// With relative set and size -2, HtsGetFontSize reads back 1 with the relative flag on
		// (base 3 minus 2). The saved tag keeps "-2".
		Assert.True(htw.HtsSetFontSize(-2, true, true));
		bool relative;
		Assert.Equal(1, htw.HtsGetFontSize(out relative));
		Assert.True(relative);
		// With no selection the size waits for the next typing, so the two letters inserted here
		// are the first text to carry it.
		htw.tern.TerInsertText("ab", -1, -1, false);
		Assert.Equal("Times New Roman 8 0", Look(htw, 0, 1));
		Assert.Contains("<font size=\"-2\">ab</font>", TestUtil.Save(htw));

		// the cursor on a picture: the picture keeps its font
		int pict = htw.HtsInsertPicture(Pict(6, 6, ".png"), 0, false, false, true);
		// Column 2 is the picture just inserted after "ab". The size change must leave that
		// character's id as the picture id, both in the line and as the effective font.
		htw.tern.SetTerCursorPos(0, 2, false);
		Assert.True(htw.HtsSetFontSize(5, false, true));
		Assert.Equal(pict, FontAt(htw, 0, 2));
		Assert.Equal(pict, htw.tern.TerGetEffectiveFont());
	}

	[Fact]
	public void RelativeSizeOfAHeadingStaysInTheSizeTable()
	{
		HyperTextWindow htw = Open("<h1>Title</h1>");
		Select(htw, 0, 0, 5);
		Assert.True(htw.HtsSetFontSize(4, true, true));
		// +4 from the base size 3 is size 7: the heading's 24 points, raised by 36 - 11
		Assert.Equal("Times New Roman 49 2", Look(htw, 0, 0));
		// The relative size is saved as "+4" inside the h1 element rather than as an absolute
		// size.
		Assert.Contains("<h1><font size=\"+4\">Title</font></h1>", TestUtil.Save(htw));
	}

	[Fact]
	public void FontSizeTableMustRiseAndServesEveryWindow()
	{
		// The table is copied before it is changed, because it is static and shared by every
		// window.
		int[] saved = (int[])HtmlEngine.FontSize.Clone();
		try
		{
			// The second and third entries are both 8. The table must rise, so this call is
			// refused and the table is left exactly as it was.
			Assert.False(HyperTextWindow.HtsSetFontSizeTbl(6, 8, 8, 12, 14, 16, 18));
			Assert.Equal(saved, HtmlEngine.FontSize);
			Assert.True(HyperTextWindow.HtsSetFontSizeTbl(6, 8, 10, 12, 14, 16, 18));
			// The window is opened after the table changes, and size 7 takes the seventh entry, 18
			// points.
			HyperTextWindow htw = Open("<p>hello</p>");
			Select(htw, 0, 0, 5);
			htw.HtsSetFontSize(7, false, true);
			Assert.Equal("Times New Roman 18 0", Look(htw, 0, 0));
		}
		finally
		{
			// The saved values are copied back into the same array rather than replacing the
			// array.
			saved.CopyTo(HtmlEngine.FontSize, 0);
		}
	}

	[Fact]
	public void TextAndPageColours()
	{
		HyperTextWindow htw = Open("<p>hello</p>");
		Assert.True(htw.HtsSetNewTextColor(Color.Red));
		Assert.Equal(Color.Red.ToArgb(), htw.tern.ForeColor.ToArgb());
		// Passing true shows the colour at once as the editor's back colour.
		Assert.True(htw.HtsSetNewBkColor(Color.Yellow, true));
		Assert.Equal(Color.Yellow.ToArgb(), htw.tern.BackColor.ToArgb());
		// Passing false does not show green: the back colour reads white afterward. Together with
		// the next test, false returns the window to the default background.
		Assert.True(htw.HtsSetNewBkColor(Color.Green, false));
		Assert.Equal(Color.White.ToArgb(), htw.tern.BackColor.ToArgb());
		// The saved body carries the text colour as a hex value. The background colour from these
		// calls is not asserted in the saved HTML.
		Assert.Contains("<body text=\"#ff0000\">", TestUtil.Save(htw));
	}

	[Fact]
	public void StaticBkColorIsTheDefaultOfNewWindows()
	{
		Color saved = HtmlEngine.DefBkColor;
		try
		{
			// A window opened after this call starts with LightYellow as its text background.
			Assert.True(HyperTextWindow.HtsSetBkColor(Color.LightYellow));
			HyperTextWindow htw = Open("<p>hello</p>");
			TextControl.StrTerField f;
			htw.tern.GetTerFields(out f);
			Assert.Equal(Color.LightYellow.ToArgb(), f.TextBkColor.ToArgb());
			htw.HtsSetNewBkColor(Color.Red, true);
			// After red is set with true and then false, the back colour is LightYellow, the
			// static default, not white.
			htw.HtsSetNewBkColor(Color.Red, false);
			Assert.Equal(Color.LightYellow.ToArgb(), htw.tern.BackColor.ToArgb());
		}
		finally
		{
			// The default is put back in finally because it reaches every window made after it.
			HtmlEngine.DefBkColor = saved;
		}
	}

	[Fact]
	public void SetFontRestylesTheTextOfItsSlot()
	{
		HyperTextWindow htw = Open("<p>plain <b>bold</b> <a href=\"a.htm\">link</a></p><h1>Head</h1>");
		string head = Look(htw, 1, 0);
		Color link = Colour(htw, 0, 11);
		// Slot 0 restyles the plain paragraph text to Arial 14 with style 4 and green text.
		Assert.True(htw.HtsSetFont(0, "Arial", 14, 4, Color.Green, Color.White, true));
		Assert.Equal("Arial 14 4", Look(htw, 0, 0));
		Assert.Equal(Color.Green.ToArgb(), Colour(htw, 0, 0).ToArgb());
		// The bold word gets the slot's style 4 plus its own bold 2, which gives 6.
		Assert.Equal("Arial 14 6", Look(htw, 0, 6));
		Assert.StartsWith("Arial 14 ", Look(htw, 0, 11));
		Assert.Equal(link.ToArgb(), Colour(htw, 0, 11).ToArgb());
		htw.tern.SetTerCursorPos(0, 12, false);
		Assert.Equal("a.htm||", LinkData(htw));
		Assert.Equal(head, Look(htw, 1, 0));
		// Slot 20 is refused.
		Assert.False(htw.HtsSetFont(20, "Arial", 14, 0, Color.Green, Color.White, true));
	}

	[Fact]
	public void FontDialogGivesTheSlotTheChosenStyleInPlaceOfItsOwn()
	{
		HyperTextWindow htw = Open("<h2>Head</h2>");
		string before = Look(htw, 0, 0), face = null;
		Assert.EndsWith(" 2", before);		// the heading slot is bold
		bool rc = true;
		// Cancel returns false and leaves the heading's look as it was.
		TestUtil.Answering(() => rc = htw.HtsSetFontDlg(2), box => box.DialogResult = DialogResult.Cancel);
		Assert.False(rc);
		Assert.Equal(before, Look(htw, 0, 0));

		// the face, size and style lists of the dialog
		TestUtil.Answering(() => rc = htw.HtsSetFontDlg(2), box =>
		{
			// The dialog's list boxes are used by position: sizes, then styles, then faces.
			ListBox[] lists = box.Controls.OfType<ListBox>().ToArray();
			lists[0].SelectedItem = "12";
			lists[1].SelectedItem = "Italic";
			// The first face that is not the current one is picked, so the change can be seen in
			// the result.
			face = lists[2].Items.Cast<string>().First(f => !before.StartsWith(f));
			lists[2].SelectedItem = face;
			TestUtil.Press(box, "OK");
		});
		Assert.True(rc);
		// The style reads 4, not 6: the chosen italic replaces the slot's bold instead of adding
		// to it.
		Assert.Equal(face + " 12 4", Look(htw, 0, 0));
	}

	[Fact]
	public void SetLinkInfoRestylesLinksOldAndNew()
	{
		HyperTextWindow htw = Open("<p>plain <a href=\"a.htm\">link</a> </p>");
		// Columns 6 to 9 are the existing link, which is enlarged to size 5 first. Column 11 is
		// the line's end, where the second link "ins" goes.
		Select(htw, 0, 6, 10);
		htw.HtsSetFontSize(5, false, true);
		htw.tern.SetTerCursorPos(0, 11, false);
		htw.HtsInsertLink("ins", null, "b.htm", null, false, true);
		// Both links, old and new, become red with the same style number. Each keeps its own size
		// (17 and 10 points), and plain text at column 0 is left as it was.
		Assert.True(htw.HtsSetLinkInfo(TextControl.STYLE_BOLD, Color.Red));
		Assert.Equal("Times New Roman 17 16386", Look(htw, 0, 6));
		Assert.Equal("Times New Roman 10 16386", Look(htw, 0, 11));
		Assert.Equal(Color.Red.ToArgb(), Colour(htw, 0, 6).ToArgb());
		Assert.Equal(Color.Red.ToArgb(), Colour(htw, 0, 11).ToArgb());
		Assert.Equal("Times New Roman 10 0", Look(htw, 0, 0));
		htw.tern.SetTerCursorPos(0, 7, false);
		Assert.Equal("a.htm||", LinkData(htw));
		bool relative;
		Assert.Equal(5, htw.HtsGetFontSize(out relative));
		htw.tern.SetTerCursorPos(0, 14, false);
		// Column 14 is right after "ins". A link inserted after HtsSetLinkInfo takes the new link
		// look, and it is saved as a separate anchor.
		Assert.True(htw.HtsInsertLink("new", null, "c.htm", null, false, true));
		Assert.Equal("Times New Roman 10 16386", Look(htw, 0, 14));
		Assert.Equal(Color.Red.ToArgb(), Colour(htw, 0, 14).ToArgb());
		Assert.Contains("<a href=\"b.htm\">ins</a><a href=\"c.htm\">new</a>", TestUtil.Save(htw));
	}

	//*************************** links ****************************

	[Fact]
	public void InsertedTextLinkReadsBackAndRefusesANestedOne()
	{
		HyperTextWindow htw = Open("<p>ab</p>");
		htw.tern.SetTerCursorPos(0, 1, false);
		// "click" goes in at column 1, between "a" and "b", and becomes the link text.
		Assert.True(htw.HtsInsertLink("click", null, "a.htm", "n1", false, true));
		Assert.Equal("aclickb\u0015", Line(htw, 0));
		htw.tern.SetTerCursorPos(0, 3, false);
		Assert.Equal("a.htm|n1|", LinkData(htw));
		// HtsGetLinkData gives only href and name, while the Ex form also gives the target.
		string href, name;
		Assert.True(htw.HtsGetLinkData(out href, out name));
		Assert.Equal("a.htm n1", href + " " + name);
		Assert.Contains("<p>a<a href=\"a.htm\" name=\"n1\">click</a>b</p>", TestUtil.Save(htw));

		// inside a link: refused with a beep, nothing changes
		Assert.False(htw.HtsInsertLink("more", null, "b.htm", null, false, true));
		Assert.Equal("aclickb\u0015", Line(htw, 0));
		htw.tern.SetTerCursorPos(0, 0, false);
		Assert.Null(LinkData(htw));
	}

	[Fact]
	public void PictureLinkIsAnImageMapAndABadPictureIsRefused()
	{
		HyperTextWindow htw = Open("<p>ab</p>");
		string file = Pict(8, 6, ".png");
		htw.tern.SetTerCursorPos(0, 1, false);
		// With no link text and a picture file, the picture becomes the link. Passing true for the
		// map flag gives aux 1 and the saved ismap attribute.
		Assert.True(htw.HtsInsertLink(null, file, "map.htm", null, true, true));
		Assert.Equal("a\u0018b\u0015", Line(htw, 0));
		int pict = FontAt(htw, 0, 1), flags, align, aux;
		Rectangle rect;
		Assert.True(htw.tern.TerGetPictInfo(pict, out flags, out rect, out align, out aux));
		Assert.Equal(new Size(8, 6), rect.Size);
		Assert.Equal(1, aux);
		string name = null;
		htw.tern.TerPictLinkName(pict, true, ref name);
		Assert.Equal(file, name);
		htw.tern.SetTerCursorPos(0, 1, false);
		Assert.Equal("map.htm||", LinkData(htw));
		Assert.Contains("<p>a<a href=\"map.htm\"><img src=\"" + file + "\" ismap=\"ismap\" /></a>b</p>", TestUtil.Save(htw));

		htw.tern.SetTerCursorPos(0, 0, false);
		bool rc = true;
		// The file does not exist: one Error box, a false result, and the line is unchanged.
		Assert.Equal(new[] { "Error" }, TestUtil.Answering(() => rc = htw.HtsInsertLink(null, file + ".none", "x.htm", null, false, true)));
		Assert.False(rc);
		Assert.Equal("a\u0018b\u0015", Line(htw, 0));
	}

	[Fact]
	public void UpdateLinkRewritesTheWholeLink()
	{
		// "link" runs from column 2 to column 5. The link data is read at both column 3 and column
		// 5 to show that the whole link was rewritten.
		HyperTextWindow htw = Open("<p>x <a href=\"a.htm\" name=\"n\">link</a> y</p>");
		htw.tern.SetTerCursorPos(0, 3, false);
		Assert.True(htw.HtsUpdateLinkEx("b.htm", "m", "_top", true));
		Assert.Equal("b.htm|m|_top", LinkData(htw));
		htw.tern.SetTerCursorPos(0, 5, false);
		Assert.Equal("b.htm|m|_top", LinkData(htw));
		// HtsUpdateLink with a null name clears both the name and the target, so the link reads
		// "c.htm||".
		Assert.True(htw.HtsUpdateLink("c.htm", null, true));
		Assert.Equal("c.htm||", LinkData(htw));
		Assert.Contains("<p>x <a href=\"c.htm\">link</a> y</p>", TestUtil.Save(htw));

		// off the link: refused, nothing changes
		htw.tern.SetTerCursorPos(0, 0, false);
		Assert.False(htw.HtsUpdateLinkEx("d.htm", null, null, true));
		htw.tern.SetTerCursorPos(0, 2, false);
		Assert.Equal("c.htm||", LinkData(htw));
	}

	[Fact]
	public void UpdateLinkOnAnImageMapSetsItsArea()
	{
		string file = Pict(20, 20, ".png");
		HyperTextWindow htw = Open("<map name=\"m\"><area shape=\"rect\" coords=\"0,0,10,10\" href=\"a.htm\"></map>"
			+ "<p><a href=\"x.htm\"><img src=\"" + file + "\" usemap=\"#m\"></a></p>");
		Assert.Equal("\u0018\u0015", Line(htw, 0));
		htw.tern.SetTerCursorPos(0, 0, false);
		// On a picture with a usemap, the update goes to the map's area 0 rather than to the
		// picture's own link, which still reads "x.htm||". The name is saved as the area's alt.
		Assert.True(htw.HtsUpdateLinkEx("b.htm", "r1", "_blank", true));
		int map = htw.tern.TerGetPictMapId(FontAt(htw, 0, 0));
		string name, href, target;
		int l, t, r, b;
		Assert.True(htw.tern.TerGetImageMapRectInfo(map, 0, out name, out href, out target, out l, out t, out r, out b));
		Assert.Equal("r1 b.htm _blank", name + " " + href + " " + target);
		Assert.Equal("x.htm||", LinkData(htw));
		Assert.Contains("<area shape=\"rect\" coords=\"0,0,10,10\" href=\"b.htm\" alt=\"r1\" target=\"_blank\" />", TestUtil.Save(htw));
	}

	[Fact]
	public void PositionNameMovesToTheAnchor()
	{
		HyperTextWindow htw = Open("<p>one</p><p>two</p><p><a name=\"here\">three</a></p>");
		Assert.True(htw.HtsPositionName("here"));
		TextControl.StrTerField f;
		htw.tern.GetTerFields(out f);
		Assert.Equal(2, f.CurLine);
		htw.tern.SetTerCursorPos(1, 1, false);
		Assert.False(htw.HtsPositionName("there"));
		htw.tern.GetTerFields(out f);
		Assert.Equal(1, f.CurLine);
		Assert.Equal(1, f.CurCol);
	}

	//*************************** pictures ****************************

	[Fact]
	public void InsertedPictureStandsAtTheCursor()
	{
		HyperTextWindow htw = Open("<p>ab</p>");
		string file = Pict(12, 10, ".bmp");
		htw.tern.SetTerCursorPos(0, 1, false);
		// The picture is inserted with align 2 and the map flag on. The saved HTML shows
		// align="top" and ismap, and the link name is the file path.
		int pict = htw.HtsInsertPicture(file, 2, true, false, true);
		Assert.True(pict > 0);
		Assert.Equal("a\u0018b\u0015", Line(htw, 0));
		Assert.Equal(pict, FontAt(htw, 0, 1));
		int flags, align, aux;
		Rectangle rect;
		htw.tern.TerGetPictInfo(pict, out flags, out rect, out align, out aux);
		Assert.Equal("128 2 1 12x10", flags + " " + align + " " + aux + " " + rect.Width + "x" + rect.Height);
		string name = null;
		htw.tern.TerPictLinkName(pict, true, ref name);
		Assert.Equal(file, name);
		Assert.Contains("<p>a<img src=\"" + file + "\" align=\"top\" ismap=\"ismap\" />b</p>", TestUtil.Save(htw));

		// a file that is no picture: an error message, nothing changes
		int rc = -1;
		// A path that is not a picture brings one Error box, a result of 0, and the line is
		// unchanged.
		Assert.Equal(new[] { "Error" }, TestUtil.Answering(() => rc = htw.HtsInsertPicture(file + ".none", 0, false, false, true)));
		Assert.Equal(0, rc);
		Assert.Equal("a\u0018b\u0015", Line(htw, 0));
	}

	[Fact]
	public void InputImageGoesOnlyInAForm()
	{
		string file = Pict(8, 8, ".png");
		HyperTextWindow htw = Open("<p>plain</p><form action=\"go\"><p>in form</p></form>");
		htw.tern.SetTerCursorPos(0, 0, false);
		int rc = -1;
		Assert.Equal(new[] { "Error" }, TestUtil.Answering(() => rc = htw.HtsInsertPicture(file, 0, false, true, true)));
		Assert.Equal(0, rc);
		Assert.Equal("plain\u0015", Line(htw, 0));

		htw.tern.SetTerCursorPos(1, 0, false);
		int pict = htw.HtsInsertPicture(file, 0, false, true, true);
		Assert.Equal(pict, FontAt(htw, 1, 0));
		int flags, align, aux;
		Rectangle rect;
		htw.tern.TerGetPictInfo(pict, out flags, out rect, out align, out aux);
		Assert.Equal(16384 | 128, flags);
		string name, text;
		int data;
		// The picture's aux value minus 2 is used as the field index, and HtsGetFieldData reports
		// type 8 for that field.
		Assert.Equal(8, htw.HtsGetFieldData(0, aux - 2, out name, out data, out text));
		Assert.Contains("<input type=\"image\" src=\"" + file + "\"", TestUtil.Save(htw));
	}

	[Fact]
	public void SetPictureReplacesAPictureByIdKeepingItsSize()
	{
		string stand = Pict(4, 4, ".png"), real = Pict(9, 7, ".png");
		HyperTextWindow htw = TestUtil.NewWindow();
		int id = 0;
		string wanted = null;
		// the host shows a stand-in picture now and the real one when it has it
		htw.Picture += (object s, ref string file) => { wanted = file; file = stand; return 1; };
		htw.PictId += (s, pict) => id = pict;
		TestUtil.Read(htw, "<p>a<img src=\"later.png\" width=\"30\" height=\"20\">b</p>");
		Assert.Equal("later.png", wanted);
		Assert.Equal(id, FontAt(htw, 0, 1));

		Assert.True(htw.HtsSetPicture(id, 0, real));
		Assert.Equal(id, FontAt(htw, 0, 1));
		// The size stays 30 by 20 from the HTML's width and height attributes, not the real file's
		// 9 by 7.
		Assert.Equal(new Size(30, 20), PictSize(htw, id));
		string name = null;
		htw.tern.TerPictLinkName(id, true, ref name);
		Assert.Equal(real, name);
		Assert.Contains("<img src=\"" + real + "\" width=\"30\" height=\"20\" />", TestUtil.Save(htw));
		// A file that is not a picture is refused, and the picture keeps the real file's name.
		Assert.False(htw.HtsSetPicture(id, 0, real + ".none"));
		htw.tern.TerPictLinkName(id, true, ref name);
		Assert.Equal(real, name);
		Assert.Equal("a\u0018b\u0015", Line(htw, 0));
	}

	[Fact]
	public void BkPictIsSetAndRemoved()
	{
		HyperTextWindow htw = Open("<p>ab</p>");
		string file = Pict(5, 5, ".png");
		Assert.True(htw.HtsSetBkPict(file));
		Assert.Equal(new Size(5, 5), htw.tern.BackgroundImage.Size);
		// A path that is not a picture still returns true, but the earlier 5 by 5 background
		// stays.
		Assert.True(htw.HtsSetBkPict(file + ".none"));
		Assert.Equal(new Size(5, 5), htw.tern.BackgroundImage.Size);
		Assert.Contains("<body background=\"" + file + "\">", TestUtil.Save(htw));
		// An empty string removes the background. The text stays, and the saved HTML loses the
		// background attribute.
		Assert.True(htw.HtsSetBkPict(""));
		Assert.Null(htw.tern.BackgroundImage);
		Assert.Equal("ab\u0015", Line(htw, 0));
		Assert.DoesNotContain("background", TestUtil.Save(htw));
	}

	[Fact]
	public void PictFileBaseNamesPicturesSavedWithTheDocument()
	{
		string saved = HtmlEngine.DefBasePictFile, made = Path.Combine(Dir(), "pic_1.PNG");
		// The target file is deleted first, so its presence afterward proves that Save wrote it.
		File.Delete(made);
		try
		{
			Assert.True(HyperTextWindow.HtsSetPictFileBase(Path.Combine(Dir(), "pic_")));
			HyperTextWindow htw = Open("<p>ab</p>");
			int pict = htw.HtsInsertPicture(Pict(6, 6, ".png"), 0, false, false, true);
			string none = "";
			htw.tern.TerPictLinkName(pict, false, ref none);	// a picture with no file, as one pasted in
			// The picture has no file of its own, so saving names one from the base and a number,
			// here pic_1.PNG, and writes the 6 by 6 image there.
			Assert.Contains("<img src=\"" + made + "\" />", TestUtil.Save(htw));
			using (Image img = Image.FromFile(made))
				Assert.Equal(new Size(6, 6), img.Size);
		}
		finally
		{
			HtmlEngine.DefBasePictFile = saved;
		}
	}

	//*************************** rules ****************************

	[Fact]
	public void RuleIsInsertedAndEdited()
	{
		HyperTextWindow htw = Open("<p>one<br>two</p><p>three</p>");
		// only at the start of a paragraph
		htw.tern.SetTerCursorPos(1, 0, false);
		Assert.False(htw.HtsInsertRule(true));
		htw.tern.SetTerCursorPos(2, 2, false);
		Assert.True(htw.HtsInsertRule(true));
		Assert.Equal("\u0015", Line(htw, 2));
		Assert.Equal("three\u0015", Line(htw, 3));
		htw.tern.SetTerCursorPos(2, 0, false);
		int hdr, type, level, aux, misc;
		htw.HtsGetParaAttrib(out hdr, out type, out level, out aux, out misc);
		Assert.Equal(3, misc);

		// half the width, 3 points thick, to the right
		Assert.True(htw.HtsEditRule(50, 3, 2, true));
		// At 15 twips to the pixel (300 pixels become 4500 in the table test), the left indent of
		// 6000 is 400 pixels. That is half the 800-pixel width Open sets, and the right indent is
		// 0 for right alignment.
		Assert.Equal("6000 0 -60 8000", Rule(htw, 2));
		Assert.Contains("<hr width=\"50%\" align=\"right\"", TestUtil.Save(htw));

		// not on a rule: refused
		htw.tern.SetTerCursorPos(3, 0, false);
		string three = Rule(htw, 3);
		Assert.False(htw.HtsEditRule(50, 3, 2, true));
		Assert.Equal(three, Rule(htw, 3));
	}

	// left and right indent, line spacing and shading of a line's paragraph
	static string Rule(HyperTextWindow htw, int line)
	{
		// Only four of TerGetParaInfo's twelve outputs are kept.
		int left, right, first, tab, box, aux, shading, pflags, before, after, between, flags;
		htw.tern.TerGetParaInfo(line, out left, out right, out first, out tab, out box, out aux, out shading, out pflags, out before, out after, out between, out flags);
		return left + " " + right + " " + between + " " + shading;
	}
}
