/*
 * Drives a hypertext window through a frameset page kept in temp files, and checks how it splits
 * its editor control into one child control per frame, sized from the rows and cols values. It
 * also checks how names, targets, view mode and clicks pass between the frames and the top window.
 * Helpers build the window and read files through TestUtil.Answering, so a notice dialog is
 * answered instead of blocking. A click is simulated by placing the cursor and then raising the
 * control's protected mouse handlers by reflection. Frames and Texts read the child controls back
 * in order, and Windows walks the nested frame tree.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CalvoTia.HT;
using CalvoTia.TE;
using Xunit;

public class FrameTests
{
	// A row of 100 pixels over two columns of 25% and *; the pages live in one temp dir.
	static readonly string Top = TestUtil.TempFile("fr-top.htm", "<frameset rows=\"100,*\"><frame name=\"head\" src=\"fr-head.htm\">"
		+ "<frameset cols=\"25%,*\"><frame name=\"nav\" src=\"fr-nav.htm\"><frame name=\"main\" src=\"fr-main.htm\"></frameset></frameset>");
	static readonly string Head = TestUtil.TempFile("fr-head.htm", "<p>head</p>");
	/// <summary>
	/// The nav page has two links aimed at the main frame: fr-two.htm is written below, but
	/// fr-none.htm never is, so following it finds no file.
	/// </summary>
	static readonly string Nav = TestUtil.TempFile("fr-nav.htm", "<p><a href=\"fr-two.htm\" target=\"main\">two</a> <a href=\"fr-none.htm\" target=\"main\">none</a></p>");
	/// <summary>
	/// The main page's first link has no target and its second jumps to the anchor in the third
	/// paragraph; its three paragraphs are the three entries of MainText.
	/// </summary>
	static readonly string Main = TestUtil.TempFile("fr-main.htm", "<p><a href=\"fr-two.htm\">two</a> <a href=\"#end\">end</a></p><p>x</p><p><a name=\"end\">here</a></p>");
	static readonly string Two = TestUtil.TempFile("fr-two.htm", "<p>two <a href=\"fr-two.htm\" target=\"main\">page</a></p>");
	/// <summary>
	/// These are the expected frame texts after Text maps each paragraph end to '|': the nav page
	/// is one paragraph, the main page three.
	/// </summary>
	const string NavText = "two none|", MainText = "two end|x|here|";

	static HyperTextWindow NewWindow()
	{
		Tern tern = HyperTextWindow.HtnTern();
		// The fixed 800 by 600 size makes the asserted frame bounds exact; 25% of 800 gives the
		// 200 pixel column.
		tern.Size = new Size(800, 600);
		return new HyperTextWindow(tern);
	}

	static void ReadFile(HyperTextWindow htw, string file)
	{
		// HtsRead must return true; it runs inside Answering so that a dialog shown by the read
		// does not hold up the test.
		TestUtil.Answering(() => Assert.True(htw.HtsRead(HtmlEngine.HTML_FILE, file, null, null)), TestUtil.TrialOnly);
	}

	static HyperTextWindow Open()
	{
		HyperTextWindow htw = NewWindow();
		ReadFile(htw, Top);
		return htw;
	}

	// The frames' controls, in the order the frameset gives them: head, nav, main.
	static Tern[] Frames(HyperTextWindow htw)
	{
		// Each child control is cast to Tern. A frame without src gets no control, so the array
		// can be shorter than the frameset's frame list.
		return htw.tern.Controls.Cast<Tern>().ToArray();
	}

	static string Text(Tern tern)
	{
		return tern.Data.Replace('\u0015', '|');
	}

	static string[] Texts(HyperTextWindow htw)
	{
		return Frames(htw).Select(Text).ToArray();
	}

	// The user clicks at the point (x, y) with the cursor at (line, col), as the editor sees a click;
	// a read it leads to may show the trial notice.
	static void Click(Tern tern, int line, int col, int x = 0, int y = 0)
	{
		// SetTerCursorPos must succeed, so a line or column outside the text fails here instead of
		// clicking elsewhere.
		Assert.True(tern.SetTerCursorPos(line, col, false));
		// OnMouseDown and OnClick are protected on Control, so they are fetched with NonPublic and
		// Instance; Invoke still runs any override Tern has.
		MethodInfo down = typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance);
		MethodInfo click = typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance);
		// Mouse-down comes before click, as with a real mouse, and only mouse-down carries x and
		// y.
		down.Invoke(tern, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
		TestUtil.Answering(() => click.Invoke(tern, new object[] { EventArgs.Empty }), TestUtil.TrialOnly);
	}

	// The frames' windows, in the same order.
	static IEnumerable<HyperTextWindow> Windows(HtmlEngine.ClsFrame set)
	{
		// Only the first TotalFrames entries of child are used, and nested framesets are expanded
		// depth first, which gives head, nav, main here.
		return set.child.Take(set.TotalFrames).SelectMany(c => c.IsFrameSet ? Windows(c) : new[] { c.htn });
	}

	static Point Cursor(Tern tern)
	{
		TextControl.StrTerField f;
		tern.GetTerFields(out f);
		return new Point(f.CurCol, f.CurLine);
	}

	[Fact]
	public void FramesetMakesAWindowPerFrameSizedAndResizedWithTheControl()
	{
		HyperTextWindow htw = NewWindow();
		List<string> seen = new List<string>();
		htw.ChildFrameName += (s, name) => seen.Add(name);
		// The src arrives by ref, so swapping fr-main.htm for fr-two.htm here is why the third
		// frame holds "two page|" below.
		htw.ChildFrameFile += (object s, ref string file) => { seen.Add(file); if (file == "fr-main.htm") file = "fr-two.htm"; };
		ReadFile(htw, Top);
		// Each frame raises its name before its file, in frameset order.
		Assert.Equal(new[] { "head", "fr-head.htm", "nav", "fr-nav.htm", "main", "fr-main.htm" }, seen);
		// the fixed row gets 4 pixels of border
		Assert.Equal(new[] { new Rectangle(0, 0, 800, 104), new Rectangle(0, 104, 200, 496), new Rectangle(200, 104, 600, 496) }, Frames(htw).Select(f => f.Bounds));
		Assert.Equal(new[] { "head|", NavText, "two page|" }, Texts(htw));

		htw.tern.Size = new Size(400, 300);
		// After resizing, the row keeps 104 pixels, 300 - 104 = 196 are left, and 25% of 400 is
		// 100.
		Assert.Equal(new[] { new Rectangle(0, 0, 400, 104), new Rectangle(0, 104, 100, 196), new Rectangle(100, 104, 300, 196) }, Frames(htw).Select(f => f.Bounds));

		// Clearing the window removes every frame control and empties the top text.
		Assert.True(htw.HtsClearWindow());
		Assert.Empty(Frames(htw));
		Assert.Equal("", TestUtil.Text(htw));
	}

	[Fact]
	public void FrameWithoutSrcGetsNoWindowAndIsPassedOver()
	{
		HyperTextWindow htw = NewWindow();
		// The first frame has no src and gets no control, yet its 50% column is still kept, so the
		// one frame sits at x = 400.
		ReadFile(htw, TestUtil.TempFile("fr-blank.htm", "<frameset cols=\"50%,*\"><frame name=\"blank\"><frame src=\"fr-head.htm\"></frameset>"));
		Tern frame = Frames(htw).Single();
		Assert.Equal(new Rectangle(400, 0, 400, 600), frame.Bounds);
		// Read-only set on the top window reaches the frame's control, and a modify flag set in
		// the frame makes the top window report modified.
		Assert.True(htw.HtsSetReadOnly(true));
		Assert.True(frame.TerGetReadOnly());
		frame.TerSetModify(true);
		Assert.True(htw.HtsModified());
	}

	[Fact]
	public void FrameWindowsShareTheTopWindowsTargetAndActiveWindow()
	{
		HyperTextWindow htw = Open();
		HyperTextWindow main = htw.HtsGetActiveWnd();	// the frame made last
		Assert.Same(htw, main.HtsGetTopWin());
		// The file name is the full temp path, not the relative src that the frameset gives.
		Assert.Equal(Main, main.HtsGetFileName());
		string name, target;
		Assert.True(main.HtsGetFrameName(out name));
		Assert.Equal("main", name);
		main.HtsSetFrameName("other");
		main.HtsGetFrameName(out name);
		Assert.Equal("other", name);

		// a target set in a frame is the top window's; the next read lands in that frame and clears it
		main.HtsSetTarget("head");
		htw.HtsGetTarget(out target);
		Assert.Equal("head", target);
		// The read is made on the top window, yet "new" ends up in head, as the last assert shows
		// with "head|new|".
		Assert.True(TestUtil.Read(htw, "<p>new</p>"));
		htw.HtsGetTarget(out target);
		Assert.Equal("", target);

		// a target no frame has goes to the active window
		main.HtsSetActiveWnd(htw);
		// Setting the active window from a frame is seen from the top window, so all frames share
		// one active window.
		Assert.Same(htw, htw.HtsGetActiveWnd());
		htw.HtsSetActiveWnd(main);
		htw.HtsSetTarget("nowhere");
		// With main active, "more" is added after MainText in the main frame.
		Assert.True(TestUtil.Read(htw, "<p>more</p>"));
		Assert.Equal(new[] { "head|new|", NavText, MainText + "more|" }, Texts(htw));
	}

	[Fact]
	public void ViewModeLinksRaiseLinkAndItsReadLandsInTheTargetFrame()
	{
		HyperTextWindow htw = Open();
		htw.HtsSetReadOnly(true);
		HyperTextWindow main = htw.HtsGetActiveWnd();
		Tern[] frames = Frames(htw);
		List<string> seen = new List<string>();
		// The handler does the navigation itself: it resolves the url against the pages' directory
		// and reads it into the window that raised Link.
		htw.Link += (s, url) => { seen.Add(url); ((HyperTextWindow)s).HtsRead(HtmlEngine.HTML_FILE, Path.Combine(Path.GetDirectoryName(Top), url), null, null); };
		// InternalLink is hooked on main only, the frame holding the "#end" jump.
		main.InternalLink += (s, name) => seen.Add("internal " + name);

		Click(frames[1], 0, 5);		// "none": no such file
		// The failed read of fr-none.htm leaves every frame unchanged, though its url is still the
		// first entry in seen.
		Assert.Equal(new[] { "head|", NavText, MainText }, Texts(htw));

		Click(frames[1], 0, 1);		// "two", target=main; the read adds the page after what the frame holds
		// Following the nav link made fr-two.htm main's file, and the default target set next
		// belongs to main.
		Assert.Equal(Two, main.HtsGetFileName());
		main.HtsSetDefaultTarget("head");
		Click(frames[2], 0, 1);		// "two" without a target goes to the default one
		// Head gets "two page|" from the main click just made; main got it earlier from the nav
		// click.
		Assert.Equal(new[] { "head|two page|", NavText, MainText + "two page|" }, Texts(htw));

		Click(frames[2], 0, 5);		// "#end"
		Assert.Equal(new Point(0, 2), Cursor(frames[2]));
		Click(frames[2], 2, 1);		// the anchor "end" itself is no link to follow
		// Clicking the anchor itself added nothing after "internal #end".
		Assert.Equal(new[] { "fr-none.htm", "fr-two.htm", "fr-two.htm", "internal #end" }, seen);
	}

	[Fact]
	public void LinkNamingItsOwnFileAndAnAnchorJumpsInViewModeAndIsOnlyReportedInEditMode()
	{
		HyperTextWindow htw = NewWindow();
		ReadFile(htw, TestUtil.TempFile("fr-self.htm", "<p><a href=\"fr-self.htm#end\">to end</a></p><p>x</p><p><a name=\"end\">the end</a></p>"));
		List<string> seen = new List<string>();
		htw.Link += (s, url) => seen.Add("link " + url);
		htw.LinkInfo += (s, info) => seen.Add("info " + info);
		htw.InternalLink += (s, name) => seen.Add("internal " + name);

		Click(htw.tern, 0, 1);
		// In edit mode the click only raises LinkInfo; the cursor stays where Click put it.
		Assert.Equal(new Point(1, 0), Cursor(htw.tern));
		htw.HtsSetReadOnly(true);
		Click(htw.tern, 0, 1);
		Assert.Equal(new Point(0, 2), Cursor(htw.tern));
		Assert.Equal(new[] { "info fr-self.htm#end", "internal fr-self.htm#end" }, seen);
	}

	[Fact]
	public void ViewModeSetAfterTheFramesAreMadeHoldsThroughTheHostsClearAndRead()
	{
		HyperTextWindow htw = Open();
		Assert.True(htw.HtsSetReadOnly(true));
		// View mode set after the frames exist reaches every frame window, nested ones included.
		Assert.All(Windows(htw.frame), w => Assert.True(w.HtsInViewMode()));
		HyperTextWindow main = htw.HtsGetActiveWnd();
		Tern[] frames = Frames(htw);
		List<string> seen = new List<string>();
		htw.LinkInfo += (s, info) => seen.Add("info " + info);
		htw.Link += (s, url) =>
		{
			seen.Add(url);
			HyperTextWindow w = (HyperTextWindow)s;
			// Clearing before reading leaves main with just "two page|", which the next asserts
			// check against view mode being kept.
			w.HtsClearWindow();
			w.HtsRead(HtmlEngine.HTML_FILE, Path.Combine(Path.GetDirectoryName(Top), url), null, null);
		};

		Click(frames[1], 0, 1);		// "two", target=main
		Assert.Equal(new[] { "head|", NavText, "two page|" }, Texts(htw));
		Assert.True(frames[2].TerGetReadOnly());
		Assert.True(main.HtsInViewMode());
		// The new page's link at column 5 is followed too, so view mode survived the clear and
		// read.
		Click(frames[2], 0, 5);		// "page", in the page just read
		Assert.Equal(new[] { "fr-two.htm", "fr-two.htm" }, seen);

		Assert.True(htw.HtsSetReadOnly(false));
		Assert.All(Windows(htw.frame), w => Assert.False(w.HtsInViewMode()));
	}

	[Fact]
	public void EditModeClickOnlyReportsTheLink()
	{
		HyperTextWindow htw = Open();
		htw.HtsSetReadOnly(true);
		// The top control stays read-only while each frame control becomes editable again.
		Assert.True(htw.HtsSetReadOnly(false));
		Tern[] frames = Frames(htw);
		Assert.True(htw.tern.TerGetReadOnly());
		Assert.All(frames, f => Assert.False(f.TerGetReadOnly()));
		HyperTextWindow main = htw.HtsGetActiveWnd();
		List<string> seen = new List<string>();
		htw.LinkInfo += (s, info) => seen.Add("top " + info);
		main.LinkInfo += (s, info) => seen.Add("main " + info);
		htw.Link += (s, url) => seen.Add("link " + url);
		main.InternalLink += (s, name) => seen.Add("internal " + name);

		Click(frames[1], 0, 1);
		Click(frames[2], 0, 5);
		// Each click is reported once: the nav link to the top window's handler, the main link to
		// main's own.
		Assert.Equal(new[] { "top fr-two.htm", "main #end" }, seen);
		// The cursor stays at column 5, so edit mode neither jumps nor reads.
		Assert.Equal(new Point(5, 0), Cursor(frames[2]));
		Assert.Equal(new[] { "head|", NavText, MainText }, Texts(htw));
	}

	[Fact]
	public void InputImageClickSendsItsFormWithThePoint()
	{
		string pict = Path.Combine(Path.GetDirectoryName(Top), "fr-go.png");
		// A 20 by 10 PNG gives the input image a picture to load; the point (7, 3) lies inside it.
		using (Bitmap bmp = new Bitmap(20, 10))
			bmp.Save(pict, System.Drawing.Imaging.ImageFormat.Png);
		HyperTextWindow htw = TestUtil.NewWindow();
		htw.HtsSetReadOnly(true);
		Assert.True(TestUtil.Read(htw, "<form action=\"go.cgi\"><p>a <input type=\"image\" name=\"go\" src=\"" + pict + "\"></p></form>"));
		List<string> seen = new List<string>();
		htw.Form += (s, form) => seen.Add("form " + form);
		htw.Link += (s, url) => seen.Add("link " + url);

		// Column 2 is the image after "a "; the point (7, 3) goes in with mouse-down.
		Click(htw.tern, 0, 2, 7, 3);
		// The click raises Form for form 0 and no Link.
		Assert.Equal(new[] { "form 0" }, seen);
		string name, point;
		Assert.Equal(8, htw.HtsGetFieldData(-1, 0, out name, out _, out point));	// an input image
		Assert.Equal("go", name);
		// The clicked point comes back as the text "7,3".
		Assert.Equal("7,3", point);
	}
}
