namespace CalvoTia.HT
{
	/// <summary>
	/// New link for HtsInsertLink: DlgString1 is the link text, DlgString2 the picture shown
	/// when there is no text, DlgString3 the href, DlgString4 the name, and DlgInt1 is 1 when
	/// the picture is an image map.
	/// </summary>
	internal class htsdlg_link : htsdlg_base
	{
		private System.Windows.Forms.TextBox text, pict, href, name;
		private System.Windows.Forms.CheckBox map;

		internal htsdlg_link(HtmlWindow Htn) : base(Htn, "Insert Link")
		{
			text = AddText("text", "Link text:", e.DlgString1);
			pict = AddText("pict", "Or picture file:", e.DlgString2);
			map = AddCheck("map", "Image map", false);
			href = AddText("href", "Link to (href):", e.DlgString3);
			name = AddText("name", "Name:", e.DlgString4);
		}

		protected override void Save()
		{
			e.DlgInt1 = map.Checked ? 1 : 0;
			e.DlgString1 = text.Text;
			e.DlgString2 = pict.Text;
			e.DlgString3 = href.Text;
			e.DlgString4 = name.Text;
		}
	}
}
