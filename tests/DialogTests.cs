/*
 * Each test leaves an Hts call's arguments empty, null or -1 so that it opens its dialog, answers
 * the dialog through TestUtil.Answering, and checks what the call stored. Ok fills controls found
 * by name from name and value pairs and presses OK. Some calls first show a chooser list and then
 * a second dialog, and the answer tells these apart by the box's type.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CalvoTia.HT;
using CalvoTia.TE;
using Xunit;

public class DialogTests
{
	// Fills the box's controls by name, as a user types, ticks and picks, then presses OK.
	static void Ok(Form box, params object[] fill)
	{
		// The arguments come in name and value pairs, and the control's type decides the cast.
		// NumericUpDown and ListBox expect an int (a value or an index), ComboBox takes the item,
		// and other controls take a string as their text.
		for (int i = 0; i < fill.Length; i += 2)
		{
			Control ctl = TestUtil.Find<Control>(box, (string)fill[i]);
			object value = fill[i + 1];
			if (ctl is CheckBox)
				((CheckBox)ctl).Checked = (bool)value;
			else if (ctl is NumericUpDown)
				((NumericUpDown)ctl).Value = (int)value;
			else if (ctl is ComboBox)
				((ComboBox)ctl).SelectedItem = value;
			else if (ctl is ListBox)
				((ListBox)ctl).SelectedIndex = (int)value;
			else
				ctl.Text = (string)value;
		}
		TestUtil.Press(box, "OK");
	}

	[Fact]
	public void FontSizeRuleAndPictureComeFromTheirDialogs()
	{
		HyperTextWindow htw = TestUtil.Doc("<hr><p>text</p>");
		Tern tern = htw.tern;
		bool rc = false, relative;
		// Size 0 opens the size dialog, which starts at 3.
		TestUtil.Answering(() => rc = htw.HtsSetFontSize(0, false, true), box =>
		{
			Assert.Equal(3, TestUtil.Find<NumericUpDown>(box, "size").Value);
			Ok(box, "size", 5);
		});
		Assert.True(rc);
		Assert.Equal(5, htw.HtsGetFontSize(out relative));
		Assert.False(relative);

		// The editor is sized before the rule is edited, because the rule's indents are computed
		// from the window width.
		tern.Size = new Size(800, 600);
		tern.SetTerCursorPos(0, 0, false);
		TestUtil.Answering(() => rc = htw.HtsEditRule(0, 0, 0, true), box => Ok(box, "width", 50, "thickness", 3, "align", "Right"));
		Assert.True(rc);
		int left, right, skip;
		tern.TerGetParaInfo(0, out left, out right, out skip, out skip, out skip, out skip, out skip, out skip, out skip, out skip, out skip, out skip);
		// A right-aligned rule of half width shows as a left indent with no right indent, as in
		// the char tests.
		Assert.True(left > 0 && right == 0);

		string file = Path.Combine(Path.GetTempPath(), "hts-tests", "dlg.png");
		Directory.CreateDirectory(Path.GetDirectoryName(file));
		using (Bitmap bmp = new Bitmap(8, 8))
			bmp.Save(file, ImageFormat.Png);
		tern.SetTerCursorPos(1, 0, false);
		int pict = 0;
		// A null file opens the picture dialog. "Right" reads back as align 4, and ticking map
		// gives aux 1.
		TestUtil.Answering(() => pict = htw.HtsInsertPicture(null, 0, false, false, true), box => Ok(box, "file", file, "align", "Right", "map", true));
		Assert.NotEqual(0, pict);
		Rectangle rect;
		int flags, align, aux;
		tern.TerGetPictInfo(pict, out flags, out rect, out align, out aux);
		Assert.Equal(4, align);
		Assert.Equal(1, aux);
	}

	[Fact]
	public void LinkIsInsertedThenUpdatedFromItsData()
	{
		HyperTextWindow htw = TestUtil.Doc("<p>text</p>");
		bool rc = false;
		TestUtil.Answering(() => rc = htw.HtsInsertLink(null, null, null, null, false, true), box => Ok(box, "text", "Go", "href", "b.htm", "name", "n1"));
		Assert.True(rc);
		htw.tern.SetTerCursorPos(0, 1, false);
		string href, name, target;
		Assert.True(htw.HtsGetLinkData(out href, out name));
		Assert.Equal("b.htm", href);
		Assert.Equal("n1", name);

		// With no href the update dialog opens filled with the link's current href. Only the
		// target is set here, so the name n1 stays.
		TestUtil.Answering(() => rc = htw.HtsUpdateLink(null, null, true), box =>
		{
			Assert.Equal("b.htm", TestUtil.Find<TextBox>(box, "href").Text);
			Ok(box, "target", "main");
		});
		Assert.True(rc);
		Assert.True(htw.HtsGetLinkDataEx(out href, out name, out target));
		Assert.Equal(new[] { "b.htm", "n1", "main" }, new[] { href, name, target });
	}

	[Fact]
	public void FieldsAndSelectionItemsComeFromTheirDialogs()
	{
		HyperTextWindow htw = TestUtil.Doc("<form action=\"/a\"><p>text</p></form>");
		int id = 0;
		// Each dialog fills a field's name and type, and each insert returns a nonzero id.
		TestUtil.Answering(() => id = htw.HtsInsertTextField(null, 0, 0, 0, 0, null, true), box => Ok(box, "name", "q", "type", "Password", "cols", 12));
		Assert.NotEqual(0, id);
		TestUtil.Answering(() => id = htw.HtsInsertButtonField(null, 0, false, null, true), box => Ok(box, "name", "b", "type", "Radio button", "value", "yes", "check", true));
		Assert.NotEqual(0, id);
		TestUtil.Answering(() => id = htw.HtsInsertSelectField(null, false, 0, true), box => Ok(box, "name", "s", "lines", 1));
		Assert.NotEqual(0, id);
		bool rc = false;
		TestUtil.Answering(() => rc = htw.HtsAddSelectionItem(id, null, null, false, false), box => Ok(box, "text", "One", "value", "1", "selected", true));
		Assert.True(rc);

		string name, text;
		int data;
		htw.HtsGetFieldData(0, 0, out name, out data, out text);
		Assert.Equal("q", name);
		// The text box is 3 character widths wider than its columns: with cols 12 it is 15
		// character widths wide.
		Assert.Equal(12, ((TextBox)htw.InField[0].ctl).Width / htw.SysCharWidth - 3);
		Assert.True(((TextBox)htw.InField[0].ctl).PasswordChar != 0);
		htw.HtsGetFieldData(0, 1, out name, out data, out text);
		// The checked radio button reports data 1 and its value as text.
		Assert.Equal(new object[] { "b", 1, "yes" }, new object[] { name, data, text });
		htw.HtsGetFieldData(0, 2, out name, out data, out text);
		Assert.Equal(new[] { "s", "1" }, new[] { name, text });
	}

	[Fact]
	public void FormsAreEditedAndSetFromTheirLists()
	{
		HyperTextWindow htw = TestUtil.Doc("<form action=\"/a\"><input name=\"x\"></form>");
		int id = 0;
		// The edit first shows the form list and then the form dialog. Picking the list's second
		// entry makes the call return 1, and form 1 then reads back the action "/b".
		TestUtil.Answering(() => id = htw.HtsEditFormId(false, 0, 0, "", true), box =>
		{
			if (box is htsdlg_form_list)
				Ok(box, "list", 1);
			else
				Ok(box, "method", "POST", "action", "/b");
		});
		Assert.Equal(1, id);
		string action, method;
		htw.HtsGetFormInfo(1, out action, out method);
		Assert.Equal("/b", action);

		htw.tern.SetTerCursorPos(0, 0, false);
		bool rc = false;
		// With -1 the list chooses the form, and the field x moves into form 1.
		TestUtil.Answering(() => rc = htw.HtsSetFormId(-1), box => Ok(box, "list", 1));
		Assert.True(rc);
		string name, text;
		int data;
		Assert.NotEqual(-1, htw.HtsGetFieldData(1, 0, out name, out data, out text));
		Assert.Equal("x", name);
	}

	[Fact]
	public void FontSlotAndLinkLookComeFromTheirDialogs()
	{
		HyperTextWindow htw = TestUtil.Doc("<h1>head</h1><p><a href=\"b.htm\">go</a></p>");
		bool rc = false;
		// -1 opens the slot list first. The styles list of the font dialog is then found by its
		// items rather than by position.
		TestUtil.Answering(() => rc = htw.HtsSetFontDlg(-1), box =>
		{
			if (box is htsdlg_select_font_ele)
				Ok(box, "list", 1);
			else
			{
				ListBox styles = box.Controls.OfType<ListBox>().First(l => l.Items.Contains("Italic"));
				styles.SelectedItem = "Italic";
				TestUtil.Press(box, "OK");
			}
		});
		Assert.True(rc);
		Assert.Equal(4, StyleAt(htw, 0) & 4);

		TestUtil.Answering(() => rc = htw.HtsSetLinkInfoDlg(), box => Ok(box, "bold", true, "underline", false));
		Assert.True(rc);
		// Bold on and underline off leave 2 in the link's low four style bits.
		Assert.Equal(2, StyleAt(htw, 1) & 15);
	}

	// Style bits of the first character of a line.
	static int StyleAt(HyperTextWindow htw, int line)
	{
		string text, face;
		int[] fonts;
		int size, style;
		htw.tern.TerGetLine(line, out text, out fonts);
		htw.tern.GetFontInfo(fonts[0], out face, out size, out style);
		return style;
	}

	[Fact]
	public void CancelLeavesTheDocumentAsItWas()
	{
		HyperTextWindow htw = TestUtil.Doc("<form action=\"/a\"><p>text</p></form>");
		string before = TestUtil.Text(htw);
		int id = -1;
		// On Cancel the insert returns 0 and the text is the same as before, with no field added.
		TestUtil.Answering(() => id = htw.HtsInsertTextField(null, 0, 0, 0, 0, null, true), box => TestUtil.Press(box, "Cancel"));
		Assert.Equal(0, id);
		Assert.Equal(before, TestUtil.Text(htw));
		Assert.Equal(0, htw.TotalFields);
	}
}
