using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.IO;
using CalvoTia.TE;

namespace CalvoTia.HT
{
	/// <summary>some hts layer misc functions</summary>
	internal class CMisc : HtmlImportOp
	{
		internal CMisc(HtmlWindow Htn) : base(Htn)
		{}

		//-----------------------------------------------------------------
		internal HtmlWindow GetWindowPointer(bool CheckTarget)
		{
			if (e.TopHtn == null || !CheckTarget)
				return e;

			HtmlWindow ptr = e, ParentPtr, HtsPtr = null;
			string target;
			HtmlEngine.ClsFrame frame;
            HtmlWindow NextWnd = null;

			// Target, frame set and active window are always read from the top window. A top
			// window with IgnoreActiveWnd set, or any frame whose top window has it set, resolves
			// to itself.
			if (e == e.TopHtn)
			{	
                if (e.IgnoreActiveWnd)
                    return e;

                target   = e.TargetFrame;
                frame    = e.frame;
                NextWnd  = e.ActiveHtn;
			}
			else
			{
				ParentPtr = e.TopHtn;
                if (ParentPtr.IgnoreActiveWnd)
                    return ptr;
				target = ParentPtr.TargetFrame;
				frame   = ParentPtr.frame;
				NextWnd = ParentPtr.ActiveHtn;
			}
			
			// Named targets are resolved first: "_top", "_parent" and "_self" are matched without
			// regard to case, and any other name is searched in the frame tree of the top window.
			// An unresolved name falls through to the active-window rule below.
			if (target.Length > 0)
			{
				if (String.Compare(target, @"_top", true) == 0)
					HtsPtr = e.TopHtn;
				else if (String.Compare(target, @"_parent", true) == 0)
					HtsPtr = e.FrmParentHtn;
				else if (String.Compare(target, @"_self", true) == 0)
					HtsPtr = e;
				else
					HtsPtr = LocateFrameWin(e.TopHtn, frame, target);

				if (HtsPtr != null)
					return HtsPtr;

			}

			// Only the top window is redirected to its active frame. A child frame with no
			// matching target always resolves to itself.
			if ((e == e.TopHtn) && (NextWnd != null) && (NextWnd != e.TopHtn))
				return NextWnd;

			return e;
		}
//-----------------------------------------------------------------
		internal  HtmlWindow GetTopWindowPointer()
		{
			if (e == e.TopHtn || e.TopHtn == null)
				return e;
			return e.TopHtn;
		}

//-----------------------------------------------------------------
		/// <summary>Sets the default background color. This color may be overwritten  
		/// by specific document colors that may be in the loaded document. </summary>
        /// <param name="color"> A <see cref = "System.Drawing.Color" /> value that represents the backgound color</param>
		/// <returns>True if successful, false otherwise</returns> 

		static public bool HtsSetBkColor(Color color)
		{
			HtmlEngine.DefBkColor = color;
			return true;
		}

//-----------------------------------------------------------------
		internal bool CallDialogBox(Form dlg)
		{
			bool ret;
			ret = (DialogResult.OK == dlg.ShowDialog());
			dlg.Dispose();
			tern.Focus();
			return ret;
		}

//-----------------------------------------------------------------
		internal bool StuffListBox(Form form, ListBox box, string text, int val)
		{
			box.Items.Add(new HtmlEngine.ClsBox(text, val));
			return true;
		}

//-----------------------------------------------------------------
		internal bool CenterDlgBox(Form dlg)
		{
			int x, y;
			Point point = tern.PointToScreen(new Point(0,0));
			x = point.X + (tern.Width - dlg.Width) / 2;
			y = point.Y + (tern.Height - dlg.Height) / 2;
			dlg.Left = x;
			dlg.Top  = y;
			return true;
		}

//-----------------------------------------------------------------
// for non-internal files only!
		internal int GetFileLength(string FlName)
		{
			StreamReader file;
			Stream stream;
			int length = -1;

			try
			{
				file = new StreamReader(FlName);
			}
			catch (Exception)
			{
				return length;
			}
			stream = file.BaseStream;
			// Seeking to the end gives the length in bytes, or -1 when the file cannot be opened.
			// The cast limits the result to files under 2 GB.
			length = (int)stream.Seek(0, SeekOrigin.End);
			file.Close();
			return length;
		}

//-----------------------------------------------------------------

		/// <summary>
		/// returns name and path of current document
		/// </summary>
		/// <returns>path and filename string</returns>
		public string HtsGetFileName()
		{
			return e.FileName;
		}
//-----------------------------------------------------------------

		/// <summary>
		/// Set/Reset display flag options
		/// </summary>
		/// <param name="set">true to set, false to reset</param>
		/// <param name="flags"> 
		/// Some possible values:<br/>
		/// HTS_VIEWMODE - when HTS_VIEWMODE is set all documents that are loaded
		/// via HtsOpenFile() or HtsOpenDoc() are set for viewing only, no editing<br/>
		/// HTS_NO_CTRLM -  when HTS_NO_CTRLM is set HtmlWindow.CtrlMcontrol will not be called, this disables 
		///                 built-in editing<br/>
		/// See HTS_ constants for other possible flag options
		/// </param>
		public int	HtsSetFlags(bool set, int flags)
		{
 			if (set)
				e.HtsFlags |= flags;
			else
				e.HtsFlags = HtmlEngine.ResetUintFlag(ref e.HtsFlags, flags);
    		return e.HtsFlags;
		}

		//-----------------------------------------------------------------

		/// <summary>
		/// Set/Reset display flag options
		/// </summary>
		/// <param name="set">true to set, false to reset</param>
		/// <param name="flags"> 
		/// Some possible values:<br/>
		/// HTS2_ALLOW_WU_FORM - allow the same input field name in forms to exist simultaneously<br/>
		/// HTS2_NO_FORM_TAB - when enabled, the users can use tab key to move between form fields
		///                    in a document (or wnd frame)<br/>
		/// See HTS2_ constants for other possible flag options
		/// </param>
		public int	HtsSetFlags2(bool set, int flags)
		{
 			if (set)
				e.HtsFlags2 |= flags;
			else
				e.HtsFlags2 = HtmlEngine.ResetUintFlag(ref e.HtsFlags2, flags);
    		return e.HtsFlags2;
		}

		//-----------------------------------------------------------------
		internal int RetrieveFont(int font, int style, Color TextColor, Color TextBkColor, bool InAnchor,
			int size, int PointSize, string FontFace, int CurCharSet)
		{

			// The base font of a slot is created lazily the first time it is used. HtsSetFont
			// clears InUse, so the next call here creates it again with the new attributes.
			if (!e.HtsFont[font].InUse)
			{
				e.HtsFont[font].FontId = tern.TerCreateFont3(font, false, e.HtsFont[font].typeface,
					e.HtsFont[font].PointSize, e.HtsFont[font].style,
					e.HtsFont[font].TextColor, e.HtsFont[font].TextBkColor, 0, font, 1,
					0, 0, e.DocWinCharSet);

				if (e.HtsFont[font].FontId >= 0)
					e.HtsFont[font].InUse = true;
				else
					return 0;
			}

			bool DefFontFace;
			int RetFontId;
			DefFontFace = ((FontFace != null && FontFace.Length > 0) ? false : true);

			// A separate font is created when the request adds a style bit, sets a colour other
			// than the base colour (black foreground and white background count as "no change"),
			// is inside an anchor, gives a size, point size or face, or uses another character
			// set. Otherwise the shared base font of this slot is reused.
			if (((style & e.HtsFont[font].style) != style) ||
				(!IsSameColor(e.HtsFont[font].TextColor, TextColor) &&
				!IsSameColor(TextColor, Color.Black)) ||
				(!IsSameColor(e.HtsFont[font].TextBkColor, TextBkColor) &&
				!IsSameColor(TextBkColor, Color.White)) ||
				(InAnchor || True(size) ||
				True(PointSize) || !DefFontFace ||
				CurCharSet != e.DocWinCharSet))
			{

				style |= e.HtsFont[font].style;

				// Variant fonts are tagged with the slot number plus an offset: 20 for link-styled
				// text (bit 16384) and 40 for other anchor text. HtsSetFont and HtsSetLinkInfo
				// find these variants again through that tag.
				int newfont = font;
				if (True(style & 16384))
					newfont += 20;
				else if (InAnchor)
					newfont += 40;

				// The relative size is applied to the slot's point size. An explicit point size
				// takes precedence over it.
				int NewPointSize = SizeToPointSize(size, e.HtsFont[font].PointSize, font);
				if (True(PointSize))
					NewPointSize = PointSize;

				RetFontId = tern.TerCreateFont3(-1, true, 
					(DefFontFace) ? e.HtsFont[font].typeface : FontFace,
					NewPointSize,
					style,
					(IsSameColor(TextColor, Color.Black)) ? e.HtsFont[font].TextColor : TextColor,
					(IsSameColor(TextBkColor, Color.White)) ? e.HtsFont[font].TextBkColor : TextBkColor,
					0, newfont, 1,
					0, 0, CurCharSet);
				return RetFontId;
			}
			return e.HtsFont[font].FontId;
		}
		
		//-----------------------------------------------------------------
		// Size 0 - keep the given point size
		// Size 1 ... 7 - size relative to the base font size
		// Size 101 ... 107 - absolute size
		internal int SizeToPointSize(int size, int PointSize, int font)
		{
			bool absolute_size = false;
			if (size == 0)
				return PointSize;

			// The raw size code is stored with the next font created, so HtsSetFont can read it
			// back with TerGetFontAux1Id and recompute the point size when the base font changes.
			tern.TerSetNextFontAux1Id(size);

			if (size > 100)
			{
				size -= 100;
				absolute_size = true;
			}

			if (size > MAX_FONT_SIZE)
				size = MAX_FONT_SIZE;
			if (size < 1)
				size = 1;

			// Relative sizes shift the slot's point size by the table difference between the
			// requested size and BaseFontSize. For example, a size code of 5 with BaseFontSize 3
			// adds FontSize[4] - FontSize[2]. Codes above 7 are clamped to 7 and codes below 1 to
			// 1. Absolute sizes, and fonts outside slots 1 to 7, take the table value directly.
			if (absolute_size || (font < 1) || (font > 7))
				return HtmlEngine.FontSize[size-1];

			return PointSize + HtmlEngine.FontSize[size-1] - HtmlEngine.FontSize[e.BaseFontSize-1];
		}
	
		//-----------------------------------------------------------------
		internal int PointSizeToSize(int PointSize, int font)
		{
			int SizeBase;

			if (font < 0)
				font = 0;
			SizeBase = e.HtsFont[font].PointSize;

			// A point size equal to the slot's size means "unchanged", except while converting RTF
			// to HTML, where an absolute code is always produced.
			if (PointSize == SizeBase && !e.InRtfToHtml)
				return 0;

			// The largest table entry not above the point size is taken as an absolute size code
			// (101 to 107). A size smaller than every entry returns 0, the same as "unchanged".
			for (int j = 6; j >= 0; j--)
			{
				if (PointSize >= HtmlEngine.FontSize[j])
					return 100 + j+1;
			}
			return 0;
		}

//-----------------------------------------------------------------
		// Shows up the font select dialog box
		/// <summary>Display font selection form</summary>
		/// <param name="font"> The font that will be individually modified or -1 for all fonts</param>
		/// <returns>true if successful, false otherwise</returns>
		/// 
		public bool	HtsSetFontDlg(int font)
		{
			// An index outside the 20 font slots asks the user to pick a slot first. The picker
			// returns -1 when cancelled.
			if (font < 0 || font >= FONT_TOTAL)
			{
				CallDialogBox(new htsdlg_select_font_ele(e));
				font = e.DlgResult;
			}

			if (font == -1)		// cancelled dialog
				return true;

			// The dialog fills copies: HtsSetFont takes the slot's own style off the text first.
			string typeface = e.HtsFont[font].typeface;
			int PointSize = e.HtsFont[font].PointSize, style = e.HtsFont[font].style;
			Color TextColor = e.HtsFont[font].TextColor;
			if (!ChooseFont(ref typeface,
				ref PointSize, 
				ref style,
				ref TextColor))
				return false;
			e.HtsSetFont(font, typeface,
				PointSize, 
				style,
				TextColor,
				e.HtsFont[font].TextBkColor, true);
			return true;
		}

//-----------------------------------------------------------------
		/// <summary>Display font selection form</summary>
		/// <param name="font"> The font that will be individually modified or -1 for all fonts</param>
		/// <param name="typeface"> A <see cref = "string" /> value that represents the typefate i.e. Arial</param>
		/// <param name="PointSize"> A <see cref = "int" /> value that represents point size</param>
		/// <param name="style"> A <see cref = "int" /> value that represents style of the font</param>
		/// <param name="TextColor"> A <see cref = "System.Drawing.Color" /> value that represents the foreground color</param>
		/// <param name="TextBkColor"> A <see cref = "System.Drawing.Color" /> value that represents the background color</param>
		/// <param name="repaint"> A true value will cause the current view to repaint</param>
		/// <returns>true if successful, false otherwise</returns> 
		/// 
		public bool	HtsSetFont(int font, string typeface, int PointSize, int style,
				Color TextColor, Color TextBkColor, bool repaint)
		{
			Color FgColor, BkColor;
			TextControl.StrTerField TerFields;
			int TotalFonts, PictAttrib, FontClass, size, point_size, font_id, field_id;
			string field_code;

			if (font < 0 || font >= FONT_TOTAL)
				return false;

			if (!tern.GetTerFields(out TerFields))
				return false;
			TotalFonts = TerFields.TotalFonts;

			// Style bits belonging to the old slot style are removed from each font, and the new
			// style is added. Bits applied on top of the old style, such as local bold, are kept.
			int KeyMask = ~e.HtsFont[font].style;
			int i;
			for (i = 0; i < TotalFonts; ++i)
			{
				int NewStyle;
				Color FontColor;

				if (!tern.TerGetTextColor(i, out FgColor, out BkColor))
					continue;

				// Picture entries (bit 128) are skipped, as are fonts tagged for other slots.
				if (!tern.TerGetPictInfo(i, out PictAttrib, out HtmlEngine.SkipRectangle, out HtmlEngine.SkipInt, out FontClass))
					continue;

				if (True(PictAttrib & 128))
					continue;

				if (FontClass != font)
				{
					if (FontClass != (font + 20) && FontClass != (font + 40))
						continue;
				}

				// Link fonts (tag 20 to 39) keep their own style and colour, so link appearance
				// set by HtsSetLinkInfo survives a change of the base font.
				if (FontClass >= 20 && FontClass < 40)
				{
					NewStyle = PictAttrib;
					FontColor = FgColor;
				}
				else
				{
					NewStyle = style | (PictAttrib & KeyMask);
					FontColor = TextColor;
				}

				size = tern.TerGetFontAux1Id(i);
				point_size = SizeToPointSize(size, PointSize, font);
				// Recreating the font would drop its field association, so the field code and id
				// are saved first and put back afterwards.
				tern.TerGetFontFieldCode(i, out field_code);				// save original font_code
				field_id = tern.TerGetFontFieldId(i);
				font_id = tern.TerCreateFont3(i, false, typeface, point_size, NewStyle, FontColor, TextBkColor,
					0, FontClass, 1, 0, 0, e.DocWinCharSet);

				if (field_id > 0)
					tern.TerSetFontField(i, field_id, field_code);
			}
			e.HtsFont[font].typeface	 = typeface;
			e.HtsFont[font].PointSize	 = PointSize;
			e.HtsFont[font].style		 = style;
			e.HtsFont[font].TextColor	 = TextColor;
			e.HtsFont[font].TextBkColor	 = TextBkColor;
			e.HtsFont[font].InUse		 = false;
			if (repaint)
				tern.DeselectTerText(true);
			return true;
		}

//-----------------------------------------------------------------
		// style == bold, italic, etc
		/// <summary>Set link style/color info</summary>
		/// <param name="style">A <see cref = "int" /> value that represents font style</param>
        /// <param name="TextColor"> A <see cref = "System.Drawing.Color" /> value that represents the foreground color</param>
		/// <returns>true if successful, false otherwise</returns> 
		public bool	HtsSetLinkInfo(int style, Color TextColor)
		{
			TextControl.StrTerField TerFields;
			int TotalFonts, point_size, font_id, field_id;
			string typeface;
			int style_in, FontClass, i;
			string field_code;

			if (!tern.GetTerFields(out TerFields))
				return false;
			TotalFonts = TerFields.TotalFonts;

			for (i = 0; i < TotalFonts; ++i)
			{
				Color FgClr, BkClr;

				if (!tern.GetFontInfo(i, out typeface, out point_size, out style_in))
					continue;

				if (!tern.TerGetTextColor(i, out FgClr, out BkClr))
					continue;

				if (!tern.TerGetPictInfo(i, out HtmlEngine.SkipInt, out HtmlEngine.SkipRectangle, out HtmlEngine.SkipInt, out FontClass))
					continue;

				if (True(style_in & 128))
					continue;

				if (FontClass < 20 || FontClass >= 40)
					continue;

				tern.TerGetFontFieldCode(i, out field_code);				// save original font_code
				field_id = tern.TerGetFontFieldId(i);
				tern.TerSetNextFontAux1Id(tern.TerGetFontAux1Id(i));
				// Every link-tagged font (tag 20 to 39) is recreated with the new style plus the
				// link bit 16384 and the new colour. Its size, face and background are kept.
				font_id = tern.TerCreateFont3(i, false, typeface, point_size,
					style | 16384, TextColor, BkClr, 0, FontClass, 1,
					0, 0, e.DocWinCharSet);
				if (field_id > 0)
					tern.TerSetFontField(i, field_id, field_code);
			}

			e.LinkStyle = style;
			e.LinkColor = TextColor;

			if (!tern.GetTerFields(out TerFields))
				return false;

			TerFields.LinkStyle = style | 16384;
			TerFields.LinkColor = TextColor;
			tern.SetTerFields(TerFields);

			tern.DeselectTerText(true);
			return true;
		}

//-----------------------------------------------------------------
		//Sets link display information, like color and attributes
		/// <summary>Display link color and style selection form</summary>
		/// <returns> true if successful, false otherwise</returns> 
		public bool	HtsSetLinkInfoDlg()
		{
			if (!CallDialogBox(new htsdlg_select_link_attrib(e)))
				return true;
			return HtsSetLinkInfo(e.DlgInt1, e.DlgColor1);
		}

//-----------------------------------------------------------------
		internal bool ChooseFont(ref string typeface, ref int PointSize, ref int style, ref Color color)
		{
			using FontDialog dlg = new FontDialog();
			Font newfont;
			FontStyle fontStyle = 0;

			// Style bits: 1 underline, 2 bold, 4 italic, 8 strikeout.
			if (True(style & (int)TextControl.FS.BOLD))
				fontStyle |= FontStyle.Bold;
			if (True(style & (int)TextControl.FS.ITALIC))	
				fontStyle |= FontStyle.Italic;
			if (True(style & (int)TextControl.FS.UNDERLINE))	
				fontStyle |= FontStyle.Underline;
			if (True(style & (int)TextControl.FS.STRIKE))
				fontStyle |= FontStyle.Strikeout;

			using Font initial = new Font(typeface, PointSize, fontStyle);
			dlg.Font = initial;
			dlg.Color = color;
			dlg.FontMustExist = true;
			dlg.ShowColor = true;

			if (DialogResult.Cancel == dlg.ShowDialog())
				return false;
			newfont = dlg.Font;

			// The point size is truncated, so a size of 10.5 points is stored as 10.
			PointSize = (int) newfont.SizeInPoints;
			style = 0;
			if (newfont.Bold)
				style |= (int)TextControl.FS.BOLD;
			if (newfont.Italic)
				style |= (int)TextControl.FS.ITALIC;
			if (newfont.Underline)
				style |= (int)TextControl.FS.UNDERLINE;
			if (newfont.Strikeout)
				style |= (int)TextControl.FS.STRIKE;

			typeface  = newfont.Name;
			color = dlg.Color;
			newfont.Dispose();
			return true;
		}

//-----------------------------------------------------------------
		internal Color DlgEditColor(Control parent, Color InColor, bool FullOpen)
		{
			ColorDialog ColorDlg = new ColorDialog();
			int[] CustColors = new int[16];
			// DlgCancel stays true unless OK is pressed. On cancel the input colour is returned
			// unchanged.
			e.DlgCancel = true;
			int i, clr;
			// The 16 custom colours form a grey ramp from 15 to 255. For example, entry 0 is
			// (int)(1 * 15.94) = 15 in each of the three bytes.
			float incr = 255 / 16.0f;

			for (i = 0; i < 16; ++i)
			{
				clr = ((int) ((i + 1) * incr));
				CustColors[i] = (clr << 16) + (clr << 8) + clr;
			}

			ColorDlg.Color = InColor;
			if (ColorDlg.Color == HtmlEngine.CLR_AUTO)
				ColorDlg.Color = HtmlEngine.CLR_WHITE;
			ColorDlg.CustomColors = CustColors;
			ColorDlg.AllowFullOpen = FullOpen;
			bool ret = (DialogResult.OK == ColorDlg.ShowDialog());
			parent.Focus();
			if (ret)
			{
				e.DlgCancel = false;
				return ColorDlg.Color;
			}
			else
				return InColor;
		}

//-----------------------------------------------------------------
		internal bool MakeHttpPath(string FileBase, string file, out string path)
		{
			int k;
			path = FileBase;
			// When no '/' is found after the first character, k ends at 0 and the path becomes
			// empty, giving "/" + file.
			for (k = path.Length-1; k > 0; --k)
			{
				if (path[k] == '/')
					break;
			}
			path = path.Substring(0,k);
			if (String.Compare(path, "http:/", true) == 0)
				path = FileBase;

			path = path + '/';
			path = path + file;
			return true;
		}

//-----------------------------------------------------------------
		/// <summary> Get the remote HTM file</summary>
		/// <param name="url"> File to download</param>
		/// <param name="OutFile"> File to save the file to</param>
		/// <param name="GetFromCache"> When true, a copy downloaded earlier for the same url is reused;
		///	otherwise the file is downloaded again.</param>
		/// <returns>true if successful, false otherwise</returns>
		public bool HtsInternetGet(string url, string OutFile, bool GetFromCache)
		{
			// Internet access is refused while bit 16384 is set in HtsFlags.
			if (True(e.HtsFlags & HFLAG_NO_INTERNET))
				return false;
			int i;
			for (i = 0; i < HtmlEngine.TotalCache; ++i)
			{
				if (HtmlEngine.cache[i].url != null && String.Compare(HtmlEngine.cache[i].url, url, true) == 0)
					break;
			}

			// A url not yet in the cache is downloaded into the next free slot; a url already
			// cached with GetFromCache false is downloaded again over its existing temp file. The
			// file name is built from the slot index, e.g. slot 3 gives DownloadDir + "HTS_3.tmp".
			if (i == HtmlEngine.TotalCache || GetFromCache == false)
			{
				string path = HtmlEngine.DownloadDir;

				path = path + "HTS_";
				path = path + i;
				path = path + ".tmp";
        		if (!tern.TerInternetGet(url, path))
        			return false;

				// Only a new url extends the cache table, and only after the download has
				// succeeded, so a failed download leaves no entry behind.
				if (i == HtmlEngine.TotalCache)
				{
					HtmlEngine.TotalCache++;
					HtmlEngine.cache[i].url = url;
					HtmlEngine.cache[i].name = path;
				}
			}
			// OutFile is always written from the cache entry, so it is overwritten even when the
			// file was taken from the cache.
			File.Copy(HtmlEngine.cache[i].name, OutFile, true);
			return true;
		}

//-----------------------------------------------------------------
		internal int ToInt(TextBox item)
		{
			return ToInt(item.Text);
		}

//-----------------------------------------------------------------
		internal int ToInt(string txt)
		{
			return ToInt(txt, out HtmlEngine.SkipBool);
		}

		internal int ToInt(string txt, out bool error)
		{
			error = false;
			try
			{
				return Convert.ToInt32(txt);
			}
			catch (Exception)
			{
				error = true;
				return 0;
			}
		}

//-----------------------------------------------------------------
		internal bool CheckDlgValue(Form form, char type, TextBox tb,
			float BeginRange, float EndRange)
		{
			float num = 0;
			bool error = false;
			if (type == 'I')
			{
				num = this.ToInt(tb.Text, out error);
			}
			else
			{
				try
				{
					num = (float)Convert.ToDouble(tb.Text);
				}
				catch (Exception)
				{
					error = true;
				}
			}

			if (!error && !(num < BeginRange) && !(num > EndRange))
				return true;

			MessageBox.Show("Invalid value or value out of range", "" , MessageBoxButtons.OK);
			tb.Focus();
			return false;
		}

//-----------------------------------------------------------------
		internal double ToDouble(TextBox item, bool DoCmToInches)
		{
			double num = ToDouble(item.Text);
			if (DoCmToInches)
				num = CmToInches((float)num);
			return num;
		}

		//-----------------------------------------------------------------
		internal double ToDouble(TextBox item)
		{
			return ToDouble(item.Text);
		}

//-----------------------------------------------------------------
		internal double ToDouble(string txt)
		{
			return ToDouble(txt, out HtmlEngine.SkipBool);
		}

//-----------------------------------------------------------------
		internal double ToDouble(string txt, out bool error)
		{
			error = false;
			try
			{
				return Convert.ToDouble(txt);
			}
			catch (Exception)
			{
				error = true;
				return 0;
			}
		}

//-----------------------------------------------------------------
		/// <summary> Sets path for temporary downloaded files.
		/// If path is empty string the files will be saved in the 
		/// current directory.
		/// </summary>
		/// <param name="path"> String that represents the path for the temp downloaded files, like c:\temp</param>
		/// <returns>true if successful, false otherwise</returns>
		public bool HtsSetDownloadDir(string path)
		{
			HtmlEngine.DownloadDir = path;

			int len = path.Length;
			// A separator is added unless the path is empty or already ends in a separator or ':', e.g.
			// "c:\temp" becomes "c:\temp\".
			if (len > 0 && path[len-1] != '\\' && path[len-1] != ':' && path[len-1] != '/')
				HtmlEngine.DownloadDir += Path.DirectorySeparatorChar;
			return true;
		}
		
//-----------------------------------------------------------------
		/// <summary>Test a path to see if it is HTTP</summary>
		/// <returns>True if the path is a http path</returns>
		public bool HtsIsHttpFile(string path)
		{
			if (path.StartsWith("http:"))
				return true;
			return false;
		}

		//-----------------------------------------------------------------
		// a very rough check for a '\' in the path, or a ':' drive
		// letter

		/// <summary>Test a path to see if it is a local path</summary>
		/// <returns>True if the path is a local path</returns>
		public bool HtsIsLocalFile(string path)
		{
			int i, j;
			if (path.Length >= 2 && path[1] == ':')
					return true;
			j = path.Length;
			for (i = 0; i < j; ++i)
			{
				if (path[i] == '\\')
					return true;
			}
			return false;
		}

//-----------------------------------------------------------------
		internal bool IsSameFile(string path1, string path2)
		{
			string FileDir, DocDir, File, DocFile;
			SplitPath(path1, out FileDir, out File);
			SplitPath(path2, out DocDir, out DocFile);

			if (String.Compare(File, DocFile, true) != 0)
				return false;
			// When either path has no directory, the names alone decide. Comparisons ignore case.
			if (FileDir.Length == 0 || DocDir.Length == 0)
				return true;

			return String.Compare(FileDir, DocDir, true) == 0;
		}

//-----------------------------------------------------------------
		// parse out path and file name
		
		internal bool SplitPath(string path, out string pDir, out string pFile)
		{
			pFile = pDir = "";
			int k, n = path.Length;
			// The directory part keeps its trailing '\', '/' or ':', e.g. "c:\x\y.htm" gives "c:\x\"
			// and "y.htm". A path without any of them is returned entirely as the file name.
			for (k = n-1; k >= 0; --k)
			{
				if (path[k] == '\\' || path[k] == ':' || path[k] == '/')
					break;
			}
			if (k >= 0)
			{
				pDir = path;
				pDir = path.Substring(0, k+1);
				pFile = path.Substring(k+1);
			}
			else
			{
				pFile = path;
				pDir  = "";
			}
			return true;
		}

//-----------------------------------------------------------------
		// converts an embedded CrLf to "\n" (or back),
		// thereby preserving a HTML textarea's layout
		internal bool XlateCrLf(ref string str, bool CrLfToN)
		{
			if (False(str))
				return true;
			char[] buf = str.ToCharArray();
			int i, j = str.Length;
			if (j < 2)
				return true;

			// Replacement is done pair by pair in place, so the length never changes. After a
			// replacement the loop still examines the second character of the pair.
			for (i = 0; i < j-1; ++i)
			{
				if (CrLfToN && buf[i]=='\r' && buf[i+1]=='\n')
				{
					buf[i] = '\\';
					buf[i+1] = 'n';
				}
				if (!CrLfToN && buf[i]=='\\' && buf[i+1]=='n')
				{
					buf[i] = '\r';
					buf[i+1] = '\n';
				}
			}
			str = new string(buf);
			return true;
		}

		internal bool XlateHexChars(ref string str)
		{
			int len, i, k;
			if (False(str))
				return true;

			len = str.Length;
			if (len == 0)
				return true;
			// The output is never longer than the input, because each escape of three characters
			// becomes one; doubling the size leaves room for the terminator written below.
			char[] buf = new char[len*2];
			for (i = 0, k = 0; i < len; i++, k++)
			{
				// An escape is decoded only when two more characters follow the '%'. A '%' in one
				// of the last two positions is copied as it stands, e.g. "a%2" stays "a%2".
				if (i+2 < len && str[i] == '%')
				{
					// Characters other than hex digits add nothing, so "%zz" decodes to character
					// 0 and "%4G" to 4 * 16 = 64.
					buf[k] = (char) HexStrToDec(str.Substring(i+1, 2), 2);
					i += 2;
				}
				else
					buf[k] = str[i];
			}
			buf[k] = '\0';
			str = new string(buf, 0, k);
			return true;
		}

		internal int HexStrToDec(string str, int len)
		{
			int total = 0;
			int power = 1;
			int i, ch;

			str = str.ToUpper();
			// Digits are read from right to left with the weight multiplied by 16 each step, e.g.
			// "1F" = 15 * 1 + 1 * 16 = 31. Only the first len characters are used.
			for (i = len-1; i >= 0; i--)
			{
				ch = str[i];
				if (ch >= '0' && ch <= '9')
					total += power * (ch - '0');
				if (ch >= 'A' && ch <= 'F')
					total += power * (ch - 'A' + 10);
				power *= 16;
			}

			return total;
		}

//-----------------------------------------------------------------
		public int HtsGetUsfList()
		{
			return e.UsfList;
		}
//-----------------------------------------------------------------
		/// <summary>While opening a html file, sets the current document title</summary>
		/// <param name="title"> A file title</param>
		/// <returns>true if successful, false otherwise</returns> 
		public bool	HtsSetDocTitle(string title)
		{
			HtmlWindow ptr = GetTopWindowPointer();
			if (True(title))
				ptr.DocTitle = title;
			else
				ptr.DocTitle = "";

			return true;
		}

//-----------------------------------------------------------------
		internal bool SetFrameTop(HtmlWindow e, HtmlWindow TopHtn)
		{
			e.TopHtn = TopHtn;
			return true;
		}

//-----------------------------------------------------------------
		internal bool SetFrameParent(HtmlWindow e, HtmlWindow PrntHtn)
		{
			e.FrmParentHtn = PrntHtn;
			return true;
		}

//-----------------------------------------------------------------
		/// <summary>While opening a html file, sets the current document target "_self", "_parent", "_top" or a window</summary>
		/// <param name="target"> Target that usually is set when the user clicks on a hyperlink</param>
		/// <returns>true if successful, false otherwise</returns> 
		public bool	HtsSetTarget(string target)
		{
			HtmlWindow ptr = GetTopWindowPointer();
			if (True(target))
				ptr.TargetFrame = target;
			else
				ptr.TargetFrame = "";

			return true;
		}

		//-----------------------------------------------------------------
		/// <summary>Gets active HTML frame name</summary>
		/// <param name="target"> Returns a target</param>
		/// <returns>true if successful, false otherwise</returns> 
		public bool	HtsGetTarget(out string target)
		{
			target = GetTopWindowPointer().TargetFrame;
			return true;
		}

//-----------------------------------------------------------------
		/// <summary>When you open a html file, use this method, if you are opening a frame, before calling HtsOpenFile. Sets Frame java script name</summary>
		/// <param name="name"> The Frame name</param>
		/// <returns>true if successful, false otherwise</returns> 
		public bool	HtsSetFrameName(string name)
		{
			if (name != null)
				e.FrameName = name;
			else
				e.FrameName = "";
			return true;
		}

//-----------------------------------------------------------------
		/// <summary>When you open a html file, use this method to set the frame default javascript target, before calling HtsOpenFile</summary>
		/// <param name="target"> Target that may not necesarily be the default frame name</param>
		/// <returns>true if successful, false otherwise</returns> 
		public bool	HtsSetDefaultTarget(string target)
		{
			if (True(target))
				e.DefTarget = target;
			else
				e.DefTarget = "";
			return true;
		}

//-----------------------------------------------------------------
		internal HtmlEngine.ClsFrame GetFramePtr(HtmlWindow htn)
		{
			if (e.FrmParentHtn == htn)
				return e.frame;

			if (e.frame.TotalFrames == 0)
				return null;

			return GetFramePtrII(e.frame, htn);
		}

//-----------------------------------------------------------------
		internal HtmlEngine.ClsFrame GetFramePtrII(HtmlEngine.ClsFrame FrameSet, HtmlWindow htn)
		{
			if (FrameSet.TotalFrames == 0)
				return null;

			HtmlEngine.ClsFrame child;
			HtmlEngine.ClsFrame ret;

			int i;
			for (i = 0; i < FrameSet.TotalFrames; ++i)
			{
				child = FrameSet.child[i];
				if (child.IsFrameSet)
				{
					ret = GetFramePtrII(child, htn);
					if (ret != null)
						return ret;
				}
				else if (child.htn == htn)
					return child;
			}
			return null;
		}

//-----------------------------------------------------------------
		/// <summary>Gets the path of the current document being processed</summary>
		/// <param name="path"> Returns a Path</param>
		/// <returns>true if successful, false otherwise</returns> 
		public bool	HtsGetCurPath(out string path)
		{
			path = e.FileName;
			int k;
			// Unlike SplitPath, the separator is dropped, e.g. "c:\x\y.htm" gives "c:\x" and
			// "c:y.htm" gives "c".
			for (k = path.Length-1; k >= 0; --k)
			{
				if (path[k] == '\\' || path[k] == ':' || path[k] == '/')
					break;
			}
			if (k >= 0)
				path = path.Substring(0, k);
			else
				path = "";

			return true;
		}

//-----------------------------------------------------------------
		/// <summary>Gets Frame user name</summary>
		/// <param name="name"> The Frame name</param>
		/// <returns>true if successful, false otherwise</returns> 
		///
		public bool	HtsGetFrameName(out string name)
		{
			name = e.FrameName;

			HtmlEngine.ClsFrame FramePtr = GetFramePtr(e);
			if (FramePtr != null && FramePtr.name == name)
				FramePtr.name = name;
			return true;
		}

//-----------------------------------------------------------------
		/// <summary>Sets the current frame on focus</summary>
		/// <param name="NewHtn"> Pointer to one of this object instances</param>
		/// <returns>true if successful, false otherwise</returns>
		public bool HtsSetActiveWnd(HtmlWindow NewHtn)
		{
			GetTopWindowPointer().ActiveHtn = NewHtn;
			return true;
		}

//-----------------------------------------------------------------
		/// <summary>Gets the current frame on focus</summary>
		/// <returns>Pointer to one of this object instance's</returns>
		public HtmlWindow HtsGetActiveWnd()
		{
			return GetTopWindowPointer().ActiveHtn;
		}

		//-----------------------------------------------------------------
		/// <summary>Gets the frame by name</summary>
		/// <param name="name">Name of the frame</param>
		/// <returns>Pointer to one of this object instance's</returns>
		public HtmlWindow HtsGetActiveWnd2(string name)
		{
			return LocateFrameWin(e,e.frame,name);
		}


		//-----------------------------------------------------------------
		// returns window instance or null
		internal HtmlWindow LocateFrameWin(HtmlWindow e, HtmlEngine.ClsFrame FrameSet, string target)
		{
			if (FrameSet.TotalFrames == 0)
				return null;

			int i;
			HtmlEngine.ClsFrame child;
			HtmlWindow ptr;
		
			for (i = 0; i < FrameSet.TotalFrames; ++i)
			{
				child = FrameSet.child[i];
				if (child.IsFrameSet)
				{
					ptr = LocateFrameWin(e, child, target);
					if (ptr != null)
						return ptr;
				}
				else
				{
					// Frame names are compared without regard to case. Nested frame sets, and
					// documents that are themselves framed, are searched depth-first, and the
					// first match wins.
					if (String.Compare(child.name, target, true) == 0)
						return child.htn;
					if (child.htn != null && child.htn.frame.TotalFrames > 0)
					{
						ptr = LocateFrameWin(child.htn, child.htn.frame, target);
						if (ptr != null)
							return ptr;
					}
				}
			}
			return null;
		}

//-----------------------------------------------------------------
		internal bool SetTopHtn(HtmlWindow e, HtmlWindow TopPtr)
		{
			e.TopHtn = TopPtr;
			return true;
		}

//-----------------------------------------------------------------
		internal bool IsFrameTop(HtmlWindow htn)
		{
			return ((htn == e.TopHtn) && e.frame.TotalFrames > 0);
		}

//-----------------------------------------------------------------
		/// <summary>Returns the current view mode</summary>
		/// <returns>true if in view mode (not editable), false otherwise</returns>
		public bool HtsInViewMode()
		{
			return e.InViewMode;
		}

//-----------------------------------------------------------------
		/// <summary>Sees if the document has been modified. Note this methods ignores the document view mode</summary>
		/// <returns>true if modified, false otherwise</returns>
		public bool HtsModified()
		{
			// A frame-set window reports whether any of its frames is modified, not its own text.
			if (IsFrameTop(e))
				return FrameModified(e.frame);

			TextControl.StrTerField TerFields;
			if (!tern.GetTerFields(out TerFields))
				return false;
			return TerFields.modified;
		}

//-----------------------------------------------------------------
		internal bool FrameModified(HtmlEngine.ClsFrame FrameSet)
		{
			HtmlEngine.ClsFrame child;
			TextControl.StrTerField TerFields;
			
			int i;
			for (i = 0; i < FrameSet.TotalFrames; ++i)
			{
				child = FrameSet.child[i];
				if (child.IsFrameSet)
				{
					if (FrameModified(child))
						return true;
				}
				else if (child.htn != null)
				{
					if (child.htn.tern.GetTerFields(out TerFields))
					{
						if (TerFields.modified)
							return true;
					}
				}
			}
			return false;
		}

//-----------------------------------------------------------------
		/// <summary>Sets the current document view mode</summary>
		/// <param name="ReadOnly">true if the document is in view mode, false otherwise</param>
		/// <returns>true if successful, false otherwise</returns>
		public bool HtsSetReadOnly(bool ReadOnly)
		{
			e.InViewMode = ReadOnly;
			// For a top window that holds frames, every frame gets the requested mode, while the
			// frame-set window itself is always kept read-only.
			if (IsFrameTop(e))
			{
				FrameSetReadOnly(e.frame, ReadOnly);
				return tern.TerSetReadOnly(true);
			}

			return tern.TerSetReadOnly(ReadOnly);
		}

//-----------------------------------------------------------------
		public bool FrameSetReadOnly(HtmlEngine.ClsFrame FrameSet, bool ReadOnly)
		{
			HtmlEngine.ClsFrame child;
			
			int i;
			for (i = 0; i < FrameSet.TotalFrames; ++i)
			{
				child = FrameSet.child[i];
				if (child.IsFrameSet)
				{
					if (FrameSetReadOnly(child, ReadOnly))
						return true;
				}
				else if (child.htn != null)
					child.htn.HtsSetReadOnly(ReadOnly);
			}
			return false;
		}

//-----------------------------------------------------------------
		internal int GetFlagListLevel(int flag)
		{
			// Paragraph flags pack four 3-bit fields: list level in bits 0-2, list type in 3-5,
			// header in 6-8 and misc in 9-11.
			int offset	 = 0;
			int bit_count= PARA_BITS_LIST_LEVEL;
			return GetParaFlag(flag, offset, bit_count);
		}

		//-----------------------------------------------------------------
		internal int GetFlagListType(int flag)
		{
			int offset	 = 3;
			int bit_count= PARA_BITS_LIST_TYPE;
			return GetParaFlag(flag, offset, bit_count);
		}
		//-----------------------------------------------------------------
		internal int GetFlagHdr(int flag)
		{
			int offset	 = 6;
			int bit_count= PARA_BITS_HDR;
			return GetParaFlag(flag, offset, bit_count);
		}

		//-----------------------------------------------------------------
		internal int GetFlagMisc(int flag)
		{
			int offset	 = 9;
			int bit_count= PARA_BITS_MISC;
			return GetParaFlag(flag, offset, bit_count);
		}

		//-----------------------------------------------------------------
		internal bool SetFlagListLevel(ref int flag, int value)
		{
			int offset	 = 0;
			int bit_count= PARA_BITS_LIST_LEVEL;
			flag = SetParaFlag(flag, offset, bit_count, value);
			return true;
		}

		//-----------------------------------------------------------------
		internal bool SetFlagListType(ref int flag, int value)
		{
			int offset	 = 3;
			int bit_count= PARA_BITS_LIST_TYPE;
			flag = SetParaFlag(flag, offset, bit_count, value);
			return true;
		}

		//-----------------------------------------------------------------
		internal bool SetFlagHdr(ref int flag, int value)
		{
			int offset	 = 6;
			int bit_count= PARA_BITS_HDR;
			flag = SetParaFlag(flag, offset, bit_count, value);
			return true;
		}

		//-----------------------------------------------------------------
		internal bool SetFlagMisc(ref int flag, int value)
		{
			int offset	 = 9;
			int bit_count= PARA_BITS_MISC;
			flag = SetParaFlag(flag, offset, bit_count, value);
			return true;
		}

		//-----------------------------------------------------------------
		internal int SetParaFlag(int flag, int BitOffset, int BitCount, int value)
		{
			// The mask is BitCount ones shifted to BitOffset. With 3 bits at offset 6 the mask is
			// 7 << 6 = 0x1C0. A value wider than 3 bits is truncated to its low 3 bits, e.g. 9 is
			// stored as 1.
			int j, mask = 1;

			for (j = 1; j < BitCount; ++j)
				mask = mask * 2 + 1;

			mask <<= BitOffset;

			value <<= BitOffset;
			value &= mask;

			flag &= ~mask;

			return flag | value;
		}

		//-----------------------------------------------------------------
		internal int GetParaFlag(int flag, int BitOffset, int BitCount)
		{
			int mask = 1;
			int j;

			for (j = 1; j < BitCount; ++j)
				mask = mask * 2 + 1;

			mask <<= BitOffset;

			return (flag & mask) >> BitOffset;
		}

		//-----------------------------------------------------------------
		public bool OurPrintf(params object[] msg)
		{
			string output = "";

			foreach (object temp in msg)
			{
				if (output.Length > 0)
					output += ' ';
				if (temp != null)
					output += temp.ToString();
				else
					output += "null object";
			}
			
			return OurPrintf(output, false);
		}

		//-----------------------------------------------------------------
		/// <summary>Prints diagnostic font messages to c:\temp\ter.log</summary>
		/// <param name="msg"> A message to be displayed</param>
		/// <returns>true if successful, false otherwise</returns> 
		public bool LogPrintf(params object[] msg)
		{
			string output = "";

			foreach (object temp in msg)
			{
				if (output.Length > 0)
					output += ' ';
				if (temp != null)
					output += temp.ToString();
				else
					output += "null object";
			}
			
			return OurPrintf(output, true);
		}

		//-----------------------------------------------------------------
		public static bool StcPrintf(params object[] msg)
		{
			string output = "";

			foreach (object temp in msg)
			{
				if (output.Length > 0)
					output += ' ';
				if (temp != null)
					output += temp.ToString();
				else
					output += "null object";
			}
			
			return OurPrintf(output, false);
		}

//-----------------------------------------------------------------
		// prints to the debug window or to the file "c:\temp\ter.log"

		private static bool OurPrintf(object msg, bool LogIt)
		{
			string str;
			string Path = @"c:\temp\ter.log";
			str = msg.ToString();

			if (LogIt)
			{
				StreamWriter file = null;
				try
				{
					file = new StreamWriter(Path, true, System.Text.Encoding.ASCII);
				}
				catch (Exception)
				{
					return false;
				}
				file.Write(System.DateTime.Now.ToString());
				file.Write(" --> ");
				file.WriteLine(str);
				file.Close();
				return true;
			}

			IntPtr NullPtr = new IntPtr(0);
			// When no window of class "DBWin" exists, the message goes to a message box instead.
			// When that window exists but has no child, nothing is written and the method still
			// returns true.
			IntPtr hWnd = Win32.FindWindow("DBWin", null);
			IntPtr hWndChild = hWnd;
			if (NullPtr != hWnd)
			{
				IntPtr temp = Win32.GetWindow(hWnd, Win32.GW_CHILD);
				hWndChild = temp;
				if (NullPtr != temp)
				{
					bool CharLessThan0x20 = false;
					int len = str.Length, i;
					for (i = 0; i < len; ++i)
					{
						if (str[i] < ' ')
							break;
					}
					// This tests the index where the scan stopped, not the character found. A
					// message shorter than 32 characters always counts as containing a control
					// character, so its line break is sent as a second append instead of being
					// joined to the text.
					if (i < 32)
						CharLessThan0x20 = true;

					if (!CharLessThan0x20)
						str = str + "\r\n";

					Win32.SendMessage(hWndChild, Win32.EM_SETSEL, (IntPtr) 32767, (IntPtr) 32767);	//selecting the last line
					// The message is appended at the end of the debug window's edit box: the
					// selection is placed at the end, the text replaces that empty selection, and
					// the caret is scrolled into view. The same three messages are repeated below
					// to add a separate line break.
					Win32.SendMessage(hWndChild, Win32.EM_REPLACESEL, (IntPtr) 0, str);				//appendng text
					Win32.SendMessage(hWndChild, Win32.EM_SCROLLCARET, (IntPtr) 0, (IntPtr) 0);

					if (CharLessThan0x20)
					{
						str = "\r\n";

						Win32.SendMessage(hWndChild, Win32.EM_SETSEL, (IntPtr) 32767, (IntPtr) 32767);	//selecting the last line
						Win32.SendMessage(hWndChild, Win32.EM_REPLACESEL, (IntPtr) 0, str);				//appendng text
						Win32.SendMessage(hWndChild, Win32.EM_SCROLLCARET, (IntPtr) 0, (IntPtr) 0);
					}
				}
			}
			else
				System.Windows.Forms.MessageBox.Show(str, "", MessageBoxButtons.OK);
			return true;
		}

//-----------------------------------------------------------------
		internal bool DrawEval()
		{
			if (!HtmlEngine.eval)
				return true;
			// This guard keeps a repaint while the message box is open from showing the notice a
			// second time.
			if (e.InDrawEval)
				return true;

			// During evaluation the notice is shown on every sixth call. Once the evaluation has
			// expired it is shown on every call, and false is returned.
			if (!HtmlEngine.expired)
			{
				++HtmlEngine.EvalCounter;
				if (HtmlEngine.EvalCounter < 6)
					return true;
				HtmlEngine.EvalCounter = 0;
			}
			e.InDrawEval = true;

			string str = "";
			str += "License key not set! HTML Add-on (v8) is now running in the demo mode.\n\n";
			str += "Please visit our web site: www.vendor.example to purchase the product.\n";
			str += "\n";
			str += "If you have already purchased a license for this product, please set the license \n";
			str += "using the HtsSetLicenseKey method.  Your license key is available in a \n";
			str += "distribution file called key.txt.";
			str += "\n";
			str += "\n";
			str += "\n";
			str += "Thank you.";

			ShowMessage(str, (HtmlEngine.expired ? "Evaluation Session Expired!" : "Evaluation Message"),
				MessageBoxButtons.OK);

			e.InDrawEval = false;
			return (!HtmlEngine.expired);
		}

		//-----------------------------------------------------------------
		internal DialogResult ShowMessage(string msg1, string msg2, MessageBoxButtons buttons)
		{
			// Focus is restored only if the control had it before the message box took it.
			bool focused = tern.Focused;
			DialogResult result = MessageBox.Show(msg1, msg2, buttons);
			if (focused)
				tern.Focus();
			return result;
		}

		//-----------------------------------------------------------------
		internal bool PrintError(string desc, int code)
		{
			e.LastError = code;
			ShowMessage(desc, "Error", MessageBoxButtons.OK);
			return false;
		}

//-----------------------------------------------------------------
		/// <summary>Stores user tagged data in a tree like structure </summary>
		/// <param name="id"> Unique identification number- this will need to be unique for each structure</param>
		/// <param name="str"> A string to be associated with the id</param>
		/// <returns>true if successful, false otherwise</returns> 
		public bool	HtsSetUserTag(int id, string str)
		{
			int j;
			for (j = 0; j < e.TotalTags; ++j)
			{
				// User tags use type 5. A slot with type 0 is free and may be reused by SaveTag.
				if (e.TagTbl[j].type == TAG_USER && e.TagTbl[j].id == id)
					break;
			}
			// An existing tag with the same id is cleared first, so passing a null or empty string
			// deletes the tag.
			if (j < e.TotalTags)		//if already tagged, reset first
				ResetOneTag(j);
			if (False(str)||str.Length == 0)
				return true;

			if (SaveTag(TAG_USER, id, str) < 0)
				return false;
			return true;
		}

		/// <summary> Retrieves user tagged data associated with HtsSetUserTag</summary>
		/// <param name="id"> Unique identification number the user set using HtsSetUserTag()</param>
		/// <param name="str"> A string that corresponds to the id</param>
		/// <returns>true if successful, false otherwise</returns> 
		public bool	HtsGetUserTag(int id, out string str)
		{
			int tag_num = HtsGetTagData(TAG_USER, id, 0, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out str, out HtmlEngine.SkipStr);
			return (tag_num >= 0);
		}

		/// <summary> Retrieves user tagged data associated with HtsSetUserTag</summary>
		/// <param name="type"> Unique tag type </param>
		/// <param name="id"> Unique identification number the user set using HtsSetUserTag()</param>
		/// <param name="start"> Index to start searching for the tag</param>
		/// <param name="int1"> First integer that corresponds to the id</param>
		/// <param name="int2"> Second integer that corresponds to the id</param>
		/// <param name="str1"> First string that corresponds to the id</param>
		/// <param name="str2"> Second string that corresponds to the id</param>
		/// <returns> tag_num or -1 if tag not found</returns>
		public int HtsGetTagData(int type, int id, int start, out int int1, out int int2, out string str1, out string str2)
		{
			int1 = int2 = 0;
			str1 = str2 = "";
			int tag_num;
			// The search starts at start, so repeated calls with start = previous result + 1 walk
			// through duplicate entries.
			for (tag_num = start; tag_num < e.TotalTags; ++tag_num)
			{
				if (e.TagTbl[tag_num].type == type && e.TagTbl[tag_num].id == id)
					break;
			}
			if (tag_num == e.TotalTags)
				return -1;

			int1 = e.TagTbl[tag_num].int1;
			int2 = e.TagTbl[tag_num].int2;

			if (True(e.TagTbl[tag_num].data1))
				str1 = e.TagTbl[tag_num].data1;
			else
				str1 = "";

			if (True(e.TagTbl[tag_num].data2))
				str2 = e.TagTbl[tag_num].data2;
			else
				str2 = "";

			return tag_num;
		}

		//-----------------------------------------------------------------
		internal int SaveTag(int type, int id, string data1)
		{
			int n;
			// A freed slot (type 0) is reused before the table grows. The table starts at 50 slots
			// and grows by 50 at a time.
			for (n = 0; n < e.TotalTags; ++n)
			{
				if (e.TagTbl[n].type == 0)
					break;
			}
			if (n == e.TotalTags)
			{
				if (e.TotalTags >= e.MaxTags)
				{
					if (e.MaxTags == 0)
					{
						e.TagTbl = new HtmlEngine.ClsTag[50];
						for (int k = 0; k < 50; ++k)
							e.TagTbl[k] = new HtmlEngine.ClsTag();
						e.MaxTags = 50;
					}
					else
					{
						e.TagTbl = ReAlloc(e.TagTbl, e.MaxTags + 50);
						e.MaxTags += 50;
					}
				}
				if (e.MaxTags > e.TotalTags)
					e.TotalTags++;
			}

			// This returns -1 only when the table could not grow, which leaves n equal to
			// TotalTags.
			if (n == e.TotalTags)
				return -1;

			e.TagTbl[n].type = type;
			e.TagTbl[n].id = id;
			e.TagTbl[n].data1 = data1;
			e.TagTbl[n].data2 = null;

			return n;
		}

		//-----------------------------------------------------------------
		internal bool ResetTags()
		{
			for (int n = 0; n < e.TotalTags; ++n)
				ResetOneTag(n);
			e.TagTbl = null;
			e.TotalTags = e.MaxTags = 0;
			return true;
		}

		//-----------------------------------------------------------------
		internal bool ResetOneTag(int tag)
		{
			if (e.TagTbl[tag].type == 0)
				return true;

			e.TagTbl[tag].data1 = e.TagTbl[tag].data2 = null;
			e.TagTbl[tag].type = 0;
			return true;
		}

//-----------------------------------------------------------------
	} // class CMisc

} // namespace CalvoTia.HT
