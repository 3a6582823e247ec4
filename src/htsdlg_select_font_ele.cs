namespace CalvoTia.HT
{
	/// <summary>
	/// Font slot for HtsSetFontDlg: lists the slots by HtmlEngine.FontDesc.
	/// </summary>
	internal class htsdlg_select_font_ele : htsdlg_list
	{
		internal htsdlg_select_font_ele(HtmlWindow Htn) : base(Htn, "Select Font", HtmlEngine.FontDesc, 0)
		{
		}
	}
}
