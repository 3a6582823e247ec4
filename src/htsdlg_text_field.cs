namespace CalvoTia.HT
{
	/// <summary>
	/// Text field for HtsInsertTextField: DlgInt1 is the field type (0 text, 7 password,
	/// 4 text area), DlgInt2 the columns shown, DlgInt3 the longest text (0 for no limit),
	/// DlgInt4 the rows of a text area and DlgString1 the name.
	/// </summary>
	internal class htsdlg_text_field : htsdlg_base
	{
		private System.Windows.Forms.ComboBox type;
		private System.Windows.Forms.NumericUpDown cols, max, rows;
		private System.Windows.Forms.TextBox name;

		internal htsdlg_text_field(HtmlWindow Htn) : base(Htn, "Text Field")
		{
			type = AddChoice("type", "Type:", new string[] { "Text", "Password", "Text area" },
				new int[] { HtmlEngine.FTYPE_TEXT, HtmlEngine.FTYPE_PASSWORD, HtmlEngine.FTYPE_TEXTAREA }, e.DlgInt1);
			name = AddText("name", "Name:", e.DlgString1);
			cols = AddNumber("cols", "Columns:", e.DlgInt2, 1, 999);
			max = AddNumber("max", "Maximum length:", e.DlgInt3, 0, 32767);
			rows = AddNumber("rows", "Rows (text area):", e.DlgInt4, 1, 999);
		}

		protected override void Save()
		{
			e.DlgInt1 = Choice(type);
			e.DlgInt2 = (int)cols.Value;
			e.DlgInt3 = (int)max.Value;
			e.DlgInt4 = (int)rows.Value;
			e.DlgString1 = name.Text;
		}
	}
}
