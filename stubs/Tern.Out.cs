// Tern.Out.cs: the getters of the editor stand-in that only the HTML writer (src/COut.cs) calls,
// over the document model of Tern.cs: a cell's table, row and look, the side a picture floats to
// and an image map's name. Part of the plain stand-in for the editor control that cannot be had;
// these calls read the model and change nothing.
using System.Drawing;

namespace CalvoTia.TE
{
	public partial class Tern
	{
		// The table of a cell: its id (its first cell), the cell it stands in (0 at the top level),
		// its width (twips, a percentage when negative) and the alignment of its rows.
		public bool TerGetTableInfo(int cell, out int TableId, out int ParentCell, out int width, out int align)
		{
			TableId = ParentCell = width = align = 0;
			if (!ValidCell(cell)) return false;
			TerTable t = cells[cell].row.table;
			TableId = t.rows[0].cells[0];
			ParentCell = t.ParentCell;
			width = t.width;
			align = t.rows[0].align;
			return true;
		}

		// A cell: its row (the row's first cell), the cell after it in the row (0 after the last),
		// its spans, width (twips), background, flags, left border width and padding (-1 for none).
		public bool TerGetCellInfo(int cell, out int RowId, out int NextCell, out int RowSpan, out int ColSpan, out int width,
			out Color BkColor, out int flags, out int border, out int padding)
		{
			RowId = NextCell = RowSpan = ColSpan = width = flags = border = padding = 0;
			BkColor = Color.White;
			if (!ValidCell(cell)) return false;
			TerCell c = cells[cell];
			int i = c.row.cells.IndexOf(cell);
			RowId = c.row.cells[0];
			NextCell = i + 1 < c.row.cells.Count ? c.row.cells[i + 1] : 0;
			RowSpan = c.RowSpan; ColSpan = c.ColSpan; width = c.width; BkColor = c.BkColor; flags = c.flags;
			border = c.border[0]; padding = c.padding;
			return true;
		}

		// The side a picture floats to: 1 left, 2 right, 0 none.
		public int TerGetPictFrame(int pict) { return IsObject(pict) ? fonts[pict].FrameAlign : 0; }

		// The name of an image map (numbered from 1); false past the last one.
		public bool TerGetImageMapName(int map, out string name)
		{
			name = ValidMap(map) ? maps[map - 1].name : "";
			return ValidMap(map);
		}
	}
}
