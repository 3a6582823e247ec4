namespace CalvoTia.HT
{
	/// <summary>
	/// Font size for HtsSetFontSize: DlgInt1 is the size (1 to 7, or -7 to 7 when relative) and
	/// DlgInt2 is 1 for a size relative to the current one.
	/// </summary>
	internal class htsdlg_font_size : htsdlg_base
	{
		private System.Windows.Forms.NumericUpDown size;
		private System.Windows.Forms.CheckBox relative;

		internal htsdlg_font_size(HtmlWindow Htn) : base(Htn, "Font Size")
		{
			size = AddNumber("size", "Size:", e.DlgInt1, -7, 7);
			relative = AddCheck("relative", "Relative to current size", e.DlgInt2 != 0);
		}

		protected override void Save()
		{
			e.DlgInt1 = (int)size.Value;
			e.DlgInt2 = relative.Checked ? 1 : 0;
		}
	}
}
