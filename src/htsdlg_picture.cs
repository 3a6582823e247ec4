namespace CalvoTia.HT
{
	/// <summary>
	/// Picture for HtsInsertPicture: DlgString1 is the file, DlgInt1 is 1 for an image map and
	/// DlgInt2 the alignment (0 bottom, 1 middle, 2 top, 3 left, 4 right). DlgInt3 is 1 for an
	/// input field, which cannot be an image map.
	/// </summary>
	internal class htsdlg_picture : htsdlg_base
	{
		private System.Windows.Forms.TextBox file;
		private System.Windows.Forms.CheckBox map;
		private System.Windows.Forms.ComboBox align;

		internal htsdlg_picture(HtmlWindow Htn) : base(Htn, "Insert Picture")
		{
			file = AddText("file", "Picture file:", e.DlgString1);
			align = AddChoice("align", "Alignment:", new string[] { "Bottom", "Middle", "Top", "Left", "Right" }, null, 0);
			map = AddCheck("map", "Image map", false);
			map.Enabled = (e.DlgInt3 == 0);
		}

		protected override void Save()
		{
			e.DlgString1 = file.Text;
			e.DlgInt1 = map.Checked ? 1 : 0;
			e.DlgInt2 = Choice(align);
		}
	}
}
