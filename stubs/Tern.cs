// Tern: a plain stand-in for the editor control that cannot be had. It is a WinForms Control
// holding a simple document model, with exactly the members the HTML add-on (src/) calls:
// - lines of text, a line ending after a paragraph mark (21), a line break (15), a cell mark (19),
//   a row mark (18) or a page break (12); each character with a font id, each line with a
//   paragraph id and a cell id;
// - a font table (typeface, size, style bits, colours, field id and code, aux ids); pictures
//   (loaded with System.Drawing) and embedded controls (child Controls) are font-table entries
//   too, standing in the text as the character 0x18;
// - a paragraph table, lists and bullets, tables and cells, image maps, hyperlinks (a field id and
//   code on a font), cursor and selection, flags, read-only, modified, page colour and picture,
//   doc info; .rtf files are parsed by WinForms' RichTextBox and copied into the model.
// It does not paint, print, paginate, scroll or undo: TerRepaint/TerRepaginate only invalidate,
// picture and control positions are not laid out, and the cursor moves only through the API.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace CalvoTia.TE
{
	public partial class Tern : Control
	{
		/// <summary>
		/// Keeps the document as lists addressed by integer ids: each character of a line carries a
		/// font-table id, and each line carries a paragraph id and a cell id. ClearDocument seeds
		/// font and paragraph slot 0 with defaults and gives the cell, list, list-override and
		/// bullet tables a null slot 0, so ids in those tables start at 1. Text enters through
		/// TerAppendTextEx or InsertAt; InsertAt and TerSetLine then go through FixLine, which
		/// re-splits lines at breaks and matches the child controls to the object characters in the
		/// text. Some setters only act on the next call and are cleared once used:
		/// TerSetNextFontAux1Id and TerSetNextParaAux1Id feed the next font or paragraph created,
		/// and TerSetFontId makes the next TerInsertPictureFile replace that picture.
		/// </summary>
		internal const char ParaChar = (char)21, LineChar = (char)15, CellChar = (char)19, RowChar = (char)18, PageChar = (char)12, ObjChar = (char)0x18;
		internal const int PictStyle = 128, LinkStyleBit = 16384, HlinkField = 14;

		internal class TerLine
		{
			internal StringBuilder text = new StringBuilder();
			internal List<int> font = new List<int>();
			internal int para, cell;
		}

		internal class TerFont
		{
			internal string TypeFace = "Times New Roman";
			internal int PointSize = 12, style, FieldId, AuxId, Aux1Id, flags, offset, expand, CharSet = 1;
			internal Color TextColor = Color.Black, TextBkColor = Color.White;
			internal string FieldCode = "";
			// pictures and controls (style bit 128)
			internal Image pict;
			internal string LinkName = "";
			internal int PictAlign, PictAux, PctWidth, FrameAlign, MapId, CtlType, CtlId;
			internal Size size;
			internal bool embed;
			internal Control ctl;
			internal string CtlClass = "";
			internal TerFont Copy() { return (TerFont)MemberwiseClone(); }
		}

		internal class TerPara
		{
			internal int LeftIndent, RightIndent, FirstIndent, TabId, BoxId, AuxId, shading, PFlags, SpaceBefore, SpaceAfter, SpaceBetween, flags, BulletId, Aux1Id;
			internal Color BkColor = Color.White;
			internal TerPara Copy() { return (TerPara)MemberwiseClone(); }
			internal bool Same(TerPara p)
			{
				return LeftIndent == p.LeftIndent && RightIndent == p.RightIndent && FirstIndent == p.FirstIndent && TabId == p.TabId
					&& BoxId == p.BoxId && AuxId == p.AuxId && shading == p.shading && PFlags == p.PFlags && SpaceBefore == p.SpaceBefore
					&& SpaceAfter == p.SpaceAfter && SpaceBetween == p.SpaceBetween && flags == p.flags && BulletId == p.BulletId
					&& Aux1Id == p.Aux1Id && BkColor.ToArgb() == p.BkColor.ToArgb();
			}
		}

		internal class TerTable
		{
			internal List<TerRow> rows = new List<TerRow>();
			internal int width, cols, OutlineWidth, ParentCell;
			internal Color OutlineColor = Color.Black;
		}

		internal class TerRow
		{
			internal TerTable table;
			internal List<int> cells = new List<int>();
			internal int align, indent, height;
		}

		internal class TerCell
		{
			internal TerRow row;
			internal int width, PctWidth, ActWidth, RowSpan = 1, ColSpan = 1, flags, padding;	// width: twips, or a percentage when negative; ActWidth: twips after TerAdjustHtmlTable
			internal int[] border = new int[4];		// left, right, top, bottom
			internal Color[] BorderColor = { Color.Black, Color.Black, Color.Black, Color.Black };
			internal Color BkColor = Color.White;
		}

		internal class TerListLevel
		{
			internal int start = 1, NumType, flags, FontId, indent;
			internal string text = "";
		}

		internal class TerList
		{
			internal string name = "";
			internal bool hybrid;
			internal int flags;
			internal TerListLevel[] level;
		}

		internal class TerListOr
		{
			internal int ListId, LevelCount;
			internal bool restart;
			internal TerListLevel[] level = new TerListLevel[9];
		}

		internal class TerBullet
		{
			internal bool IsBullet;		// a plain bullet, not a list level
			internal int ListOrId, level, StartAt;
		}

		internal class TerMapRect
		{
			internal string name = "", href = "", target = "";
			internal Rectangle rect;
		}

		internal class TerMap
		{
			internal string name = "";
			internal List<TerMapRect> rects = new List<TerMapRect>();
		}

		internal List<TerLine> lines = new List<TerLine>();
		internal List<TerFont> fonts = new List<TerFont>();
		internal List<TerPara> paras = new List<TerPara>();
		internal List<TerCell> cells = new List<TerCell>();		// index = cell id, 0 unused
		internal List<TerList> lists = new List<TerList>();		// index = list id, 0 unused
		internal List<TerListOr> listOrs = new List<TerListOr>();
		internal List<TerBullet> bullets = new List<TerBullet>();
		internal List<TerMap> maps = new List<TerMap>();
		internal Dictionary<int, string> DocInfo = new Dictionary<int, string>();

		internal TextControl.StrTerField state;		// cursor, selection and settings
		internal int InputFont = -1, InputLine = -1, InputCol = -1;	// TerSetEffectiveFont
		internal int NextFontAux1Id, NextParaAux1Id, ReplaceId = -1;
		internal int flags1, flags3, flags5, DefTabWidth = 720, TopLine, BkPictId, BkPictType, command;
		internal bool ReadOnly, RichText = true;
		internal Color DefTextColor = Color.Black, PageBkColor = Color.White;
		internal string DocName = "";

		public delegate void EventHypertext(object Sender, ref TextControl.StrHyperlink link);
		public event EventHypertext Hypertext;

		public bool FittedView { get; set; }
		public bool BorderMargin { get; set; }
		public bool VertScrollBar { get; set; }
		public bool UseWindow { get; set; } = true;

		public Tern()
		{
			state.LinkStyle = TextControl.STYLE_UNDERLINE | LinkStyleBit;
			state.LinkColor = Color.Blue;
			state.TextBkColor = Color.White;
			ClearDocument();
		}

		//*************************** document basics ****************************

		internal void ClearDocument()
		{
			foreach (TerFont f in fonts)
				if (f.ctl != null) Controls.Remove(f.ctl);
			lines.Clear(); fonts.Clear(); paras.Clear(); cells.Clear(); lists.Clear(); listOrs.Clear(); bullets.Clear(); maps.Clear();
			DocInfo.Clear();
			lines.Add(new TerLine());
			fonts.Add(new TerFont());
			paras.Add(new TerPara());
			cells.Add(null); lists.Add(null); listOrs.Add(null); bullets.Add(null);
			state.CurLine = state.CurCol = state.HilightType = 0;
			InputFont = -1;
			NextFontAux1Id = NextParaAux1Id = 0;
			ReplaceId = -1;
			BkPictId = TopLine = 0;
			BackgroundImage = null;
		}

		internal static bool IsBreak(char c)
		{
			return c == ParaChar || c == LineChar || c == CellChar || c == RowChar || c == PageChar;
		}

		internal bool Ended(TerLine l)
		{
			return l.text.Length > 0 && IsBreak(l.text[l.text.Length - 1]);
		}

		internal bool ValidFont(int id) { return id >= 0 && id < fonts.Count && fonts[id] != null; }
		internal bool ValidLine(int line) { return line >= 0 && line < lines.Count; }

		// Splits a line at inner breaks and joins it with the next while it has no ending break.
		internal void FixLine(int i)
		{
			TerLine l = lines[i];
			for (int k = 0; k < l.text.Length - 1; k++)
			{
				if (!IsBreak(l.text[k])) continue;
				TerLine n = new TerLine { para = l.para, cell = l.cell };
				n.text.Append(l.text.ToString(k + 1, l.text.Length - k - 1));
				n.font.AddRange(l.font.GetRange(k + 1, l.font.Count - k - 1));
				l.text.Length = k + 1;
				l.font.RemoveRange(k + 1, l.font.Count - k - 1);
				lines.Insert(++i, n);
				l = n;
				k = -1;
			}
			while (i < lines.Count - 1 && !Ended(l))
			{
				TerLine n = lines[i + 1];
				if (l.text.Length == 0) { l.para = n.para; l.cell = n.cell; }
				l.text.Append(n.text.ToString());
				l.font.AddRange(n.font);
				lines.RemoveAt(i + 1);
			}
			SyncControls();
			ClampCursor();
		}

		// Embedded controls are children exactly while their character is in the text.
		internal void SyncControls()
		{
			HashSet<int> used = new HashSet<int>();
			foreach (TerLine l in lines)
				for (int k = 0; k < l.text.Length; k++)
					if (l.text[k] == ObjChar) used.Add(l.font[k]);
			for (int id = 0; id < fonts.Count; id++)
			{
				Control c = fonts[id].ctl;
				if (c == null) continue;
				if (used.Contains(id) && c.Parent != this) Controls.Add(c);
				else if (!used.Contains(id) && c.Parent == this) Controls.Remove(c);
			}
		}

		internal void ClampCursor()
		{
			if (state.CurLine >= lines.Count) state.CurLine = lines.Count - 1;
			if (state.CurLine < 0) state.CurLine = 0;
			int len = lines[state.CurLine].text.Length;
			if (state.CurCol > len) state.CurCol = len;
			if (state.CurCol < 0) state.CurCol = 0;
		}

		// first and last line of the paragraph holding a line
		internal void ParaRange(int line, out int first, out int last)
		{
			first = last = line;
			while (first > 0 && lines[first - 1].text.Length > 0 && lines[first - 1].text[lines[first - 1].text.Length - 1] == LineChar) first--;
			while (last < lines.Count - 1 && Ended(lines[last]) && lines[last].text[lines[last].text.Length - 1] == LineChar) last++;
		}

		// the lines the paragraph calls work on: the selected rows, or the cursor line
		internal void SelectedRows(out int first, out int last)
		{
			if (state.HilightType == 0)
			{
				first = last = state.CurLine;
				return;
			}
			first = Math.Min(state.HilightBegRow, state.HilightEndRow);
			last = Math.Max(state.HilightBegRow, state.HilightEndRow);
			int EndCol = state.HilightEndRow >= state.HilightBegRow ? state.HilightEndCol : state.HilightBegCol;
			if (last > first && EndCol == 0) last--;
			if (first < 0) first = 0;
			if (last >= lines.Count) last = lines.Count - 1;
		}

		// Gives every paragraph touching lines first..last the paragraph id made by MakeId from its current one.
		internal void SetParas(int first, int last, Func<TerPara, int> MakeId)
		{
			if (first < 0) SelectedRows(out first, out last);
			for (int line = first; line <= last && line < lines.Count; line++)
			{
				int b, e;
				ParaRange(line, out b, out e);
				int pid = MakeId(paras[lines[line].para]);
				for (int i = b; i <= e; i++) lines[i].para = pid;
				line = e;
			}
			state.modified = true;
		}

		internal int FindOrAddPara(TerPara p, bool reuse)
		{
			if (reuse)
				for (int i = 0; i < paras.Count; i++)
					if (paras[i].Same(p)) return i;
			paras.Add(p);
			return paras.Count - 1;
		}

		internal int FindOrAddFont(TerFont f)
		{
			for (int i = 0; i < fonts.Count; i++)
			{
				TerFont g = fonts[i];
				if (g.pict == null && g.ctl == null && !True(g.style & PictStyle) && string.Compare(g.TypeFace, f.TypeFace, true) == 0
					&& g.PointSize == f.PointSize && g.style == f.style && g.TextColor.ToArgb() == f.TextColor.ToArgb()
					&& g.TextBkColor.ToArgb() == f.TextBkColor.ToArgb() && g.FieldId == f.FieldId && g.FieldCode == f.FieldCode
					&& g.AuxId == f.AuxId && g.Aux1Id == f.Aux1Id && g.flags == f.flags && g.offset == f.offset
					&& g.expand == f.expand && g.CharSet == f.CharSet)
					return i;
			}
			fonts.Add(f);
			return fonts.Count - 1;
		}

		internal static bool True(int x) { return x != 0; }

		internal static string NormalBreaks(string text)
		{
			return text.Replace("\r\n", ParaChar.ToString()).Replace('\r', ParaChar).Replace('\n', ParaChar);
		}

		// Inserts text with one font at a position and moves the position past it.
		internal void InsertAt(ref int line, ref int col, string text, int font)
		{
			text = NormalBreaks(text);
			int abs = col + text.Length;
			for (int i = 0; i < line; i++) abs += lines[i].text.Length;
			lines[line].text.Insert(col, text);
			lines[line].font.InsertRange(col, Enumerable.Repeat(font, text.Length));
			FixLine(line);
			for (line = 0; line < lines.Count - 1 && abs >= lines[line].text.Length; line++) abs -= lines[line].text.Length;
			col = Math.Min(abs, lines[line].text.Length);
			state.modified = true;
		}

		internal int FontAt(int line, int col)
		{
			if (!ValidLine(line)) return 0;
			TerLine l = lines[line];
			if (col >= 0 && col < l.font.Count) return l.font[col];
			if (l.font.Count > 0) return l.font[l.font.Count - 1];
			return line > 0 && lines[line - 1].font.Count > 0 ? lines[line - 1].font[lines[line - 1].font.Count - 1] : 0;
		}

		//*************************** properties ****************************

		public string Data
		{
			get
			{
				StringBuilder s = new StringBuilder();
				foreach (TerLine l in lines) s.Append(l.text.ToString());
				return s.ToString();
			}
			set
			{
				ClearDocument();
				if (value != null && value.Length > 0) TerAppendTextEx(NormalBreaks(value), 0, 0, 0, -1, false);
				state.modified = false;
				Invalidate();
			}
		}

		public int Command
		{
			get { return command; }
			set
			{
				command = value;
				if (value == TextControl.TC_PS_HTML) state.HtmlMode = true;
			}
		}

		public bool ReadOnlyMode
		{
			get { return ReadOnly; }
			set { ReadOnly = value; }
		}

		//*************************** state ****************************

		public bool GetTerFields(out TextControl.StrTerField f)
		{
			return GetTerFieldsAlt(out f, state.CurLine);
		}

		public bool GetTerFieldsAlt(out TextControl.StrTerField f, int line)
		{
			f = state;
			if (!ValidLine(line)) return false;
			TerLine l = lines[line];
			f.TotalLines = lines.Count;
			f.TotalFonts = fonts.Count;
			f.LineLen = l.text.Length;
			f.font = new int[l.font.Count + 1];
			l.font.CopyTo(f.font);
			f.font[l.font.Count] = TerGetEffectiveFont();
			f.pfmt = l.para;
			f.ParaCellId = l.cell;
			f.ParaSpaceBetween = paras[l.para].SpaceBetween;
			f.TerWinRect = ClientRectangle;
			return true;
		}

		public bool SetTerFields(TextControl.StrTerField f)
		{
			state = f;
			state.font = null;
			ClampCursor();
			return true;
		}

		public bool SetTerCursorPos(int line, int col, bool repaint)
		{
			if (!ValidLine(line)) return false;
			state.CurLine = line;
			state.CurCol = col;
			state.HilightType = 0;
			ClampCursor();
			if (repaint) Invalidate();
			return true;
		}

		public bool TerPosLineAtTop(int line, bool repaint)
		{
			if (!SetTerCursorPos(line, 0, repaint)) return false;
			TopLine = line;
			return true;
		}

		public bool TerNormalizeBlock()
		{
			if (state.HilightType == 0) return true;
			if (state.HilightBegRow > state.HilightEndRow || (state.HilightBegRow == state.HilightEndRow && state.HilightBegCol > state.HilightEndCol))
			{
				int r = state.HilightBegRow, c = state.HilightBegCol;
				state.HilightBegRow = state.HilightEndRow; state.HilightBegCol = state.HilightEndCol;
				state.HilightEndRow = r; state.HilightEndCol = c;
			}
			if (state.HilightBegRow == state.HilightEndRow && state.HilightBegCol == state.HilightEndCol) state.HilightType = 0;
			return true;
		}

		public bool DeselectTerText(bool repaint)
		{
			state.HilightType = 0;
			if (repaint) Invalidate();
			return true;
		}

		public bool TerLineSelected(int line)
		{
			if (!ValidLine(line)) return false;
			int first, last;
			if (state.HilightType == 0)
				ParaRange(state.CurLine, out first, out last);
			else
				SelectedRows(out first, out last);
			return line >= first && line <= last;
		}

		public bool TerSetModify(bool modified)
		{
			state.modified = modified;
			return true;
		}

		public bool TerSetReadOnly(bool ReadOnly)
		{
			this.ReadOnly = ReadOnly;
			return true;
		}

		public bool TerGetReadOnly()
		{
			return ReadOnly;
		}

		public int TerSetFlags(bool set, int flags) { return flags1 = set ? flags1 | flags : flags1 & ~flags; }
		public int TerSetFlags3(bool set, int flags) { return flags3 = set ? flags3 | flags : flags3 & ~flags; }
		public int TerSetFlags5(bool set, int flags) { return flags5 = set ? flags5 | flags : flags5 & ~flags; }

		public int TerGetParam(int param)
		{
			if (param == TextControl.SPF_IS_RICH_TEXT) return RichText ? 1 : 0;
			return -1;
		}

		public bool TerSetDefTabWidth(int width, bool repaint)
		{
			DefTabWidth = width;
			if (repaint) Invalidate();
			return true;
		}

		public bool TerDocName(bool get, ref string name)
		{
			if (get) name = DocName;
			else DocName = name ?? "";
			return true;
		}

		public bool TerRepaint(bool all)
		{
			Invalidate();
			return true;
		}

		public bool TerRepaginate(bool repaint)
		{
			if (repaint) Invalidate();
			return true;
		}

		public bool TerCreateControl()
		{
			if (!IsHandleCreated) CreateHandle();
			return IsHandleCreated;
		}

		public bool TerSetDefTextColor(Color color, bool repaint)
		{
			DefTextColor = color;
			ForeColor = color;
			if (repaint) Invalidate();
			return true;
		}

		public bool TerSetPageBkColor(Color color)
		{
			PageBkColor = color;
			BackColor = Color.FromArgb(255, color);
			return true;
		}

		public bool TerSetBkPictId(int pict, int type, bool repaint)
		{
			if (pict != 0 && (!ValidFont(pict) || fonts[pict].pict == null)) return false;
			BkPictId = pict;
			BkPictType = type;
			BackgroundImage = pict == 0 ? null : fonts[pict].pict;
			if (repaint) Invalidate();
			return true;
		}

		public bool TerSetRtfDocInfo(int type, string text)
		{
			DocInfo[type] = text ?? "";
			return true;
		}

		public bool TerGetDir(string path, out string dir)
		{
			dir = "";
			if (path == null) return false;
			int i = path.LastIndexOfAny(new char[] { '\\', '/', ':' });
			if (i < 0) return false;
			dir = path.Substring(0, i + 1);
			return true;
		}

		public bool TerInternetGet(string url, string path)
		{
			try
			{
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
				using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
				using (Stream s = resp.GetResponseStream())
				using (FileStream fs = File.Create(path))
					s.CopyTo(fs);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		//*************************** text ****************************

		public int TerGetLine(int line, out string text, out int[] ids)
		{
			text = "";
			ids = new int[0];
			if (!ValidLine(line)) return 0;
			text = lines[line].text.ToString();
			ids = lines[line].font.ToArray();
			return text.Length;
		}

		public bool TerSetLine(int line, string text, int[] ids)
		{
			if (!ValidLine(line)) return false;
			TerLine l = lines[line];
			text = text ?? "";
			int last = l.font.Count > 0 ? l.font[l.font.Count - 1] : FontAt(line, 0);
			List<int> font = new List<int>();
			for (int k = 0; k < text.Length; k++)
				font.Add(ids != null && k < ids.Length ? ids[k] : (k < l.font.Count ? l.font[k] : last));
			l.text.Length = 0;
			l.text.Append(text);
			l.font = font;
			FixLine(line);
			state.modified = true;
			return true;
		}

		public bool TerAppendTextEx(string text, int font, int para, int cell, int style, bool repaint)
		{
			if (text == null || !ValidFont(font) || para >= paras.Count) return false;
			foreach (char c in text)
			{
				TerLine l = lines[lines.Count - 1];
				if (Ended(l))
				{
					TerLine n = new TerLine { cell = cell };
					n.para = l.text[l.text.Length - 1] == LineChar ? l.para : 0;
					lines.Add(n);
					l = n;
				}
				if (para >= 0 && l.para != para)
				{
					int b, e;
					ParaRange(lines.Count - 1, out b, out e);
					for (int i = b; i < lines.Count; i++) lines[i].para = para;
				}
				l.cell = cell;
				l.text.Append(c);
				l.font.Add(font);
				if (c == ObjChar && fonts[font].ctl != null && fonts[font].ctl.Parent != this) Controls.Add(fonts[font].ctl);
			}
			state.modified = true;
			if (repaint) Invalidate();
			return true;
		}

		public bool TerInsertText(string text, int font, int para, bool repaint)
		{
			if (text == null || ReadOnly) return false;
			if (!ValidFont(font)) font = TerGetEffectiveFont();
			int line = state.CurLine, col = state.CurCol;
			InsertAt(ref line, ref col, text, font);
			if (para >= 0 && para < paras.Count)
				for (int i = state.CurLine; i < line; i++) SetParas(i, i, p => para);
			state.CurLine = line;
			state.CurCol = col;
			state.HilightType = 0;
			if (repaint) Invalidate();
			return true;
		}

		public bool TerInsertObjectId(int id, bool repaint)
		{
			if (!ValidFont(id) || !True(fonts[id].style & PictStyle)) return false;
			return TerInsertText(ObjChar.ToString(), id, -1, repaint);
		}

		//*************************** fonts ****************************

		public int TerCreateFont3(int id, bool reuse, string TypeFace, int PointSize, int style, Color TextColor, Color TextBkColor,
			int FieldId, int AuxId, int flags, int offset, int expand, int CharSet)
		{
			// an empty colour is the default one
			TerFont f = new TerFont
			{
				TypeFace = TypeFace ?? fonts[0].TypeFace, PointSize = PointSize, style = style,
				TextColor = TextColor.IsEmpty ? Color.Black : TextColor, TextBkColor = TextBkColor.IsEmpty ? Color.White : TextBkColor,
				FieldId = FieldId, AuxId = AuxId, Aux1Id = NextFontAux1Id, flags = flags, offset = offset, expand = expand, CharSet = CharSet
			};
			NextFontAux1Id = 0;
			if (id >= 0)
			{
				while (fonts.Count <= id) fonts.Add(fonts[0].Copy());
				fonts[id] = f;
				return id;
			}
			if (reuse) return FindOrAddFont(f);
			fonts.Add(f);
			return fonts.Count - 1;
		}

		public bool GetFontInfo(int id, out string TypeFace, out int PointSize, out int style)
		{
			TypeFace = "";
			PointSize = style = 0;
			if (!ValidFont(id)) return false;
			TypeFace = fonts[id].TypeFace;
			PointSize = fonts[id].PointSize;
			style = fonts[id].style;
			return true;
		}

		public bool TerGetTextColor(int id, out Color TextColor, out Color TextBkColor)
		{
			TextColor = Color.Black;
			TextBkColor = Color.White;
			if (!ValidFont(id)) return false;
			TextColor = fonts[id].TextColor;
			TextBkColor = fonts[id].TextBkColor;
			return true;
		}

		public int TerGetFontAux1Id(int id) { return ValidFont(id) ? fonts[id].Aux1Id : 0; }

		public bool TerSetNextFontAux1Id(int aux) { NextFontAux1Id = aux; return true; }

		public int TerGetFontFieldId(int id) { return ValidFont(id) ? fonts[id].FieldId : 0; }

		public bool TerGetFontFieldCode(int id, out string code)
		{
			code = ValidFont(id) ? fonts[id].FieldCode : "";
			return ValidFont(id);
		}

		public bool TerSetFontField(int id, int FieldId, string code)
		{
			if (!ValidFont(id)) return false;
			fonts[id].FieldId = FieldId;
			fonts[id].FieldCode = code ?? "";
			return true;
		}

		// The font like 'id' but with the given field; a picture or control takes the field itself.
		public int TerGetFieldFont(int id, int FieldId, string code)
		{
			if (!ValidFont(id)) return id;
			if (True(fonts[id].style & PictStyle))
			{
				TerSetFontField(id, FieldId, code);
				return id;
			}
			TerFont f = fonts[id].Copy();
			f.FieldId = FieldId;
			f.FieldCode = code ?? "";
			return FindOrAddFont(f);
		}

		public int TerGetEffectiveFont()
		{
			if (InputFont >= 0 && InputLine == state.CurLine && InputCol == state.CurCol && ValidFont(InputFont)) return InputFont;
			if (state.HilightType != 0)
			{
				bool fwd = state.HilightBegRow < state.HilightEndRow || (state.HilightBegRow == state.HilightEndRow && state.HilightBegCol <= state.HilightEndCol);
				return fwd ? FontAt(state.HilightBegRow, state.HilightBegCol) : FontAt(state.HilightEndRow, state.HilightEndCol);
			}
			return FontAt(state.CurLine, state.CurCol);
		}

		public bool TerSetEffectiveFont(int id)
		{
			if (!ValidFont(id)) return false;
			InputFont = id;
			InputLine = state.CurLine;
			InputCol = state.CurCol;
			return true;
		}

		// The next picture file read replaces the picture of this id, under the same id.
		public bool TerSetFontId(int id)
		{
			if (!ValidFont(id)) return false;
			ReplaceId = id;
			return true;
		}

		//*************************** paragraphs ****************************

		public int TerCreateParaId(int id, bool reuse, int LeftIndent, int RightIndent, int FirstIndent, int TabId, int BoxId, int AuxId,
			int shading, int PFlags, int SpaceBefore, int SpaceAfter, int SpaceBetween, int flags)
		{
			return TerCreateParaIdEx(id, reuse, LeftIndent, RightIndent, FirstIndent, TabId, BoxId, AuxId, shading, PFlags,
				SpaceBefore, SpaceAfter, SpaceBetween, flags, 0, Color.White);
		}

		public int TerCreateParaIdEx(int id, bool reuse, int LeftIndent, int RightIndent, int FirstIndent, int TabId, int BoxId, int AuxId,
			int shading, int PFlags, int SpaceBefore, int SpaceAfter, int SpaceBetween, int flags, int BulletId, Color BkColor)
		{
			TerPara p = new TerPara
			{
				LeftIndent = LeftIndent, RightIndent = RightIndent, FirstIndent = FirstIndent, TabId = TabId, BoxId = BoxId, AuxId = AuxId,
				shading = shading, PFlags = PFlags, SpaceBefore = SpaceBefore, SpaceAfter = SpaceAfter, SpaceBetween = SpaceBetween,
				flags = flags, BulletId = BulletId, BkColor = BkColor, Aux1Id = NextParaAux1Id
			};
			NextParaAux1Id = 0;
			if (id >= 0 && id < paras.Count)
			{
				paras[id] = p;
				return id;
			}
			return FindOrAddPara(p, reuse);
		}

		public bool TerSetNextParaAux1Id(int aux) { NextParaAux1Id = aux; return true; }

		public bool TerGetParaInfo(int line, out int LeftIndent, out int RightIndent, out int FirstIndent, out int TabId, out int BoxId,
			out int AuxId, out int shading, out int PFlags, out int SpaceBefore, out int SpaceAfter, out int SpaceBetween, out int flags)
		{
			TerPara p = ValidLine(line) ? paras[lines[line].para] : new TerPara();
			LeftIndent = p.LeftIndent; RightIndent = p.RightIndent; FirstIndent = p.FirstIndent; TabId = p.TabId; BoxId = p.BoxId;
			AuxId = p.AuxId; shading = p.shading; PFlags = p.PFlags; SpaceBefore = p.SpaceBefore; SpaceAfter = p.SpaceAfter;
			SpaceBetween = p.SpaceBetween; flags = p.flags;
			return ValidLine(line);
		}

		// flags: 1 ends a paragraph, 2 ends a cell or row, 4 starts a paragraph, 128 in a table cell, 256 a rule line
		public bool TerGetLineInfo(int line, out int LeftIndent, out int FirstIndent, out int RightIndent, out int ParaId, out int CellId,
			out int LineLen, out int LineFlags, out int BulletId)
		{
			LeftIndent = FirstIndent = RightIndent = ParaId = CellId = LineLen = LineFlags = BulletId = 0;
			if (!ValidLine(line)) return false;
			TerLine l = lines[line];
			TerPara p = paras[l.para];
			LeftIndent = p.LeftIndent; FirstIndent = p.FirstIndent; RightIndent = p.RightIndent; ParaId = l.para; CellId = l.cell;
			LineLen = l.text.Length; BulletId = p.BulletId;
			char last = l.text.Length > 0 ? l.text[l.text.Length - 1] : (char)0;
			if (last == CellChar || last == RowChar) LineFlags |= 2;
			else if (last != LineChar || line == lines.Count - 1) LineFlags |= 1;
			if (line == 0 || !Ended(lines[line - 1]) || lines[line - 1].text[lines[line - 1].text.Length - 1] != LineChar) LineFlags |= 4;
			if (l.cell > 0) LineFlags |= 128;
			if (True(p.flags & 65776) && l.text.ToString().Trim(ParaChar, LineChar).Length == 0) LineFlags |= 256;
			return true;
		}

		public bool TerSetParaId(int first, int last, int pid)
		{
			if (pid < 0 || pid >= paras.Count) return false;
			SetParas(first, last, p => pid);
			return true;
		}

		public bool TerSetParaAuxId(int first, int last, int AuxId)
		{
			SetParas(first, last, p => { TerPara n = p.Copy(); n.AuxId = AuxId; return FindOrAddPara(n, true); });
			return true;
		}

		public bool TerSetParaSpacing(int SpaceBefore, int SpaceAfter, int SpaceBetween, bool repaint)
		{
			SetParas(-1, -1, p => { TerPara n = p.Copy(); n.SpaceBefore = SpaceBefore; n.SpaceAfter = SpaceAfter; n.SpaceBetween = SpaceBetween; return FindOrAddPara(n, true); });
			if (repaint) Invalidate();
			return true;
		}

		//*************************** lists and bullets ****************************

		internal static TerListLevel[] NewLevels()
		{
			TerListLevel[] l = new TerListLevel[9];
			for (int i = 0; i < 9; i++) l[i] = new TerListLevel();
			return l;
		}

		public int TerEditList(bool create, int ListId, bool delete, string name, bool hybrid, int flags)
		{
			if (create)
			{
				lists.Add(new TerList { level = NewLevels() });
				ListId = lists.Count - 1;
			}
			if (ListId <= 0 || ListId >= lists.Count || lists[ListId] == null) return -1;
			if (delete)
			{
				lists[ListId] = null;
				return ListId;
			}
			lists[ListId].name = name ?? "";
			lists[ListId].hybrid = hybrid;
			lists[ListId].flags = flags;
			return ListId;
		}

		public int TerEditListOr(bool create, int ListOrId, bool delete, int ListId, bool restart, int LevelCount)
		{
			if (create)
			{
				listOrs.Add(new TerListOr());
				ListOrId = listOrs.Count - 1;
			}
			if (ListOrId <= 0 || ListOrId >= listOrs.Count || listOrs[ListOrId] == null) return -1;
			if (delete)
			{
				listOrs[ListOrId] = null;
				return ListOrId;
			}
			TerListOr o = listOrs[ListOrId];
			o.ListId = ListId;
			o.restart = restart;
			o.LevelCount = Math.Max(0, Math.Min(9, LevelCount));
			for (int i = 0; i < o.LevelCount; i++)
				if (o.level[i] == null) o.level[i] = new TerListLevel();
			return ListOrId;
		}

		internal TerListLevel ListLevel(bool IsList, int id, int level)
		{
			if (level < 0 || level >= 9) return null;
			if (IsList) return id > 0 && id < lists.Count && lists[id] != null ? lists[id].level[level] : null;
			if (id <= 0 || id >= listOrs.Count || listOrs[id] == null || level >= listOrs[id].LevelCount) return null;
			return listOrs[id].level[level];
		}

		public bool TerEditListLevel(bool IsList, int id, int level, int start, int NumType, int flags, string text, int FontId, int indent)
		{
			TerListLevel l = ListLevel(IsList, id, level);
			if (l == null) return false;
			l.start = start; l.NumType = NumType; l.flags = flags; l.text = text ?? ""; l.FontId = FontId; l.indent = indent;
			return true;
		}

		public bool TerGetListLevelInfo(bool IsList, int id, int level, out int start, out int NumType, out int flags, out string text,
			out int FontId, out int indent)
		{
			TerListLevel l = ListLevel(IsList, id, level) ?? new TerListLevel();
			start = l.start; NumType = l.NumType; flags = l.flags; text = l.text; FontId = l.FontId; indent = l.indent;
			return ListLevel(IsList, id, level) != null;
		}

		public bool TerGetListInfo(int ListId, out string name, out int LevelCount, out int flags)
		{
			name = "";
			LevelCount = flags = 0;
			if (ListId <= 0 || ListId >= lists.Count || lists[ListId] == null) return false;
			name = lists[ListId].name;
			LevelCount = lists[ListId].level.Length;
			flags = lists[ListId].flags;
			return true;
		}

		public bool TerGetListOrInfo(int ListOrId, out int ListId, out int LevelCount, out int restart)
		{
			ListId = LevelCount = restart = 0;
			if (ListOrId <= 0 || ListOrId >= listOrs.Count || listOrs[ListOrId] == null) return false;
			ListId = listOrs[ListOrId].ListId;
			LevelCount = listOrs[ListOrId].LevelCount;
			restart = listOrs[ListOrId].restart ? 1 : 0;
			return true;
		}

		public int TerGetListId(string name)
		{
			for (int i = 1; i < lists.Count; i++)
				if (lists[i] != null && string.Compare(lists[i].name, name, true) == 0) return i;
			return -1;
		}

		public int TerCreateListBulletId(int ListOrId, int level)
		{
			return TerCreateListBulletId2(ListOrId, level, -1);
		}

		public int TerCreateListBulletId2(int ListOrId, int level, int StartAt)
		{
			if (ListOrId <= 0 || ListOrId >= listOrs.Count || listOrs[ListOrId] == null || level < 0 || level >= 9) return 0;
			for (int i = 1; i < bullets.Count; i++)
				if (!bullets[i].IsBullet && bullets[i].ListOrId == ListOrId && bullets[i].level == level && bullets[i].StartAt == StartAt) return i;
			bullets.Add(new TerBullet { ListOrId = ListOrId, level = level, StartAt = StartAt });
			return bullets.Count - 1;
		}

		// the list level a bullet shows: the override's own level, else the list's
		internal TerListLevel BulletLevel(TerBullet b)
		{
			if (b.IsBullet) return new TerListLevel { NumType = 23, text = "\u2022" };
			TerListLevel l = ListLevel(false, b.ListOrId, b.level);
			if (l == null) l = ListLevel(true, listOrs[b.ListOrId].ListId, b.level);
			return l ?? new TerListLevel();
		}

		public int TerGetBulletInfo2(int BulletId, int line, out bool IsBullet, out int NumType, out int level, out int start, out int ListOrId, out int StartAt)
		{
			IsBullet = false;
			NumType = level = start = ListOrId = StartAt = 0;
			if (BulletId == 0 && ValidLine(line)) BulletId = paras[lines[line].para].BulletId;
			if (BulletId <= 0 || BulletId >= bullets.Count) return 0;
			TerBullet b = bullets[BulletId];
			TerListLevel l = BulletLevel(b);
			IsBullet = b.IsBullet;
			NumType = l.NumType; level = b.level; start = l.start; ListOrId = b.ListOrId; StartAt = b.StartAt;
			return BulletId;
		}

		public bool TerGetBulletInfo(int BulletId, int line, out bool IsBullet, out int NumType, out int level, out int start, out int FontId)
		{
			int ListOrId, StartAt;
			BulletId = TerGetBulletInfo2(BulletId, line, out IsBullet, out NumType, out level, out start, out ListOrId, out StartAt);
			FontId = BulletId > 0 ? BulletLevel(bullets[BulletId]).FontId : 0;
			return BulletId > 0;
		}

		//*************************** tables ****************************

		internal bool ValidCell(int cell) { return cell > 0 && cell < cells.Count; }

		public int TerCreateCellId(bool NewRow, int PrevCell, int align, int indent, int height, int width, int PctWidth,
			int LeftWidth, int RightWidth, int TopWidth, int BotWidth, int RowSpan, int ColSpan, int flags)
		{
			TerRow row;
			if (NewRow || !ValidCell(PrevCell))
			{
				TerTable table = ValidCell(PrevCell) ? cells[PrevCell].row.table : new TerTable();
				row = new TerRow { table = table, align = align, indent = indent, height = height };
				table.rows.Add(row);
			}
			else row = cells[PrevCell].row;
			TerCell c = new TerCell { row = row, width = width, PctWidth = PctWidth, RowSpan = Math.Max(1, RowSpan), ColSpan = Math.Max(1, ColSpan), flags = flags };
			c.border[0] = LeftWidth; c.border[1] = RightWidth; c.border[2] = TopWidth; c.border[3] = BotWidth;
			cells.Add(c);
			row.cells.Add(cells.Count - 1);
			return cells.Count - 1;
		}

		public bool TerSetCellInfo(int cell, Color BkColor, int width)
		{
			if (!ValidCell(cell)) return false;
			cells[cell].BkColor = BkColor;
			if (width >= 0) cells[cell].width = width;
			return true;
		}

		public bool TerSetCellInfo2(int cell, Color BkColor, int padding, int ParentCell)
		{
			if (!ValidCell(cell)) return false;
			cells[cell].BkColor = BkColor;
			cells[cell].padding = padding;
			cells[cell].row.table.ParentCell = ParentCell;
			return true;
		}

		public bool TerSetCellBorderColor(int cell, Color left, Color top, Color right, Color bottom)
		{
			if (!ValidCell(cell)) return false;
			cells[cell].BorderColor = new Color[] { left, right, top, bottom };
			return true;
		}

		public bool TerTableOutlineBorder(int cell, int width, Color color, bool repaint)
		{
			if (!ValidCell(cell)) return false;
			cells[cell].row.table.OutlineWidth = width;
			cells[cell].row.table.OutlineColor = color;
			if (repaint) Invalidate();
			return true;
		}

		// The table of a cell (the cursor's when -1) gets a width: twips, or a percentage when negative.
		public bool TerSetHtmlTblWidth(int cell, int width)
		{
			if (cell < 0) cell = lines[state.CurLine].cell;
			if (!ValidCell(cell)) return false;
			cells[cell].row.table.width = width;
			return true;
		}

		// Rows with fewer columns than the table has are widened at their last cell.
		public bool TerEquateHtmlTable(int cell, int cols)
		{
			if (!ValidCell(cell)) return false;
			TerTable t = cells[cell].row.table;
			t.cols = cols;
			foreach (TerRow r in t.rows)
			{
				int n = 0;
				foreach (int c in r.cells) n += cells[c].ColSpan;
				if (n < cols && r.cells.Count > 0) cells[r.cells[r.cells.Count - 1]].ColSpan += cols - n;
			}
			return true;
		}

		// Cells without a width share what the table width (or the window) leaves them, per row.
		public bool TerAdjustHtmlTable()
		{
			int WinWidth = Math.Max(1, ClientSize.Width) * 15;		// twips at 96 dpi
			HashSet<TerTable> done = new HashSet<TerTable>();
			for (int i = 1; i < cells.Count; i++)
			{
				TerTable t = cells[i].row.table;
				if (!done.Add(t)) continue;
				int total = t.width > 0 ? t.width : (t.width < 0 ? WinWidth * Math.Min(100, -t.width) / 100 : WinWidth);
				foreach (TerRow r in t.rows)
				{
					int used = 0, free = 0;
					foreach (int c in r.cells)
					{
						TerCell x = cells[c];
						int pct = x.PctWidth > 0 ? x.PctWidth : (x.width < 0 ? -x.width : 0);
						x.ActWidth = pct > 0 ? total * pct / 100 : x.width;
						if (x.ActWidth > 0) used += x.ActWidth;
						else free++;
					}
					foreach (int c in r.cells)
						if (cells[c].ActWidth <= 0) cells[c].ActWidth = Math.Max(0, total - used) / free;
				}
			}
			return true;
		}

		//*************************** pictures and controls ****************************

		internal bool IsObject(int id) { return ValidFont(id) && True(fonts[id].style & PictStyle); }

		// A new object entry: the default font's look, with the picture style bit.
		internal int NewObject()
		{
			TerFont f = fonts[0].Copy();
			f.style = PictStyle;
			f.FieldId = f.AuxId = f.Aux1Id = 0;
			f.FieldCode = "";
			fonts.Add(f);
			return fonts.Count - 1;
		}

		public int TerInsertPictureFile(string file, bool embed, int align, bool insert)
		{
			Image img;
			try
			{
				using (Image src = Image.FromFile(file)) img = new Bitmap(src);
			}
			catch (Exception)
			{
				ReplaceId = -1;
				return 0;
			}
			// a picture named by TerSetFontId is replaced under its own id
			int id = IsObject(ReplaceId) ? ReplaceId : NewObject();
			TerFont f = fonts[id];
			f.pict = img;
			f.size = img.Size;
			f.LinkName = file;
			f.PictAlign = align;
			f.embed = embed;
			if (id == ReplaceId)
			{
				if (BkPictId == id) BackgroundImage = img;
				state.modified = true;
			}
			ReplaceId = -1;
			if (insert) TerInsertObjectId(id, false);
			return id;
		}

		public int TerInsertControl(Control ctl, string CtlClass, int type, int CtlId, bool repaint)
		{
			if (ctl == null) return 0;
			int id = NewObject();
			TerFont f = fonts[id];
			f.ctl = ctl;
			f.CtlClass = CtlClass ?? "";
			f.CtlType = type;
			f.CtlId = CtlId;
			f.PictAux = CtlId;
			f.size = ctl.Size;
			if (repaint) Invalidate();
			return id;
		}

		public bool TerSetPictInfo(int pict, int flags, int align, int aux)
		{
			if (!IsObject(pict)) return false;
			fonts[pict].style = flags | PictStyle;
			fonts[pict].PictAlign = align;
			fonts[pict].PictAux = aux;
			return true;
		}

		// For a text font: its style, an empty rectangle and its aux id.
		public bool TerGetPictInfo(int id, out int flags, out Rectangle rect, out int align, out int aux)
		{
			flags = align = aux = 0;
			rect = Rectangle.Empty;
			if (!ValidFont(id)) return false;
			TerFont f = fonts[id];
			flags = f.style;
			if (IsObject(id))
			{
				rect = new Rectangle(Point.Empty, f.size);
				align = f.PictAlign;
				aux = f.PictAux;
			}
			else aux = f.AuxId;
			return true;
		}

		// Width and height in pixels; -1 keeps one.
		public bool TerSetPictSize(int pict, int width, int height)
		{
			if (!IsObject(pict)) return false;
			TerFont f = fonts[pict];
			if (width >= 0) f.size.Width = width;
			if (height >= 0) f.size.Height = height;
			if (f.ctl != null) f.ctl.Size = f.size;
			return true;
		}

		public bool TerSetPictPctWidth(int pict, int pct)
		{
			if (!IsObject(pict)) return false;
			fonts[pict].PctWidth = pct;
			return true;
		}

		public bool TerSetPictFrame(int pict, int align, bool repaint)
		{
			if (!IsObject(pict)) return false;
			fonts[pict].FrameAlign = align;
			if (repaint) Invalidate();
			return true;
		}

		public bool TerSetPictMapId(int pict, int MapId)
		{
			if (!IsObject(pict)) return false;
			fonts[pict].MapId = MapId;
			return true;
		}

		public int TerGetPictMapId(int pict) { return IsObject(pict) ? fonts[pict].MapId : 0; }

		public bool TerPictLinkName(int pict, bool get, ref string name)
		{
			if (!IsObject(pict) || fonts[pict].pict == null) return false;
			if (get) name = fonts[pict].LinkName;
			else fonts[pict].LinkName = name ?? "";
			return true;
		}

		// Saves a picture; a format without an encoder here is saved as PNG.
		public bool TerSavePict(int pict, string file, ImageFormat format)
		{
			if (!IsObject(pict) || fonts[pict].pict == null) return false;
			if (!ImageCodecInfo.GetImageEncoders().Any(c => c.FormatID == format.Guid)) format = ImageFormat.Png;
			try
			{
				fonts[pict].pict.Save(file, format);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		//*************************** image maps ****************************

		internal bool ValidMap(int map) { return map > 0 && map <= maps.Count; }

		public int TerCreateImageMap(string name)
		{
			maps.Add(new TerMap { name = name ?? "" });
			return maps.Count;
		}

		public int TerImageMapNameToId(string name)
		{
			for (int i = 0; i < maps.Count; i++)
				if (string.Compare(maps[i].name, name, true) == 0) return i + 1;
			return 0;
		}

		public int TerAddImageMapRect(int map, string name, string href, string target, int left, int top, int right, int bottom)
		{
			if (!ValidMap(map)) return -1;
			maps[map - 1].rects.Add(new TerMapRect { name = name ?? "", href = href ?? "", target = target ?? "", rect = Rectangle.FromLTRB(left, top, right, bottom) });
			return maps[map - 1].rects.Count - 1;
		}

		// Rectangle -1 is the one under the last mouse click, else the first.
		internal TerMapRect MapRect(int map, int idx)
		{
			if (!ValidMap(map)) return null;
			List<TerMapRect> r = maps[map - 1].rects;
			if (idx < 0)
				for (idx = r.Count - 1; idx > 0; idx--)
					if (r[idx].rect.Contains(state.MouseX, state.MouseY)) break;
			return idx < r.Count ? r[idx] : null;
		}

		public bool TerGetImageMapRectInfo(int map, int idx, out string name, out string href, out string target, out int left, out int top, out int right, out int bottom)
		{
			TerMapRect r = MapRect(map, idx) ?? new TerMapRect();
			name = r.name; href = r.href; target = r.target;
			left = r.rect.Left; top = r.rect.Top; right = r.rect.Right; bottom = r.rect.Bottom;
			return MapRect(map, idx) != null;
		}

		public bool TerSetMapRectInfo(int map, int idx, string name, string href, string target)
		{
			TerMapRect r = MapRect(map, idx);
			if (r == null) return false;
			r.name = name ?? ""; r.href = href ?? ""; r.target = target ?? "";
			return true;
		}

		//*************************** hyperlinks ****************************

		internal bool IsLink(int id) { return ValidFont(id) && fonts[id].FieldId > 0; }

		// the run of characters around (line, col) that carry the same field code
		internal bool LinkRun(int line, int col, out int bl, out int bc, out int el, out int ec)
		{
			bl = el = line; bc = ec = col;
			if (!ValidLine(line) || col >= lines[line].font.Count || !IsLink(lines[line].font[col])) return false;
			string code = fonts[lines[line].font[col]].FieldCode;
			Func<int, int, bool> same = (l, c) => IsLink(lines[l].font[c]) && fonts[lines[l].font[c]].FieldCode == code;
			while (true)
			{
				if (bc > 0 && same(bl, bc - 1)) bc--;
				else if (bc == 0 && bl > 0 && lines[bl - 1].font.Count > 0 && same(bl - 1, lines[bl - 1].font.Count - 1)) { bl--; bc = lines[bl].font.Count - 1; }
				else break;
			}
			while (true)
			{
				if (ec + 1 < lines[el].font.Count && same(el, ec + 1)) ec++;
				else if (ec + 1 == lines[el].font.Count && el + 1 < lines.Count && lines[el + 1].font.Count > 0 && same(el + 1, 0)) { el++; ec = 0; }
				else break;
			}
			return true;
		}

		// The link code at a position: a field's code, or for a picture with an image map the
		// href and target of the map's rectangle under the mouse, "" for another picture marked as
		// hypertext (an input image); null when there is none.
		internal string LinkCode(int line, int col)
		{
			if (!ValidLine(line) || col < 0 || col >= lines[line].font.Count) return null;
			int f = lines[line].font[col];
			if (IsLink(f)) return fonts[f].FieldCode;
			TerMapRect r = IsObject(f) ? MapRect(fonts[f].MapId, -1) : null;
			if (r == null) return IsObject(f) && True(fonts[f].style & LinkStyleBit) ? "" : null;
			return "href=\"" + r.href + "\"" + (r.target.Length > 0 ? " target=\"" + r.target + "\"" : "");
		}

		public bool TerGetHypertextEx(out string text, out string code, bool select)
		{
			text = "";
			int bl, bc, el, ec;
			code = LinkCode(state.CurLine, state.CurCol);
			if (code == null)
			{
				code = "";
				return false;
			}
			LinkRun(state.CurLine, state.CurCol, out bl, out bc, out el, out ec);
			StringBuilder s = new StringBuilder();
			for (int l = bl; l <= el; l++)
				s.Append(lines[l].text.ToString(l == bl ? bc : 0, (l == el ? ec + 1 : lines[l].text.Length) - (l == bl ? bc : 0)));
			text = s.ToString();
			if (select)
			{
				state.HilightType = 2;
				state.HilightBegRow = bl; state.HilightBegCol = bc; state.HilightEndRow = el; state.HilightEndCol = ec + 1;
			}
			return true;
		}

		public bool TerUpdateHyperlinkCode(string code)
		{
			int bl, bc, el, ec;
			if (!LinkRun(state.CurLine, state.CurCol, out bl, out bc, out el, out ec)) return false;
			for (int l = bl; l <= el; l++)
				for (int c = l == bl ? bc : 0; c <= (l == el ? ec : lines[l].font.Count - 1); c++)
				{
					int f = lines[l].font[c];
					lines[l].font[c] = TerGetFieldFont(f, fonts[f].FieldId, code);
				}
			state.modified = true;
			return true;
		}

		public int TerInsertHyperlink(string text, string code, int pict, bool repaint)
		{
			if (ReadOnly) return -1;
			int id;
			if (text != null && text.Length > 0)
			{
				TerFont f = fonts[TerGetEffectiveFont()].Copy();
				if (True(f.style & PictStyle)) f = fonts[0].Copy();
				f.style |= LinkStyleBit | (state.LinkStyle & ~PictStyle);	// bit 128 of the link style is no font style
				f.TextColor = state.LinkColor;
				f.FieldId = HlinkField;
				f.FieldCode = code ?? "";
				f.Aux1Id = 0;
				f.AuxId = f.AuxId % 20 + 20;	// as the add-on tags its link fonts: their font slot plus 20
				id = FindOrAddFont(f);
			}
			else if (IsObject(pict))
			{
				id = pict;
				fonts[id].style |= LinkStyleBit;
				TerSetFontField(id, HlinkField, code);
				text = ObjChar.ToString();
			}
			else return -1;
			if (!TerInsertText(text, id, -1, repaint)) return -1;
			return id;
		}

		// Finds, from (line, pos) on, the first character of a field whose code holds one of two strings.
		public bool TerFindHlinkField(string s1, string s2, ref int line, ref int pos)
		{
			for (int l = Math.Max(0, line); l < lines.Count; l++)
				for (int c = l == line ? Math.Max(0, pos) : 0; c < lines[l].font.Count; c++)
				{
					int f = lines[l].font[c];
					if (!IsLink(f)) continue;
					string code = fonts[f].FieldCode;
					if ((s1 != null && s1.Length > 0 && code.IndexOf(s1, StringComparison.OrdinalIgnoreCase) >= 0)
						|| (s2 != null && s2.Length > 0 && code.IndexOf(s2, StringComparison.OrdinalIgnoreCase) >= 0))
					{
						line = l;
						pos = c;
						return true;
					}
				}
			return false;
		}

		//*************************** mouse ****************************

		protected override void OnMouseDown(MouseEventArgs e)
		{
			state.MouseX = e.X;
			state.MouseY = e.Y;
			base.OnMouseDown(e);
		}

		// A click with the cursor on link text or an image map raises Hypertext with the link's code.
		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			string code = LinkCode(state.CurLine, state.CurCol);
			if (Hypertext == null || code == null) return;
			TextControl.StrHyperlink link = new TextControl.StrHyperlink { code = code };
			Hypertext(this, ref link);
		}

		//*************************** rich text files ****************************

		// Reads an .rtf file: WinForms' RichTextBox parses it and its runs are copied into the model.
		// The breaks, indents and bullets come from the file's own words (RtfParaWords).
		public bool ReadTerFile(string file)
		{
			if (file == null || !File.Exists(file)) return false;
			List<char> breaks = new List<char>();
			List<int[]> props = new List<int[]>();
			using (RichTextBox rtb = new RichTextBox())
			{
				try
				{
					rtb.Rtf = RtfParaWords(File.ReadAllText(file, Encoding.GetEncoding(28591)), breaks, props);
				}
				catch (Exception)
				{
					return false;
				}
				ClearDocument();
				string text = rtb.Text;
				int para = 0, font = 0, n = 0, k = 0;		// n breaks and k paragraphs passed
				char c = ParaChar;
				for (int i = 0; i < text.Length; i++)
				{
					rtb.Select(i, 1);
					if (c == ParaChar) para = RtfPara(rtb, props[Math.Min(k, props.Count - 1)]);
					font = RtfFont(rtb);
					c = text[i] == '\n' ? (n < breaks.Count ? breaks[n++] : ParaChar) : text[i] == '\t' ? ' ' : text[i];
					if (c == ParaChar) k++;
					TerAppendTextEx(c.ToString(), font, para, 0, -1, false);
				}
			}
			DocName = file;
			state.modified = false;
			state.CurLine = state.CurCol = 0;
			Invalidate();
			return true;
		}

		// Mono's RichTextBox gives \par, \line and \page alike as '\n', keeps no paragraph indents or
		// bullets, and a \li makes it drop the fonts of the text before it. So the breaks (in order) and
		// each paragraph's left, first and right indent and bullet (\pnlvlblt) are read from the
		// words here, and the RichTextBox gets the text without \li.
		internal static string RtfParaWords(string rtf, List<char> breaks, List<int[]> props)
		{
			int[] p = new int[4];
			foreach (Match m in Regex.Matches(rtf, @"\\([a-z]+|.)(-?\d+)?"))
			{
				string word = m.Groups[1].Value;
				int n = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0;
				if (word == "pard") p = new int[4];
				else if (word == "li") p[0] = n;
				else if (word == "fi") p[1] = n;
				else if (word == "ri") p[2] = n;
				else if (word == "pnlvlblt") p[3] = 1;
				else if (word == "line") breaks.Add(LineChar);
				else if (word == "page") breaks.Add(PageChar);
				else if (word == "par")
				{
					breaks.Add(ParaChar);
					props.Add((int[])p.Clone());
				}
			}
			props.Add(p);
			return Regex.Replace(rtf, @"\\li-?\d+ ?", "");
		}

		internal int RtfFont(RichTextBox rtb)
		{
			Font f = rtb.SelectionFont ?? rtb.Font;
			int style = (f.Underline ? (int)TextControl.FS.UNDERLINE : 0) | (f.Bold ? (int)TextControl.FS.BOLD : 0) | (f.Italic ? (int)TextControl.FS.ITALIC : 0) | (f.Strikeout ? (int)TextControl.FS.STRIKE : 0);
			if (rtb.SelectionCharOffset > 0) style |= (int)TextControl.FS.SUPER;
			else if (rtb.SelectionCharOffset < 0) style |= (int)TextControl.FS.SUB;
			Color fg = Color.FromArgb(255, rtb.SelectionColor);
			return TerCreateFont3(-1, true, f.OriginalFontName ?? f.Name, (int)Math.Round(f.SizeInPoints), style, fg, Color.White, 0, 0, 0, 0, 0, 1);
		}

		// p: left, first and right indent (twips) and bullet, as RtfParaWords read them
		internal int RtfPara(RichTextBox rtb, int[] p)
		{
			int flags = rtb.SelectionAlignment == HorizontalAlignment.Center ? (int)TextControl.FJ.CENTER
				: rtb.SelectionAlignment == HorizontalAlignment.Right ? (int)TextControl.FJ.RIGHT : 0;
			int bullet = 0;
			if (True(p[3]))
			{
				bullets.Add(new TerBullet { IsBullet = true });
				bullet = bullets.Count - 1;
				flags |= 8;
			}
			return TerCreateParaIdEx(-1, true, p[0], p[2], p[1], 0, 0, 0, 0, 0, 0, 0, 0, flags, bullet, Color.White);
		}
	}
}
