namespace CalvoTia.HT
{
	/// <summary>
	/// Method and action of form DlgInt1 for HtsEditFormId (a new form when DlgInt1 is past the
	/// last one): DlgInt2 is the method (0 GET, 1 POST) and DlgString1 the action.
	/// </summary>
	internal class htsdlg_form_edit : htsdlg_base
	{
		private System.Windows.Forms.ComboBox method;
		private System.Windows.Forms.TextBox action;

		internal htsdlg_form_edit(HtmlWindow Htn) : base(Htn, "Edit Form")
		{
			HtmlEngine.ClsForm form = (e.DlgInt1 < e.TotalForms) ? e.form[e.DlgInt1] : null;
			method = AddChoice("method", "Method:", new string[] { "GET", "POST" }, null, form == null ? HtmlEngine.METHOD_GET : form.method);
			action = AddText("action", "Action:", form == null ? "" : form.action);
		}

		protected override void Save()
		{
			e.DlgInt2 = Choice(method);
			e.DlgString1 = action.Text;
		}
	}
}
