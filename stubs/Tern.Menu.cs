// Tern.Menu: the editor calls the HTML add-on's menu (src/CMnu.cs) runs where no add-on method does
// the work. Part of the plain stand-in for the editor control that cannot be had (see Tern.cs),
// each call working on the stand-in's document model:
// - copy and cut put the selected text on the Windows Forms Clipboard (cut then deletes it; a
//   selection across cell or row marks is not cut, to keep the table whole);
// - paragraph alignment of the selected paragraphs;
// - tables: a new table at the cursor, rows and columns inserted before or after the cursor's,
//   or deleted (a new row or column copies the look of the cursor's; no layout is redone);
// - the view flags for hidden text and paragraph marks (the stand-in paints neither);
// - printing, print preview and page setup through System.Drawing.Printing, as plain text lines
//   in the default font: no printer, page layout or picture output is rebuilt.
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Text;
using System.Windows.Forms;

namespace CalvoTia.TE
{
	public partial class Tern
	{
		internal bool HiddenTextShown, ParaMarksShown;
		internal PrintDocument PrintDoc;

		//*************************** clipboard ****************************

		// The selected columns b..e-1 of a line of the (normalized) selection.
		internal void SelectedCols(int l, out int b, out int e)
		{
			int len = lines[l].text.Length;
			b = l == state.HilightBegRow ? Math.Min(state.HilightBegCol, len) : 0;
			e = l == state.HilightEndRow ? Math.Max(b, Math.Min(state.HilightEndCol, len)) : len;
		}

		// The selected text as the editor holds it; empty without a selection.
		internal string SelectedText()
		{
			int b, e;
			TerNormalizeBlock();
			if (state.HilightType == 0) return "";
			StringBuilder s = new StringBuilder();
			for (int l = state.HilightBegRow; l <= state.HilightEndRow && l < lines.Count; l++)
			{
				SelectedCols(l, out b, out e);
				s.Append(lines[l].text.ToString(b, e - b));
			}
			return s.ToString();
		}

		public bool TerCopy()
		{
			string text = SelectedText().Replace(ObjChar.ToString(), "").Replace(CellChar, '\t').Replace(PageChar, '\f')
				.Replace(ParaChar.ToString(), "\r\n").Replace(RowChar.ToString(), "\r\n").Replace(LineChar, '\n');
			if (text.Length == 0) return false;
			Clipboard.SetText(text);
			return true;
		}

		public bool TerCut()
		{
			string text = SelectedText();
			if (ReadOnly || text.IndexOf(CellChar) >= 0 || text.IndexOf(RowChar) >= 0 || !TerCopy()) return false;
			int b, e, bl = state.HilightBegRow;
			for (int l = Math.Min(state.HilightEndRow, lines.Count - 1); l >= bl; l--)
			{
				SelectedCols(l, out b, out e);
				lines[l].text.Remove(b, e - b);
				lines[l].font.RemoveRange(b, e - b);
			}
			state.HilightType = 0;
			state.CurLine = bl;
			state.CurCol = state.HilightBegCol;
			FixLine(bl);
			state.modified = true;
			Invalidate();
			return true;
		}

		//*************************** paragraphs ****************************

		// Sets one alignment flag (TextControl.FJ) on the selected paragraphs, or the cursor's.
		public bool TerSetParaAlign(int flag, bool repaint)
		{
			const int AllAlign = (int)(TextControl.FJ.LEFT | TextControl.FJ.RIGHT | TextControl.FJ.CENTER | TextControl.FJ.JUSTIFY);
			if (ReadOnly) return false;
			SetParas(-1, -1, p => { TerPara n = p.Copy(); n.flags = (n.flags & ~AllAlign) | flag; return FindOrAddPara(n, true); });
			if (repaint) Invalidate();
			return true;
		}

		//*************************** tables ****************************

		// The row holding the cursor, or null outside a table (or in read-only mode).
		internal TerRow CurRow()
		{
			int cell = lines[state.CurLine].cell;
			return !ReadOnly && ValidCell(cell) ? cells[cell].row : null;
		}

		internal bool EndsWith(int line, char c)
		{
			TerLine l = lines[line];
			return l.text.Length > 0 && l.text[l.text.Length - 1] == c;
		}

		// First and last line of a cell's text (a nested table's lines fall in between), without
		// the row mark the row's last cell carries.
		internal void CellLines(int cell, out int first, out int last)
		{
			first = last = -1;
			for (int i = 0; i < lines.Count; i++)
				if (lines[i].cell == cell && !EndsWith(i, RowChar))
				{
					if (first < 0) first = i;
					last = i;
				}
		}

		// The line of a row's mark: it carries the row's last cell.
		internal int RowMarkLine(int LastCell)
		{
			for (int i = 0; i < lines.Count; i++)
				if (lines[i].cell == LastCell && EndsWith(i, RowChar)) return i;
			return -1;
		}

		internal void RowLines(TerRow row, out int first, out int last)
		{
			CellLines(row.cells[0], out first, out last);
			last = Math.Max(last, RowMarkLine(row.cells[row.cells.Count - 1]));
		}

		// A mark line (cell or row end) of a cell, in a paragraph, put in the text at a line.
		internal void InsertMark(int at, char mark, int cell, int para)
		{
			TerLine l = new TerLine { cell = cell, para = para };
			l.text.Append(mark);
			l.font.Add(TerGetEffectiveFont());
			lines.Insert(at, l);
		}

		// A new cell of a row, at an index of its cells, with the look of another cell.
		internal int NewCell(TerCell look, TerRow row, int index)
		{
			TerCell c = new TerCell { row = row, width = look.width, PctWidth = look.PctWidth, flags = look.flags, padding = look.padding, BkColor = look.BkColor };
			c.border = (int[])look.border.Clone();
			c.BorderColor = (Color[])look.BorderColor.Clone();
			cells.Add(c);
			row.cells.Insert(index, cells.Count - 1);
			return cells.Count - 1;
		}

		internal bool TableDone(int line, bool repaint)
		{
			state.CurLine = line;
			state.CurCol = 0;
			state.HilightType = 0;
			if (lines.Count == 0) lines.Add(new TerLine());
			SyncControls();
			ClampCursor();
			state.modified = true;
			if (repaint) Invalidate();
			return true;
		}

		// A table of empty cells at the cursor, which goes to its first cell; a cursor within a
		// line first ends the paragraph there.
		public bool TerCreateTable(int rows, int cols, bool repaint)
		{
			if (ReadOnly || rows < 1 || cols < 1) return false;
			int line = state.CurLine, col = state.CurCol, parent = lines[line].cell, cell = 0;
			if (col > 0 || (line > 0 && EndsWith(line - 1, LineChar)))
			{
				InsertAt(ref line, ref col, ParaChar.ToString(), TerGetEffectiveFont());
				line = state.CurLine + 1;		// the paragraph mark ends the cursor's line
			}
			for (int r = 0, at = line; r < rows; r++)
			{
				for (int c = 0; c < cols; c++)
				{
					cell = TerCreateCellId(c == 0, cell, 0, 0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 0);
					InsertMark(at++, CellChar, cell, 0);
				}
				InsertMark(at++, RowChar, cell, 0);
			}
			cells[cell].row.table.ParentCell = parent;
			cells[cell].row.table.cols = cols;
			return TableDone(line, repaint);
		}

		// A row like the cursor's, before it or after it.
		public bool TerInsertTableRow(bool after, bool repaint)
		{
			TerRow row = CurRow();
			if (row == null) return false;
			int first, last;
			RowLines(row, out first, out last);
			TerRow NewRow = new TerRow { table = row.table, align = row.align, indent = row.indent, height = row.height };
			row.table.rows.Insert(row.table.rows.IndexOf(row) + (after ? 1 : 0), NewRow);
			int at = after ? last + 1 : first, para = lines[first].para;
			foreach (int c in row.cells)
				InsertMark(at++, CellChar, NewCell(cells[c], NewRow, NewRow.cells.Count), para);
			InsertMark(at, RowChar, NewRow.cells[NewRow.cells.Count - 1], para);
			return TableDone(at - NewRow.cells.Count, repaint);
		}

		public bool TerDeleteTableRow(bool repaint)
		{
			TerRow row = CurRow();
			if (row == null) return false;
			int first, last;
			RowLines(row, out first, out last);
			lines.RemoveRange(first, last - first + 1);
			row.table.rows.Remove(row);
			return TableDone(first, repaint);
		}

		// A cell in every row of the cursor's table, before or after the cursor's column (a shorter
		// row's last cell).
		public bool TerInsertTableCol(bool after, bool repaint)
		{
			TerRow row = CurRow();
			if (row == null) return false;
			int k = row.cells.IndexOf(lines[state.CurLine].cell), first, last, line = state.CurLine;
			foreach (TerRow r in row.table.rows)
			{
				int i = Math.Min(k, r.cells.Count - 1), src = r.cells[i], mark = RowMarkLine(src);
				CellLines(src, out first, out last);
				int cell = NewCell(cells[src], r, after ? i + 1 : i);
				InsertMark(after ? last + 1 : first, CellChar, cell, lines[first].para);
				if (after && mark >= 0) lines[mark + 1].cell = cell;	// the row mark carries the last cell
				if (r == row) line = after ? last + 1 : first;
			}
			if (row.table.cols > 0) row.table.cols++;
			return TableDone(line, repaint);
		}

		// Deletes the cursor's column; a row left without cells goes too.
		public bool TerDeleteTableCol(bool repaint)
		{
			TerRow row = CurRow();
			if (row == null) return false;
			int k = row.cells.IndexOf(lines[state.CurLine].cell), first, last, line = 0;
			foreach (TerRow r in row.table.rows.ToArray())
			{
				if (k >= r.cells.Count) continue;
				int cell = r.cells[k], mark = RowMarkLine(cell);
				if (r.cells.Count == 1)
					RowLines(r, out first, out last);
				else
					CellLines(cell, out first, out last);
				lines.RemoveRange(first, last - first + 1);
				r.cells.RemoveAt(k);
				if (r.cells.Count == 0) r.table.rows.Remove(r);
				else if (mark >= 0) lines[mark - (last - first + 1)].cell = r.cells[r.cells.Count - 1];
				if (r == row) line = first;
			}
			return TableDone(line, repaint);
		}

		//*************************** view ****************************

		public bool ShowHiddenText
		{
			get { return HiddenTextShown; }
			set { HiddenTextShown = value; Invalidate(); }
		}

		public bool ShowParaMarks
		{
			get { return ParaMarksShown; }
			set { ParaMarksShown = value; Invalidate(); }
		}

		//*************************** printing ****************************

		// The document as plain lines of text, a page at a time.
		internal PrintDocument Printout()
		{
			if (PrintDoc != null) return PrintDoc;
			int next = 0;
			PrintDoc = new PrintDocument();
			PrintDoc.BeginPrint += (s, ev) => next = 0;
			PrintDoc.PrintPage += (s, ev) =>
			{
				float y = ev.MarginBounds.Top;
				using (Font font = new Font(fonts[0].TypeFace, fonts[0].PointSize))
				{
					for (float h = font.GetHeight(ev.Graphics); next < lines.Count && y + h <= ev.MarginBounds.Bottom; next++, y += h)
						ev.Graphics.DrawString(lines[next].text.ToString().TrimEnd(ParaChar, LineChar, CellChar, RowChar, PageChar)
							.Replace(ObjChar.ToString(), ""), font, Brushes.Black, ev.MarginBounds.Left, y);
				}
				ev.HasMorePages = next < lines.Count;
			};
			return PrintDoc;
		}

		// Prints the document, after the print dialog when asked.
		public bool TerPrint(bool dialog)
		{
			using (PrintDialog dlg = new PrintDialog())
			{
				dlg.Document = Printout();
				if (dialog && dlg.ShowDialog() != DialogResult.OK) return false;
			}
			try
			{
				Printout().Print();
				return true;
			}
			catch (InvalidPrinterException)
			{
				return false;
			}
		}

		public bool TerPrintPreview()
		{
			using (PrintPreviewDialog dlg = new PrintPreviewDialog())
			{
				dlg.Document = Printout();
				dlg.ShowDialog();
			}
			return true;
		}

		public bool TerPageSetup()
		{
			using (PageSetupDialog dlg = new PageSetupDialog())
			{
				dlg.Document = Printout();
				return dlg.ShowDialog() == DialogResult.OK;
			}
		}
	}
}
