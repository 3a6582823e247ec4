namespace CalvoTia.HT
{
	/// <summary>
	/// Link at the cursor for HtsUpdateLinkEx: DlgString3 is the href, DlgString4 the name and
	/// DlgString5 the target frame.
	/// </summary>
	internal class htsdlg_link_data : htsdlg_base
	{
		private System.Windows.Forms.TextBox href, name, target;

		internal htsdlg_link_data(HtmlWindow Htn) : base(Htn, "Edit Link")
		{
			href = AddText("href", "Link to (href):", e.DlgString3);
			name = AddText("name", "Name:", e.DlgString4);
			target = AddText("target", "Target frame:", e.DlgString5);
		}

		protected override void Save()
		{
			e.DlgString3 = href.Text;
			e.DlgString4 = name.Text;
			e.DlgString5 = target.Text;
		}
	}
}
