namespace CalvoTia.HT
{
	/// <summary>
	/// Form of the paragraph at the cursor for HtsSetFormId: lists the window's forms with the
	/// current one (DlgInt1) selected.
	/// </summary>
	internal class htsdlg_set_form : htsdlg_list
	{
		internal htsdlg_set_form(HtmlWindow Htn) : base(Htn, "Set Form", FormNames(Htn, null), Htn.DlgInt1)
		{
		}
	}
}
