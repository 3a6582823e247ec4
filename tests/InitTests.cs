/*
 * Checks that a window from TestUtil.NewWindow puts its control in HTML mode with blue links,
 * starts unmodified and is its own top window.
 */
using System.Drawing;
using CalvoTia.HT;
using CalvoTia.TE;
using Xunit;

public class InitTests
{
	[Fact]
	public void StandaloneWindowSetsTheControlUpForHtml()
	{
		HyperTextWindow htw = TestUtil.NewWindow();
		TextControl.StrTerField fields;
		htw.tern.GetTerFields(out fields);
		Assert.True(fields.HtmlMode);
		Assert.Equal(Color.Blue.ToArgb(), fields.LinkColor.ToArgb());
		Assert.False(fields.modified);
		Assert.False(htw.HtsModified());
		Assert.Same(htw, htw.HtsGetTopWin());
	}
}
