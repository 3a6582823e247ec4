using CalvoTia.TE;

namespace CalvoTia.HT
{
	/// <summary>
	/// Horizontal rule for HtsEditRule: DlgInt1 is the width in percent, DlgInt2 the thickness
	/// in points and DlgInt3 the alignment (an FJ value).
	/// </summary>
	internal class htsdlg_rule : htsdlg_base
	{
		private System.Windows.Forms.NumericUpDown width;
		private System.Windows.Forms.NumericUpDown thickness;
		private System.Windows.Forms.ComboBox align;

		internal htsdlg_rule(HtmlWindow Htn) : base(Htn, "Horizontal Rule")
		{
			width = AddNumber("width", "Width (%):", e.DlgInt1, 1, 100);
			thickness = AddNumber("thickness", "Thickness (points):", e.DlgInt2, 0, 50);
			align = AddChoice("align", "Alignment:", new string[] { "Left", "Center", "Right" }, new int[] { (int)TextControl.FJ.LEFT, (int)TextControl.FJ.CENTER, (int)TextControl.FJ.RIGHT }, e.DlgInt3);
		}

		protected override void Save()
		{
			e.DlgInt1 = (int)width.Value;
			e.DlgInt2 = (int)thickness.Value;
			e.DlgInt3 = Choice(align);
		}
	}
}
