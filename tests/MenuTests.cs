/*
 * Checks the menu a window builds against its commands and its editing methods. Items flattens the
 * menu into its second-level items, and Click finds one by CmdId and performs it. Select writes
 * the cursor and highlight straight into the editor's fields. Dump prints every line's text,
 * paragraph values and each character's style and font slot, so two documents can be compared
 * whole. The tests edit one document through the menu and a twin through the matching method, then
 * require equal dumps.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CalvoTia.HT;
using CalvoTia.TE;
using Xunit;

public class MenuTests
{
	const string Page = "<p>one</p><p>two</p><p>three</p>";
	const string TablePage = "<p>one</p><table><tr><td>a</td><td>b</td></tr></table><p>end</p>";

	static IEnumerable<OurMenuItem> Items(MainMenu menu)
	{
		// Only second-level items are collected, each cast to OurMenuItem.
		return menu.MenuItems.Cast<MenuItem>().SelectMany(m => m.MenuItems.Cast<OurMenuItem>());
	}

	static void Click(MainMenu menu, int id)
	{
		// Single throws when no item, or more than one, has the id.
		Items(menu).Single(i => i.CmdId == id).PerformClick();
	}

	static void Select(HyperTextWindow htw, int line, int BegCol, int EndCol)
	{
		TextControl.StrTerField f;
		htw.tern.GetTerFields(out f);
		f.CurLine = line;
		f.CurCol = BegCol;
		f.HilightType = EndCol > BegCol ? 2 : 0;
		f.HilightBegRow = f.HilightEndRow = line;
		f.HilightBegCol = BegCol;
		f.HilightEndCol = EndCol;
		htw.tern.SetTerFields(f);
	}

	// Every line's text and paragraph, and each character's style bits and font slot.
	static string Dump(HyperTextWindow htw)
	{
		StringBuilder s = new StringBuilder();
		Tern t = htw.tern;
		TextControl.StrTerField f;
		t.GetTerFields(out f);
		for (int line = 0; line < f.TotalLines; line++)
		{
			string text;
			int[] ids;
			int left, right, first, tab, box, aux, shade, pflags, before, after, between, flags, bullet;
			t.TerGetLine(line, out text, out ids);
			t.TerGetParaInfo(line, out left, out right, out first, out tab, out box, out aux, out shade, out pflags, out before, out after, out between, out flags);
			// Of TerGetLineInfo's outputs only the last, the bullet, is kept.
			t.TerGetLineInfo(line, out _, out _, out _, out _, out _, out _, out _, out bullet);
			s.AppendFormat("{0}|{1} {2} {3} {4} {5} {6} {7} {8} {9} {10} {11}|", text, left, right, first, aux, shade, pflags, before, after, between, flags, bullet);
			foreach (int id in ids)
			{
				int style, slot;
				t.TerGetPictInfo(id, out style, out _, out _, out slot);
				// One style/slot pair per character, so a change to any single character shows in
				// the dump.
				s.AppendFormat("{0}/{1} ", style, slot);
			}
			s.AppendLine();
		}
		return s.ToString();
	}

	static int Style(HyperTextWindow htw, int line, int col)
	{
		int style;
		int[] ids;
		htw.tern.TerGetLine(line, out _, out ids);
		// ids[col] throws if col is past the end of the line.
		htw.tern.TerGetPictInfo(ids[col], out style, out _, out _, out _);
		return style;
	}

	[Fact]
	public void BuildMenuHasAnItemForEveryCommand()
	{
		HyperTextWindow htw = TestUtil.NewWindow();
		int[] ids = Items(htw.BuildMenu()).Select(i => i.CmdId).OrderBy(i => i).ToArray();
		int[] all = Enumerable.Range(HtmlEngine.HTM_FIRST_COMMAND, HtmlEngine.HTM_LAST_COMMAND - HtmlEngine.HTM_FIRST_COMMAND + 1)
			.Where(i => i != 12120).ToArray();
		Assert.Equal(all, ids);
		Assert.False(htw.HtsCommand(12120));
		// The excluded id and one past the last command are both refused.
		Assert.False(htw.HtsCommand(HtmlEngine.HTM_LAST_COMMAND + 1));
		Assert.False(htw.HtsMenuEnable(12120));
	}

	[Fact]
	public void MenuItemsEditAsTheirMethods()
	{
		HyperTextWindow a = TestUtil.Doc(Page), b = TestUtil.Doc(Page);
		MainMenu menu = a.BuildMenu();

		Click(menu, HtmlEngine.HTM_HDR2);
		Assert.True(b.HtsSetHeader(2, true));
		// The menu click must edit a exactly as HtsSetHeader edits b.
		Assert.Equal(Dump(b), Dump(a));
		Assert.True(a.HtsMenuSelect(HtmlEngine.HTM_HDR2));

		Select(a, 1, 0, 0);
		Select(b, 1, 0, 0);
		Assert.False(a.HtsMenuSelect(HtmlEngine.HTM_HDR2));
		Click(menu, HtmlEngine.HTM_LIST_UL);
		// Each step is repeated on b with the same cursor so the dumps stay comparable.
		Assert.True(b.HtsSetList(HtmlEngine.PARA_LIST_UL, 1, 0, true));
		Assert.Equal(Dump(b), Dump(a));
		Assert.True(a.HtsMenuSelect(HtmlEngine.HTM_LIST_UL));

		Select(a, 2, 0, 0);
		Select(b, 2, 0, 0);
		Click(menu, HtmlEngine.HTM_INSERT_RULE);
		Assert.True(b.HtsInsertRule(true));
		Assert.Equal(Dump(b), Dump(a));

		Select(a, 1, 0, 2);
		Click(menu, HtmlEngine.HTM_BOLD);
		Assert.True(a.HtsMenuSelect(HtmlEngine.HTM_BOLD));
		Assert.Equal(new[] { true, true, false }, new[] { 0, 1, 2 }.Select(c => (Style(a, 1, c) & (int)TextControl.FS.BOLD) != 0));
		// Bold is b's style with only the BOLD bit added, so no other bit changed.
		Assert.Equal(Style(b, 1, 0) | (int)TextControl.FS.BOLD, Style(a, 1, 0));
	}

	[Fact]
	public void ViewModeDisablesEditingCommands()
	{
		HyperTextWindow htw = TestUtil.Doc(Page);
		// HTM_VIEWER switches to view mode; after that, bold is disabled and refused and the dump
		// is unchanged.
		Assert.True(htw.HtsCommand(HtmlEngine.HTM_VIEWER));
		Assert.True(htw.HtsMenuSelect(HtmlEngine.HTM_VIEWER));
		Select(htw, 0, 0, 3);
		string before = Dump(htw);
		Assert.False(htw.HtsMenuEnable(HtmlEngine.HTM_BOLD));
		Assert.False(htw.HtsCommand(HtmlEngine.HTM_BOLD));
		Assert.Equal(before, Dump(htw));
		Assert.True(htw.HtsMenuEnable(HtmlEngine.HTM_EDITOR));
	}

	[Fact]
	public void CharacterCommandsToggleAndRestoreTheFont()
	{
		HyperTextWindow htw = TestUtil.Doc(Page);
		Select(htw, 1, 0, 3);
		string plain = Dump(htw);
		Assert.True(htw.HtsCommand(HtmlEngine.HTM_ITALIC));
		Assert.True(htw.HtsCommand(HtmlEngine.HTM_ITALIC));
		// Italic applied twice gives back the plain dump.
		Assert.Equal(plain, Dump(htw));
		Assert.True(htw.HtsCommand(HtmlEngine.HTM_KBD));
		Assert.True(htw.HtsMenuSelect(HtmlEngine.HTM_KBD));
		Assert.False(htw.HtsMenuSelect(HtmlEngine.HTM_CHAR_TYPE_NORMAL));
		// While KBD is on, the normal item is not selected; choosing it restores the plain text.
		Assert.True(htw.HtsCommand(HtmlEngine.HTM_CHAR_TYPE_NORMAL));
		Assert.Equal(plain, Dump(htw));
		Assert.True(htw.HtsCommand(HtmlEngine.HTM_CENTER));
		Assert.True(htw.HtsMenuSelect(HtmlEngine.HTM_CENTER));
		// Center and left are not selected together.
		Assert.False(htw.HtsMenuSelect(HtmlEngine.HTM_LEFT));
	}

	[Fact]
	public void TableCommandsEditOnlyTheCursorsTable()
	{
		HyperTextWindow htw = TestUtil.Doc(TablePage);
		System.Func<char, int> count = c => TestUtil.Text(htw).Count(x => x == c);
		// Before the cursor is put in the table, table commands are disabled and refused.
		Assert.False(htw.HtsMenuEnable(HtmlEngine.HTM_TBL_APPEND_ROW));
		Assert.False(htw.HtsCommand(HtmlEngine.HTM_TBL_DELETE_ROW));
		Select(htw, 1, 0, 0);
		Assert.True(htw.HtsCommand(HtmlEngine.HTM_TBL_APPEND_COL));
		// The counts follow the table's shape: a column appended to the 2-cell row gives 3 cell
		// marks and 1 row mark, and an appended row gives 6 and 2.
		Assert.Equal(new[] { 3, 1 }, new[] { count('\u0013'), count('\u0012') });
		Assert.True(htw.HtsCommand(HtmlEngine.HTM_TBL_APPEND_ROW));
		Assert.Equal(new[] { 6, 2 }, new[] { count('\u0013'), count('\u0012') });
		Assert.True(htw.HtsCommand(HtmlEngine.HTM_TBL_DELETE_COL));
		Assert.True(htw.HtsCommand(HtmlEngine.HTM_TBL_DELETE_ROW));
		// Deleting the cursor's column and row removes "a" and the appended row, leaving the
		// single cell "b".
		Assert.Equal("one\u0015\u0013b\u0013\u0012end\u0015", TestUtil.Text(htw));
	}
}
