global using HtmlWindow = CalvoTia.HT.HyperTextWindow;
using System;
using System.Drawing;
using System.Windows.Forms;
using CalvoTia.TE;

namespace CalvoTia.HT
{
	/// <summary>
	/// Base of the helpers (CEdit, CImg, CInit, CMisc, HtmlReader, COut, CMnu, CScr). The window is
	/// reached as e, HostDocument or Owner and the editor control as tern or TextEditor. A call that
	/// names a method of another helper is forwarded to that helper through the fields SetRef fills.
	/// </summary>
	internal class HtmlImportOp : HtmlEngine
	{
		internal HtmlImportOp(HtmlWindow Htn) : base(Htn)
		{
		}

		internal HtmlWindow e { get { return Owner; } }
		internal HtmlWindow HostDocument { get { return Owner; } }
		internal Tern TextEditor { get { return tern; } }

		internal bool True(long x) { return x != 0; }

		internal struct RECT
		{
			internal int left;
			internal int top;
			internal int right;
			internal int bottom;
		}

		internal struct TEXTMETRIC
		{
			internal int tmHeight;
			internal int tmAveCharWidth;
		}

		internal class Win32 : CalvoTia.TE.Win32
		{
			internal static bool GetTextMetrics(IntPtr hDC, out TEXTMETRIC tm)
			{
				return GetTextMetrics(hDC, out tm.tmHeight, out tm.tmAveCharWidth);
			}
		}

		// forwards to the helper that holds the method
		internal bool HtsInit(bool standalone, string ScriptWinPath, string ScriptParentWinPath, string ScriptClassSuffix, int ScriptObj) { return init.HtsInit(standalone, ScriptWinPath, ScriptParentWinPath, ScriptClassSuffix, ScriptObj); }
		internal bool TernClosing() { return init.TernClosing(); }

		internal int RetrieveFont(int font, int style, Color TextColor, Color TextBkColor, bool InAnchor, int FontSize, int PointSize, string FontFace, int CharSet) { return misc.RetrieveFont(font, style, TextColor, TextBkColor, InAnchor, FontSize, PointSize, FontFace, CharSet); }
		internal bool CallDialogBox(Form dlg) { return misc.CallDialogBox(dlg); }
		internal int GetFileLength(string FlName) { return misc.GetFileLength(FlName); }
		internal int SizeToPointSize(int size, int PointSize, int font) { return misc.SizeToPointSize(size, PointSize, font); }
		internal bool MakeHttpPath(string FileBase, string file, out string path) { return misc.MakeHttpPath(FileBase, file, out path); }
		internal int ToInt(string txt) { return misc.ToInt(txt); }
		internal double ToDouble(string txt) { return misc.ToDouble(txt); }
		internal bool IsSameFile(string path1, string path2) { return misc.IsSameFile(path1, path2); }
		internal bool XlateHexChars(ref string str) { return misc.XlateHexChars(ref str); }
		internal int HexStrToDec(string str, int len) { return misc.HexStrToDec(str, len); }
		internal bool SetFrameTop(HtmlWindow e, HtmlWindow TopHtn) { return misc.SetFrameTop(e, TopHtn); }
		internal bool SetFrameParent(HtmlWindow e, HtmlWindow PrntHtn) { return misc.SetFrameParent(e, PrntHtn); }
		internal bool SetTopHtn(HtmlWindow e, HtmlWindow TopPtr) { return misc.SetTopHtn(e, TopPtr); }
		internal HtmlWindow GetWindowPointer(bool CheckTarget) { return misc.GetWindowPointer(CheckTarget); }
		internal int GetFlagListLevel(int flag) { return misc.GetFlagListLevel(flag); }
		internal int GetFlagListType(int flag) { return misc.GetFlagListType(flag); }
		internal int GetFlagHdr(int flag) { return misc.GetFlagHdr(flag); }
		internal int GetFlagMisc(int flag) { return misc.GetFlagMisc(flag); }
		internal bool SetFlagListLevel(ref int flag, int value) { return misc.SetFlagListLevel(ref flag, value); }
		internal bool SetFlagListType(ref int flag, int value) { return misc.SetFlagListType(ref flag, value); }
		internal bool SetFlagHdr(ref int flag, int value) { return misc.SetFlagHdr(ref flag, value); }
		internal bool SetFlagMisc(ref int flag, int value) { return misc.SetFlagMisc(ref flag, value); }
		internal bool OurPrintf(params object[] msg) { return misc.OurPrintf(msg); }
		internal bool DrawEval() { return misc.DrawEval(); }
		internal DialogResult ShowMessage(string msg1, string msg2, MessageBoxButtons buttons) { return misc.ShowMessage(msg1, msg2, buttons); }
		internal bool PrintError(string desc, int code) { return misc.PrintError(desc, code); }
		internal int SaveTag(int type, int id, string data1) { return misc.SaveTag(type, id, data1); }
		internal bool ResetTags() { return misc.ResetTags(); }

		internal bool SendFormData(int frm) { return edit.SendFormData(frm); }
		internal bool SetRuleParam(int width, int thickness, int align, ref int LeftIndent, ref int RightIndent, ref int FirstIndent, ref int SpaceBefore, ref int SpaceAfter, ref int SpaceBetween, ref int shading, ref int ParaFlags) { return edit.SetRuleParam(width, thickness, align, ref LeftIndent, ref RightIndent, ref FirstIndent, ref SpaceBefore, ref SpaceAfter, ref SpaceBetween, ref shading, ref ParaFlags); }
		internal bool GetNewListName(int counter, out string name) { return edit.GetNewListName(counter, out name); }

		internal bool CalcFrameSizes(ClsFrame FrameSet) { return Input.CalcFrameSizes(FrameSet); }
		internal bool ResizeFrames(ClsFrame FrameSet) { return Input.ResizeFrames(FrameSet); }
		internal bool ExpandFields() { return Input.ExpandFields(); }
		internal bool ExpandForms() { return Input.ExpandForms(); }
		internal bool ExtractHtmlAttrib(string args, string locate, out string OutText) { return Input.ExtractHtmlAttrib(args, locate, out OutText); }
		internal bool ImportHtmlField(ClsHtmlGroup group, bool InHtmlRead, bool repaint) { return Input.ImportHtmlField(group, InHtmlRead, repaint); }
		internal int InsertHtmlPict(string pFile, int align) { return Input.InsertHtmlPict(pFile, align); }

		internal void LoadScriptEngine() { Scripting.LoadScriptEngine(); }
		internal void InitScript() { Scripting.InitScript(); }
		internal void BuildWinObject() { Scripting.BuildWinObject(); }
		internal void BuildScript(string text, bool NewLine) { Scripting.BuildScript(text, NewLine); }
		internal void LoadScript() { Scripting.LoadScript(); }
		internal void AddFormToScript(int FormNo) { Scripting.AddFormToScript(FormNo); }

		internal int GetDeviceCaps(IntPtr hDC, int index) { return Win32.GetDeviceCaps(hDC, index); }
		internal IntPtr SelectObject(IntPtr hDC, IntPtr hObj) { return Win32.SelectObject(hDC, hObj); }
		internal bool MessageBeep(int type) { return Win32.MessageBeep(type); }

		/// <summary>
		/// A COLORREF is 0x00BBGGRR: ToColor(0xffff00) is aqua.
		/// </summary>
		internal Color ToColor(int rgb)
		{
			return Color.FromArgb(rgb & 0xff, (rgb >> 8) & 0xff, (rgb >> 16) & 0xff);
		}

		/// <summary>
		/// Compares red, green and blue only, as a COLORREF holds them: a named colour equals the same
		/// value made from numbers, and the empty colour equals black.
		/// </summary>
		internal bool IsSameColor(Color color1, Color color2)
		{
			return (color1.ToArgb() & 0xffffff) == (color2.ToArgb() & 0xffffff);
		}

		/// <summary>
		/// True when the paragraph of the line carries a bullet (paragraph flag 8).
		/// </summary>
		internal bool LineIsBullet(int line)
		{
			int ParaFlags;
			if (!tern.TerGetParaInfo(line, out SkipInt, out SkipInt, out SkipInt, out SkipInt, out SkipInt, out SkipInt,
				out SkipInt, out SkipInt, out SkipInt, out SkipInt, out SkipInt, out ParaFlags))
				return false;
			return True(ParaFlags & (int)HTS_SET_PARA_FLAGS.BULLET);
		}

		/// <summary>
		/// Index in InField of the first form field whose control stands on the line, or -1. The
		/// control object keeps the field's CtlId as its field value.
		/// </summary>
		internal int FindFirstFormField(int line)
		{
			int[] fonts;
			int i, j, len, CtlId;
			len = tern.TerGetLine(line, out SkipStr, out fonts);
			for (j = 0; j < len; j++)
			{
				tern.TerGetPictInfo(fonts[j], out SkipInt, out SkipRectangle, out SkipInt, out CtlId);
				for (i = 0; i < Owner.TotalFields; i++)
					if (Owner.InField[i].ctl != null && Owner.InField[i].CtlId == CtlId)
						return i;
			}
			return -1;
		}

		/// <summary>
		/// Pads the row with empty cells where cells of the rows above still span down, each as
		/// wide as the spanning cell.
		/// </summary>
		internal bool CreateColSpanCells(ClsHtmlIn html)
		{
			ClsHtmlTable pTable = Input.GetTablePtr(html);
			int SaveWidth = pTable.CellWidth, SaveRowSpan = pTable.RowSpan, SaveColSpan = pTable.ColSpan;

			while (pTable.CurCol < MAX_COLS && pTable.TblRowSpan[pTable.CurCol] > 0)
			{
				pTable.TblRowSpan[pTable.CurCol]--;
				pTable.CellWidth = pTable.TblRowSpanWidth[pTable.CurCol];
				pTable.RowSpan = 1;
				pTable.ColSpan = Math.Max(1, pTable.TblColSpan[pTable.CurCol]);
				if (!Input.SetCellId(html) || !Input.SendMarker(html, CH_ENDCELL, false)) return false;
				pTable.CurCol += pTable.ColSpan;
			}
			pTable.CellWidth = SaveWidth;
			pTable.RowSpan = SaveRowSpan;
			pTable.ColSpan = SaveColSpan;
			return true;
		}

		/// <summary>
		/// Asks for a file name with the open or save dialog. Returns the chosen filter index (1 for
		/// the first), 0 when cancelled.
		/// </summary>
		internal int GetFileName(bool open, ref string file, string ext, string filter)
		{
			FileDialog dlg = open ? (FileDialog)new OpenFileDialog() : new SaveFileDialog();
			using (dlg)
			{
				dlg.Filter = filter.TrimEnd('|');
				dlg.DefaultExt = ext;
				dlg.FileName = file;
				if (dlg.ShowDialog() != DialogResult.OK) return 0;
				file = dlg.FileName;
				return dlg.FilterIndex;
			}
		}
	}
}
