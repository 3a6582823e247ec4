using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using CalvoTia.HT;
using CalvoTia.TE;
using Xunit;

public class FormTests
{
	/// <summary>A window whose cursor paragraph is a form, ready for fields.</summary>
	static HyperTextWindow FormWindow()
	{
		HyperTextWindow htw = TestUtil.NewWindow();
		Assert.True(htw.HtsSetForm(true, false));
		return htw;
	}

	/// <summary>Type, name, number and text of field n of a form, joined for one assert.</summary>
	static string Field(HyperTextWindow htw, int form, int n)
	{
		string name, text;
		int data;
		int type = htw.HtsGetFieldData(form, n, out name, out data, out text);
		return type + " " + name + " " + data + " " + text;
	}

	static T Ctl<T>(HyperTextWindow htw, int i) where T : Control
	{
		return (T)htw.tern.Controls[i];
	}

	static int Objects(HyperTextWindow htw)
	{
		return TestUtil.Text(htw).Count(c => c == (char)0x18);
	}

	[Fact]
	public void FieldsReportWhatTheUserLeftInThem()
	{
		HyperTextWindow htw = FormWindow();
		// The types used here are text, password, text area, checkbox, hidden and image, in that
		// order. The checkbox starts checked with the value yes.
		Assert.True(htw.HtsInsertTextField("user", 0, 20, 40, 1, "bob", false) > 0);
		Assert.True(htw.HtsInsertTextField("pw", 7, 10, 0, 1, null, false) > 0);
		Assert.True(htw.HtsInsertTextField("memo", 4, 20, 0, 3, "a", false) > 0);
		Assert.True(htw.HtsInsertButtonField("ok", 5, true, "yes", false) > 0);
		Assert.True(htw.HtsInsertButtonField("hid", 6, false, "secret", false) > 0);
		string png = TestUtil.TempFile("im.png", "");
		using (Bitmap bmp = new Bitmap(9, 9)) bmp.Save(png, ImageFormat.Png);
		Assert.True(htw.HtsInsertButtonField("im", 8, false, png, false) > 0);
		Assert.Equal(5, Objects(htw));		// a hidden field takes no place in the text
		Assert.Equal('*', Ctl<TextBox>(htw, 1).PasswordChar);
		Assert.True(Ctl<TextBox>(htw, 2).Multiline);
		Assert.Equal("5 ok 1 yes", Field(htw, 0, 3));

		Ctl<TextBox>(htw, 0).Text = "ann";
		Ctl<TextBox>(htw, 1).Text = "pw1";
		Ctl<TextBox>(htw, 2).Text = "l1\r\nl2";
		Ctl<CheckBox>(htw, 3).Checked = false;
		string action, method;
		// HtsGetFormInfo returns the form's field count, 6, which includes the hidden one, and
		// reports the action and method of the default form.
		Assert.Equal(6, htw.HtsGetFormInfo(0, out action, out method));
		Assert.Equal("empty GET", action + " " + method);		// the default form
		// Each field reports the control's current text or checked state, not the value it was
		// inserted with.
		Assert.Equal("0 user 0 ann", Field(htw, 0, 0));
		Assert.Equal("7 pw 0 pw1", Field(htw, 0, 1));
		Assert.Equal("4 memo 0 l1\r\nl2", Field(htw, 0, 2));
		Assert.Equal("5 ok 0 yes", Field(htw, 0, 3));
		Assert.Equal("6 hid 0 secret", Field(htw, 0, 4));
		Assert.Equal("8 im 0 0,0", Field(htw, 0, 5));		// the point of the last click on it
		Assert.True(htw.HtsModified());
	}

	[Fact]
	public void SubmitRaisesFormOfItsFormAndResetRestoresIt()
	{
		HyperTextWindow htw = FormWindow();
		// Created forms are numbered in order: the first is 0 and the second is 1. Editing form 0
		// with method 0 and "/x" leaves it at "/x GET".
		Assert.Equal(0, htw.HtsEditFormId(true, 0, 1, "/post", false));
		Assert.Equal(1, htw.HtsEditFormId(true, 0, 0, "/get", false));
		Assert.Equal(0, htw.HtsEditFormId(false, 0, 0, "/x", false));
		htw.HtsInsertTextField("t", 0, 10, 0, 1, "init", false);
		htw.HtsInsertButtonField("c", 5, false, "", false);
		Assert.True(htw.HtsSetFormId(1));		// later fields of the line join the first one's form
		htw.HtsInsertButtonField("go", 2, false, null, false);
		htw.HtsInsertButtonField("rs", 3, false, "Clear", false);
		string action, method;
		// Form 0 keeps only the checkbox c. The text field t, the submit and the reset now belong
		// to form 1.
		Assert.Equal(1, htw.HtsGetFormInfo(0, out action, out method));
		Assert.Equal("/x GET", action + " " + method);
		Assert.Equal(3, htw.HtsGetFormInfo(1, out action, out method));
		Assert.Equal("/get GET", action + " " + method);
		// A submit inserted with a null value shows "Submit".
		Assert.Equal("Submit", Ctl<Button>(htw, 2).Text);

		int sent = -1;
		htw.Form += (s, form) => sent = form;
		Ctl<TextBox>(htw, 0).Text = "typed";
		Ctl<CheckBox>(htw, 1).Checked = true;
		// Clicking submit raises the Form event with 1, the index of the form the button belongs
		// to.
		Ctl<Button>(htw, 2).PerformClick();
		Assert.Equal(1, sent);
		Assert.Equal("0 t 0 typed", Field(htw, 1, 0));
		Ctl<Button>(htw, 3).PerformClick();		// resets form 1 only
		Assert.Equal("init", Ctl<TextBox>(htw, 0).Text);
		Assert.True(Ctl<CheckBox>(htw, 1).Checked);		// form 0's
	}

	[Fact]
	public void RadioButtonsOfOneNameAreExclusive()
	{
		HyperTextWindow htw = FormWindow();
		htw.HtsInsertButtonField("r", 1, true, "a", false);
		htw.HtsInsertButtonField("r", 1, true, "b", false);		// a checked newcomer unchecks a
		htw.HtsInsertButtonField("r", 1, false, "c", false);
		htw.HtsInsertButtonField("q", 1, true, "d", false);
		// The newcomer b unchecked a when it was inserted, so a reports 0 and b reports 1.
		Assert.Equal("1 r 0 a", Field(htw, 0, 0));
		Assert.Equal("1 r 1 b", Field(htw, 0, 1));
		// Clicking c unchecks b. q has another name and stays checked.
		Ctl<RadioButton>(htw, 2).PerformClick();
		Assert.Equal("1 r 0 b", Field(htw, 0, 1));
		Assert.Equal("1 r 1 c", Field(htw, 0, 2));
		Assert.Equal("1 q 1 d", Field(htw, 0, 3));
	}

	[Fact]
	public void SelectFieldsTakeAndLoseItems()
	{
		HyperTextWindow htw = FormWindow();
		int drop = htw.HtsInsertSelectField("one", true, 1, false);		// one line: a drop-down, single choice
		int list = htw.HtsInsertSelectField("many", true, 3, false);
		Assert.True(htw.HtsAddSelectionItem(drop, "a", "1", false, false));
		Assert.True(htw.HtsAddSelectionItem(drop, "c", null, true, false));
		// The last argument inserts b before the selected item c, which gives the order a b c.
		Assert.True(htw.HtsAddSelectionItem(drop, "b", "2", false, true));		// before the selected one
		ComboBox box = Ctl<ComboBox>(htw, 0);
		Assert.Equal("a b c", string.Join(" ", box.Items.Cast<string>()));
		box.SelectedIndex = 2;
		// Item c was added with no value, so its text is reported.
		Assert.Equal("9 one 0 c", Field(htw, 0, 0));		// no value: the text
		box.SelectedIndex = 1;
		Assert.Equal("9 one 0 2", Field(htw, 0, 0));
		// The delete removes the selected item, b at index 1, leaving a and c.
		Assert.True(htw.HtsDelSelectionItem(drop));
		Assert.Equal("a c", string.Join(" ", box.Items.Cast<string>()));

		foreach (string s in new[] { "x", "y", "z" })
			htw.HtsAddSelectionItem(list, s, s.ToUpper(), false, false);
		ListBox lb = Ctl<ListBox>(htw, 1);
		// Three lines with multiple choice give a list box where many items can be selected.
		Assert.Equal(SelectionMode.MultiExtended, lb.SelectionMode);
		lb.SetSelected(0, true);
		lb.SetSelected(2, true);
		// The values of several selected items are joined with '|'.
		Assert.Equal("9 many 0 X|Z", Field(htw, 0, 1));
		// Both selected items, X and Z, are removed, leaving y.
		Assert.True(htw.HtsDelSelectionItem(list));
		Assert.Equal("y", string.Join(" ", lb.Items.Cast<string>()));
		lb.SetSelected(0, true);
		Assert.Equal("9 many 0 Y", Field(htw, 0, 1));
	}

	[Fact]
	public void FormsReadFromHtmlKeepTheirFields()
	{
		HyperTextWindow htw = TestUtil.NewWindow();
		Assert.True(TestUtil.Read(htw, "<form action=/a method=post><input name=t value=v><input type=checkbox name=c checked value=on>"
			+ "<select name=s><option value=1>one<option selected>two</select><input type=submit></form>"
			+ "<form action=/b><input type=password name=p></form>"));
		string action, method;
		// Form 0 counts four fields: t, c, s and the submit. The unquoted attributes and the
		// option with no value are read back too.
		Assert.Equal(4, htw.HtsGetFormInfo(0, out action, out method));
		Assert.Equal("/a POST", action + " " + method);
		Assert.Equal(1, htw.HtsGetFormInfo(1, out action, out method));
		Assert.Equal("0 t 0 v", Field(htw, 0, 0));
		Assert.Equal("5 c 1 on", Field(htw, 0, 1));
		Assert.Equal("9 s 0 two", Field(htw, 0, 2));

		// a field inserted on the second form's line joins that form
		htw.tern.SetTerCursorPos(1, 1, false);
		htw.HtsInsertTextField("n", 0, 5, 0, 1, "", false);
		Assert.Equal(2, htw.HtsGetFormInfo(1, out action, out method));
		// The new field takes index 1 in form 1, after the password field p.
		Assert.Equal("7 p 0 ", Field(htw, 1, 0));
		Assert.Equal("0 n 0 ", Field(htw, 1, 1));
	}

	/// <summary>Rows of the table at a line: each row's cells as "text:width:rowspan:colspan".</summary>
	static string Table(HyperTextWindow htw, int line)
	{
		Tern t = htw.tern;
		int cell, row, next, rs, cs, width, skip;
		System.Drawing.Color bk;
		string text, rows = "";
		int[] ids;
		for (int l = line; t.TerGetLineInfo(l, out skip, out skip, out skip, out skip, out cell, out skip, out skip, out skip) && cell > 0; l++)
		{
			t.TerGetLine(l, out text, out ids);
			if (text == "\u0012") { rows += "/"; continue; }
			t.TerGetCellInfo(cell, out row, out next, out rs, out cs, out width, out bk, out skip, out skip, out skip);
			rows += " " + text.TrimEnd('\u0013') + ":" + width + ":" + rs + ":" + cs;
		}
		return rows;
	}

	[Fact]
	public void TablesKeepTheirCellsSpansAndWidths()
	{
		HyperTextWindow htw = TestUtil.NewWindow();
		// Widths are kept in twips: 100 pixels become 1500 and 40 pixels become 600. The spanning
		// cell A adds an empty cell of the same 1500 to each row under it.
		TestUtil.Read(htw, "<table width=\"50%\"><tr><td rowspan=3 width=100>A</td><td colspan=2>B</td></tr>"
			+ "<tr><td>C</td><td width=40>D</td></tr><tr><td colspan=2>E</td></tr><tr><td>F</td><td>G</td><td>H</td></tr></table><p>after</p>");
		// rows under the spanning cell start with an empty cell as wide as it
		Assert.Equal(" A:1500:3:1 B:0:1:2/ :1500:1:1 C:0:1:1 D:600:1:1/ :1500:1:1 E:0:1:2/ F:0:1:1 G:0:1:1 H:0:1:1/", Table(htw, 0));
		int table, parent, width, align, cell, skip;
		htw.tern.TerGetLineInfo(0, out skip, out skip, out skip, out skip, out cell, out skip, out skip, out skip);
		htw.tern.TerGetTableInfo(cell, out table, out parent, out width, out align);
		Assert.Equal(-50, width);		// a percentage

		htw.tern.SetTerCursorPos(4, 0, false);
		// 300 pixels are stored as 4500, and -50 is replaced.
		Assert.True(htw.HtsSetTableWidth(300, true));		// pixels, kept in twips
		htw.tern.TerGetTableInfo(cell, out table, out parent, out width, out align);
		Assert.Equal(4500, width);
		Assert.True(htw.HtsModified());
		htw.tern.SetTerCursorPos(14, 0, false);
		Assert.False(htw.HtsSetTableWidth(100, true));		// not in a table
	}

	[Fact]
	public void HarmlessMistakesAreRefusedAndChangeNothing()
	{
		HyperTextWindow htw = TestUtil.NewWindow();
		TestUtil.Read(htw, "<p>text</p>");
		string before = TestUtil.Text(htw);
		int id = 1;
		// With no forms yet, setting form 0 brings one Error box, and inserting a field outside a
		// form brings another and returns 0. The text and the control count stay unchanged.
		Assert.Equal(new[] { "Error" }, TestUtil.Answering(() => Assert.False(htw.HtsSetFormId(0))));		// no forms yet
		Assert.Equal(new[] { "Error" }, TestUtil.Answering(() => id = htw.HtsInsertTextField("t", 0, 5, 0, 1, "", false)));
		Assert.Equal(0, id);		// not in a form
		Assert.Equal(before, TestUtil.Text(htw));
		Assert.Equal(0, htw.tern.Controls.Count);

		htw.HtsSetForm(true, false);
		int sel = htw.HtsInsertSelectField("s", false, 1, false);
		int text = htw.HtsInsertTextField("t", 0, 5, 0, 1, "", false);
		// Form 1 does not exist. Editing it returns -1, reading it returns -1, and its field reads
		// as "-1  0 " (type -1 with empty name and text). Field 2 of form 0, which has two fields,
		// reads the same.
		Assert.Equal(-1, htw.HtsEditFormId(false, 1, 0, "/x", false));		// past the last form
		Assert.False(htw.HtsSetFormId(1));
		Assert.Equal(-1, htw.HtsGetFormInfo(1, out _, out _));
		Assert.Equal("-1  0 ", Field(htw, 1, 0));
		Assert.Equal("-1  0 ", Field(htw, 0, 2));
		// A new form with an empty action is refused with -1.
		Assert.Equal(-1, htw.HtsEditFormId(true, 0, 0, "", false));		// no action
		Assert.False(htw.HtsDelSelectionItem(sel));		// no items
		Assert.False(htw.HtsDelSelectionItem(text));		// not a select field
		Assert.False(htw.HtsAddSelectionItem(text, "a", "", false, false));
		// After all the refusals, form 0 still has its two fields and the select field has no
		// items.
		Assert.Equal(2, htw.HtsGetFormInfo(0, out _, out _));
		Assert.Empty(Ctl<ComboBox>(htw, 0).Items);
	}
}
