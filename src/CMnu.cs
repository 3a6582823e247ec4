global using MenuOperations = CalvoTia.HT.CMnu;

using System;
using System.Drawing;
using System.Windows.Forms;
using CalvoTia.TE;

namespace CalvoTia.HT
{
	/// <summary>The window's menu: builds it and runs, enables and checks its HTM_* commands</summary>
	internal class CMnu : HtmlImportOp
	{
		internal CMnu(HtmlWindow Htn) : base(Htn)
		{}

		// The menus: each one's title and item texts, and its items' command ids in the same
		// order. Every id from HTM_FIRST_COMMAND to HTM_LAST_COMMAND but the unused 12120 is here.
		static readonly string[] MenuText =
		{
			"&File|&New|&Open...|&Save|Save &As...|&Close|&Print...|Print Pre&view|Print Op&tions...",
			"&Edit|Cu&t|&Copy|&Reformat as HTML|&Fonts...|&Link Look...",
			"&View|&Viewer|&Editor|&Hidden Text|&Paragraph Marks",
			"&Paragraph|&Normal|Header &1|Header &2|Header &3|Header &4|Header &5|Header &6|Header &7|&Block Quote|"
				+ "&Address|P&reformatted|&Left|R&ight|&Center|&Justify|&Ordered List|&Unordered List|List Level 1|"
				+ "List Level 2|List Level 3|List Level 4|List Level 5|List Level 6|List Level 7|New List &Item|"
				+ "Definition &Term|&Definition|Paragraph &Space",
			"&Character|&Bold|&Italic|&Underline|Su&perscript|Subs&cript|&Strike|&Normal|&Typewriter|&Example|"
				+ "&Keyboard|S&ample|&Variable|Normal T&ype|Font Si&ze...|Text &Color...",
			"&Insert|&Rule|&Edit Rule...|&Picture...|&Link...|Edit Lin&k...",
			"F&orms|&Form Paragraph|&Edit Form...|&Set Form...|&Text Field...|&Button Field...|&Image Field...|"
				+ "Se&lect Field...|&Add Select Item...|&Delete Select Item",
			"&Table|&Create|&Insert Row|&Append Row|&Delete Row|Insert Co&lumn|Append C&olumn|D&elete Column|"
				+ "&Save Cell Widths|Cell Colo&r...",
		};

		static readonly int[][] MenuIds =
		{
			new int[] {HTM_NEW, HTM_OPEN, HTM_SAVE, HTM_SAVE_AS, HTM_CLOSE, HTM_PRINT, HTM_PRINT_PREVIEW, HTM_PRINT_OPTIONS},
			new int[] {HTM_CUT, HTM_COPY, HTM_REFORMAT, HTM_FONTS, HTM_LINK},
			new int[] {HTM_VIEWER, HTM_EDITOR, HTM_SHOW_HIDDEN, HTM_SHOW_PARA_MARK},
			new int[] {HTM_PARA_NORMAL, HTM_HDR1, HTM_HDR2, HTM_HDR3, HTM_HDR4, HTM_HDR5, HTM_HDR6, HTM_HDR7,
				HTM_BLOCKQUOTE, HTM_ADDRESS, HTM_PRE, HTM_LEFT, HTM_RIGHT, HTM_CENTER, HTM_JUSTIFY, HTM_LIST_OL,
				HTM_LIST_UL, HTM_LIST_LVL1, HTM_LIST_LVL2, HTM_LIST_LVL3, HTM_LIST_LVL4, HTM_LIST_LVL5, HTM_LIST_LVL6,
				HTM_LIST_LVL7, HTM_NEW_LIST_ITEM, HTM_LIST_DT, HTM_LIST_DD, HTM_PARA_SPACE},
			new int[] {HTM_BOLD, HTM_ITALIC, HTM_ULINE, HTM_SUPSCR, HTM_SUBSCR, HTM_STRIKE, HTM_CHAR_NORMAL, HTM_TT,
				HTM_EXAMPLE, HTM_KBD, HTM_SAMP, HTM_VAR, HTM_CHAR_TYPE_NORMAL, HTM_FONT_SIZE, HTM_FONT_COLOR},
			new int[] {HTM_INSERT_RULE, HTM_EDIT_RULE, HTM_INSERT_PICT, HTM_INSERT_LINK, HTM_EDIT_LINK},
			new int[] {HTM_PARA_FORM, HTM_EDIT_FORM_ID, HTM_SET_FORM_ID, HTM_INSERT_TEXT_FIELD, HTM_INSERT_BUTTON_FIELD,
				HTM_INSERT_IMAGE_FIELD, HTM_INSERT_SELECT_FIELD, HTM_ADD_SELECT_ITEM, HTM_DEL_SELECT_ITEM},
			new int[] {HTM_TBL_CREATE, HTM_TBL_INSERT_ROW, HTM_TBL_APPEND_ROW, HTM_TBL_DELETE_ROW, HTM_TBL_INSERT_COL,
				HTM_TBL_APPEND_COL, HTM_TBL_DELETE_COL, HTM_TBL_CELL_WIDTH_FLAG, HTM_TBL_CELL_COLOR},
		};

		// The rows and columns of a table made by HTM_TBL_CREATE; rows and columns are then added
		// with the other table commands.
		const int NEW_TABLE_ROWS = 2;
		const int NEW_TABLE_COLS = 2;

		// The character type commands and their font slots
		static readonly int[] CharTypeCmd = {HTM_TT, HTM_EXAMPLE, HTM_KBD, HTM_SAMP, HTM_VAR};
		static readonly int[] CharTypeSlot = {FONT_TT, FONT_EXAMPLE, FONT_KBD, FONT_SAMP, FONT_VAR};

		// SetCharFont's slot for "each character keeps its own" and for "the paragraph's"
		const int OWN_SLOT = -1;
		const int PARA_SLOT = -2;

		// Alignment flags of HTM_LEFT, HTM_RIGHT, HTM_CENTER and HTM_JUSTIFY
		static readonly int[] AlignFlag = {(int)TextControl.FJ.LEFT, (int)TextControl.FJ.RIGHT,
			(int)TextControl.FJ.CENTER, (int)TextControl.FJ.JUSTIFY};

		// Style bits of HTM_BOLD to HTM_STRIKE, in id order; HTM_CHAR_NORMAL clears them all.
		static readonly int[] CharStyle = {(int)TextControl.FS.BOLD, (int)TextControl.FS.ITALIC,
			(int)TextControl.FS.UNDERLINE, (int)TextControl.FS.SUPER, (int)TextControl.FS.SUB,
			(int)TextControl.FS.STRIKE};

		//-----------------------------------------------------------------
		/// <summary>Builds the menu of all commands; its items run HtsCommand, and each menu
		/// sets its items' Enabled and Checked from HtsMenuEnable and HtsMenuSelect as it opens.</summary>
		/// <returns>the menu, for a Form's Menu</returns>
		public MainMenu BuildMenu()
		{
			MainMenu menu = new MainMenu();
			for (int m = 0; m < MenuText.Length; m++)
			{
				string[] text = MenuText[m].Split('|');
				MenuItem top = menu.MenuItems.Add(text[0]);
				top.Popup += new EventHandler(EvPopup);
				for (int i = 0; i < MenuIds[m].Length; i++)
				{
					OurMenuItem item = new OurMenuItem();
					item.Text = text[i + 1];
					item.CmdId = MenuIds[m][i];
					item.Click += new EventHandler(EvClick);
					top.MenuItems.Add(item);
				}
			}
			return menu;
		}

		internal void EvClick(object sender, EventArgs ev)
		{
			HtsCommand(((OurMenuItem)sender).CmdId);
		}

		internal void EvPopup(object sender, EventArgs ev)
		{
			foreach (OurMenuItem item in ((MenuItem)sender).MenuItems)
			{
				item.Enabled = HtsMenuEnable(item.CmdId);
				item.Checked = HtsMenuSelect(item.CmdId);
			}
		}

		//-----------------------------------------------------------------
		/// <summary>Runs a menu command</summary>
		/// <param name="CmdId">an HTM_* command id</param>
		/// <returns>false for an unknown id, a command that cannot run now (see HtsMenuEnable)
		/// or one that failed</returns>
		public bool HtsCommand(int CmdId)
		{
			if (!HtsMenuEnable(CmdId))
				return false;

			if (CmdId >= HTM_HDR1 && CmdId <= HTM_HDR7)
				return e.HtsSetHeader(CmdId - HTM_HDR1 + 1, true);
			if (CmdId >= HTM_LIST_LVL1 && CmdId <= HTM_LIST_LVL7)
				return e.HtsSetList(0, CmdId - HTM_LIST_LVL1 + 1, 0, true);	// keeps the list type
			if (CmdId >= HTM_BOLD && CmdId <= HTM_STRIKE)
			{
				int style = CharStyle[CmdId - HTM_BOLD];
				return SetCharFont(OWN_SLOT, style, False(CurFontStyle() & style));		// toggles
			}
			if (CharTypeIndex(CmdId) >= 0)
				return SetCharFont(CharTypeSlot[CharTypeIndex(CmdId)], 0, false);
			if (CmdId >= HTM_LEFT && CmdId <= HTM_JUSTIFY)
				return tern.TerSetParaAlign(AlignFlag[CmdId - HTM_LEFT], true);

			string buf;
			Color color;
			switch (CmdId)
			{
				case HTM_NEW:				return e.HtsNewFile();
				case HTM_OPEN:				return e.HtsOpenFile();
				case HTM_SAVE:				return e.HtsSave(SaveTo(), e.FileName, out buf);
				case HTM_SAVE_AS:			return e.HtsSave(HTML_FILE_DLG, e.FileName, out buf);
				case HTM_CLOSE:				return e.HtsClose(SaveTo(), e.FileName, out buf);
				case HTM_PRINT:				return tern.TerPrint(true);
				case HTM_PRINT_PREVIEW:		return tern.TerPrintPreview();
				case HTM_PRINT_OPTIONS:		return tern.TerPageSetup();
				case HTM_COPY:				return tern.TerCopy();
				case HTM_CUT:				return tern.TerCut();
				case HTM_REFORMAT:			return e.HtsReformat();
				case HTM_FONTS:				return e.HtsSetFontDlg(-1);
				case HTM_LINK:				return e.HtsSetLinkInfoDlg();
				case HTM_VIEWER:			return e.HtsSetReadOnly(true);
				case HTM_EDITOR:			return e.HtsSetReadOnly(false);
				case HTM_SHOW_HIDDEN:		tern.ShowHiddenText = !tern.ShowHiddenText; return true;
				case HTM_SHOW_PARA_MARK:	tern.ShowParaMarks = !tern.ShowParaMarks; return true;

				case HTM_PARA_NORMAL:		return e.HtsParaNormal(true);
				case HTM_BLOCKQUOTE:		return e.HtsSetMiscParaType(PARA_BLOCKQUOTE, true);
				case HTM_ADDRESS:			return e.HtsSetMiscParaType(PARA_ADDRESS, true);
				case HTM_PRE:				return e.HtsSetMiscParaType(PARA_PRE, true);
				case HTM_LIST_OL:			return e.HtsSetList(PARA_LIST_OL, ListLevel(), 0, true);
				case HTM_LIST_UL:			return e.HtsSetList(PARA_LIST_UL, ListLevel(), 0, true);
				case HTM_NEW_LIST_ITEM:		return e.HtsSetList(0, 0, 0, true);		// toggles the item's bullet
				case HTM_LIST_DT:			return e.HtsSetList(PARA_LIST_DL, ListLevel(), TERM_DT, true);
				case HTM_LIST_DD:			return e.HtsSetList(PARA_LIST_DL, ListLevel(), TERM_DD, true);
				case HTM_PARA_SPACE:		return e.HtsSetParaSpace(!HtsMenuSelect(CmdId), true);

				case HTM_CHAR_NORMAL:		return SetCharFont(OWN_SLOT, AllCharStyles(), false);
				case HTM_CHAR_TYPE_NORMAL:	return SetCharFont(PARA_SLOT, 0, false);
				case HTM_FONT_SIZE:			return e.HtsSetFontSize(0, false, true);
				case HTM_FONT_COLOR:
					color = misc.DlgEditColor(tern, e.CurTextColor, true);
					return !e.DlgCancel && e.HtsSetNewTextColor(color);

				case HTM_INSERT_RULE:		return e.HtsInsertRule(true);
				case HTM_EDIT_RULE:			return e.HtsEditRule(0, 0, 0, true);
				case HTM_INSERT_PICT:		return e.HtsInsertPicture(null, 0, false, false, true) > 0;
				case HTM_INSERT_LINK:		return e.HtsInsertLink(null, null, null, null, false, true);
				case HTM_EDIT_LINK:			return e.HtsUpdateLinkEx(null, null, null, true);

				case HTM_PARA_FORM:			return e.HtsSetForm(!HtsMenuSelect(CmdId), true);
				case HTM_EDIT_FORM_ID:		return e.HtsEditFormId(false, 0, METHOD_GET, "", true) >= 0;
				case HTM_SET_FORM_ID:		return e.HtsSetFormId(-1);
				case HTM_INSERT_TEXT_FIELD:	return e.HtsInsertTextField(null, 0, 0, 0, 0, null, true) > 0;
				case HTM_INSERT_BUTTON_FIELD:	return e.HtsInsertButtonField(null, 0, false, null, true) > 0;
				case HTM_INSERT_IMAGE_FIELD:	return e.HtsInsertPicture(null, 0, false, true, true) > 0;
				case HTM_INSERT_SELECT_FIELD:	return e.HtsInsertSelectField(null, false, 0, true) > 0;
				case HTM_ADD_SELECT_ITEM:	return e.HtsAddSelectionItem(-1, null, null, false, true);
				case HTM_DEL_SELECT_ITEM:	return e.HtsDelSelectionItem(-1);

				case HTM_TBL_CREATE:		return tern.TerCreateTable(NEW_TABLE_ROWS, NEW_TABLE_COLS, true);
				case HTM_TBL_INSERT_ROW:	return tern.TerInsertTableRow(false, true);
				case HTM_TBL_APPEND_ROW:	return tern.TerInsertTableRow(true, true);
				case HTM_TBL_DELETE_ROW:	return tern.TerDeleteTableRow(true);
				case HTM_TBL_INSERT_COL:	return tern.TerInsertTableCol(false, true);
				case HTM_TBL_APPEND_COL:	return tern.TerInsertTableCol(true, true);
				case HTM_TBL_DELETE_COL:	return tern.TerDeleteTableCol(true);
				case HTM_TBL_CELL_WIDTH_FLAG:
					e.HtsSetFlags(!HtsMenuSelect(CmdId), HFLAG_SAVE_CELL_WIDTH);
					return true;
				case HTM_TBL_CELL_COLOR:
					color = misc.DlgEditColor(tern, TextControl.CLR_WHITE, true);
					return !e.DlgCancel && tern.TerSetCellInfo(CurCellId(), color, -1);
			}
			return false;
		}

		//-----------------------------------------------------------------
		/// <summary>Tells whether a menu command can run now</summary>
		/// <param name="MenuId">an HTM_* command id</param>
		/// <returns>false for an unknown id, for a command that edits while in view mode, and
		/// for one whose object is not at the cursor</returns>
		public bool HtsMenuEnable(int MenuId)
		{
			if (!Array.Exists(MenuIds, ids => Array.IndexOf(ids, MenuId) >= 0))
				return false;
			if (e.InViewMode && EditsText(MenuId))
				return false;

			int HdrLevel, ListType, ListLevel, ParaAuxId, MiscType;
			e.HtsGetParaAttrib(out HdrLevel, out ListType, out ListLevel, out ParaAuxId, out MiscType);

			if (MenuId >= HTM_LIST_LVL1 && MenuId <= HTM_NEW_LIST_ITEM)
				return ListType != PARA_LIST_NONE;
			if (MenuId >= HTM_TBL_INSERT_ROW && MenuId <= HTM_TBL_DELETE_COL || MenuId == HTM_TBL_CELL_COLOR)
				return CurCellId() > 0;
			switch (MenuId)
			{
				case HTM_COPY:
				case HTM_CUT:				return HasSelection();
				case HTM_EDIT_LINK:			return e.HtsGetLinkData(out SkipStr, out SkipStr);
				case HTM_EDIT_RULE:			return MiscType == PARA_HR;
				case HTM_PARA_SPACE:		return edit.ParaSpaceEnabled(ParaAuxId);
				case HTM_SET_FORM_ID:
				case HTM_INSERT_TEXT_FIELD:
				case HTM_INSERT_BUTTON_FIELD:
				case HTM_INSERT_IMAGE_FIELD:
				case HTM_INSERT_SELECT_FIELD:	return True(ParaAuxId & PARA_FORM);
				case HTM_ADD_SELECT_ITEM:
				case HTM_DEL_SELECT_ITEM:	return FocusedSelectField();
			}
			return true;
		}

		//-----------------------------------------------------------------
		/// <summary>Tells whether a menu command's item is checked now</summary>
		/// <param name="MenuId">an HTM_* command id</param>
		/// <returns>true when the paragraph or the text at the cursor, or the window, is in the
		/// state the command sets</returns>
		public bool HtsMenuSelect(int MenuId)
		{
			int HdrLevel, ListType, ListLevel, ParaAuxId, MiscType;
			if (!e.HtsGetParaAttrib(out HdrLevel, out ListType, out ListLevel, out ParaAuxId, out MiscType))
				return false;

			if (MenuId >= HTM_HDR1 && MenuId <= HTM_HDR7)
				return HdrLevel == MenuId - HTM_HDR1 + 1;
			if (MenuId >= HTM_LIST_LVL1 && MenuId <= HTM_LIST_LVL7)
				return ListType != PARA_LIST_NONE && ListLevel == MenuId - HTM_LIST_LVL1 + 1;
			if (MenuId >= HTM_BOLD && MenuId <= HTM_STRIKE)
				return True(CurFontStyle() & CharStyle[MenuId - HTM_BOLD]);
			if (CharTypeIndex(MenuId) >= 0)
				return CurFontSlot() == CharTypeSlot[CharTypeIndex(MenuId)];
			if (MenuId >= HTM_LEFT && MenuId <= HTM_JUSTIFY)	// a paragraph without one is left-aligned
				return CurParaAlign() == AlignFlag[MenuId - HTM_LEFT] || (MenuId == HTM_LEFT && CurParaAlign() == 0);

			switch (MenuId)
			{
				case HTM_VIEWER:			return e.InViewMode;
				case HTM_EDITOR:			return !e.InViewMode;
				case HTM_SHOW_HIDDEN:		return tern.ShowHiddenText;
				case HTM_SHOW_PARA_MARK:	return tern.ShowParaMarks;
				case HTM_PARA_NORMAL:		return HdrLevel == 0 && ListType == PARA_LIST_NONE && MiscType == 0;
				case HTM_BLOCKQUOTE:		return MiscType == PARA_BLOCKQUOTE;
				case HTM_ADDRESS:			return MiscType == PARA_ADDRESS;
				case HTM_PRE:				return MiscType == PARA_PRE;
				case HTM_LIST_OL:			return ListType == PARA_LIST_OL;
				case HTM_LIST_UL:			return ListType == PARA_LIST_UL;
				case HTM_LIST_DT:			return ListType == PARA_LIST_DL && True(ParaAuxId & PARA_DT);
				case HTM_LIST_DD:			return ListType == PARA_LIST_DL && False(ParaAuxId & PARA_DT);
				case HTM_PARA_SPACE:		return CurParaSpace();
				case HTM_CHAR_NORMAL:		return False(CurFontStyle() & AllCharStyles());
				case HTM_CHAR_TYPE_NORMAL:	return Array.IndexOf(CharTypeSlot, CurFontSlot()) < 0;
				case HTM_PARA_FORM:			return True(ParaAuxId & PARA_FORM);
				case HTM_TBL_CELL_WIDTH_FLAG:	return True(e.HtsFlags & HFLAG_SAVE_CELL_WIDTH);
			}
			return false;
		}

		//-----------------------------------------------------------------
		// Commands that change the document, or the look of its fonts and links
		bool EditsText(int id)
		{
			return id >= HTM_FIRST_EDIT_COMMAND || id == HTM_REFORMAT || id == HTM_FONTS || id == HTM_LINK;
		}

		// A named document is saved to its file, a new one through the save dialog
		int SaveTo()
		{
			return String.IsNullOrEmpty(e.FileName) ? HTML_FILE_DLG : HTML_FILE;
		}

		int CharTypeIndex(int id)
		{
			return Array.IndexOf(CharTypeCmd, id);
		}

		int AllCharStyles()
		{
			int all = 0;
			foreach (int style in CharStyle)
				all |= style;
			return all;
		}

		int CurLine()
		{
			TextControl.StrTerField TerFields;
			tern.GetTerFields(out TerFields);
			return TerFields.CurLine;
		}

		bool HasSelection()
		{
			TextControl.StrTerField TerFields;
			return tern.GetTerFields(out TerFields) && TerFields.HilightType != 0;
		}

		int CurCellId()
		{
			TextControl.StrTerField TerFields;
			return tern.GetTerFields(out TerFields) ? TerFields.ParaCellId : 0;
		}

		// The list level a list command keeps: the paragraph's own, or 1
		int ListLevel()
		{
			int HdrLevel, ListType, ListLevel, ParaAuxId, MiscType;
			e.HtsGetParaAttrib(out HdrLevel, out ListType, out ListLevel, out ParaAuxId, out MiscType);
			return ListType != PARA_LIST_NONE && ListLevel > 0 ? ListLevel : 1;
		}

		// The alignment bit of the current paragraph
		int CurParaAlign()
		{
			int ParaFlags;
			tern.TerGetParaInfo(CurLine(), out SkipInt, out SkipInt, out SkipInt, out SkipInt, out SkipInt, out SkipInt,
				out SkipInt, out SkipInt, out SkipInt, out SkipInt, out SkipInt, out ParaFlags);
			return ParaFlags & (AlignFlag[0] | AlignFlag[1] | AlignFlag[2] | AlignFlag[3]);
		}

		bool CurParaSpace()
		{
			int SpaceBefore, SpaceAfter;
			tern.TerGetParaInfo(CurLine(), out SkipInt, out SkipInt, out SkipInt, out SkipInt, out SkipInt, out SkipInt,
				out SkipInt, out SkipInt, out SpaceBefore, out SpaceAfter, out SkipInt, out SkipInt);
			return SpaceBefore > 0 || SpaceAfter > 0;
		}

		bool FocusedSelectField()
		{
			for (int i = 0; i < e.TotalFields; i++)
				if (e.InField[i].ctl != null && e.InField[i].ctl.Focused)
					return e.InField[i].type == FTYPE_SELECT;
			return false;
		}

		// Style bits of the font at the cursor
		int CurFontStyle()
		{
			int style;
			tern.TerGetPictInfo(tern.TerGetEffectiveFont(), out style, out SkipRectangle, out SkipInt, out SkipInt);
			return style;
		}

		// Font slot of the font at the cursor; fonts of links and anchors are tagged 20 and 40
		// above their slot (see RetrieveFont)
		int CurFontSlot()
		{
			int FontClass;
			tern.TerGetPictInfo(tern.TerGetEffectiveFont(), out SkipInt, out SkipRectangle, out SkipInt, out FontClass);
			return FontClass % 20;
		}

		// The font slot of a paragraph's plain text: its header, or the slot of its misc type
		// (as UpdateLineFont maps them)
		int ParaSlot(int line)
		{
			int ParaAuxId;
			tern.TerGetParaInfo(line, out SkipInt, out SkipInt, out SkipInt, out SkipInt, out SkipInt, out ParaAuxId,
				out SkipInt, out SkipInt, out SkipInt, out SkipInt, out SkipInt, out SkipInt);
			if (GetFlagHdr(ParaAuxId) > 0)
				return GetFlagHdr(ParaAuxId);
			switch (GetFlagMisc(ParaAuxId))
			{
				case PARA_BLOCKQUOTE:	return FONT_QUOTE;
				case PARA_ADDRESS:		return FONT_ADDRESS;
				case PARA_PRE:			return FONT_PRE;
			}
			return FONT_TEXT;
		}

		//-----------------------------------------------------------------
		// Gives the selected characters, or the text typed next when nothing is selected, the
		// font RetrieveFont makes for them: in the given slot (or OWN_SLOT, PARA_SLOT) with the
		// style bits set or cleared.
		bool SetCharFont(int slot, int style, bool set)
		{
			TextControl.StrTerField TerFields;
			int line, col, len;
			string text;
			int[] ids;

			tern.TerNormalizeBlock();
			if (!tern.GetTerFields(out TerFields))
				return false;
			if (TerFields.HilightType == 0)
				return tern.TerSetEffectiveFont(CharFont(tern.TerGetEffectiveFont(),
					(slot == PARA_SLOT) ? ParaSlot(TerFields.CurLine) : slot, style, set));

			for (line = TerFields.HilightBegRow; line <= TerFields.HilightEndRow; line++)
			{
				len = tern.TerGetLine(line, out text, out ids);
				if (line == TerFields.HilightEndRow)
					len = TerFields.HilightEndCol;
				for (col = (line == TerFields.HilightBegRow) ? TerFields.HilightBegCol : 0; col < len; col++)
					ids[col] = CharFont(ids[col], (slot == PARA_SLOT) ? ParaSlot(line) : slot, style, set);
				tern.TerSetLine(line, text, ids);
			}
			tern.TerRepaint(false);
			return true;
		}

		// The font for one character; pictures keep theirs. Links stay links (RetrieveFont tags
		// them again from their style), and a field's font gets its field back.
		int CharFont(int font, int slot, int style, bool set)
		{
			int attrib, FontClass, FieldId, NewFont;
			string FieldCode, FontFace;
			Color TextColor, TextBkColor;

			tern.TerGetPictInfo(font, out attrib, out SkipRectangle, out SkipInt, out FontClass);
			if (True(attrib & 192) || FontClass >= 60)
				return font;
			tern.TerGetTextColor(font, out TextColor, out TextBkColor);
			tern.GetFontInfo(font, out FontFace, out SkipInt, out SkipInt);
			FieldId = tern.TerGetFontFieldId(font);
			tern.TerGetFontFieldCode(font, out FieldCode);

			// The old slot's own style comes off; RetrieveFont adds the new slot's. A style
			// command keeps a typeface of the character's own, a type command takes its slot's.
			ResetUintFlag(ref attrib, e.HtsFont[FontClass % 20].style);
			if (set)
				attrib |= style;
			else
				ResetUintFlag(ref attrib, style);
			if (slot != OWN_SLOT || String.Compare(FontFace, e.HtsFont[FontClass % 20].typeface, true) == 0)
				FontFace = null;
			NewFont = RetrieveFont((slot == OWN_SLOT) ? FontClass % 20 : slot, attrib, TextColor, TextBkColor,
				FontClass >= 20, tern.TerGetFontAux1Id(font), 0, FontFace, e.DocWinCharSet);
			if (FieldId > 0)
				NewFont = tern.TerGetFieldFont(NewFont, FieldId, FieldCode);
			return NewFont;
		}
	}
}
