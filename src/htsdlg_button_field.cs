namespace CalvoTia.HT
{
	/// <summary>
	/// Button field for HtsInsertButtonField: DlgInt1 is the field type (1 radio button,
	/// 2 submit, 3 reset, 5 check box), DlgInt2 is 1 when checked, DlgString1 the name and
	/// DlgString2 the value or caption.
	/// </summary>
	internal class htsdlg_button_field : htsdlg_base
	{
		private System.Windows.Forms.ComboBox type;
		private System.Windows.Forms.CheckBox check;
		private System.Windows.Forms.TextBox name, value;

		internal htsdlg_button_field(HtmlWindow Htn) : base(Htn, "Button Field")
		{
			type = AddChoice("type", "Type:", new string[] { "Check box", "Radio button", "Submit", "Reset" },
				new int[] { HtmlEngine.FTYPE_CHECKBOX, HtmlEngine.FTYPE_RADIO, HtmlEngine.FTYPE_SUBMIT, HtmlEngine.FTYPE_RESET }, e.DlgInt1);
			name = AddText("name", "Name:", e.DlgString1);
			value = AddText("value", "Value:", e.DlgString2);
			check = AddCheck("check", "Checked", e.DlgInt2 != 0);
		}

		protected override void Save()
		{
			e.DlgInt1 = Choice(type);
			e.DlgInt2 = check.Checked ? 1 : 0;
			e.DlgString1 = name.Text;
			e.DlgString2 = value.Text;
		}
	}
}
