namespace CalvoTia.HT
{
	/// <summary>
	/// New item of a selection field for HtsAddSelectionItem: DlgString1 is the text, DlgString2
	/// the value, DlgInt1 is 1 when the item starts selected and DlgInt2 is 1 to insert it at the
	/// current item rather than append it.
	/// </summary>
	internal class htsdlg_add_sel_item : htsdlg_base
	{
		private System.Windows.Forms.TextBox text, value;
		private System.Windows.Forms.CheckBox selected, insert;

		internal htsdlg_add_sel_item(HtmlWindow Htn) : base(Htn, "Add Selection Item")
		{
			text = AddText("text", "Text:", e.DlgString1);
			value = AddText("value", "Value:", e.DlgString2);
			selected = AddCheck("selected", "Selected", e.DlgInt1 != 0);
			insert = AddCheck("insert", "Insert at current item", e.DlgInt2 != 0);
		}

		protected override void Save()
		{
			e.DlgString1 = text.Text;
			e.DlgString2 = value.Text;
			e.DlgInt1 = selected.Checked ? 1 : 0;
			e.DlgInt2 = insert.Checked ? 1 : 0;
		}
	}
}
