/*
 * Checks the state a HyperTextWindow keeps around its documents, as opposed to the text they hold.
 * This covers view mode and the modified mark, also through nested frames, plus the file name,
 * path and written title. It also covers the usage list and option flags, the user tag table and
 * the tag data the reader saves, path classification, the download cache and debug output.
 * ReadFile gives a test a fresh window holding one file. The download test runs a loopback
 * HttpListener that numbers its answers, so cached and fresh copies can be told apart.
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

public class StateTests
{
	/// <summary>
	/// A new window with file read into it, failing the test if the read returns false; the trial
	/// box is answered by TestUtil.TrialOnly.
	/// </summary>
	static HyperTextWindow ReadFile(string file)
	{
		HyperTextWindow htw = TestUtil.NewWindow();
		TestUtil.Answering(() => Assert.True(htw.HtsRead(HtmlEngine.HTML_FILE, file, null, null)), TestUtil.TrialOnly);
		return htw;
	}

	[Fact]
	public void ViewModeKeepsTheTextLockedAcrossReads()
	{
		HyperTextWindow htw = TestUtil.NewWindow();
		// Set before the read, view mode survives it: the editor stays read-only, and
		// TerInsertText returns false without marking a change.
		Assert.True(htw.HtsSetReadOnly(true));
		Assert.True(TestUtil.Read(htw, "<p>one</p>"));
		Assert.True(htw.HtsInViewMode());
		Assert.True(htw.tern.TerGetReadOnly());
		Assert.False(htw.tern.TerInsertText("x", -1, -1, false));
		Assert.False(htw.HtsModified());
		Assert.True(htw.HtsSetReadOnly(false));
		Assert.False(htw.HtsInViewMode());
		// Once out of view mode an insert succeeds and sets the modified mark, which the next read
		// clears.
		Assert.True(htw.tern.TerInsertText("x", -1, -1, false));
		Assert.True(htw.HtsModified());
		Assert.True(TestUtil.Read(htw, "<p>two</p>"));
		Assert.False(htw.HtsModified());
	}

	// Nested frame sets pass the mode and the changes of their frames on too.
	[Fact]
	public void NestedFramesTakeTheViewModeAndReportTheirChanges()
	{
		TestUtil.TempFile("va.htm", "<p>a</p>");
		// The outer rows set holds one frame and an inner cols set of two, three frames in all,
		// each a Tern found among the top editor's child controls.
		string top = TestUtil.TempFile("vtop.htm", "<frameset rows=\"50%,50%\"><frame src=\"va.htm\">"
			+ "<frameset cols=\"50%,50%\"><frame src=\"va.htm\"><frame src=\"va.htm\"></frameset></frameset>");
		HyperTextWindow htw = ReadFile(top);
		Tern[] frames = htw.tern.Controls.OfType<Tern>().ToArray();
		Assert.Equal(3, frames.Length);
		Assert.True(htw.HtsSetReadOnly(true));
		Assert.All(frames, f => Assert.True(f.TerGetReadOnly()));
		Assert.True(htw.HtsSetReadOnly(false));
		Assert.All(frames, f => Assert.False(f.TerGetReadOnly()));
		Assert.False(htw.HtsModified());
		// A change in the last frame alone makes the top window report modified.
		frames[2].TerSetModify(true);
		Assert.True(htw.HtsModified());
	}

	[Fact]
	public void FileNameAndPathAreTheDocuments()
	{
		string file = TestUtil.TempFile("named.htm", "<p>x</p>");
		HyperTextWindow htw = ReadFile(file);
		Assert.Equal(file, htw.HtsGetFileName());
		string path;
		// The current path is the directory of the file read.
		Assert.True(htw.HtsGetCurPath(out path));
		Assert.Equal(Path.GetDirectoryName(file), path);
	}

	[Fact]
	public void DocTitleIsTheTopWindowsAndIsWritten()
	{
		TestUtil.TempFile("ta.htm", "<p>a</p>");
		HyperTextWindow htw = ReadFile(TestUtil.TempFile("ttop.htm", "<frameset cols=\"50%,50%\"><frame src=\"ta.htm\"><frame src=\"ta.htm\"></frameset>"));
		// The title is set through the active window but written by saving the top one, with &
		// escaped to &amp;.
		Assert.True(htw.HtsGetActiveWnd().HtsSetDocTitle("Set & seen"));
		Assert.Contains("<title>Set &amp; seen</title>", TestUtil.Save(htw));
	}

	[Fact]
	public void UsfListFlagsWhatThePageUsed()
	{
		// Twenty tables, each nested in the previous one's cell, with x in the innermost cell.
		string nested = string.Concat(Enumerable.Repeat("<table><tr><td>", 20)) + "x" + string.Concat(Enumerable.Repeat("</td></tr></table>", 20));
		TestUtil.TempFile("uf.htm", "<p>f</p>");
		string two = TestUtil.TempFile("usf2.htm", "<frameset cols=\"50%,50%\"><frame src=\"uf.htm\"><frame src=\"uf.htm\"></frameset>"
			+ "<frameset rows=\"50%,50%\"><frame src=\"uf.htm\"></frameset>");
		string text = TestUtil.TempFile("usft.htm", "<p>before</p><p>more</p><frameset cols=\"50%,50%\"><frame src=\"uf.htm\"><frame src=\"uf.htm\"></frameset>");
		HyperTextWindow htw = TestUtil.NewWindow();
		// Each read leaves exactly the flag for what it met: a script gives USF_SCRIPT, the deep
		// tables give USF_TABLE_LEVEL_N, and clearing resets the list to 0.
		TestUtil.Read(htw, "<script>var a = 1;</script><p>x</p>");
		Assert.Equal(HtmlEngine.USF_SCRIPT, htw.HtsGetUsfList());
		htw.HtsClearWindow();
		TestUtil.Read(htw, nested);
		Assert.Equal(HtmlEngine.USF_TABLE_LEVEL_N, htw.HtsGetUsfList());
		Assert.Contains("x", TestUtil.Text(htw));
		htw.HtsClearWindow();
		Assert.Equal(0, htw.HtsGetUsfList());
		// Two framesets in one file, or text before a frameset, each set their own flag.
		Assert.Equal(HtmlEngine.USF_MULTIPLE_FRAMESETS, ReadFile(two).HtsGetUsfList());
		Assert.Equal(HtmlEngine.USF_FRAMESET_AND_TEXT, ReadFile(text).HtsGetUsfList());
	}

	[Fact]
	public void FlagsReturnTheirNewValue()
	{
		HyperTextWindow htw = TestUtil.NewWindow();
		// Setting no bits returns the flags unchanged as a baseline; each later call returns the
		// value after its change, for instance baseline | HFLAG_NO_DIV.
		int flags = htw.HtsSetFlags(true, 0);
		Assert.Equal(flags | HtmlEngine.HFLAG_NO_DIV, htw.HtsSetFlags(true, HtmlEngine.HFLAG_NO_DIV));
		Assert.Equal(flags & ~HtmlEngine.HFLAG_NO_DIV, htw.HtsSetFlags(false, HtmlEngine.HFLAG_NO_DIV));
		// HtsSetFlags2 works the same way on the second flag set.
		int flags2 = htw.HtsSetFlags2(false, HtmlEngine.HFLAG2_DOCTYPE);
		Assert.Equal(flags2 | HtmlEngine.HFLAG2_DOCTYPE, htw.HtsSetFlags2(true, HtmlEngine.HFLAG2_DOCTYPE));
	}

	[Fact]
	public void UserTagsAreKeptReplacedAndDeleted()
	{
		HyperTextWindow htw = TestUtil.NewWindow();
		string s;
		for (int id = 1; id <= 60; id++)		// past the table's first 50 slots
			Assert.True(htw.HtsSetUserTag(id, "v" + id));
		// Setting an id that already has a value replaces it, and an empty value deletes it.
		Assert.True(htw.HtsSetUserTag(7, "seven"));
		Assert.True(htw.HtsGetUserTag(7, out s));
		Assert.Equal("seven", s);
		Assert.True(htw.HtsGetUserTag(60, out s));
		Assert.Equal("v60", s);
		Assert.True(htw.HtsSetUserTag(7, ""));
		Assert.False(htw.HtsGetUserTag(7, out s));
		// Ids 1 to 60 took slots 0 to 59, so id 7 sat in slot 6; deleting it freed that slot for
		// id 61.
		Assert.True(htw.HtsSetUserTag(61, "reuses"));
		int n1, n2;
		string s2;
		Assert.Equal(6, htw.HtsGetTagData(HtmlEngine.TAG_USER, 61, 0, out n1, out n2, out s, out s2));		// 7's freed slot
		// With 7 as the third argument, no entry for 61 is found and the call returns -1.
		Assert.Equal(-1, htw.HtsGetTagData(HtmlEngine.TAG_USER, 61, 7, out n1, out n2, out s, out s2));
	}

	[Fact]
	public void TheReaderSavesMetaCellAndPictureTags()
	{
		string png = TestUtil.TempFile("tag.png", "");
		using (Bitmap bmp = new Bitmap(8, 8)) bmp.Save(png, ImageFormat.Png);
		HyperTextWindow htw = TestUtil.NewWindow();
		int pict = 0;
		// PictId hands over the id of the picture the read creates, used below to look up its
		// tags.
		htw.PictId += (sender, p) => pict = p;
		TestUtil.Read(htw, "<html><head><meta http-equiv=\"Refresh\" content=\"5\"><meta name=\"author\" content=\"Ann\"></head><body>"
			+ "<table><tr><td qfn=\"q1\">c</td></tr></table><img src=\"" + png + "\" width=30 height=20 usemap=\"#m\"></body></html>");
		int n1, n2, cell;
		string s1, s2;
		// Each http-equiv and name meta is saved as a name and content pair; a result of 0 or more
		// means found.
		Assert.True(htw.HtsGetTagData(HtmlEngine.TAG_META, HtmlEngine.HMETA_HTTP_EQUIV, 0, out n1, out n2, out s1, out s2) >= 0);
		Assert.Equal("Refresh 5", s1 + " " + s2);
		Assert.True(htw.HtsGetTagData(HtmlEngine.TAG_META, HtmlEngine.HMETA_NAME, 0, out n1, out n2, out s1, out s2) >= 0);
		Assert.Equal("author Ann", s1 + " " + s2);
		htw.tern.TerGetLineInfo(0, out _, out _, out _, out _, out cell, out _, out _, out _);
		Assert.True(htw.HtsGetTagData(HtmlEngine.TAG_CELL_QFN, cell, 0, out n1, out n2, out s1, out s2) >= 0);
		Assert.Equal("q1", s1);
		// width=30 and height=20 come back as the two numbers, and the usemap comes back as text.
		Assert.True(htw.HtsGetTagData(HtmlEngine.TAG_PICT_SIZE, pict, 0, out n1, out n2, out s1, out s2) >= 0);
		Assert.Equal("30 20", n1 + " " + n2);
		Assert.True(htw.HtsGetTagData(HtmlEngine.TAG_PICT_USEMAP, pict, 0, out n1, out n2, out s1, out s2) >= 0);
		Assert.Equal("#m", s1);
		Assert.True(htw.HtsClearWindow());		// a new page drops them
		Assert.Equal(-1, htw.HtsGetTagData(HtmlEngine.TAG_CELL_QFN, cell, 0, out n1, out n2, out s1, out s2));
	}

	[Fact]
	public void LocalAndHttpPathsAreTold()
	{
		HyperTextWindow htw = TestUtil.NewWindow();
		// A drive path and a relative path with a backslash count as local, while a bare name and
		// an http URL do not; an http folder in a local path doesn't make the path http.
		Assert.True(htw.HtsIsLocalFile(@"c:\doc.htm"));
		Assert.True(htw.HtsIsLocalFile(@"docs\a.htm"));
		Assert.False(htw.HtsIsLocalFile("http://host/a.htm"));
		Assert.False(htw.HtsIsLocalFile("a.htm"));
		Assert.True(htw.HtsIsHttpFile("http://host/a.htm"));
		Assert.False(htw.HtsIsHttpFile(@"c:\http\a.htm"));
	}

	[Fact]
	public void InternetGetDownloadsOnceAndServesTheCache()
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		string root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
		probe.Stop();
		int hits = 0;
		using (HttpListener server = new HttpListener())
		{
			server.Prefixes.Add(root);
			server.Start();
			// Counts requests across threads and answers each with its number; /missing gets a 404
			// but still a body, so a cached copy shows an older number.
			new Thread(() =>
			{
				try
				{
					for (;;)
					{
						HttpListenerContext ctx = server.GetContext();
						int n = Interlocked.Increment(ref hits);
						if (ctx.Request.Url.AbsolutePath == "/missing") ctx.Response.StatusCode = 404;
						byte[] body = Encoding.ASCII.GetBytes("page " + n);
						ctx.Response.OutputStream.Write(body, 0, body.Length);
						ctx.Response.Close();
					}
				}
				catch (Exception) { }		// the listener stopped
			}) { IsBackground = true }.Start();

			string dir = Path.Combine(Path.GetTempPath(), "hts-dl-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string out1 = Path.Combine(dir, "1.htm"), out2 = Path.Combine(dir, "2.htm");
			HyperTextWindow htw = TestUtil.NewWindow();
			// Downloads and their HTS_*.tmp cache files go under a fresh temp folder.
			Assert.True(htw.HtsSetDownloadDir(dir));
			try
			{
				// With true a cached copy may serve, so the second call, for P, is answered from
				// the first download; both files read page 1, and one cache file exists.
				Assert.True(htw.HtsInternetGet(root + "p", out1, true));
				Assert.True(htw.HtsInternetGet(root + "P", out2, true));		// the cache ignores case
				Assert.Equal("page 1 page 1", File.ReadAllText(out1) + " " + File.ReadAllText(out2));
				Assert.Single(Directory.GetFiles(dir, "HTS_*.tmp"));
				// With false the page is fetched again, which is request 2.
				Assert.True(htw.HtsInternetGet(root + "p", out2, false));
				Assert.Equal("page 2", File.ReadAllText(out2));
				// The 404 fails and leaves out1 as it was.
				Assert.False(htw.HtsInternetGet(root + "missing", out1, true));
				Assert.Equal("page 1", File.ReadAllText(out1));
				htw.HtsSetFlags(true, HtmlEngine.HFLAG_NO_INTERNET);
				// With HFLAG_NO_INTERNET set nothing is requested, so the server has seen three
				// requests: p twice and missing once.
				Assert.False(htw.HtsInternetGet(root + "q", out1, true));
				Assert.Equal(3, hits);
			}
			finally
			{
				// Clears the download directory set above even when an assertion fails.
				htw.HtsSetDownloadDir("");
			}
		}
	}

	[Fact]
	public void PrintfAppendsToTheDebugWindowOrShowsAMessage()
	{
		HyperTextWindow htw = TestUtil.NewWindow();
		// While a form named DBWin shows a multiline text box, output is appended to it as lines:
		// the arguments are joined by spaces, null prints as null object, and a long line is kept
		// whole.
		using (Form dbwin = new Form { Name = "DBWin" })
		{
			TextBox box = new TextBox { Multiline = true };
			dbwin.Controls.Add(box);
			dbwin.Show();
			Assert.True(htw.OurPrintf("a", 1, null));
			Assert.True(HyperTextWindow.StcPrintf("a line longer than thirty-two characters"));
			Assert.Equal("a 1 null object\r\na line longer than thirty-two characters\r\n", box.Text);
		}
		// Once that form is disposed, OurPrintf shows a message box instead, here with an empty
		// title.
		Assert.Equal(new[] { "" }, TestUtil.Answering(() => htw.OurPrintf("shown")));
	}
}
