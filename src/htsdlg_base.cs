using System;
using System.Drawing;
using System.Windows.Forms;

namespace CalvoTia.HT
{
	/// <summary>
	/// Common part of the htsdlg_* dialogs: a column of labelled fields built in code and an
	/// OK/Cancel row. A dialog takes its start values from the window's Dlg* fields and writes
	/// back what its caller reads in Save, which runs only when OK is pressed.
	/// </summary>
	internal abstract class htsdlg_base : Form
	{
		protected HtmlWindow e;
		private int NextTop = 12;

		protected htsdlg_base(HtmlWindow Htn, string title)
		{
			e = Htn;
			Text = title;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.Manual;
		}

		protected abstract void Save();

		// Places a control on the next row, with a label to its left when one is given.
		protected T AddRow<T>(T ctl, string name, string label, int height) where T : Control
		{
			if (label != null)
				Controls.Add(new Label() { Text = label, Left = 12, Top = NextTop + 3, Width = 120 });
			ctl.Name = name;
			ctl.SetBounds(136, NextTop, 200, height);
			Controls.Add(ctl);
			NextTop += height + 8;
			return ctl;
		}

		protected TextBox AddText(string name, string label, string value)
		{
			return AddRow(new TextBox() { Text = value ?? "" }, name, label, 22);
		}

		protected NumericUpDown AddNumber(string name, string label, int value, int min, int max)
		{
			NumericUpDown box = new NumericUpDown() { Minimum = min, Maximum = max };
			box.Value = Math.Max(min, Math.Min(max, value));
			return AddRow(box, name, label, 22);
		}

		protected CheckBox AddCheck(string name, string label, bool value)
		{
			return AddRow(new CheckBox() { Text = label, Checked = value }, name, null, 22);
		}

		// A drop-down of fixed choices. values gives the number each choice stands for (the
		// choice's index when null); the choice standing for value is selected, else the first.
		protected ComboBox AddChoice(string name, string label, string[] items, int[] values, int value)
		{
			ComboBox box = new ComboBox() { DropDownStyle = ComboBoxStyle.DropDownList, Tag = values };
			box.Items.AddRange(items);
			int index = (values == null) ? value : Array.IndexOf(values, value);
			box.SelectedIndex = (index >= 0 && index < items.Length) ? index : 0;
			return AddRow(box, name, label, 22);
		}

		protected static int Choice(ComboBox box)
		{
			int[] values = (int[])box.Tag;
			return (values == null) ? box.SelectedIndex : values[box.SelectedIndex];
		}

		protected ListBox AddList(string name, string[] items, int index)
		{
			ListBox box = new ListBox() { IntegralHeight = false };
			box.Items.AddRange(items);
			if (index >= 0 && index < items.Length)
				box.SelectedIndex = index;
			box.DoubleClick += delegate { AcceptButton.PerformClick(); };
			return AddRow(box, name, null, 160);
		}

		// The OK/Cancel row goes below the fields the dialog's constructor added.
		protected override void OnLoad(EventArgs args)
		{
			Button ok = new Button() { Name = "ok", Text = "OK", DialogResult = DialogResult.OK };
			Button cancel = new Button() { Name = "cancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
			ok.SetBounds(180, NextTop + 4, 75, 25);
			cancel.SetBounds(261, NextTop + 4, 75, 25);
			ok.Click += delegate { Save(); };
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
			ClientSize = new Size(348, NextTop + 41);
			e.misc.CenterDlgBox(this);
			base.OnLoad(args);
		}
	}

	/// <summary>
	/// A dialog that picks one entry of a list. It leaves the chosen index in DlgResult, or -1
	/// when cancelled.
	/// </summary>
	internal abstract class htsdlg_list : htsdlg_base
	{
		private ListBox list;

		protected htsdlg_list(HtmlWindow Htn, string title, string[] items, int index) : base(Htn, title)
		{
			e.DlgResult = -1;
			list = AddList("list", items, index);
		}

		protected override void Save()
		{
			e.DlgResult = list.SelectedIndex;
		}

		// One entry per form of the window, by its index, name and action; extra, when given,
		// is added last.
		protected static string[] FormNames(HtmlWindow Htn, string extra)
		{
			string[] names = new string[Htn.TotalForms + (extra == null ? 0 : 1)];
			for (int i = 0; i < Htn.TotalForms; i++)
				names[i] = i + ": " + Htn.form[i].name + " " + Htn.form[i].action;
			if (extra != null)
				names[Htn.TotalForms] = extra;
			return names;
		}
	}
}
