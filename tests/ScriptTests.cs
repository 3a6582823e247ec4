using System.Collections.Generic;
using System.Linq;
using CalvoTia.HT;
using Xunit;

public class ScriptTests
{
	// A page whose script throws unless the title, the navigator and the field of its form are
	// what it expects; the text after the script is still read.
	static string Page(string expect)
	{
		return "<html><head><title>Orders</title></head><body>"
			+ "<form name=\"order\" action=\"send.cgi\" method=\"post\"><input type=\"text\" name=\"who\" value=\"Ann\"></form>"
			+ "<script language=\"JavaScript\">\n<!--\n"
			+ "if (document.title != 'Orders') throw new Error('title ' + document.title);\n"
			+ "if (navigator.appName != 'CalvoTia.HT') throw new Error('appName ' + navigator.appName);\n"
			+ "if (document.forms[0].name != 'order' || document.forms[0].method != 'POST') throw new Error('form');\n"
			+ "if (document.forms[0].who.value != '" + expect + "') throw new Error('who ' + document.forms[0].who.value);\n"
			+ "//-->\n</script>After the script</body></html>";
	}

	// Scripts run once the host clears HFLAG_NO_SCRIPT, which the default flags set.
	static HyperTextWindow ScriptWindow()
	{
		HyperTextWindow htw = TestUtil.NewWindow();
		htw.HtsSetFlags(false, HtmlEngine.HFLAG_NO_SCRIPT);
		return htw;
	}

	// Reads the page (from html, or from file), pressing OK on every box; returns the titles of the
	// boxes but the trial notice.
	static List<string> Read(HyperTextWindow htw, string html, string file = null)
	{
		return TestUtil.Answering(() => Assert.True(htw.HtsRead(file == null ? HtmlEngine.HTML_BUF : 0, file, html, null)))
			.Where(t => !t.StartsWith("Evaluation")).ToList();
	}

	[Theory]
	[InlineData("Ann", 0)]
	[InlineData("Bob", HtmlEngine.HERR_SCRIPT)]
	public void ScriptSeesDocumentNavigatorAndForm(string expect, int error)
	{
		HyperTextWindow htw = ScriptWindow();
		List<string> boxes = Read(htw, Page(expect));
		Assert.Equal(error, htw.LastError);
		Assert.Equal(error == 0 ? 0 : 1, boxes.Count);
		Assert.Contains("After the script", TestUtil.Text(htw));
	}

	[Fact]
	public void VBScriptIsNotRun()
	{
		HyperTextWindow htw = ScriptWindow();
		List<string> boxes = Read(htw, "<html><body><script language=\"VBScript\">\nDim x\nMsgBox \"x\"\n</script>Text</body></html>");
		Assert.Empty(boxes);
		Assert.Equal(0, htw.LastError);
		Assert.Contains("Text", TestUtil.Text(htw));
	}

	// The second frame's script sees its own document and name, and the first frame through top.
	[Fact]
	public void FramesShareTheTopWindowsEngine()
	{
		TestUtil.TempFile("f1.htm", "<html><head><title>F1</title></head><body>One</body></html>");
		TestUtil.TempFile("f2.htm", "<html><head><title>F2</title></head><body><script language=\"JavaScript\">\n"
			+ "if (document.title != 'F2' || name != 'right' || parent !== top) throw new Error('own');\n"
			+ "if (top.frames.length != 2 || top.frames[0].document.title != 'F1' || top.frames[1] !== window) throw new Error('top');\n"
			+ "</script>Two</body></html>");
		string top = TestUtil.TempFile("top.htm", "<html><head><title>Top</title></head>"
			+ "<frameset cols=\"50%,50%\"><frame name=\"left\" src=\"f1.htm\"><frame name=\"right\" src=\"f2.htm\"></frameset></html>");
		Assert.Empty(Read(ScriptWindow(), null, top));
	}
}
