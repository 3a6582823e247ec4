namespace CalvoTia.HT
{
	/// <summary>
	/// Selection field for HtsInsertSelectField: DlgString1 is the name, DlgInt1 is 1 when
	/// several items may be selected and DlgInt2 the number of lines shown (1 is a drop-down).
	/// </summary>
	internal class htsdlg_select_field : htsdlg_base
	{
		private System.Windows.Forms.TextBox name;
		private System.Windows.Forms.CheckBox multiple;
		private System.Windows.Forms.NumericUpDown lines;

		internal htsdlg_select_field(HtmlWindow Htn) : base(Htn, "Selection Field")
		{
			name = AddText("name", "Name:", e.DlgString1);
			lines = AddNumber("lines", "Lines shown:", e.DlgInt2, 1, 20);
			multiple = AddCheck("multiple", "Multiple selection", e.DlgInt1 != 0);
		}

		protected override void Save()
		{
			e.DlgString1 = name.Text;
			e.DlgInt1 = multiple.Checked ? 1 : 0;
			e.DlgInt2 = (int)lines.Value;
		}
	}
}
