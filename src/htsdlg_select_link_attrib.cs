using System.Drawing;
using System.Windows.Forms;

namespace CalvoTia.HT
{
	/// <summary>
	/// Look of links for HtsSetLinkInfoDlg, starting from the window's LinkStyle and LinkColor:
	/// DlgInt1 is the style (bits 1 underline, 2 bold, 4 italic, 8 strikeout, other bits kept)
	/// and DlgColor1 the colour, picked with the colour dialog.
	/// </summary>
	internal class htsdlg_select_link_attrib : htsdlg_base
	{
		private static readonly string[] StyleNames = { "Underline", "Bold", "Italic", "Strikeout" };
		private CheckBox[] style = new CheckBox[4];
		private Color clr;

		internal htsdlg_select_link_attrib(HtmlWindow Htn) : base(Htn, "Link Appearance")
		{
			for (int i = 0; i < 4; i++)
				style[i] = AddCheck(StyleNames[i].ToLower(), StyleNames[i], (e.LinkStyle & (1 << i)) != 0);
			clr = e.LinkColor;
			Button color = AddRow(new Button() { Text = "Color...", ForeColor = clr }, "color", "Color:", 25);
			color.Click += delegate { color.ForeColor = clr = e.misc.DlgEditColor(this, clr, true); };
		}

		protected override void Save()
		{
			e.DlgInt1 = e.LinkStyle & ~15;
			for (int i = 0; i < 4; i++)
				if (style[i].Checked)
					e.DlgInt1 |= 1 << i;
			e.DlgColor1 = clr;
		}
	}
}
