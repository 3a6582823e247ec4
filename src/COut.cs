using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using CalvoTia.TE;

namespace CalvoTia.HT
{
	/// <summary>
	/// Writes the editor's document as HTML, to a file or a string: the head from the window
	/// (title, meta and user tags), the body colours and picture, each paragraph as its HTML type
	/// (header, list item, pre, blockquote, address, rule), tables, forms and fields, links,
	/// pictures, image maps and character formatting, read back through the editor's getters as
	/// the reader and the editing methods set them. The output reads back into the same document,
	/// so saving that again gives the same HTML.
	/// </summary>
	internal class COut : HtmlImportOp
	{
		internal const char ObjChar = (char)0x18;		// a picture or a field control in the text
		// levels of the character tags, outermost first: link, phrase font, font, span, then the styles
		internal const int CTAG_LINK = 0, CTAG_PHRASE = 1, CTAG_FONT = 2, CTAG_SPAN = 3, CTAG_STYLE = 4, CTAG_COUNT = 10;
		internal static readonly string[] StyleTag = { "b", "i", "u", "strike", "sup", "sub" };
		internal static readonly int[] StyleBit = { (int)TextControl.FS.BOLD, (int)TextControl.FS.ITALIC, (int)TextControl.FS.UNDERLINE,
			(int)TextControl.FS.STRIKE, (int)TextControl.FS.SUPER, (int)TextControl.FS.SUB };
		// the tag of each font slot that a phrase element selects (HFONT_CODE ... HFONT_TT)
		internal static readonly string[] PhraseTag = { null, null, null, null, null, null, null, null, null, null, null, null, null,
			"code", "var", "kbd", "samp", null, "hv", "tt" };
		internal static readonly string[] ListTag = { null, "ol", "ul", "menu", "dir", "dl" };
		internal static readonly string[] FieldType = { "text", "radio", "submit", "reset", "textarea", "checkbox", "hidden", "password", "image", "select" };

		internal HtmlEngine.ClsHtmlOut hout;		// the write in progress
		internal StringBuilder OutText;
		internal string OutName;			// the file written last
		internal int TotalLines;
		internal string[] CharTag = new string[CTAG_COUNT];	// the open character tags
		internal string[] FontTags;			// the tags of the text font hout.TagFontId
		internal string ParaEnd;			// closes the open paragraph tag
		internal string[] ItemEnd = new string[MAX_LIST_LEVELS];	// closes the open item of each list level
		internal bool AtParaEnd;			// the reader stands at a paragraph end, where a line end reads as nothing
		internal bool ListClosed;			// a list closed before the paragraph being written
		internal int ImpliedStyle;			// styles the tags around the paragraph give its text (bold in th and dt)
		internal int ParaFont;				// the font slot of the paragraph's type
		internal int FormOpen, FormLevel, TableLevel;
		internal int[] OpenCell = new int[MAX_TABLE_LEVELS];
		internal int[][] SpanLeft = new int[MAX_TABLE_LEVELS][];	// rows each column is still covered by a cell above
		internal HashSet<int> SpanCell = new HashSet<int>();	// cells that only stand for a cell above spanning down

		internal COut(HtmlWindow Htn) : base(Htn)
		{
		}

//******************* Application calls ******************************

		/// <summary>
		/// Writes the document (HtsWrite); a file written becomes the window's file and the document
		/// counts as saved.
		/// </summary>
		public bool HtsSave(int output, string OutFile, out string HtmlText)
		{
			if (!HtsWrite(output, OutFile, out HtmlText, false))
				return false;
			if (output != HTML_BUF)
			{
				e.FileName = OutName;
				tern.TerSetModify(false);
			}
			return true;
		}

		/// <summary>
		/// Saves, then drops the window's HTML state (forms, frames) as the window goes away.
		/// </summary>
		public bool HtsClose(int output, string OutFile, out string phBuf)
		{
			if (!HtsSave(output, OutFile, out phBuf))
				return false;
			e.FireClose(e.FileName);
			return TernClosing();
		}

		/// <summary>
		/// The editor's own export call, the counterpart of HtsReadFromTer: the editor's link style
		/// and colour stand for the window's during the save.
		/// </summary>
		public bool HtsSaveFromTer(bool ToFile, string OutFile, out string buf, string key)
		{
			TextControl.StrTerField TerFields;
			int save = e.LinkStyle;
			Color save1 = e.LinkColor;
			bool rc;

			if (key != null && key.Length > 0) HtmlWindow.HtsSetLicenseKey(key);
			tern.GetTerFields(out TerFields);
			e.LinkStyle = HtmlEngine.ResetFlag(TerFields.LinkStyle, 128);
			e.LinkColor = TerFields.LinkColor;
			rc = HtsSave(ToFile ? HTML_FILE : HTML_BUF, OutFile, out buf);
			e.LinkColor = save1;
			e.LinkStyle = save;
			return rc;
		}

		/// <summary>
		/// Writes the document, or only its highlighted part, as HTML: to OutFile (HTML_FILE), to
		/// HtmlText (HTML_BUF), or to a file chosen in the save dialog (HTML_FILE_DLG, also used for
		/// HTML_FILE without a name).
		/// </summary>
		public bool HtsWrite(int output, string OutFile, out string HtmlText, bool WriteSelection)
		{
			TextControl.StrTerField TerFields;
			int line, end, k, from, to, BegLine = 0, BegCol = 0, EndLine, EndCol = -1;
			string text, part;
			int[] ids;
			List<int> fonts = new List<int>();

			HtmlText = "";
			if (output == HTML_FILE_DLG || (output == HTML_FILE && (OutFile == null || OutFile.Length == 0)))
			{
				OutFile = e.FileName;
				if (0 == GetFileName(false, ref OutFile, "htm", "HTML Format(*.HTM)|*.HTM|"))
					return false;
				output = HTML_FILE;
			}
			hout = new HtmlEngine.ClsHtmlOut();
			hout.output = output;
			hout.TagFontId = -1;
			if (output == HTML_FILE)
			{
				// The reader takes each byte as a character, so the file holds one byte per character.
				try
				{
					hout.oFile = new StreamWriter(OutFile, false, Encoding.GetEncoding("iso-8859-1"));
				}
				catch (Exception)
				{
					return PrintError("Can not create the file " + OutFile, HERR_OPEN);
				}
				OutName = OutFile;
			}
			OutText = new StringBuilder();
			Array.Clear(CharTag, 0, CTAG_COUNT);
			Array.Clear(ItemEnd, 0, MAX_LIST_LEVELS);
			Array.Clear(e.CellOpen, 0, e.CellOpen.Length);
			Array.Clear(e.RowOpen, 0, e.RowOpen.Length);
			SpanCell.Clear();
			ParaEnd = null;
			AtParaEnd = true;
			FormOpen = -1;
			TableLevel = 0;

			tern.GetTerFields(out TerFields);
			TotalLines = TerFields.TotalLines;
			EndLine = TotalLines - 1;
			if (WriteSelection && TerFields.HilightType != 0)
			{
				tern.TerNormalizeBlock();
				tern.GetTerFields(out TerFields);
				BegLine = TerFields.HilightBegRow;
				BegCol = TerFields.HilightBegCol;
				EndLine = TerFields.HilightEndRow;
				EndCol = TerFields.HilightEndCol;
			}

			WriteHead();
			for (line = BegLine; line <= EndLine; line = end + 1)
			{
				// A paragraph is the lines up to one that ends in a paragraph, cell or row mark.
				text = "";
				fonts.Clear();
				for (end = line; ; end++)
				{
					tern.TerGetLine(end, out part, out ids);
					from = end == BegLine ? Math.Min(BegCol, part.Length) : 0;
					to = end == EndLine && EndCol >= 0 ? Math.Min(EndCol, part.Length) : part.Length;
					if (to < from) to = from;
					text += part.Substring(from, to - from);
					for (k = from; k < to; k++) fonts.Add(ids[k]);
					if (end >= EndLine || (to > 0 && IsParaEnd(part[to - 1])))
						break;
				}
				WritePara(text, fonts.ToArray(), end);
			}
			WriteTail();

			if (output != HTML_FILE)
			{
				HtmlText = OutText.ToString();
				return true;
			}
			try
			{
				hout.oFile.Write(OutText.ToString());
				hout.oFile.Close();
			}
			catch (Exception)
			{
				hout.oFile.Dispose();
				return PrintError("Can not write the file " + OutFile, HERR_IO);
			}
			return true;
		}

//******************* Output ******************************

		internal bool IsParaEnd(char ch)
		{
			return ch == e.ParaChar || ch == CH_ENDCELL || ch == CH_ENDROW;
		}

		internal void Out(string str)
		{
			int i = str.LastIndexOf('\n');
			OutText.Append(str);
			hout.TextLen = i >= 0 ? str.Length - i - 1 : hout.TextLen + str.Length;
		}

		internal void CrLf()
		{
			Out("\r\n");
		}

		/// <summary>
		/// Starts a new output line where the reader ignores a line end: after a paragraph end.
		/// Elsewhere a line end reads as a space.
		/// </summary>
		internal void NewLine()
		{
			if (AtParaEnd && hout.TextLen > 0) CrLf();
		}

		internal string TagEnd
		{
			get { return True(e.HtsFlags & HFLAG_XML) ? " />" : ">"; }
		}

		internal string Attr(string name, string value)
		{
			char quote = value.IndexOf(QUOTE) >= 0 ? '\'' : QUOTE;
			return " " + name + "=" + quote + value + quote;
		}

		internal string Attr(string name, int value)
		{
			return Attr(name, value.ToString());
		}

		internal string Flag(string name)
		{
			return True(e.HtsFlags & HFLAG_XML) ? Attr(name, name) : " " + name;
		}

		internal string ColorStr(Color color)
		{
			return "#" + color.R.ToString("x2") + color.G.ToString("x2") + color.B.ToString("x2");
		}

		/// <summary>
		/// Writes a character of text: markup characters and those above ASCII as entities (raw up
		/// to 255 when the document's character set is not ANSI), and a line end after a space past
		/// HTML_LINE_LEN.
		/// </summary>
		internal void OutChar(char ch)
		{
			int i;
			bool NumCode = True(e.HtsFlags & HFLAG_WRITE_NUM_CHAR_CODE);

			AtParaEnd = false;
			if (ch == '&') Out("&amp;");
			else if (ch == '<') Out("&lt;");
			else if (ch == '>') Out("&gt;");
			else if (ch == 14) Out(NumCode ? "&#160;" : "&nbsp;");		// the reader's non-breaking space
			else if (ch < 128 || (ch < 256 && e.DocWinCharSet > 1)) Out(ToStr(ch));
			else
			{
				for (i = 0; i < HtmlEngine.TotalSpcWords && HtmlEngine.SpcVal[i] != ch; i++);
				if (i < HtmlEngine.TotalSpcWords && !NumCode)
					Out("&" + HtmlEngine.SpcWord[i] + ";");
				else
					Out("&#" + ((int)ch).ToString() + ";");
			}
			if (ch == ' ' && hout.TextLen >= HTML_LINE_LEN && !hout.InPreformat) CrLf();
		}

		internal void OutString(string str)
		{
			foreach (char ch in str) OutChar(ch);
		}

//******************* Head and tail ******************************

		internal void WriteHead()
		{
			HtmlEngine.ClsTag tag;
			int i;

			if (True(e.HtsFlags & HFLAG_XML)) Out("<?xml version=\"1.0\"?>\r\n");
			if (True(e.HtsFlags2 & HFLAG2_DOCTYPE)) Out("<!DOCTYPE html>\r\n");
			if (False(e.HtsFlags & HFLAG_NO_HTML))
				Out(True(e.HtsFlags & HFLAG_XML) ? "<html xmlns=\"http://www.w3.org/1999/xhtml\">\r\n" : "<html>\r\n");
			if (False(e.HtsFlags & HFLAG_NO_HEAD))
			{
				Out("<head>\r\n<title>");
				OutString(e.DocTitle ?? "");
				Out("</title>\r\n");
				// the meta tags the reader kept, and the user's tags in the form it reads them back
				for (i = 0; i < e.TotalTags; i++)
				{
					tag = e.TagTbl[i];
					if (tag.type == TAG_META && (tag.id == HMETA_HTTP_EQUIV || tag.id == HMETA_NAME))
						Out("<meta" + Attr(tag.id == HMETA_NAME ? "name" : "http-equiv", tag.data1 ?? "")
							+ (tag.data2 != null ? Attr("content", tag.data2) : "") + TagEnd + "\r\n");
					else if (tag.type == TAG_USER)
						Out("<meta" + Attr("UserTagId", tag.id) + Attr("UserTagData", tag.data1 ?? "") + TagEnd + "\r\n");
				}
				Out("</head>\r\n");
			}
			if (False(e.HtsFlags & HFLAG_NO_BODY))
			{
				Out("<body");
				if (e.BkColorSet) Out(Attr("bgcolor", ColorStr(e.CurWinBkColor)));
				if (e.TextColorSet) Out(Attr("text", ColorStr(e.CurTextColor)));
				if (e.BkndPictFile != null && e.BkndPictFile.Length > 0) Out(Attr("background", e.BkndPictFile));
				Out(">\r\n");
			}
			AtParaEnd = true;
		}

		internal void WriteTail()
		{
			int map, i, left, top, right, bottom;
			string name, href, target;

			EndPara();
			CloseLists(0, 0);
			SetStruct(0, -1);
			// the image maps the pictures use
			for (map = 1; tern.TerGetImageMapName(map, out name); map++)
			{
				NewLine();
				Out("<map" + Attr("name", name) + ">");
				for (i = 0; tern.TerGetImageMapRectInfo(map, i, out name, out href, out target, out left, out top, out right, out bottom); i++)
					Out("\r\n<area" + Attr("shape", "rect") + Attr("coords", left + "," + top + "," + right + "," + bottom)
						+ Attr("href", href) + (name.Length > 0 ? Attr("alt", name) : "") + (target.Length > 0 ? Attr("target", target) : "") + TagEnd);
				Out("\r\n</map>");
			}
			NewLine();
			if (False(e.HtsFlags & HFLAG_NO_BODY)) Out("</body>\r\n");
			if (False(e.HtsFlags & HFLAG_NO_HTML)) Out("</html>\r\n");
		}

//******************* Paragraphs ******************************

		/// <summary>
		/// Writes a paragraph: its text and fonts, and the last line's paragraph and cell.
		/// </summary>
		internal bool WritePara(string text, int[] ids, int line)
		{
			int LeftIndent, RightIndent, AuxId, SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags, CellId, hdr, MiscType, type, level, len;
			char last;
			string tag;

			len = text.Length;
			last = len > 0 ? text[len - 1] : '\0';
			// The row mark stands alone after a row's last cell; the rows are written from the cells.
			if (last == CH_ENDROW && len == 1)
				return true;
			if (IsParaEnd(last)) len--;
			tern.TerGetParaInfo(line, out LeftIndent, out RightIndent, out SkipInt, out SkipInt, out SkipInt, out AuxId, out SkipInt,
				out SkipInt, out SpaceBefore, out SpaceAfter, out SpaceBetween, out ParaFlags);
			tern.TerGetLineInfo(line, out SkipInt, out SkipInt, out SkipInt, out SkipInt, out CellId, out SkipInt, out SkipInt, out SkipInt);
			hdr = GetFlagHdr(AuxId);
			MiscType = GetFlagMisc(AuxId);
			type = GetFlagListType(AuxId);
			level = GetFlagListLevel(AuxId);
			if (type > PARA_LIST_DL) type = PARA_LIST_NONE;
			if (type == PARA_LIST_NONE) level = 0;
			else if (level < 1) level = 1;

			ListClosed = false;
			SetStruct(CellId, True(AuxId & PARA_FORM) ? FormOf(text, ids, line) : -1);
			CloseLists(type, level);
			// An empty paragraph the reader makes itself is not written: the one after a list, and
			// the mark alone that ends a cell.
			if (len == 0 && MiscType != PARA_HR && (ListClosed || last == CH_ENDCELL || text.Length == 0))
				return true;

			ImpliedStyle = (TableLevel > 0 && e.OpenCellIsHdr[TableLevel - 1]) || (type == PARA_LIST_DL && True(AuxId & PARA_DT))
				? (int)TextControl.FS.BOLD : 0;
			ParaFont = hdr > 0 ? hdr : MiscType == PARA_BLOCKQUOTE ? FONT_QUOTE : MiscType == PARA_ADDRESS ? FONT_ADDRESS
				: MiscType == PARA_PRE ? FONT_PRE : type == PARA_LIST_MENU ? FONT_MENU : type == PARA_LIST_DIR ? FONT_DIR : FONT_TEXT;
			// The first paragraph of a list item needs no tag of its own unless it has a type.
			if (OpenList(type, level, AuxId, line) && hdr == 0 && MiscType == 0)
				tag = null;
			else if (MiscType == PARA_HR)
				return WriteRule(LeftIndent, RightIndent, SpaceBetween, ParaFlags);
			else
			{
				// A plain paragraph without spacing is a div, one with spacing a p.
				e.DivForPara = hdr == 0 && MiscType == 0 && type == PARA_LIST_NONE && SpaceBefore == 0 && SpaceAfter == 0
					&& False(e.HtsFlags & HFLAG_NO_DIV);
				tag = hdr > 0 ? "h" + hdr : MiscType == PARA_PRE ? "pre" : MiscType == PARA_BLOCKQUOTE ? "blockquote"
					: MiscType == PARA_ADDRESS ? "address" : e.DivForPara ? "div" : "p";
				NewLine();
				Out("<" + tag);
				if (True(ParaFlags & (int)TextControl.FJ.CENTER)) Out(Attr("align", "center"));
				else if (True(ParaFlags & (int)TextControl.FJ.RIGHT)) Out(Attr("align", "right"));
				else if (True(ParaFlags & (int)TextControl.FJ.JUSTIFY)) Out(Attr("align", "justify"));
				Out(">");
				ParaEnd = "</" + tag + ">";
				e.ParaOpened = true;
			}
			hout.InPreformat = MiscType == PARA_PRE;
			// An empty paragraph holds a line break, which the reader drops when the paragraph ends.
			if (len == 0)
			{
				Out("<br" + TagEnd);
				AtParaEnd = true;
			}
			WriteChars(text, ids, len);
			EndPara();
			return true;
		}

		/// <summary>
		/// Closes the character tags and the paragraph tag.
		/// </summary>
		internal void EndPara()
		{
			SetCharTags(new string[CTAG_COUNT]);
			if (ParaEnd != null)
			{
				Out(ParaEnd);
				AtParaEnd = true;
			}
			ParaEnd = null;
			e.ParaOpened = false;
			hout.InPreformat = false;
			hout.TagFontId = -1;
		}

		/// <summary>
		/// A rule paragraph: its width and alignment come from its indents, its thickness from its
		/// line spacing, as SetRuleParam made them.
		/// </summary>
		internal bool WriteRule(int LeftIndent, int RightIndent, int SpaceBetween, int ParaFlags)
		{
			TextControl.StrTerField TerFields;
			int width, WinWidth;

			tern.GetTerFields(out TerFields);
			WinWidth = TerFields.TerWinRect.Width;
			NewLine();
			Out("<hr");
			if ((LeftIndent > 0 || RightIndent > 0) && WinWidth > 0)
			{
				width = MulDiv(Math.Max(0, WinWidth - TwipsToScrX(LeftIndent + RightIndent)), 100, WinWidth);
				Out(Attr("width", Math.Min(100, width) + "%"));
			}
			if (LeftIndent > 0 && RightIndent == 0) Out(Attr("align", "right"));
			else if (LeftIndent == 0 && RightIndent > 0) Out(Attr("align", "left"));
			if (False(ParaFlags & 16)) Out(Attr("size", TwipsToScrX(-SpaceBetween)));
			Out(TagEnd);
			AtParaEnd = true;
			return true;
		}

		/// <summary>
		/// The form a form paragraph belongs to: that of its first field, else the open form, else
		/// that of the first field in the form paragraphs after it.
		/// </summary>
		internal int FormOf(string text, int[] ids, int line)
		{
			int i, k, AuxId;

			for (;;)
			{
				for (k = 0; k < text.Length; k++)
					if (text[k] == ObjChar && (i = FieldOfFont(ids[k])) >= 0)
						return e.InField[i].FormId;
				if (FormOpen >= 0) return FormOpen;
				if (++line >= TotalLines) return 0;
				tern.TerGetParaInfo(line, out SkipInt, out SkipInt, out SkipInt, out SkipInt, out SkipInt, out AuxId, out SkipInt,
					out SkipInt, out SkipInt, out SkipInt, out SkipInt, out SkipInt);
				if (False(AuxId & PARA_FORM)) return 0;
				tern.TerGetLine(line, out text, out ids);
			}
		}

//******************* Tables and forms ******************************

		/// <summary>
		/// Closes and opens the tables, rows, cells and form around the paragraph to come, given its
		/// cell and form (-1 for none).
		/// </summary>
		internal void SetStruct(int CellId, int form)
		{
			int[] chain = new int[MAX_TABLE_LEVELS];
			int n, k, j;
			bool FormEnd;

			// the cells the paragraph stands in, from the outermost table in
			for (n = 0; CellId > 0 && n < MAX_TABLE_LEVELS; n++)
			{
				chain[n] = CellId;
				tern.TerGetTableInfo(CellId, out SkipInt, out CellId, out SkipInt, out SkipInt);
			}
			Array.Reverse(chain, 0, n);
			for (k = 0; k < TableLevel && k < n && OpenCell[k] == chain[k]; k++);
			// A form ends with the cell around it, or where a paragraph outside it starts anew at
			// its depth; a table it holds cannot end inside it.
			FormEnd = FormOpen >= 0 && (FormLevel > k || (FormLevel == k && form != FormOpen
				&& (k >= n || k >= TableLevel || TableOf(chain[k]) != TableOf(OpenCell[k]))));
			if (k < TableLevel || k < n || FormEnd)
			{
				EndPara();
				CloseLists(0, 0);
			}
			for (j = TableLevel - 1; j >= k; j--)
			{
				if (FormEnd && j < FormLevel) CloseForm();
				CloseCell(j, j == k && j < n ? chain[j] : 0);
			}
			if (FormEnd) CloseForm();
			// A form opens around the table its first paragraph begins.
			for (j = k; j < n; j++)
			{
				if (j >= TableLevel && form >= 0 && FormOpen < 0) OpenForm(form);
				OpenCellAt(j, chain[j]);
			}
			if (form >= 0 && FormOpen < 0) OpenForm(form);
		}

		internal int TableOf(int cell)
		{
			int TableId;
			tern.TerGetTableInfo(cell, out TableId, out SkipInt, out SkipInt, out SkipInt);
			return TableId;
		}

		internal int RowOf(int cell)
		{
			int RowId;
			tern.TerGetCellInfo(cell, out RowId, out SkipInt, out SkipInt, out SkipInt, out SkipInt, out SkipColor, out SkipInt, out SkipInt, out SkipInt);
			return RowId;
		}

		/// <summary>
		/// Closes the cell of a table level, and its row and table unless the next cell (0 for none)
		/// stands in them.
		/// </summary>
		internal void CloseCell(int level, int next)
		{
			if (e.CellOpen[level])
			{
				NewLine();
				Out(e.OpenCellIsHdr[level] ? "</th>" : "</td>");
				AtParaEnd = true;
			}
			e.CellOpen[level] = false;
			if (next == 0 || RowOf(next) != RowOf(OpenCell[level]))
			{
				if (e.RowOpen[level])
				{
					NewLine();
					Out("</tr>");
				}
				e.RowOpen[level] = false;
			}
			if (next == 0 || TableOf(next) != TableOf(OpenCell[level]))
			{
				NewLine();
				Out("</table>");
				TableLevel = level;
			}
			OpenCell[level] = 0;
		}

		/// <summary>
		/// Opens a cell at a table level, with its table and row when they are not open.
		/// </summary>
		internal void OpenCellAt(int level, int cell)
		{
			int TableId, width, align, border, padding, RowSpan, ColSpan, flags, next, NextCell, col, total, other;
			Color BkColor, DefColor;
			string str;

			if (level >= TableLevel)
			{
				tern.TerGetTableInfo(cell, out TableId, out SkipInt, out width, out align);
				tern.TerGetCellInfo(TableId, out SkipInt, out SkipInt, out SkipInt, out SkipInt, out SkipInt, out SkipColor, out SkipInt, out border, out padding);
				NewLine();
				Out("<table");
				if (border > 0) Out(Attr("border", 1));
				if (padding >= 0) Out(Attr("cellpadding", TwipsToScrX(padding)));
				if (width > 0) Out(Attr("width", TwipsToScrX(width)));
				else if (width < 0) Out(Attr("width", -width + "%"));
				if (True(align & (int)TextControl.FJ.CENTER)) Out(Attr("align", "center"));
				else if (True(align & (int)TextControl.FJ.RIGHT)) Out(Attr("align", "right"));
				Out(">");
				AtParaEnd = true;
				hout.table[level].cellpadding = padding > 0 ? TwipsToScrX(padding) : 0;
				SpanLeft[level] = new int[MAX_COLS];
				TableLevel = level + 1;
			}
			if (!e.RowOpen[level])
			{
				NewLine();
				Out("<tr>");
				e.RowOpen[level] = true;
				// The cells that stand in for a cell of a row above spanning down are not written.
				col = 0;
				for (next = RowOf(cell); next > 0 && col < MAX_COLS; col += ColSpan)
				{
					tern.TerGetCellInfo(next, out SkipInt, out NextCell, out RowSpan, out ColSpan, out SkipInt, out SkipColor, out SkipInt, out SkipInt, out SkipInt);
					if (SpanLeft[level][col] > 0)
					{
						SpanLeft[level][col]--;
						SpanCell.Add(next);
					}
					else
						SpanLeft[level][col] = RowSpan - 1;
					next = NextCell;
				}
			}
			OpenCell[level] = cell;
			e.CellOpen[level] = !SpanCell.Contains(cell);
			if (!e.CellOpen[level])
				return;

			tern.TerGetCellInfo(cell, out SkipInt, out SkipInt, out RowSpan, out ColSpan, out width, out BkColor, out flags, out SkipInt, out SkipInt);
			e.OpenCellIsHdr[level] = True(flags & 128);
			NewLine();
			Out(e.OpenCellIsHdr[level] ? "<th" : "<td");
			if (ColSpan > 1) Out(Attr("colspan", ColSpan));
			if (RowSpan > 1) Out(Attr("rowspan", RowSpan));
			// As a percentage of the row's cells together, or as held: the reader adds the padding on
			// both sides to a width in pixels, and holds a percentage as a negative width.
			if (True(e.HtsFlags & HFLAG_SAVE_CELL_WIDTH_PCT) && width > 0)
			{
				for (total = 0, next = RowOf(cell); next > 0; next = NextCell, total += other)
					tern.TerGetCellInfo(next, out SkipInt, out NextCell, out SkipInt, out SkipInt, out other, out SkipColor, out SkipInt, out SkipInt, out SkipInt);
				Out(Attr("width", MulDiv(width, 100, total) + "%"));
			}
			else if (True(e.HtsFlags & (HFLAG_SAVE_CELL_WIDTH | HFLAG_SAVE_CELL_WIDTH_PCT)) && width != 0)
				Out(Attr("width", width > 0 ? Math.Max(1, TwipsToScrX(width) - 2 * hout.table[level].cellpadding) + "" : -width + "%"));
			// A cell's colour is that of the cell around its table, or of the page, unless it has its own.
			if (level > 0)
				tern.TerGetCellInfo(OpenCell[level - 1], out SkipInt, out SkipInt, out SkipInt, out SkipInt, out SkipInt, out DefColor, out SkipInt, out SkipInt, out SkipInt);
			else
				DefColor = e.BkColorSet ? e.CurWinBkColor : CLR_WHITE;
			if (!IsSameColor(BkColor, DefColor)) Out(Attr("bgcolor", ColorStr(BkColor)));
			if (True(flags & 4096)) Out(Attr("valign", "middle"));
			else if (True(flags & 8192)) Out(Attr("valign", "bottom"));
			if (misc.HtsGetTagData(TAG_CELL_QFN, cell, 0, out SkipInt, out SkipInt, out str, out SkipStr) >= 0)
				Out(Attr("qfn", str));
			Out(">");
		}

		/// <summary>
		/// Opens a form, with its hidden fields, which stand nowhere in the text.
		/// </summary>
		internal void OpenForm(int form)
		{
			HtmlEngine.ClsForm frm;
			int i;

			if (e.form == null || form >= e.MaxForms)
				return;
			frm = e.form[form];
			NewLine();
			Out("<form" + (frm.action != null ? Attr("action", frm.action) : "") + Attr("method", frm.method == METHOD_POST ? "post" : "get")
				+ (frm.name != null ? Attr("name", frm.name) : "") + ">");
			for (i = 0; i < e.TotalFields; i++)
				if (e.InField[i].FormId == form && e.InField[i].type == FTYPE_HIDDEN)
					WriteField(e.InField[i]);
			AtParaEnd = true;
			FormOpen = form;
			FormLevel = TableLevel;
		}

		internal void CloseForm()
		{
			if (FormOpen < 0)
				return;
			NewLine();
			Out("</form>");
			AtParaEnd = true;
			FormOpen = -1;
		}

//******************* Lists ******************************

		/// <summary>
		/// Closes the list levels deeper than level, and the one at level when of another type.
		/// </summary>
		internal void CloseLists(int type, int level)
		{
			while (hout.IndentLevel > level || (hout.IndentLevel > 0 && hout.IndentLevel == level && hout.ListType[level - 1] != type))
			{
				hout.IndentLevel--;
				EndPara();
				if (ItemEnd[hout.IndentLevel] != null && True(e.HtsFlags & HFLAG_WELL_FORMED))
					Out(ItemEnd[hout.IndentLevel]);
				ItemEnd[hout.IndentLevel] = null;
				Out("</" + ListTag[hout.ListType[hout.IndentLevel]] + ">");
				AtParaEnd = true;
				ListClosed = true;
			}
		}

		/// <summary>
		/// Opens the list levels up to level and, for a paragraph that begins an item, the item.
		/// Returns true when it opened an item, whose first paragraph then needs no tag of its own.
		/// </summary>
		internal bool OpenList(int type, int level, int AuxId, int line)
		{
			int NumType, start;
			string tag;

			while (hout.IndentLevel < level)
			{
				tag = "<" + ListTag[type];
				if (type == PARA_LIST_OL && 0 != tern.TerGetBulletInfo2(0, line, out SkipBool, out NumType, out SkipInt, out start, out SkipInt, out SkipInt))
				{
					if (NumType >= (int)CONV_TYPE.CONV_UPPERROMAN && NumType <= (int)CONV_TYPE.CONV_LOWERCASE)
						tag += Attr("type", "IiAa".Substring(NumType - (int)CONV_TYPE.CONV_UPPERROMAN, 1));
					if (start > 1) tag += Attr("start", start);
				}
				NewLine();
				Out(tag + ">");
				hout.ListType[hout.IndentLevel++] = type;
			}
			if (level == 0 || (False(AuxId & PARA_BEGIN_LI) && ItemEnd[level - 1] != null))
				return false;
			EndPara();
			if (ItemEnd[level - 1] != null && True(e.HtsFlags & HFLAG_WELL_FORMED))
				Out(ItemEnd[level - 1]);
			tag = type != PARA_LIST_DL ? "li" : True(AuxId & PARA_DT) ? "dt" : "dd";
			NewLine();
			Out("<" + tag + ">");
			ItemEnd[level - 1] = "</" + tag + ">";
			return true;
		}

//******************* Characters ******************************

		/// <summary>
		/// Writes the first len characters of a paragraph with their character tags.
		/// </summary>
		internal void WriteChars(string text, int[] ids, int len)
		{
			int i;
			char ch;

			for (i = 0; i < len; i++)
			{
				ch = text[i];
				// other marks than a line or page break write nothing
				if (ch < ' ' && ch != CH_BREAK && ch != 14 && ch != CH_SECT && ch != ObjChar && ch != 0x1C)
					continue;
				// an object, and the mark that keeps an empty anchor, take only their link
				if (ch == ObjChar || ch == 0x1C)
					SetCharTags(CharTags(ids[i], true));
				else
				{
					// a run of one font needs its tags worked out once
					if (ids[i] != hout.TagFontId) FontTags = CharTags(hout.TagFontId = ids[i], false);
					SetCharTags(FontTags);
				}
				if (ch == ObjChar)
					WriteObject(ids[i]);
				else if (ch == CH_BREAK)
				{
					if (hout.InPreformat)
						CrLf();
					else
					{
						Out("<br" + TagEnd);
						AtParaEnd = true;
						NewLine();
					}
				}
				else if (ch == CH_SECT)
					Out("<br" + (False(e.HtsFlags & HFLAG_NO_STYLE) ? Attr("style", "page-break-before:always") : "") + TagEnd);
				else if (ch != 0x1C)
					OutChar(ch);
			}
		}

		/// <summary>
		/// The character tags a font needs, at their levels: its link, and for text its phrase font,
		/// its face, size and colour where they differ from its font slot, its background and the
		/// styles its slot, link and paragraph do not give it.
		/// </summary>
		internal string[] CharTags(int font, bool IsObject)
		{
			string[] tags = new string[CTAG_COUNT];
			string str, attr = "";
			int size, style, slot, k;
			Color TextColor, TextBkColor;
			bool link;

			if (tern.TerGetFontFieldId(font) == (int)FieldEnums.HFLD_ANCHORS)
			{
				tern.TerGetFontFieldCode(font, out str);
				tags[CTAG_LINK] = str.Length > 0 ? "a " + str : "a";
			}
			if (IsObject)
				return tags;
			tern.GetFontInfo(font, out str, out size, out style);
			tern.TerGetTextColor(font, out TextColor, out TextBkColor);
			// the reader's groups start with no text colour (Color.Empty), which stands for black
			TextColor = Color.FromArgb(255, TextColor);
			tern.TerGetPictInfo(font, out SkipInt, out SkipRectangle, out SkipInt, out slot);
			// fonts made for links and anchors carry their slot plus 20 or 40
			slot = slot >= 0 && slot < 60 ? slot % 20 : FONT_TEXT;
			link = True(style & 16384);
			if (slot != ParaFont) tags[CTAG_PHRASE] = PhraseTag[slot];

			if (True(e.HtsFlags & HFLAG_OUTPUT_DEF_FONT) || String.Compare(str, e.HtsFont[slot].typeface, true) != 0)
				attr += Attr("face", str);
			// the HTML size the font was made with, else the one nearest its point size
			k = tern.TerGetFontAux1Id(font);
			if (k == 0) k = misc.PointSizeToSize(size, slot);
			// the slot's own size too with HFLAG_OUTPUT_DEF_FONTSIZE: a heading's unchanged, else the table's nearest
			if (k == 0 && True(e.HtsFlags & HFLAG_OUTPUT_DEF_FONTSIZE))
				k = slot >= FONT_H1 && slot <= FONT_H7 ? e.BaseFontSize : 101 + Math.Max(0, Array.FindLastIndex(FontSize, s => s <= size));
			if (k > 100) attr += Attr("size", k - 100);
			else if (k > 0) attr += Attr("size", (k >= e.BaseFontSize ? "+" : "") + (k - e.BaseFontSize));
			if (True(e.HtsFlags & HFLAG_OUTPUT_DEF_FONTCOLOR) || !IsSameColor(TextColor, link ? e.LinkColor : e.HtsFont[slot].TextColor))
				attr += Attr("color", ColorStr(TextColor));
			if (attr.Length > 0 && False(e.HtsFlags & HFLAG_NO_FONT))
				tags[CTAG_FONT] = "font" + attr;
			if (!IsSameColor(TextBkColor, e.HtsFont[slot].TextBkColor) && False(e.HtsFlags & (HFLAG_NO_SPAN_TAG | HFLAG_NO_STYLE)))
				tags[CTAG_SPAN] = "span" + Attr("style", "background-color:" + ColorStr(TextBkColor));

			style &= ~e.HtsFont[slot].style & ~ImpliedStyle;
			if (link) style &= ~e.LinkStyle;
			for (k = 0; k < StyleTag.Length; k++)
				if (True(style & StyleBit[k]))
					tags[CTAG_STYLE + k] = StyleTag[k];
			return tags;
		}

		/// <summary>
		/// Makes the given character tags the open ones: the open tags from the first level that
		/// differs inward are closed, and the wanted ones opened.
		/// </summary>
		internal void SetCharTags(string[] tags)
		{
			int k, j;

			for (k = 0; k < CTAG_COUNT && tags[k] == CharTag[k]; k++);
			for (j = CTAG_COUNT - 1; j >= k; j--)
				if (CharTag[j] != null)
				{
					Out("</" + CharTag[j].Split(' ')[0] + ">");
					CharTag[j] = null;
				}
			for (j = k; j < CTAG_COUNT; j++)
				if ((CharTag[j] = tags[j]) != null)
					Out("<" + tags[j] + ">");
		}

//******************* Pictures and fields ******************************

		/// <summary>
		/// The field whose control, or whose input picture, is this font id; -1 for none.
		/// </summary>
		internal int FieldOfFont(int font)
		{
			int aux, i;

			tern.TerGetPictInfo(font, out SkipInt, out SkipRectangle, out SkipInt, out aux);
			for (i = 0; i < e.TotalFields; i++)
				if ((e.InField[i].ctl != null && e.InField[i].CtlId == aux) || (e.InField[i].type == FTYPE_IMAGE && aux == i + 2))
					return i;
			return -1;
		}

		internal void WriteObject(int font)
		{
			int i = FieldOfFont(font);

			AtParaEnd = false;
			if (i >= 0 && e.InField[i].type != FTYPE_IMAGE)
				WriteField(e.InField[i]);
			else
				WritePict(font, i);
		}

		/// <summary>
		/// Writes a picture, or an image field when field is one. A picture without a file of its
		/// own is saved first under a name made from DefBasePictFile, which SavePicture may change.
		/// </summary>
		internal void WritePict(int pict, int field)
		{
			string file = "", str;
			int align, aux, width, height, frame;

			if (!tern.TerPictLinkName(pict, true, ref file))
				return;
			if (file.Length == 0)
			{
				edit.SetPictFileName(pict, null);
				tern.TerPictLinkName(pict, true, ref file);
				e.FireSavePicture(ref file);
				tern.TerPictLinkName(pict, false, ref file);
			}
			if (True(e.HtsFlags & HFLAG_NO_PICT_PATH))
				file = file.Substring(file.LastIndexOfAny(new char[] { '\\', '/', ':' }) + 1);
			tern.TerGetPictInfo(pict, out SkipInt, out SkipRectangle, out align, out aux);
			str = field >= 0 ? "input" + Attr("type", FieldType[FTYPE_IMAGE]) + (e.InField[field].name != null ? Attr("name", e.InField[field].name) : "") : "img";
			str += Attr("src", file);
			// the size asked for when the picture was read
			if (misc.HtsGetTagData(TAG_PICT_SIZE, pict, 0, out width, out height, out SkipStr, out SkipStr) >= 0)
			{
				if (width > 0) str += Attr("width", width);
				else if (width < 0) str += Attr("width", -width + "%");
				if (height > 0) str += Attr("height", height);
			}
			frame = tern.TerGetPictFrame(pict);
			if (frame == 1) str += Attr("align", "left");
			else if (frame == 2) str += Attr("align", "right");
			else if (align == 1) str += Attr("align", "middle");
			else if (align == 2) str += Attr("align", "top");
			if (aux == 1) str += Flag("ismap");
			if (misc.HtsGetTagData(TAG_PICT_USEMAP, pict, 0, out SkipInt, out SkipInt, out file, out SkipStr) >= 0)
				str += Attr("usemap", file);
			Out("<" + str + TagEnd);
		}

		/// <summary>
		/// Writes a form field with the values its control holds now.
		/// </summary>
		internal void WriteField(HtmlEngine.ClsField fld)
		{
			string str;
			int i;
			ComboBox box = fld.ctl as ComboBox;
			ListBox list = fld.ctl as ListBox;
			bool selected, pre = hout.InPreformat;

			str = fld.type == FTYPE_TEXTAREA || fld.type == FTYPE_SELECT ? FieldType[fld.type] : "input" + Attr("type", FieldType[fld.type]);
			if (fld.name != null) str += Attr("name", fld.name);
			if (fld.type == FTYPE_TEXT || fld.type == FTYPE_PASSWORD)
			{
				if (fld.ctl != null && fld.ctl.Text.Length > 0) str += Attr("value", fld.ctl.Text);
				str += Attr("size", fld.size);
				if (fld.MaxLength > 0) str += Attr("maxlength", fld.MaxLength);
			}
			else if (fld.type == FTYPE_TEXTAREA)
				str += Attr("rows", fld.rows) + Attr("cols", fld.cols);
			else if (fld.type == FTYPE_SELECT)
			{
				str += Attr("size", fld.size);
				if (fld.multiple) str += Flag("multiple");
			}
			else if (fld.pData != null)
				str += Attr("value", fld.pData);
			if ((fld.type == FTYPE_RADIO && ((RadioButton)fld.ctl).Checked) || (fld.type == FTYPE_CHECKBOX && ((CheckBox)fld.ctl).Checked))
				str += Flag("checked");
			if (fld.OnClick != null) str += Attr("onclick", fld.OnClick);
			if (fld.OnChange != null) str += Attr("onchange", fld.OnChange);

			if (fld.type != FTYPE_TEXTAREA && fld.type != FTYPE_SELECT)
			{
				Out("<" + str + TagEnd);
				return;
			}
			Out("<" + str + ">");
			// The text of a text area, and the options, are written as they stand, without line ends.
			hout.InPreformat = true;
			if (fld.type == FTYPE_TEXTAREA)
				OutString(fld.ctl.Text);
			else
				for (i = 0; i <= fld.iData; i++)
				{
					selected = box != null ? box.SelectedIndex == i : list != null && list.GetSelected(i);
					Out("<option" + (fld.pItem[i].pValue != null ? Attr("value", fld.pItem[i].pValue) : "") + (selected ? Flag("selected") : "") + ">");
					OutString(fld.pItem[i].pText ?? "");
					if (True(e.HtsFlags & HFLAG_WELL_FORMED)) Out("</option>");
				}
			hout.InPreformat = pre;
			Out("</" + FieldType[fld.type] + ">");
		}
	}
}
