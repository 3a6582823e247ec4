namespace CalvoTia.HT
{
	/// <summary>
	/// Form to edit for HtsEditFormId: lists the window's forms and, last, a new form.
	/// </summary>
	internal class htsdlg_form_list : htsdlg_list
	{
		internal htsdlg_form_list(HtmlWindow Htn) : base(Htn, "Forms", FormNames(Htn, "(New form)"), 0)
		{
		}
	}
}
