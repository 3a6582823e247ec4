/*
 * Carries out the HTML-level editing commands of an HTML window on its text control: paragraph
 * kinds, font sizes and colors, pictures, rules, hyperlinks and form fields. Most paragraph
 * commands take the selection from GetParaRange, rewrite each paragraph's aux id, recompute
 * spacing with SetParaSpace and apply a new paragraph id. When the paragraph kind changes, they
 * restyle its characters with UpdateLineFont. Dialog values pass through the owner's DlgInt and
 * DlgString fields, which are filled before CallDialogBox and read after it succeeds.
 * HtsRtfToHtmlEx turns RTF formatting into aux ids before a reformat, and JumpLink turns clicked
 * links, image maps and input images into owner events.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using CalvoTia.TE;

namespace CalvoTia.HT 
{
	// Miscellaneous editing operations in a HTML subsystem control

	internal class CEdit: HtmlImportOp
	{
		internal CEdit( HtmlWindow Htn ) : base( Htn )
		{
		}
		// **************
		
		//	Resize all display surfaces of the subsystem
		internal void EvResize(object sender, System.EventArgs ev)
		{
			// Copies the text window's rectangle into the owner's frame. When GetTerFields fails
			// nothing is updated, and frame sizes are recomputed and applied only when at least
			// one frame exists.
			TextControl.StrTerField TerFields ;			// cursor and window info
			if ( tern.GetTerFields( out TerFields ) )
			{
				Owner.frame.x = TerFields.TerWinRect.X ;
				Owner.frame.y = TerFields.TerWinRect.Y;
				Owner.frame.width = TerFields.TerWinRect.Width;
				Owner.frame.height = TerFields.TerWinRect.Height;
				if ( Owner.frame.TotalFrames > 0 )
				{
					// Sizes are calculated from the rectangle just stored before they are applied,
					// so ResizeFrames works from sizes derived from the new window rectangle.
					CalcFrameSizes( Owner.frame ) ;
					ResizeFrames( Owner.frame ) ;
				}
			}
		}
		public bool HtsRtfToHtml( string BasePictFile ) 
		{
			// Flags of 0 leave header detection on, so paragraphs whose average font is larger
			// than the document default may become headers.
			return HtsRtfToHtmlEx( BasePictFile, 0 ) ;
		}
		public bool HtsRtfToHtmlEx( string BasePictFile, int flags ) 
		{
			// Walks the document one paragraph at a time and averages the font size of its visible
			// characters to pick a header level. It also detects hanging-indent paragraphs with
			// flag bit 8 as lists and single-character rule lines as horizontal rules. The result
			// is stored as the paragraph's aux id when it has none. Flag bit 1 turns off header
			// detection. It finishes by having the owner reformat the document, and it returns
			// true on every path.
			int	line ;
			int	BegLine, EndLine ;
			
			int FontHeight = 0 ;
			int CharCount ;
			int ConstHeight ;
			int CurSize ;					// default font size
			string CurFontName ;
			int		attrib, i ;
			int		ParaAux ;
			int		size ;
			// LineLen keeps the length of the last line read in a paragraph; the horizontal-rule
			// test after the per-line loop relies on it for single-line paragraphs.
			int		LineLen = 0 ;
			int		LastFont ;
			string	lpchLine ;
			int[]	ids ;
			
			Cursor	OldCursor ;
			
			// The wait cursor stays up for the whole paragraph walk; the old cursor is put back
			// before the reformat starts, and nothing in between returns early.
			OldCursor = tern.Cursor ;
			tern.Cursor = Cursors.WaitCursor ;

			int		LeftIndent ;
			int		FirstIndent ;
			int tLines ;
			TextControl.StrTerField  TerFields ;
			// The line count and the pfmt value are read once here and used for the whole walk,
			// even though lines are rewritten along the way.
			tern.GetTerFields( out TerFields ) ;
			tLines = TerFields.TotalLines ;

			EndLine = -1 ;
			// PictCount restarts so that picture names generated by SetPictFileName count up from
			// 1 again.
			Owner.PictCount = 0 ;

			// Get fonts and sizes.
			tern.GetFontInfo( 0, out CurFontName, out CurSize, out attrib ) ;
			
			while ( true )
			{
				// The walk stops at the first paragraph whose range GetParaRange can't determine.
				if ( !GetParaRange( EndLine + 1, out BegLine, out EndLine ) )
					break ;
				
				// Per-paragraph accumulators: ConstHeight sums one font size per counted character
				// and CharCount counts them; LastFont of -1 forces a font lookup on the first
				// character.
				ConstHeight = 0 ;
				CharCount = 0 ;
				LastFont = -1 ;
				ParaAux = 0 ;

				for ( line = BegLine; line <= EndLine; line++ )
				{
					// Empty lines add nothing, but LineLen still records the zero.
					if ( (LineLen = tern.TerGetLine( line, out lpchLine, out ids )) == 0 )
						continue ;
					
					// A paragraph made of one single-character line holding one of these markers
					// is a drawn rule line. Its marker is swapped for CH_BREAK so it isn't shown,
					// unless the next line is a bullet, and its fonts are never counted.
					if ( LineLen == 1 && BegLine == EndLine )
					{
						if ( lpchLine[0] == 20 || lpchLine[0] == 22 || lpchLine[0] == CH_SECT ) 	// If it's a line
						{
							if ( LineIsBullet( line + 1 ) )
								continue ;						// No line marker on bullets

							// Only the first character is replaced; the ids array is written back
							// unchanged.
							lpchLine = new string( CH_BREAK, 1 ) + lpchLine.Substring(1) ;		// Make it invisible
							tern.TerSetLine( line, lpchLine, ids ) ;
							// The paragraph id is reset to the snapshot's pfmt value only when
							// another line follows this one.
							if ( line + 1 < tLines )
								tern.TerSetParaId( line, line, TerFields.pfmt ) ;	// Kill all other formatting
							continue;						// Ignore fonts in lines
						}
					}
										
					// Paragraph, cell, row and section marks, line breaks and pair markers carry
					// no visible text, so they don't count toward the average size.
					for ( i = 0 ;  i < LineLen ;  i++ )
					{
						if ( lpchLine[i] == 21 || lpchLine[i] == CH_BREAK || lpchLine[i] == CH_ENDCELL	// para mark, line break or cell end
									|| lpchLine[i] == CH_ENDROW 										// row end
									|| lpchLine[i] == 20 || lpchLine[i] == 22 			// line
									|| lpchLine[i] == 17 || lpchLine[i] == 16 			// start/end pair marker
									|| lpchLine[i] == CH_SECT )  							// page break
							continue ;
						
						// Font info is fetched only when the id differs from the last counted
						// font; if the lookup fails, the rest of this line is skipped.
						if ( ids[i] != LastFont )
						{
							if ( !tern.GetFontInfo( ids[i], out CurFontName, out size, out attrib )  )
								break ;

							// Characters whose font has attribute bit 64 are not counted. LastFont
							// stays as it was, so the next character with that font is looked up
							// again and skipped again.
							if ( !True( attrib & 64 ) )
							{
								LastFont = ids[i] ;
								FontHeight = size ;
								ConstHeight += FontHeight ;
								CharCount++ ;
							}
						}
						else
						{
							// Same font as the previous counted character: its size is reused
							// without a lookup.
							ConstHeight += FontHeight ;
							CharCount++ ;
						}
					}
				}

				// A paragraph with no counted characters takes the document default size.
				// Otherwise the average uses integer division: 10 characters at 12 and 5 at 24
				// give 240 / 15 = 16.
				if ( CharCount == 0 )
					size = CurSize ;
				else
					size = ConstHeight / CharCount ;

				// Adjust size
				if ( size > CurSize && !True( flags & 1 ) )
				{
					// The average is shifted by the difference between HtsFont[0] and the document
					// default. It is then compared with the thresholds of HtsFont 1 through 7 in
					// that order, and the first one reached sets the header level. With a default
					// of 10, HtsFont[0] of 12 and an average of 16, size becomes 18, which gives
					// level 2 if HtsFont[1] is 24 and HtsFont[2] is 18. If no threshold is
					// reached, no header level is set.
					size += ( Owner.HtsFont[0].PointSize - CurSize )  ;
					if ( size >= Owner.HtsFont[1].PointSize ) 
						SetFlagHdr( ref ParaAux, 1 ) ;
					else if ( size >= Owner.HtsFont[2].PointSize ) 
						SetFlagHdr( ref ParaAux, 2 ) ;
					else if ( size >= Owner.HtsFont[3].PointSize ) 
						SetFlagHdr( ref ParaAux, 3 ) ;
					else if ( size >= Owner.HtsFont[4].PointSize ) 
						SetFlagHdr( ref ParaAux, 4 ) ;
					else if ( size >= Owner.HtsFont[5].PointSize ) 
						SetFlagHdr( ref ParaAux, 5 ) ;
					else if ( size >= Owner.HtsFont[6].PointSize ) 
						SetFlagHdr( ref ParaAux, 6 ) ;
					else if ( size >= Owner.HtsFont[7].PointSize ) 
						SetFlagHdr( ref ParaAux, 7 ) ;
				}

				// Get bullet info
				int		ParaFlags ;
				int		CurAuxId ;
				
				// Indents and flags come from the paragraph's last line. CurAuxId is the aux id
				// the paragraph already has, which decides below whether the computed one is
				// stored.
				if ( tern.TerGetParaInfo( EndLine, out LeftIndent, out HtmlEngine.SkipInt,
						out FirstIndent, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out CurAuxId,
						out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out ParaFlags ) )
				{
					// A paragraph with flag bit 8 and a negative first-line indent is taken as a
					// list item. Its level is the bullet position in steps of 720 plus one,
					// clamped to 1..7. A left indent of 1440 and a first indent of -360 give 1080
					// / 720 + 1 = 2.
					if ( True( ParaFlags & 8 ) && FirstIndent < 0 )
					{
						bool	IsBullet = true ;
						int		position = LeftIndent + FirstIndent ;
						int		ListLevel = position / 720 + 1 ;
						if ( ListLevel < 1 )
							ListLevel = 1 ;
						if ( ListLevel > 7 )
							ListLevel = 7 ;
						// IsBullet reports whether the paragraph has a bullet. A bullet maps to list
						// type 2, and anything else maps to type 1.
						tern.TerGetBulletInfo( 0, EndLine, out IsBullet, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt ) ;
						SetFlagListType( ref ParaAux, IsBullet ? PARA_LIST_UL : PARA_LIST_OL ) ;
						SetFlagListLevel( ref ParaAux, ListLevel ) ;
						ParaAux |= 0x2000 ;					// Ignore bullet, just put tabs
					}
					
					// A single-line paragraph of one character with any of these flag bits set
					// becomes a horizontal rule. LineLen here is the length of that one line from
					// the scan above.
					if ( True( ParaFlags & 65776 ) && BegLine == EndLine && LineLen == 1 )
						SetFlagMisc( ref ParaAux, PARA_HR ) ;
				}

				// Paragraphs that already carry an aux id keep it; only those with none get the
				// value just computed.
				if ( CurAuxId == 0 )
					tern.TerSetParaAuxId( BegLine, EndLine, ParaAux ) ;
			}		
		
			tern.Cursor = OldCursor ;
		
			// The document is marked unmodified before the reformat, and InRtfToHtml is true only
			// while the owner's HtsReformat runs.
			tern.TerSetModify(false) ;
			Owner.InRtfToHtml = true ;
			Owner.HtsReformat() ;
			Owner.InRtfToHtml = false ;

			return true ;
		}
		public bool HtsReformat() 
		{
			// Rebuilds the document in three steps: it writes the document to a temporary HTML
			// file with HtsWrite, clears the window, and reads the file back with HtsRead while
			// bit 1 of HtsOpFlags is set. While it runs, IgnoreActiveWnd is true and
			// DefBasePictFile holds a base derived from the document name. Both are put back on
			// every return path. It returns false if any of the three steps fails.
			string	TempFile ;
			TextControl.StrTerField	TerFields ;
			string	FileName ;

			Owner.HtsGetTopWin() ;
			
			bool saveIgnorActive = Owner.IgnoreActiveWnd ;
			
			Owner.IgnoreActiveWnd = true ;
			
			// Save current state and contents

			tern.GetTerFields( out TerFields ) ;
			// The file name is saved because TerDocName may fill Owner.FileName when it is empty;
			// it is put back after the read, whether the read succeeds or fails.
			FileName = Owner.FileName ;
			// The shared default picture base is saved here so that every exit can restore it.
			string BasePictFile = HtmlEngine.DefBasePictFile ;
			if ( Owner.FileName.Length == 0 )
				tern.TerDocName( true, ref Owner.FileName ) ;
			if ( Owner.FileName.Length > 0 )
			{
				// Make-up a valid name for saving dragged images
				HtmlEngine.DefBasePictFile = Owner.FileName ;
				int i ;
				// Scans back from the end of the name, cutting off the text from each '.' it
				// meets, until it reaches a path separator. i is left at the separator, or at -1
				// when there is none. For C:\docs\report.htm the extension is cut and i stops at
				// 7.
				for ( i = HtmlEngine.DefBasePictFile.Length - 1 ; i >= 0 ; i-- )
				{
					// Hit the path separator, so we have a base filename in FileName[i+1..]
					if ( HtmlEngine.DefBasePictFile[i] == '\\' || HtmlEngine.DefBasePictFile[i] == ':' || HtmlEngine.DefBasePictFile[i] == '/' )
						break;
					
					// Found the '.' extension, strip it
					if ( HtmlEngine.DefBasePictFile[i] == '.' )
						HtmlEngine.DefBasePictFile = HtmlEngine.DefBasePictFile.Substring( 0, i ) ;
				}

				// At this point i indicates where in Filename the base name starts.
				HtmlEngine.DefBasePictFile = HtmlEngine.DefBasePictFile.Substring( 0, Math.Min( i + 4 + 1, HtmlEngine.DefBasePictFile.Length ) );
				// The Substring above keeps at most four characters of the base name.
				// C:\docs\report.htm becomes C:\docs\repo and then C:\docs\repo_. With several
				// dots, as in a.b.c, each '.' is cut in turn, which leaves a_.
				HtmlEngine.DefBasePictFile += "_" ;		// it will be appended by a number on-use.
			}

			// Backup text

			if ( !Owner.HtsWrite( 1, null, out	TempFile, false ) )
			{
				// The write failed, so only the picture base and the active-window flag need
				// restoring.
				HtmlEngine.DefBasePictFile = BasePictFile ;
				Owner.IgnoreActiveWnd = saveIgnorActive ;
				return false;
			}

			// Clear window

			if ( !Owner.HtsClearWindow() )
			{
				// Clearing failed after the backup was written; the same two values are restored.
				HtmlEngine.DefBasePictFile = BasePictFile ;
				Owner.IgnoreActiveWnd = saveIgnorActive ;
				return false;
			}

			// Import HTML file but retain Picture Id's

			Owner.HtsOpFlags |= 1 ;
			// Bit 1 of HtsOpFlags is set only for this read; it is cleared again whether the read
			// succeeds or fails.
			if ( !Owner.HtsRead( 1, null, TempFile, null ) )
			{
				HtmlEngine.ResetUintFlag( ref Owner.HtsOpFlags, 1 ) ;
				Owner.FileName = FileName ;
				HtmlEngine.DefBasePictFile = BasePictFile ;
				Owner.IgnoreActiveWnd = saveIgnorActive ;
				return false;
			}
			
			HtmlEngine.ResetUintFlag( ref Owner.HtsOpFlags, 1 ) ;

			// Restore state

			HtmlEngine.DefBasePictFile = BasePictFile ;
			// The modified state comes from the snapshot taken before the write. It is set again
			// when it was set then, and otherwise left as the round trip leaves it.
			if ( TerFields.modified )
				tern.TerSetModify(true) ;
			Owner.FileName = FileName ;
			Owner.IgnoreActiveWnd = saveIgnorActive ;
			
			return true ;
		}
		public bool HtsPositionName( string name ) 
		{
			// Looks for a hyperlink field matching the name, first with the name in double quotes
			// and then in single quotes, each search also given the form =name. On the first match
			// the found line is scrolled to the top. Returns false when neither search finds it.
			int		line = 0 ;						// line id
			int		pos = 0 ;						// position id
			int		j ;

			for ( j = 0 ; j < 2  ;  j++ )
			{
				string full_name, attrib ;					// attribute names
				
				string quote ;							// quote value for attrib
				if ( j == 0 )
					quote = new string( '\"', 1 ) ;
				else
					quote = new string( '\'', 1 ) ;

				full_name = quote + name + quote ;
				attrib = new string( '=', 1 ) + name ;
				
				// Each search starts again from the start of the document.
				pos = 0 ;
				line = 0 ;
				if ( tern.TerFindHlinkField( full_name, attrib, ref line, ref pos ) )
					break ; // found!
			}

			// j only reaches 2 when both quote styles failed.
			if ( j == 2 )
				return false ;
				
			tern.TerPosLineAtTop( line, true ) ;
			return true ;
		}
		
		// Find spacing values associated with a para for a line, based on the para id

		internal bool SetParaSpace( int line, int ParaAuxId, out int SpaceBefore, out int SpaceAfter ) 
		{
			// Works out the space before and after for the paragraph of a line. Both are 0 when
			// the line has a first-line indent, has a flag bit in 384 set, or its aux id marks a
			// list, PRE or ADDRESS paragraph. Otherwise the owner's defaults apply, and headers
			// get half again as much before and half as much after. With 120 and 120, a header
			// gets 180 before and 60 after. It returns false only when line info can't be read,
			// leaving both at 0.
			int		ParaFlags ;
			int		FirstIndent ;
			
			SpaceBefore = SpaceAfter = 0 ;
			if ( !tern.TerGetLineInfo( line, out HtmlEngine.SkipInt, out FirstIndent, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out ParaFlags, out HtmlEngine.SkipInt ) )
				return false;

			if ( FirstIndent != 0 || True( ParaFlags & 384 ) )
				return true ;

			int iListType = GetFlagListType( ParaAuxId ) ;
			int iHeaderLevel = GetFlagHdr( ParaAuxId ) ;
			int iMiscType = GetFlagMisc( ParaAuxId ) ;
			if ( iListType != 0 || iMiscType == PARA_PRE || iMiscType == PARA_ADDRESS )
				return true ;

			// Apply only to pure text lines
			SpaceBefore = Owner.ParaSpaceBefore ;
			if ( iHeaderLevel > 0 )
				SpaceBefore += ( Owner.ParaSpaceBefore / 2 ) ;

			SpaceAfter = Owner.ParaSpaceAfter ;
			if ( iHeaderLevel > 0 )
				SpaceAfter -= ( Owner.ParaSpaceAfter / 2 ) ;

			return true ;
		}

		// update a line to reflect HTML paragraphing

		internal bool UpdateLineFont( int line, int PreAuxId, int NewAuxId )
		{
			// Rebuilds every character's font on one line after its paragraph kind changes from
			// PreAuxId to NewAuxId. Each aux id maps to an HtsFont index: the header level, or the
			// QUOTE, ADDRESS or PRE font for those block kinds, and 0 otherwise. The old kind's
			// style bits are cleared from each character and the new ones added. Pictures are left
			// alone, links and fields are kept, and the line is written back once at the end.
			int		lin ;
			string	lpchLine ;
			int[]	ids ;
			int		i ;
			Color txCol, bkCol, DefTxCol, DefBkCol ;
			int attrib ;
			int 	PreParaStyle = 0;
			int NewParaStyle = 0;
			int PreHeader ;
			int NewHeader ;
			int PreType ;
			int NewType ;
			int PreMisc;
			int NewMisc;
			int OldSizeId ;

			PreType = GetFlagListType( PreAuxId ) ;
			if ( PreType == PARA_LIST_DL && True( PreAuxId & PARA_DT ) )
				PreParaStyle |= 2;
			OldSizeId = 0 ;
			PreHeader = GetFlagHdr( PreAuxId ) ;
			if ( PreHeader > 0 )
			{
				OldSizeId = PreHeader ;
			}
			else
			{
				PreMisc = GetFlagMisc( PreAuxId ) ;
				if ( PreMisc == PARA_BLOCKQUOTE )
					OldSizeId = FONT_QUOTE ;
				else if ( PreMisc == PARA_ADDRESS )
					OldSizeId = FONT_ADDRESS ;
				else if ( PreMisc == PARA_PRE )
					OldSizeId = FONT_PRE ;
			}
			PreParaStyle |= Owner.HtsFont[OldSizeId].style ;


			NewType = GetFlagListType( NewAuxId ) ;
			if ( NewType == PARA_LIST_DL && True( NewAuxId & PARA_DT ) )
				NewParaStyle |= 2;
			NewHeader = GetFlagHdr( NewAuxId ) ;
			int NewSizeId = 0 ;
			if ( NewHeader > 0 )
			{
				NewSizeId = NewHeader ;
			}
			else
			{
				NewMisc = GetFlagMisc( NewAuxId ) ;
				if ( NewMisc == PARA_BLOCKQUOTE )
					NewSizeId = FONT_QUOTE ;
				else if ( NewMisc == PARA_ADDRESS )
					NewSizeId = FONT_ADDRESS ;
				else if ( NewMisc == PARA_PRE )
					NewSizeId = FONT_PRE ;
				else if ( NewAuxId == 0 )
					NewSizeId = 0 ;
			}

			// && binds tighter than ||, so this reads as a header level of 1 to 7, or the PRE
			// font. For these lines, per-character sizes and font names are dropped below so that
			// the whole line takes the paragraph font.
			bool isHeader = NewSizeId >= 1 && NewSizeId <= 7 || NewSizeId == FONT_PRE ;
			NewParaStyle |= Owner.HtsFont[NewSizeId].style ;

			lin = tern.TerGetLine( line, out lpchLine, out ids ) ;

			int		id = 0 ;
			int		PictAttrib = 0 ;
			int		FontClass = 0 ;
			string	FontName = "" ;
			int OldFontSize, FontSize ;
			int		CurType = 0 ;
			string	CurFldVal = "" ;

			// Placeholder values; the forced lookup on the first character replaces them.
			txCol = TextControl.CLR_BLACK ;
			bkCol = TextControl.CLR_WHITE ;
			OldFontSize = FontSize = 0 ;

			for ( i = 0 ;  i < lin ;  i++ )
			{
				// Font details are fetched when the id changes; i == 0 forces the first lookup
				// even if the first id equals the initial 0.
				if ( ids[i] != id || i == 0 )
				{
					tern.TerGetPictInfo( ids[i], out PictAttrib, out HtmlEngine.SkipRectangle, out HtmlEngine.SkipInt, out FontClass ) ;	
					tern.TerGetTextColor( ids[i], out txCol, out bkCol ) ;
					tern.GetFontInfo( ids[i], out FontName, out FontSize, out HtmlEngine.SkipInt ) ;
				
					OldFontSize = tern.TerGetFontAux1Id( ids[i] ) ;
					CurType = tern.TerGetFontFieldId( ids[i] ) ;
					tern.TerGetFontFieldCode( ids[i], out CurFldVal ) ;
					id = ids[i] ;
				}
				
				// don't mess with images
				if ( True( PictAttrib & 192 ) )
					continue ;

				// attrib starts at 0, and characters of font class 60 and above keep that value.
				attrib = 0 ;

				// Get default colors

				if ( !IsSameColor( Owner.HtsFont[NewSizeId].TextColor, TextControl.CLR_BLACK ) )
					DefTxCol = Owner.HtsFont[NewSizeId].TextColor ;
				else
					DefTxCol = txCol ;

				// The new paragraph font's colors replace the character's own only when they
				// differ from black text on white. On non-header lines NewSizeId may already hold
				// an earlier character's class index at this point, because it is reassigned
				// further down.
				if ( !IsSameColor( Owner.HtsFont[NewSizeId].TextBkColor, TextControl.CLR_WHITE ) )
					DefBkCol = Owner.HtsFont[NewSizeId].TextBkColor ;
				else
					DefBkCol = bkCol ;

				// Adjust attribute to reflect style changes and other indicators
				
				if ( FontClass >= 20 && FontClass < 40 )
				{
					// Don't change hyperlinks, make link font a special color
					attrib = 16384 | Owner.LinkStyle ; 
					// Link characters (classes 20 to 39) get the owner's link style and color
					// instead of the paragraph's.
					DefTxCol = Owner.LinkColor ;
				}
				else if ( FontClass < 60 )
				{
					int	j ;
					// Classes below 20 index HtsFont directly, and classes 40 to 59 map down by
					// 40, so class 45 uses entry 5.
					if ( FontClass < 20 )
						j = FontClass ;
					else
						j = FontClass - 40 ;

					// Replace font attributes if range is in the normal range
					int EmphasisStyle = PreParaStyle | Owner.HtsFont[j].style ;
					attrib = PictAttrib ;
					// Clears the emphasis bits of the old paragraph kind and of the character's
					// class, then ORs in the new paragraph style, so styling that came only from
					// the old kind is dropped.
					HtmlEngine.ResetUintFlag( ref attrib, EmphasisStyle ) ;
					attrib |= NewParaStyle ;
					if ( !isHeader )
						NewSizeId = j ;
				}

				// Zero sizes let RetrieveFont size header characters from NewSizeId alone.
				if ( isHeader )
					OldFontSize = FontSize = 0 ;

				// FontClass >= 20 covers both links and the 40 to 59 classes; the font name is
				// passed only outside headers.
				ids[i] = RetrieveFont( NewSizeId, attrib, DefTxCol, DefBkCol, FontClass >= 20, OldFontSize, FontSize, isHeader ? null : FontName, Owner.DocWinCharSet ) ;

				// Links and anchors keep their field
				if ( CurType > 0 )
					ids[i] = tern.TerGetFieldFont( ids[i], CurType, CurFldVal ) ;
			}
			// lpchLine itself is unchanged; only the rebuilt font ids are written back.
			tern.TerSetLine(line, lpchLine, ids);
			return true ;
		}

		public static bool HtsSetFontSizeTbl( int size1, int size2, int size3, int size4, int size5, int size6, int size7 ) 
		{
			// The seven sizes must be strictly increasing, such as 8, 10, 12, 14, 18, 24, 36. Any
			// equal or descending neighbor rejects the whole set and leaves the static table
			// unchanged.
			if ( size1 >= size2 || size2 >= size3 || size3 >= size4 || size4 >= size5 || size5 >= size6 || size6 >= size7 ) 
				return false ;
	
			HtmlEngine.FontSize[0] = size1 ;
			HtmlEngine.FontSize[1] = size2 ;
			HtmlEngine.FontSize[2] = size3 ;
			HtmlEngine.FontSize[3] = size4 ;
			HtmlEngine.FontSize[4] = size5 ;
			HtmlEngine.FontSize[5] = size6 ;
			HtmlEngine.FontSize[6] = size7 ;

			return true ;
		}

		public bool HtsSetFontSize( int size, bool relative, bool repaint ) 
		{
			// Changes the HTML font size of the selection, or of the typing font at the cursor
			// when nothing is selected. size is a delta of -7..7 when relative and a level of 1..7
			// otherwise. Absolute levels are stored as 100 plus the level, so 3 becomes 103. Input
			// that is 0 or out of range opens a dialog prefilled from HtsGetFontSize.
			int		attr = 0 ;
			int		FontClass = 0 ;
			int		OldFont, NewFont ;
			string	lpchLine ;
			int[]	ids = null ;
			int		lin ;
			int		StartLine, EndLine ;
			int		StartCol, EndCol ;
			int		FirstChar, EndChar ;
			int		line, i ;
			int		id ;
			Color txCol = TextControl.CLR_BLACK ;
			Color bkCol = TextControl.CLR_WHITE ;
			string FontName = "" ;
			int DfltSizeId ;
			int SizeId ;
			string CurFldVal = "" ;

			int CurSize = 0 ;
			int CurType = 0 ;
			bool DirectChange ;
			int ParaAuxId ;
			int misc ;
			
			// Allow font edit menu with no parameters to fetch an option in a dialog
			
			if ( size == 0 || size < -7 || size > 7 ) 
			{
				// The dialog starts from the current size and mode and returns both through
				// DlgInt1 and DlgInt2; cancelling fails the call.
				size = HtsGetFontSize( out relative ) ;

				Owner.DlgInt1 = size ;
				Owner.DlgInt2 = relative ? 1 : 0 ;
				if ( !CallDialogBox( new htsdlg_font_size( Owner ) ) )
					return false;
				
				size = Owner.DlgInt1 ;
				relative = True( Owner.DlgInt2 ) ;
			}

			// Bounds checks

			if ( size > 7 ) 
				size = 7 ;
			if ( relative ) 
			{
				if ( size < - 7 ) 
					size = -7 ;
				// A relative change of zero does nothing and succeeds.
				if ( size == 0 ) 
					return true ;
			}
			else
			{
				if ( size < 1 ) 
					size = 1 ;
				size = size + 100 ; 	/* Absolute size */
			} 

			tern.TerNormalizeBlock() ;

			TextControl.StrTerField TerFields ;
			
			if ( !tern.GetTerFields( out TerFields ) )
				return false;
			
			// Only no highlight (0) and highlight type 2 are handled; any other type returns false
			// without changes.
			if ( TerFields.HilightType != 2 && TerFields.HilightType != 0 )
				return false;
			
			// With no highlight, the range is just the cursor position, and only the effective
			// font changes.
			DirectChange = TerFields.HilightType == 0 ; 

			if ( DirectChange )
			{
				StartLine = EndLine = TerFields.CurLine ;
				StartCol = EndCol = TerFields.CurCol ;
			}
			else if ( TerFields.HilightEndRow >= TerFields.HilightBegRow )
			{	// Normal highlighted selection
				// Start and end are put in order so the line loop runs forward, whichever way the
				// selection was made.
				StartLine = TerFields.HilightBegRow ;
				StartCol = TerFields.HilightBegCol ;
				EndLine = TerFields.HilightEndRow ;
				EndCol = TerFields.HilightEndCol ;
			}
			else
			{	// inverse selection
				StartLine = TerFields.HilightEndRow ;
				StartCol = TerFields.HilightEndCol ;
				EndLine = TerFields.HilightBegRow ;
				EndCol = TerFields.HilightBegCol ;
			}

			// Loop from start line to end line, and apply change to every character in each line
			for ( line = StartLine ;  line <= EndLine ;  line++ )
			{
				// Lines whose paragraph info can't be read are skipped; the paragraph kind decides
				// which HtsFont entry the new font is based on.
				if ( !tern.TerGetParaInfo( line, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out ParaAuxId, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt ) )
					continue ;
				
				SizeId = 0 ; 	// default
				if ( ( misc = GetFlagHdr( ParaAuxId ) ) > 0 )
					SizeId = misc ;
				else if ( (misc = GetFlagMisc( ParaAuxId )) > 0 )
				{
					if ( misc == PARA_BLOCKQUOTE )
						SizeId = FONT_QUOTE ;
					else if ( misc == PARA_ADDRESS )
						SizeId = FONT_ADDRESS ;
					else if ( misc == PARA_PRE )
						SizeId = FONT_PRE ;
				}

				lin = tern.TerGetLine( line, out lpchLine, out ids ) ;

				if ( line == StartLine )
					FirstChar = StartCol ;
				else
					FirstChar = 0 ;
				
				if ( line == EndLine )
					EndChar = EndCol ;
				else
					EndChar = lin ;
				
				id = 0 ;
				// With DirectChange the loop body runs once and breaks after setting the effective
				// font, or at once on a picture, whatever the column range.
				for ( i = FirstChar ; i < EndChar || DirectChange ; i++ )
				{
					// Font details are cached per font id. With DirectChange the source font is
					// the effective font at the cursor.
					if ( DirectChange || ids[i] != id || i == FirstChar )
					{
						if ( DirectChange )
							OldFont = tern.TerGetEffectiveFont() ;
						else
							OldFont = ids[i] ;

						tern.TerGetPictInfo( OldFont, out attr, out HtmlEngine.SkipRectangle, out HtmlEngine.SkipInt, out FontClass );
						tern.TerGetTextColor( OldFont, out txCol, out bkCol ) ;
						tern.GetFontInfo( OldFont, out FontName, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt );
					
						CurSize = tern.TerGetFontAux1Id( OldFont ) ;
						CurType = tern.TerGetFontFieldId( OldFont ) ;
						tern.TerGetFontFieldCode( OldFont, out CurFldVal ) ;
						id = OldFont ;
					}

					// Pictures keep their font.
					if ( True( attr & 192 ) )
					{
						if ( DirectChange )
							break ;
						continue ;
					}

					// CurSize is the old font's size code: above 100 it is an absolute level,
					// otherwise it is relative or unset. A relative change adds to the absolute
					// level, or to BaseFontSize when there is none, and clamps to 1..7. 104 plus 2
					// gives 6, and an unset size with BaseFontSize 3 and -1 gives 2. An absolute
					// request keeps its 101..107 code.
					DfltSizeId = CurSize ;

					// Set the appropriate size
					if ( relative ) 
					{
						if ( DfltSizeId > 100 )
						{
							DfltSizeId -= 100 ;
							DfltSizeId = DfltSizeId + size ;
						}
						else
							DfltSizeId = Owner.BaseFontSize + size ;
						if ( DfltSizeId < 1 ) 
							DfltSizeId = 1 ;
						if ( DfltSizeId > 7 ) 
							DfltSizeId = 7 ;
					}
					else
						DfltSizeId = size ;
								
					// Adjust attribute to reflect style changes and other indicators
					
					int attrib = 0 ;

					if ( FontClass >= 20 && FontClass < 40 )
					{
						// Don't change hyperlinks
						attrib = 16384 | Owner.LinkStyle ; 
					}
					else if ( FontClass < 60 )
					{
						int	j ;
						if ( FontClass < 20 )
							j = FontClass ;
						else
							j = FontClass - 40 ;

						// Replace font attributes if range is in the normal range
						int EmphasisStyle = Owner.HtsFont[j].style ;
						attrib = attr ;
						HtmlEngine.ResetUintFlag( ref attrib, EmphasisStyle ) ;
					}

					// The new size code goes in as the size id and the point size as 0, while the
					// original font name is kept.
					NewFont = RetrieveFont( SizeId, attrib, txCol, bkCol, FontClass >= 20, DfltSizeId , 0, FontName, Owner.DocWinCharSet )  ;

					// Change any fields associated
					if ( CurType > 0 )
						NewFont = tern.TerGetFieldFont( NewFont, CurType, CurFldVal ) ;
				  
					// Apply update to the line
					if ( DirectChange )
					{
						// The typing font is replaced and the loop left; ids are untouched, so the
						// line is written back unchanged.
						tern.TerSetEffectiveFont( NewFont ) ;
						break ;
					}
					ids[i] = NewFont ;
				} 
				tern.TerSetLine( line, lpchLine, ids ) ;
			}  // end of line-by-line loop
			
			// Direct changes affect only the typing font, so there is nothing to repaint.
			if ( repaint && !DirectChange )
				tern.TerRepaint(false);

			return true ;
		}
		
		public int HtsGetFontSize( out bool relative ) 
		{
			// Decodes the effective font's size code. Above 100 is an absolute level (105 gives
			// 5). 0 means unset and reads as absolute 3. Any other value is relative and clamped
			// to -7 from below. A result above 7 is capped at 7.
			int		size ;
			int		NewFont ;
			
			NewFont = tern.TerGetEffectiveFont() ;

			size = tern.TerGetFontAux1Id( NewFont ) ;
			relative = false ;
			if ( size > 100 )
				size -= 100 ;
			else if ( size == 0 )
				size = 3 ;
			else
			{
				relative = true ;
				if ( size < -7 )
					size = -7 ;
			}
			if ( size > 7 )
				size = 7 ;
			
			return size ;
		}

		// Change the text color HTML compliant style

		public bool HtsSetNewTextColor( Color color ) 
		{
			// Nothing changes when the color equals the current one. Otherwise the default text
			// color is set and TextColorSet records that a color was chosen. True is returned
			// either way.
			if ( !IsSameColor( color, Owner.CurTextColor ) )
			{
				tern.TerSetDefTextColor( color, true ) ;
				Owner.CurTextColor = color ;
				Owner.TextColorSet = true ;
			}
			return true ;
		}
		public bool HtsSetNewBkColor( Color color, bool set ) 
		{
			// With set false, the color falls back to the default text background. The page is
			// recolored and invalidated only when the result differs from the current color, but
			// BkColorSet is recomputed on every call. It always returns true.
			if ( set )
				Owner.NewWinBkColor = color ;
			else
				Owner.NewWinBkColor = Owner.TextDefBkColor ;

			if ( !IsSameColor( Owner.NewWinBkColor, Owner.CurWinBkColor ) )
			{
				Owner.CurWinBkColor = Owner.NewWinBkColor ;
				tern.TerSetPageBkColor( Owner.CurWinBkColor ) ; 
				tern.Invalidate() ;
			}
			
			Owner.BkColorSet = Owner.CurWinBkColor != Owner.TextDefBkColor ;

			return true ;
		}

		// Specify the default base file name to be used for saving "on the fly" images
		public static bool HtsSetPictFileBase( string name ) 
		{
			// DefBasePictFile is static, so the base is shared by every window. SetPictFileName
			// uses it when no base is passed, and HtsReformat replaces it only for the length of
			// its round trip.
			HtmlEngine.DefBasePictFile = name ; 

			return true ;
		}
		public bool HtsSetBkPict( string PictFile ) 
		{
			// A non-empty name sets the background only when InsertHtmlPict returns a positive id;
			// a failed load leaves the old background. An empty or null name removes the
			// background. True is returned in all cases.
			if (  True( PictFile ) && PictFile.Length > 0 )
			{
				int		pict ;
				pict = InsertHtmlPict( PictFile, 0 );
				if ( pict > 0 )
				{
					tern.TerSetBkPictId( pict, 2, true ) ;
					Owner.BkndPictFile = PictFile ;
				}
			}
			else
			{
				// Remove background picture
				tern.TerSetBkPictId( 0, 2, true ) ;
				Owner.BkndPictFile = "";
			}
			return true ;
		}

		// Inserts an image and returns a 'pict' value
		// IsInput true if it will be used as an input image field
		// IsMap true if it is an image map
		public int HtsInsertPicture( string file, int align, bool IsMap, bool IsInput, bool repaint ) 
		{
			// Inserts a picture at the cursor and returns its id, or 0 when it can't. The cursor
			// must not be on a rule line or on a character whose font has bit 64, and an input
			// image also needs CanInsertField. With no file, a dialog supplies name, map flag and
			// alignment, and it reopens after a bad file. A bad explicit file reports an error.
			// Alignments 1 and 2 go to InsertHtmlPict; 3 and 4 become frame alignments 1 and 2.
			int		ParaFlags;
			TextControl.StrTerField	TerFields;			// cursor and window info
			int				CurLine;
			int				pict = 0 ;
			int				PictAlign ;
			string	PictName;			// File gotten from dialog
			int		HyperAttrib ;
			int		attrib ;
			int		name_id ;
			int		CurFont ;

			HtmlEngine.ClsField		field = null;
			HtmlEngine.ClsHtmlIn	html = null;
			HtmlEngine.ClsHtmlGroup	group = null;
			
			// Bail if inserting a field and we're not a valid position to put one
			if ( IsInput && !CanInsertField( true ) ) 	
				return 0 ;
			
			// get state
			if ( !tern.GetTerFields( out TerFields ) )
				return 0 ;
			CurLine = TerFields.CurLine ;

			if ( !tern.TerGetLineInfo( CurLine, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out ParaFlags, out HtmlEngine.SkipInt ) )
				return 0 ;

			// Don't allow insertion in a line
			if ( True( ParaFlags & 256 ) )
				return 0 ;
			
			// The font id under the cursor column decides whether insertion is allowed and whether
			// the picture starts a new hypertext.
			CurFont = TerFields.font[TerFields.CurCol] ;				// Font Id

			tern.GetFontInfo( CurFont, out HtmlEngine.SkipStr, out HtmlEngine.SkipInt, out attrib );
			if ( True( attrib & 64 ) )
			{
				MessageBeep(0);
				return 0 ;
			}
			
			// Ask if file not specified
			Owner.DlgString1 = "";
			
			// Prevent calls with empty strings

			if ( True( file ) && file.Length == 0 )
				file = null ;

			for (;;)
			{
				if ( file == null )
				{
					// DlgInt3 tells the dialog whether an input image is wanted; cancelling
					// returns 0.
					Owner.DlgInt3 = ( IsInput ) ? 1 : 0 ;
					if ( !CallDialogBox( new htsdlg_picture( Owner ) ) )
						return 0 ;

					PictName = Owner.DlgString1 ;
					IsMap = True( Owner.DlgInt1 ) ;
					align = Owner.DlgInt2 ;
				}
				else
				{
					PictName = file ;
					// Alignments other than 1 to 4 become 0.
					if ( align != 1 && align != 2 && align != 3 && align != 4 )
						align = 0 ;
				}
			
				PictAlign = align ;
				// Frame alignments 3 and 4 are not passed to the loader; they are applied once the
				// picture exists.
				if ( PictAlign != 2 && PictAlign != 1 )
					PictAlign = 0 ;

				// Do the actual loading and sizing with InsertHtmlPict()
				if ( ( pict = InsertHtmlPict( PictName, PictAlign ) ) == 0 ) 
				{
					// In dialog mode a bad file just reopens the dialog; an explicit file gets no
					// retry.
					if ( file == null )
						continue ;
					PrintError( "Invalid Picture File", HERR_PICT ) ;
					return 0;
				}
				break;
			}
			
			tern.TerPictLinkName( pict, false, ref PictName ) ;
			
			// JumpLink checks bit 128 of the picture info before treating a click as an image map
			// or an input image.
			HyperAttrib = 128; 
			
			// Image will start a new hypertext
			if ( True( attrib & 16384 ) || IsInput )
				HyperAttrib |= 16384 ;			
			else if ( TerFields.CurCol > 0 )	// Check if previous character is hidden
			{
				int		PrevAttrib ;
				
				tern.GetFontInfo( TerFields.font[TerFields.CurCol - 1], out HtmlEngine.SkipStr, out HtmlEngine.SkipInt, out PrevAttrib ) ;

				if ( True( PrevAttrib & 64 ) )
					HyperAttrib |= 16384 ;			
			}

			// If it is an input field, create a new field
			if ( IsInput )
			{
				// PreInsertField appends the field and increments TotalFields, so TotalFields - 1
				// below is this field's index.
				if ( !PreInsertField( out html, out group, out field ) )
					return 0 ;
				field.type = FTYPE_IMAGE;
			}
	
			// The name id tells JumpLink what the picture is: 0 for a plain picture, 1 for an
			// image map, and 2 plus the field index for an input image. JumpLink subtracts 2 to
			// get back the InField index.
			name_id = 0 ;
			if ( IsMap )
				name_id = 1 ;
			if ( IsInput )
				name_id = 2 + ( Owner.TotalFields - 1 ) ;
			tern.TerSetPictInfo( pict, HyperAttrib, align, name_id ) ;

			if ( align == 3 || align == 4 )
			{
				int		FrameAlign ;
				FrameAlign = ( align == 3 ) ? 1 : 2 ;
				tern.TerSetPictFrame( pict, FrameAlign, false ) ;
			}

			// Create an object
			tern.TerInsertObjectId( pict, repaint );

			return pict ;
		}

		// Create an file name for non-explicitly named images
		internal bool SetPictFileName( int pict, string BasePictFile )
		{
			// Do not name an invalid image
			string FileName = "";
			// Gives a picture that has no link name a generated file name, saves the picture under
			// it and records it as the link name. The name is the base with its extensions
			// removed, an underscore, the next PictCount and .EMF or .PNG. A base of
			// C:\web\page.htm with the count reaching 3 gives C:\web\page_3.PNG. The base name is
			// not shortened here. With no base, DefBasePictFile is used as it stands. Returns
			// false only when the link name can't be read.
			if ( !tern.TerPictLinkName(	pict, true, ref FileName ) )
				return false;

			// Pictures named by an import keep their name and don't advance PictCount.
			if ( FileName.Length > 0 )	// Name is maintained from an import
				return true ;
			
			Owner.PictCount++;

			if ( BasePictFile == null || BasePictFile.Length == 0 )
			{
				FileName = HtmlEngine.DefBasePictFile ;
			}
			else
			{
				FileName = BasePictFile ;
				
				int		i ;
				for (i = FileName.Length - 1 ; i >= 0 ; i-- )
				{
					// Hit the path separator
					if ( FileName[i] == '\\' || FileName[i] == ':' || FileName[i] == '/' )
						break;
					
					// Found the '.' extension, strip it
					if ( FileName[i] == '.' )
						FileName = FileName.Substring( 0, i ) ;
				}
				FileName += "_" ;		// it will be appended by a number on-use.
			}

			FileName += Owner.PictCount.ToString();
			// The SAVE_PICT_AS_WMF flag selects EMF; otherwise PNG.
			if ( True( Owner.HtsFlags & HFLAG_SAVE_PICT_AS_WMF ) )
			{
				FileName += ".EMF" ;
				tern.TerSavePict( pict, FileName, ImageFormat.Emf ) ;
			}
			else
			{
				FileName += ".PNG" ;
				tern.TerSavePict( pict, FileName, ImageFormat.Png );
			}

			// Make sure that it's using the latest name.
			tern.TerPictLinkName( pict, false, ref FileName ) ;
			
			return true ;
		}

		public bool HtsInsertRule( bool repaint ) 
		{
			// Inserts a thin, full-width horizontal rule as a new paragraph at the start of the
			// cursor line, which must have line flag 4. The paragraph's aux id has the HR type
			// with header and list data cleared. A line break carrying the new paragraph id is
			// inserted at column 0. SetParaSpace runs after SetRuleParam, so its spacing replaces
			// the rule's own.
			int		CurLine;
			int		LineFlags;
			int		ParaFlags;
			int		ParaAux ;
			TextControl.StrTerField	TerFields;			// cursor and window info
			int		FirstIndent, SpaceBetween ;
			int		SpaceBefore, SpaceAfter ;
			int		shading ;
			int		LeftIndent, RightIndent ;
			int		TabId, BoxId ;
			int		PFlags ;
			int pid ;

			// get state
			if ( !tern.GetTerFields( out TerFields ) )
				return false;
			CurLine = TerFields.CurLine ;

			if ( !tern.TerGetLineInfo( CurLine, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out LineFlags, out HtmlEngine.SkipInt ) )
				return false;

			if ( False( LineFlags & 4 ) )
				return false;
			
			if ( !tern.TerGetParaInfo( CurLine, out LeftIndent, out RightIndent, out FirstIndent, out TabId, out BoxId, out ParaAux, out shading, out PFlags, out SpaceBefore, out SpaceAfter, out SpaceBetween, out ParaFlags ) )
				return false;

			SetFlagHdr( ref ParaAux, 0 ) ;
			SetFlagListType( ref ParaAux, 0 ) ;
			SetFlagListLevel( ref ParaAux, 0 ) ;
			SetFlagMisc( ref ParaAux, PARA_HR ) ;	// Line Marker

			// Bit 16, which HtsSetMiscParaType sets for PRE paragraphs, is cleared.
			PFlags = HtmlEngine.ResetUintFlag( ref PFlags, 16 ) ;
			
			// Width 100 and thickness 0 select the thin-line settings with no margin; alignment
			// 1024 would put any margin on the right.
			SetRuleParam( 100, 0, 1024, ref LeftIndent, ref RightIndent, ref FirstIndent, ref SpaceBefore, ref SpaceAfter, ref SpaceBetween, ref shading, ref ParaFlags ) ;
			SetParaSpace( CurLine, ParaAux, out SpaceBefore, out SpaceAfter ) ;

			// create a para style and 'park' the cursor at the begin of the line ; the \r is inserted after the para has been changed
			pid = tern.TerCreateParaId( -1, true, LeftIndent, RightIndent, FirstIndent, TabId, BoxId,
				ParaAux, shading, PFlags, SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags );
			// The cursor is placed at column 0 so the inserted break starts the rule paragraph
			// there.
			tern.SetTerCursorPos( CurLine, 0, false ) ;
			tern.TerInsertText( "\r\n", 0, pid, repaint );

			return true ;
		}
		
		public bool HtsEditRule( int width, int thickness, int align, bool repaint ) 
		{
			// Changes width, thickness and alignment of the rule on the cursor line, which must
			// have line flag 256. When width or thickness is not positive, the current values are
			// read back from the paragraph to prefill a dialog. Values are then clamped to 0..50
			// points of thickness and 1..100 percent of width. Finally SetRuleParam and
			// SetParaSpace rebuild the settings and the new paragraph id is applied.
			int		CurLine;
			int		LineFlags;
			int		ParaFlags;
			int		ParaAux ;
			TextControl.StrTerField	TerFields;			// cursor and window info
			int		FirstIndent, SpaceBetween ;
			int		SpaceBefore, SpaceAfter ;
			int		shading ;
			int		LeftIndent, RightIndent ;
			int		TabId, BoxId ;
			int		PFlags ;
			int pid ;

			// get state
			if ( !tern.GetTerFields( out TerFields ) )
				return false;
			CurLine = TerFields.CurLine ;

			if ( !tern.TerGetLineInfo( CurLine, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out LineFlags, out HtmlEngine.SkipInt ) )
				return false;

			if ( False( LineFlags & 256 ) )
				return false;
			
			if ( !tern.TerGetParaInfo( CurLine, out LeftIndent, out RightIndent, out FirstIndent, out TabId, out BoxId, out ParaAux, out shading, out PFlags, out SpaceBefore, out SpaceAfter, out SpaceBetween, out ParaFlags ) )
				return false;
			
			// Read-in attributes after a dialog prompt?
			if ( width <= 0 || thickness <= 0 )
			{
				// Paragraph flag 16 reads back as thickness 0; otherwise thickness is the negated
				// line spacing converted to points, with a minimum of 1.
				if ( True( ParaFlags & 16 ) )
					thickness = 0 ;
				else
				{
					thickness = (int)TwipsToPoints( -SpaceBetween ) ;
					if ( thickness < 1 )
						thickness = 1 ;
				}
				
				// Indentation translates to width, and indent direction to Alignment
				if ( LeftIndent > 0 || RightIndent > 0 )
				{
					// Width is the percentage of the window left after both indents. In a window
					// 800 wide whose indents convert to 192, width is 608 * 100 / 800 = 76.
					int		winwidth ;
					winwidth = TerFields.TerWinRect.Width ;
					width = winwidth - TwipsToScrX( LeftIndent + RightIndent );
					width = MulDiv( width, 100, winwidth );
					if ( width < 0 ) 
						width = 0 ;
					if ( width > 100 )
						width = 100 ;
				}
				else
					width = 100 ;
				// Alignment is inferred from which sides are indented: both sides give 1
				// (centered), the left only gives 2 (right edge), and anything else gives 1024
				// (left edge). This matches how SetRuleParam places the margin.
				align = 1024 ;
				if ( LeftIndent > 0 )
				{
					if ( RightIndent > 0 )
						align = 1 ;
					else if ( RightIndent == 0 )
						align = 2 ;
				}
				
				Owner.DlgInt1 = width ;
				Owner.DlgInt2 = thickness ;
				Owner.DlgInt3 = align ;
				if ( !CallDialogBox( new htsdlg_rule( Owner ) ) )
					return false;
				
				width = Owner.DlgInt1 ;
				thickness = Owner.DlgInt2 ;
				align = Owner.DlgInt3 ;
			}

			// Variable bounds checks
			if ( thickness < 0 ) 
				thickness = 0 ;
			if ( thickness > 50 ) 
				thickness = 50 ;
			if ( width < 1 ) 
				width = 1 ;
			if ( width > 100 ) 
				width = 100 ;
			// An alignment with neither bit 1 nor bit 2 set, 1024 included, becomes 1024.
			if ( False( align & 3 ) )
				align = 1024 ;

			// The negated thickness tells SetRuleParam the value is in points.
			SetRuleParam( width, -thickness, align, ref LeftIndent, ref RightIndent, ref FirstIndent, ref SpaceBefore, ref SpaceAfter, ref SpaceBetween, ref shading, ref ParaFlags ) ;	// Thickness via para.spacebetween
			SetParaSpace( CurLine, ParaAux, out SpaceBefore, out SpaceAfter ) ; 

			pid = tern.TerCreateParaId( -1, true, LeftIndent, RightIndent, FirstIndent, TabId, BoxId,
									ParaAux, shading, PFlags, SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags );
			tern.TerSetParaId( -1, -1, pid ) ;

			if ( repaint )
				tern.TerRepaint(false);
			
			return true ;
		}
		
		// set a rule ; default = 100%
		// thickness <= 25 twips : thin line
		// thickness > 25 twips : raised line with shading
		// width<0 : an absolute width is specified as a negative number
		internal bool SetRuleParam( int width, int thickness, int align, ref int LeftIndent, ref int RightIndent, ref int FirstIndent, ref int SpaceBefore, ref int SpaceAfter, ref int SpaceBetween, ref int shading, ref int ParaFlags )
		{
			// Fills in the paragraph settings that draw a rule. A negative thickness is in points
			// and goes through PointsToTwips. Up to 25 gives a thin line: no shading, spacing -20,
			// 120 before, SpaceAfter untouched. A larger value gives a shaded line whose negative
			// spacing is the thickness, with nothing before or after. Width 0..100 is a window
			// percentage; a negative width is an absolute size in twips, clamped to the window
			// width. Returns true on every path.
			if ( thickness < 0 )
				thickness = PointsToTwips( -thickness ) ;
			
			if ( thickness <= 25 )
			{
				shading = 0 ;
				ParaFlags = 528;
				SpaceBefore = 120;
				SpaceBetween = -20;
			}
			else
			{
				shading = 8000;
				ParaFlags = 160 ;
				SpaceBefore = 0;
				SpaceBetween = -thickness;
				SpaceAfter = 0;
			}

			TextControl.StrTerField	TerFields;			// cursor and window info

			tern.GetTerFields( out TerFields ) ;
			int		width2;

			if ( width >= 0 )
			{
				if ( width > 100 )
					width = 100 ;
				// The unused share of the window is split evenly: width 80 in a window 1000 wide
				// leaves 200, so 100 on each side, converted to twips.
				width2 = MulDiv( TerFields.TerWinRect.Width, 100 - width, 100 ); 
				LeftIndent = RightIndent = ScrToTwipsX( width2 / 2 );
				FirstIndent = 0;
			}
			else
			{
				width = -width ;
				int		pagewid ;
				pagewid = ScrToTwipsX( TerFields.TerWinRect.Width ) ;
				if ( width > pagewid )
					width = pagewid ;
				LeftIndent = RightIndent = (pagewid - width)/2 ;
				FirstIndent = 0 ;
			}

			// 1024 moves the whole margin to the right so the rule starts at the left edge, and 2
			// moves it to the left; other values keep the rule centered.
			if ( align == 1024 )
			{
				RightIndent = RightIndent + LeftIndent ;
				LeftIndent = 0 ;
			}
			else if ( align == 2 )
			{
				LeftIndent = LeftIndent + RightIndent ;
				RightIndent = 0 ;
			}
			
			return true ;
		}
		

		public bool HtsInsertLink( string LinkText, string LinkPict, string LinkHref, string LinkName, bool IsMap, bool repaint ) 
		{
			// Inserts a hyperlink at the cursor whose visible part is either text or a picture,
			// with text taking precedence. The cursor must not be on a rule line, in hypertext or
			// in a field, or the call beeps and fails. With neither text nor picture given, a
			// dialog supplies text, picture, href, name and the map flag, and it reopens after a
			// bad picture. href and name become an attribute string for TerInsertHyperlink, with
			// picture id 0 for text links.
			int		ParaFlags;
			TextControl.StrTerField	TerFields;			// cursor and window info
			int		CurLine;
			int		CurFont ;
			int		img = 0 ;
			string	lpText = null ;
			string	lpPict = null ;
			string	lpHref = null ;
			string	lpName = null ;
			Color CurColor;
			bool prompt_file = false ;
			bool HasText = true ;
			bool HasAttrib = false ;

			// get state
			if ( !tern.GetTerFields( out TerFields ) )
				return false;
			CurLine = TerFields.CurLine ;

			if ( !tern.TerGetLineInfo( CurLine, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out ParaFlags, out HtmlEngine.SkipInt ) )
				return false;

			// Don't allow insertion in a line
			if ( True( ParaFlags & 256 ) )
				return false;
			
			CurFont = tern.TerGetEffectiveFont() ;

			int PictAttrib ;
			tern.TerGetPictInfo( CurFont, out PictAttrib, out HtmlEngine.SkipRectangle, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt ) ;

			// check if in hypertext or a field
			
			if ( True( PictAttrib & 16448 ) || 14 == tern.TerGetFontFieldId( CurFont ) )
			{
				MessageBeep(0);
				return false;
			}

			tern.TerGetTextColor( CurFont, out CurColor, out HtmlEngine.SkipColor ) ;

			// Empty strings count as missing, so they can trigger the dialog.
			if ( True( LinkText ) && LinkText.Length == 0 )
				LinkText = null ;
			if ( True( LinkPict ) && LinkPict.Length == 0 )
				LinkPict = null ;
			
			// if all parameters are 0, get the dialog box
			if ( False( LinkText ) && False( LinkPict ) )
				prompt_file = true ;

			// Ask for each of the different elements of a link (file name, hyper text, href, name)
			Owner.DlgString1 = Owner.DlgString2 = Owner.DlgString3 = Owner.DlgString4 = "";
			// Runs once for explicit arguments; in dialog mode it repeats until usable text or a
			// picture is given, or the dialog is cancelled.
			for (;;)
			{
				if ( prompt_file )
				{
					if ( !CallDialogBox( new htsdlg_link( Owner ) ) )
						return false ;

					IsMap = True( Owner.DlgInt1 ) ;
					lpText = Owner.DlgString1 ;
					lpPict = Owner.DlgString2 ;
					lpHref = Owner.DlgString3 ;
					lpName = Owner.DlgString4 ;
				}
				else
				{
					if ( True( LinkText ) )
						lpText = LinkText ;
					if ( True( LinkPict ) )
						lpPict = LinkPict ;
					if ( True( LinkHref ) )
						lpHref = LinkHref ;
					if ( True( LinkName ) )
						lpName = LinkName ;
				}

				if ( lpText != null && lpText.Length > 0 )
					HasText = true ;
				else
					HasText = false ;

				if ( HasText )
					break ;

				if ( (img = InsertHtmlPict( lpPict, 0) ) == 0 ) 
				{
					if ( prompt_file )
						continue;
					PrintError( "Invalid Picture File", HERR_PICT ) ;
					return false ;
				}

				tern.TerPictLinkName( img, false, ref lpPict ) ;
				// A map picture gets attribute 16384 and name id 1, the image-map id that JumpLink
				// looks for.
				if ( IsMap )
					tern.TerSetPictInfo( img, 16384, 0, 1 ) ;
				break ;
			}

			string full_attrib = "" ;
			// Produces href=, QUOTE, value, QUOTE, then a space and the same form for name when
			// both are present; with no href the string starts with name=.
			if ( lpHref != null && lpHref.Length > 0 )
			{
				full_attrib += "href="; full_attrib += QUOTE ; full_attrib += lpHref ; full_attrib += QUOTE ;
				HasAttrib = true ;
			}
			if ( lpName != null && lpName.Length > 0 )
			{
				if ( HasAttrib )
					full_attrib += (char)32;
				full_attrib += "name="; full_attrib += QUOTE ; full_attrib += lpName ; full_attrib += QUOTE ;
			}

			if ( tern.TerInsertHyperlink( lpText, full_attrib, img, repaint ) < 0 )
				return false ;
			
			return true ;
		}
		
		//  Update hypertext at the cursor

		public bool HtsUpdateLink( string LinkHref, string LinkName, bool repaint )
		{
			// Same as HtsUpdateLinkEx with no target.
			return HtsUpdateLinkEx( LinkHref, LinkName, null, repaint ) ;
		}
		public bool HtsUpdateLinkEx( string LinkHref, string LinkName, string LinkTarget, bool repaint ) 
		{
			// Changes href, name and target of the link under the cursor, and fails at once when
			// the cursor is not in hypertext. An image-map picture has its map rectangle info
			// updated; any other link has its code replaced by a new attribute string. If all
			// three arguments are empty or null, a dialog prefilled with the current values
			// supplies them.
			int		FontClass ;
			int		CurFont;
			int		CurMap;
			Color CurColor;
			TextControl.StrTerField	TerFields;			// cursor and window info
			bool		DialogPrompt = false ;

			string	FullHref ;
			string	FullName ;
			string	FullTarget ;
			bool		result = false ;
			bool		HasAttrib = false ;

			if ( !tern.TerGetHypertextEx( out HtmlEngine.SkipStr, out HtmlEngine.SkipStr, false ) )
				return false;
			
			// get state
			if ( !tern.GetTerFields( out TerFields ) )
				return false;
			CurFont = TerFields.font[TerFields.CurCol];

			int PictAttrib ;
			tern.TerGetPictInfo( CurFont, out PictAttrib, out HtmlEngine.SkipRectangle, out HtmlEngine.SkipInt, out FontClass ) ;
			// A positive map id means the cursor is on an image-map picture.
			CurMap = tern.TerGetPictMapId( CurFont ) ;

			tern.TerGetTextColor( CurFont, out CurColor, out HtmlEngine.SkipColor ) ;

			if ( True ( LinkHref ) && LinkHref.Length == 0 )
				LinkHref = null ;
			if ( True( LinkName ) && LinkName.Length == 0 )
				LinkName = null ;
			if ( True ( LinkTarget ) && LinkTarget.Length == 0 )
				LinkTarget = null ;
			
			// if all parameters are 0, get the dialog box
			if ( False( LinkHref ) && False( LinkName ) && False( LinkTarget ) )
				DialogPrompt = true;

			FullTarget = FullHref = FullName = "";
			// DlgString5 isn't cleared here; both prefill calls below set it.
			Owner.DlgString3 = Owner.DlgString4 = "";

			if ( DialogPrompt )
			{
				/* Get full name if image map */
				if ( CurMap > 0 )
				{
					// The map's name, href and target prefill DlgString4, DlgString3 and
					// DlgString5.
					tern.TerGetImageMapRectInfo( CurMap, -1, out Owner.DlgString4, out Owner.DlgString3, out Owner.DlgString5, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt ) ;
				}
				else
					HtsGetLinkDataEx( out Owner.DlgString3, out Owner.DlgString4, out Owner.DlgString5 ) ;

				// Cancelling the dialog returns false, because result is still false at that
				// point.
				if ( !CallDialogBox( new htsdlg_link_data( Owner ) ) )
					return result ;
	
				FullHref = Owner.DlgString3;
				FullName = Owner.DlgString4;
				FullTarget = Owner.DlgString5;
			}
			else
			{
				if ( True( LinkHref ) )
					FullHref = LinkHref;
				if ( True( LinkName ) )
					FullName = LinkName ;
				if ( True( LinkTarget ) )
					FullTarget = LinkTarget ;
			}

			if ( CurMap > 0 )
			{
				result = tern.TerSetMapRectInfo( CurMap, -1, FullName, FullHref, FullTarget );
			}
			else
			{
				// See HtsGetLinkDataEx() for the syntax used for specifying args
				HtmlEngine.TempString = "" ;
				if ( FullHref.Length > 0 )
				{
					HtmlEngine.TempString += "href="; HtmlEngine.TempString += QUOTE; HtmlEngine.TempString += FullHref ; HtmlEngine.TempString += QUOTE;
					HasAttrib = true ;
				}
				if ( FullName.Length > 0 )
				{
					if ( HasAttrib )
						HtmlEngine.TempString += (char)32;
					HtmlEngine.TempString += "name="; HtmlEngine.TempString += QUOTE ; HtmlEngine.TempString += FullName ; HtmlEngine.TempString += QUOTE ;
					HasAttrib = true ;
				}
				if ( FullTarget.Length > 0 )
				{
					if ( HasAttrib )
						HtmlEngine.TempString += (char)32;
					HtmlEngine.TempString += "target=" ; HtmlEngine.TempString += QUOTE ; HtmlEngine.TempString += FullTarget ; HtmlEngine.TempString += QUOTE ;
				}
	
				result = tern.TerUpdateHyperlinkCode( HtmlEngine.TempString );
			}

			return result ;
		}

		// Get the data associated with this hypertext.
		public bool HtsGetLinkData( out string LinkHref, out string LinkName ) 
		{
			// Same as HtsGetLinkDataEx with the target discarded.
			return HtsGetLinkDataEx( out LinkHref, out LinkName, out HtmlEngine.SkipStr ) ;
		}
		public bool HtsGetLinkDataEx( out string LinkHref, out string LinkName, out string LinkTarget ) 
		{
			// All three outputs start empty, so a failed call returns empty strings.
			LinkHref = LinkName = LinkTarget = "" ;

			string s;
			// Fails when the cursor is not in hypertext; otherwise the link code in s is parsed
			// for HREF, NAME and TARGET.
			if ( !tern.TerGetHypertextEx( out HtmlEngine.SkipStr, out s, false ) )
				return false;

			ExtractHtmlAttrib( s, "HREF", out LinkHref ) ;
			ExtractHtmlAttrib( s, "NAME", out LinkName ) ;
			ExtractHtmlAttrib( s, "TARGET", out LinkTarget ) ;
			return true;
		}

		internal void EvHypertext( object Sender, ref TextControl.StrHyperlink link )
		{
			// HTML version of the user's hypertext filter.

			HtmlEngine.TempString = link.code ;
			// link.code is replaced by its HREF value, and the original code stays in TempString
			// so the target can still be read from it. When a non-empty code has no HREF, the
			// handler returns without jumping.
			if ( !ExtractHtmlAttrib( HtmlEngine.TempString, "HREF", out link.code ) && HtmlEngine.TempString.Length > 0 )
				return ;

			string target ;
			if ( !ExtractHtmlAttrib( HtmlEngine.TempString, "target", out target  ) )
				target = "" ;
			// A link with no target uses the owner's default target.
			if ( target.Length == 0 )
				target = Owner.DefTarget ;

			// Convert hex-encoded characters unless disabled
			if ( False( Owner.HtsFlags & HFLAG_NO_XLATE_LINK ) )
			{
				// Hex escapes in both strings are decoded before the jump unless the NO_XLATE_LINK
				// flag is set.
				XlateHexChars( ref link.code ) ;
				XlateHexChars( ref target) ;
			}

			JumpLink( link.code, target ) ;
		}
 
		// 'code' = href tag in string form for destination
		
		internal bool JumpLink( string code, string target )
		{
			// Follows a link. A code that starts with # or names the current file before its # is
			// local. In read-only mode a local link fires the internal-link event and scrolls to
			// the anchor; otherwise only link info is reported. Other links get the base path
			// prefixed: an image-map click appends the click point, an input-image click submits
			// its form, and a child frame may hand the link to the top window. Returns false only
			// when positioning or a handed-on jump fails.
			TextControl.StrTerField TerFields ;	// cursor and window info
			int		CurLine;
			int		CurCol;
			int[]	ids;
			int		CurFont;
			Rectangle	rect;
			int		mouse_x;
			int		mouse_y;
			string	extra_code = "" ;
			bool		ReadOnly;
			int		pos ;
			int		i ;
			bool		SelfFile;

			ReadOnly = tern.TerGetReadOnly();

			// pos is the index of the first #, or -1 when there is none: for page.htm#sec2 it is
			// 8, and for #sec2 it is 0.
			pos = -1 ;
			for ( i = 0 ; i < code.Length ; i++ )
				if ( code[i] == '#' )
					break ;
			if ( i < code.Length )
				pos = i ;

			// Check if hypertext is a reference from this file
			SelfFile = false ;
			if ( pos == 0 )
				SelfFile = true ;
			else if ( pos > 0 && IsSameFile( Owner.FileName, code.Substring( 0, pos ) ) )
				SelfFile = true ;

			if ( SelfFile )
			{
				if ( ReadOnly )
				{
					Owner.FireInternalLink(code);
					// The anchor is the text after #, so page.htm#sec2 scrolls to sec2.
					return HtsPositionName( code.Substring( pos + 1 ) ) ;
				}
				else
				{
					Owner.FireLinkInfo( code ) ;
				}
			}
			else
			{
				// Ignore if its a reference to ourselves
				if ( string.Compare( Owner.FileName, code, true ) == 0 && Owner.FileName.Length > 0 )
					return true ;

				// Check if hypertext is picture map, append coords to extension
				tern.GetTerFields( out TerFields );
				// The font under the cursor column decides whether the link sits on a clickable
				// picture.
				CurLine = TerFields.CurLine;
				CurCol = TerFields.CurCol;
				tern.TerGetLine( CurLine, out HtmlEngine.SkipStr, out ids);
				CurFont = ids[CurCol];

				int attrib ;
				int field ;

				tern.TerGetPictInfo( CurFont, out attrib, out rect, out HtmlEngine.SkipInt, out field );

				if ( True( attrib & 128 ) )
				{
					// Mouse coordinates are made relative to the picture's corner within the text
					// window. A click at 130,90 on a picture at 100,50 in a window at 0,0 gives
					// 30,40, so the image-map link map.cgi becomes map.cgi?30,40.
					mouse_x = TerFields.MouseX - rect.X - TerFields.TerWinRect.X ;
					mouse_y = TerFields.MouseY - rect.Y - TerFields.TerWinRect.Y ;
					if ( field == 1 )
					{
						// Image map
						extra_code = "?" + mouse_x.ToString() + "," + mouse_y.ToString();
					}
					else if ( field >= 2 )
					{
						// Input image
						int		fieldid ;
						// An input image's name id is 2 plus its field index. The click point is
						// stored in the field, which HtsGetFieldData reports as x,y, and the field
						// is marked as the one sent before its form is submitted.
						fieldid = field - 2 ;
						Owner.InField[fieldid].x = mouse_x ;
						Owner.InField[fieldid].y = mouse_y ;
						Owner.SentField = fieldid ;
						return SendFormData( Owner.InField[fieldid].FormId ) ;
					}
				}

				// FileName
				HtmlEngine.LinkPath = Owner.LinkBase ; 
				// LinkPath is a shared static built from the base path, then the code, then any
				// map coordinates.
				HtmlEngine.LinkPath += code ; 
				HtmlEngine.LinkPath += extra_code ; 
				if ( ReadOnly )
					Owner.HtsSetTarget( target );

				// In a read-only child frame, a link with a file part that targets a frame other
				// than this one goes to the top window if it points at the top window's file. The
				// top window resolves it with its own default target.
				if ( ReadOnly && pos > 0 && (object)Owner.TopHtn != (object)Owner && string.Compare( Owner.FrameName, target, true ) != 0 )
				{
					// Pass the link to the top level window if it refers to its file
					HtmlWindow TopHtn = Owner.TopHtn ; 
					string	ThisPath ;
					ThisPath = HtmlEngine.LinkPath ;
					TopHtn.HtsSetTarget( "" ) ;

					// ThisPath starts with LinkBase, so its file part ends pos past LinkBase.
					if ( IsSameFile( TopHtn.FileName, ThisPath.Substring( 0, Owner.LinkBase.Length + pos ) ) )
						return TopHtn.edit.JumpLink( ThisPath, TopHtn.DefTarget );
				}

				// Link events go to the top window, whichever frame the click came from.
				if ( ReadOnly )
					Owner.TopHtn.FireLink( HtmlEngine.LinkPath ) ;
				else
					Owner.TopHtn.FireLinkInfo( HtmlEngine.LinkPath );
			}
			return true ;
		}


		// Change paragraph attributes to paragraph (normal)
		public bool HtsParaNormal( bool repaint ) 
		{
			// Turns each selected paragraph line back into a plain paragraph. Header, list, misc
			// type and aux bits 24576 are cleared, along with PRE flag 16. First and left indents
			// are zeroed, paragraph flags 2059 cleared and 1024 set, and spacing recalculated.
			// Rule lines are skipped. Returns false only when the range can't be found.
			int	line ;
			int ParaAuxId ;
			int LeftIndent,  RightIndent, FirstIndent, SpaceBefore, SpaceAfter ; 
			int SpaceBetween, shading, ParaFlags ;
			int TabId, BoxId, PFlags ;
			int NewPara ;
			int FirstLine ;
			int LastLine ;

			if ( ! GetParaRange( -1, out FirstLine, out LastLine ) )
				return false ;

			for ( line = FirstLine ; line <= LastLine ; line++ )
			{
				// GetParaRange widens the selection to whole paragraphs, but only lines the
				// control reports as selected are changed.
				if ( !tern.TerLineSelected( line ) )
					continue ;

				if ( !tern.TerGetParaInfo( line, out LeftIndent, out RightIndent, out FirstIndent, out TabId, out BoxId, out ParaAuxId, out shading, out PFlags, out SpaceBefore, out SpaceAfter, out SpaceBetween, out ParaFlags ) )
					continue ;

				// Skip line markers
				if ( GetFlagMisc( ParaAuxId ) == PARA_HR )
					continue ;

				SetFlagHdr( ref ParaAuxId, 0 ) ;
				SetFlagListType( ref ParaAuxId, 0 ) ;
				SetFlagListLevel( ref ParaAuxId, 0 ) ;
				SetFlagMisc( ref ParaAuxId, 0 ) ;
				ParaAuxId = HtmlEngine.ResetUintFlag( ref ParaAuxId, 24576 ) ;
				PFlags = HtmlEngine.ResetUintFlag( ref PFlags, 16 ) ;
				
				// The aux id is set on its own first, then again as part of the new paragraph id.
				tern.TerSetParaAuxId( line, line,	ParaAuxId );
				
				// remove indentations
				FirstIndent = LeftIndent = 0 ;
				ParaFlags = HtmlEngine.ResetUintFlag( ref ParaFlags, 2059 ) ;
				ParaFlags |= 1024 ; 

				SetParaSpace( line, ParaAuxId, out SpaceBefore, out SpaceAfter ) ;

				NewPara = tern.TerCreateParaId( -1, true, LeftIndent, RightIndent, FirstIndent, TabId, BoxId, ParaAuxId, shading, PFlags, SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags ) ;

				// Update display
				tern.TerSetParaId( line, line, NewPara ) ;
			}

			if ( repaint )
				tern.TerRepaint( false ) ;

			return true ;
		}



		// Change paragraph attributes to change the space before & after a paragraph.
		public bool HtsSetParaSpace( bool space, bool repaint ) 
		{
			// Applies the owner's default spacing when space is true, or none when it is false, to
			// the cursor paragraph. This happens only when its aux id is 0; any HTML paragraph
			// kind or flag makes the call return false.
			int ParaAuxId ;
			TextControl.StrTerField TerFields ;			// cursor and window info

			// Get state.
			if ( !tern.GetTerFields( out TerFields ) )
				return false;

			tern.TerGetParaInfo( TerFields.CurLine, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out ParaAuxId, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt );
			
			if ( !ParaSpaceEnabled( ParaAuxId ) )
				return false;

			if ( space )
				tern.TerSetParaSpacing( Owner.ParaSpaceBefore, Owner.ParaSpaceAfter, 0, repaint );
			else
				tern.TerSetParaSpacing( 0, 0, 0, repaint );

			return true ;
		}

		public bool HtsSetMiscParaType( int type, bool repaint ) 
		{
			// Only BLOCKQUOTE, ADDRESS and PRE are accepted.
			if ( type != PARA_BLOCKQUOTE && type != PARA_ADDRESS && type != PARA_PRE )
				return false;

			// For each selected non-rule line, clears header and list data and aux bits 24576,
			// then sets the misc type. Paragraph flag 16 is set for PRE and cleared otherwise.
			// Spacing is recalculated, a new paragraph id applied, and fonts restyled from the old
			// kind to the new. An unreadable paragraph stops the method with false and leaves
			// earlier lines changed.
			int line ;
			int FirstLine, LastLine ;

			if ( !GetParaRange( -1, out FirstLine, out LastLine ) )
				return false;
			
			for ( line = FirstLine ; line <= LastLine ; line++ )
			{
				if ( !tern.TerLineSelected( line ) )
					continue ;
				
				int LeftIndent, RightIndent, FirstIndent, TabId, BoxId ;
				int ParaAuxId, OldAuxId, shading, PFlags ;
				int SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags ;
				int pid ;

				if ( !tern.TerGetParaInfo( line, out LeftIndent, out RightIndent, out FirstIndent, out TabId, out BoxId, out ParaAuxId, out shading, out PFlags, out SpaceBefore, out SpaceAfter, out SpaceBetween, out ParaFlags ) )
					return false;
				
				// The aux id before the change is kept so that UpdateLineFont can clear the old
				// kind's styling.
				OldAuxId = ParaAuxId ;
				if ( GetFlagMisc( ParaAuxId ) == PARA_HR )
					continue ;

				SetFlagHdr( ref ParaAuxId, 0 ) ;
				SetFlagListType( ref ParaAuxId, 0 ) ;
				SetFlagListLevel( ref ParaAuxId, 0 ) ;
				ParaAuxId = HtmlEngine.ResetUintFlag( ref ParaAuxId, 24576 ) ;
				SetFlagMisc( ref ParaAuxId, type ) ;
				if ( type == PARA_PRE )
					PFlags |= 16 ;
				else
					PFlags = HtmlEngine.ResetUintFlag( ref PFlags, 16 ) ;

				SetParaSpace( line, ParaAuxId, out SpaceBefore, out SpaceAfter ) ;
				pid = tern.TerCreateParaId( -1, true, LeftIndent, RightIndent, FirstIndent, TabId, BoxId, ParaAuxId, shading, PFlags, SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags ) ;
				tern.TerSetParaId( line, line, pid );
				UpdateLineFont( line, OldAuxId, ParaAuxId ) ;
			}
			
			if ( repaint )
				tern.TerRepaint(false);
			
			return true ;
		}


		// Set the list type and level of the selected paragraphs
		public bool HtsSetList( int ListType, int ListLevel, int DtDd, bool repaint ) 
		{
			// Same as HtsSetListEx with default numbering.
			return HtsSetListEx( ListType, ListLevel, DtDd, 0, repaint ) ;
		}
		public bool HtsSetListEx( int ListType, int ListLevel, int DtDd, int nbr, bool repaint ) 
		{
			// Makes the selected paragraphs list items of type OL, UL or DL at a level of 1 to 7,
			// or, with type 0, keeps or toggles their current list. DtDd picks definition term or
			// description for DL, and nbr 1 or 2 picks a numbering style for OL. Once a list id
			// has been recorded for the first paragraph, later paragraphs reuse its list, bullet
			// and indents, so the selection becomes one list.
			int		line;
			int		FirstLine, LastLine ;
			int		ParaAux ;
			int		CurType ;
			int		LevelNo = 0 ;
			int		LeftIndent, RightIndent, FirstIndent;
			int		TabId, BoxId, shading, PFlags ;
			int		SpaceBefore, SpaceAfter, SpaceBetween ;
			int		ParaFlags;
			int		NewPara ;
			int		BulletId ;
			int		BulletLevel = 0 ;
			int		ListOrId = 0 ;
			int		ListId = 0 ;
			int		OrLevel = 0 ;
			int		ListLevelCount = 0 ;
			int		FirstListOrId = 0 ;
			int		FirstListId = 0 ;
			int		FirstBulletId = 0 ;
			int		FirstIndent0 = 0 ;
			int		LeftIndent0 = 0 ;
			bool	toggle = false ;

			// Invalid type, level or DtDd is rejected before anything changes.
			if ( ListType != 0 && ListType != PARA_LIST_OL && ListType != PARA_LIST_UL && ListType != PARA_LIST_DL )
				return false;
	
			if ( ListLevel < 0 || ListLevel > 7 )
				return false;

			if ( DtDd != TERM_DT && DtDd != TERM_DD && DtDd != 0 )
				return false;
			
			// Type 0 with level 0 means toggle; the level is then raised to at least 1.
			if ( ListType == 0 && ListLevel == 0 )
				toggle = true ;

			if ( ListLevel < 1 )
				ListLevel = 1 ;

			if ( nbr != 1 && nbr != 2 )
				nbr = 0 ;
			
			if ( !GetParaRange( -1, out FirstLine, out LastLine ) )
				return false;

			for (line = FirstLine; line <= LastLine; line++)
			{
				if ( !tern.TerLineSelected( line ) )
					continue ;
				
				if ( !tern.TerGetParaInfo( line, out LeftIndent, out RightIndent, out FirstIndent, out TabId, out BoxId, out ParaAux, out shading, out PFlags, out SpaceBefore, out SpaceAfter, out SpaceBetween, out ParaFlags ) )
					continue ;
	
				// Skip line markers
				if ( GetFlagMisc( ParaAux ) == PARA_HR )
					continue ;

				SetFlagMisc( ref ParaAux, 0 ) ;
				// List items drop any misc type and the PRE flag 16.
				PFlags = HtmlEngine.ResetUintFlag( ref PFlags, 16 ) ;

				// Find the current list type
				CurType = 0 ;
				BulletId = 0 ;
				bool IsBullet ;
				// The current type comes from the line's bullet. A plain bullet is UL. With a list
				// override, the numbering type of its level decides, and 23, the value written for
				// bullet levels below, means UL. A numbered bullet without an override is OL.
				// Lines without a bullet fall back to the aux id.
				if ( (BulletId = tern.TerGetBulletInfo2( 0, line, out IsBullet, out HtmlEngine.SkipInt, out BulletLevel, out HtmlEngine.SkipInt, out ListOrId, out HtmlEngine.SkipInt ) ) != 0)
				{
					if ( IsBullet )
						CurType = PARA_LIST_UL ;
					else if ( ListOrId > 0 )
					{
						int type ;
						string str1 ;

						// ListId, OrLevel and ListLevelCount live outside the loop, so a line
						// without an override keeps the values from the last line that had one.
						tern.TerGetListOrInfo( ListOrId, out ListId, out OrLevel, out HtmlEngine.SkipInt ) ;
						tern.TerGetListInfo( ListId, out HtmlEngine.SkipStr, out ListLevelCount, out HtmlEngine.SkipInt ) ;
						// The list's own level is read when the override level is not above the
						// bullet level; otherwise the override's level is read.
						bool UseList = OrLevel <= BulletLevel ;
						if ( tern.TerGetListLevelInfo( UseList, UseList ? ListId : ListOrId, BulletLevel, out HtmlEngine.SkipInt, out type, out HtmlEngine.SkipInt, out str1, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt ) )
							CurType = type == 23 ? PARA_LIST_UL : PARA_LIST_OL ;
					}
					else
						CurType = PARA_LIST_OL ;
				}

				if ( CurType == 0 )
					CurType = GetFlagListType( ParaAux ) ;

				// With type 0, an override level of 0 and a nine-level list, the paragraph keeps
				// its current list type, and lines that aren't lists are skipped.
				if ( ListType == 0 && OrLevel == 0 && ListLevelCount == 9 )
				{
					if ( CurType != PARA_LIST_OL && CurType != PARA_LIST_UL && CurType != PARA_LIST_DL )
						continue ;
					ListType = CurType ;
				}
				else
				{
					SetFlagListType( ref ParaAux, ListType ) ;
					// A type change sets aux bit 8192. It then either drops bullets for DL or
					// gives OL and UL a hanging indent of -300.
					if ( CurType != ListType )
					{
						if ( ListType == 0 )
							ListType = CurType ;
						ParaAux |= 8192 ;
						if ( ListType == PARA_LIST_DL )
						{
							ParaFlags = HtmlEngine.ResetUintFlag( ref ParaFlags, 8 ) ;
							BulletId = ListOrId = 0 ;
						}
						else
							FirstIndent = -300 ;
					}

					if ( ListType == PARA_LIST_UL || ListType == PARA_LIST_OL )
					{
						// Later paragraphs join the list created for the first one; otherwise a
						// new list and override are created under an unused name.
						if ( FirstListId > 0 )
						{
							ListId = FirstListId ;
							ListOrId = FirstListOrId ;
						}
						else
						{
							string ListName ;
							GetNewListName( 0, out ListName ) ;
							ListId = tern.TerEditList( true, 0, false, ListName, true, 0 );
							ListOrId = tern.TerEditListOr( true, 0, false, ListId, false, 0 ) ;
						}
					}

					// The level comes from the zero-based bullet level when there is an override,
					// and otherwise from the aux id; out-of-range levels become 1. DL indents
					// INDENTBASE per level and the other lists one step more, so level 2 gets 2 or
					// 3 times INDENTBASE.
					if ( ListOrId > 0 )
						LevelNo = BulletLevel + 1 ;
					else
						LevelNo = GetFlagListLevel( ParaAux ) ;

					if ( LevelNo < 1 || LevelNo > 7 )
					{
						SetFlagListLevel( ref ParaAux, 1 ) ;
						LevelNo = 1 ;
					}

					if ( ListType == PARA_LIST_DL )
						LeftIndent = INDENTBASE * LevelNo ;
					else
						LeftIndent = INDENTBASE * ( LevelNo + 1 ) ;
				}

				// The requested level, at least 1 after the clamp above, then overrides that level
				// and indent.
				if ( ListLevel > 0 )
				{
					SetFlagListLevel( ref ParaAux, ListLevel ) ;
					if ( ListType == PARA_LIST_DL )
						LeftIndent = INDENTBASE * ListLevel ;
					else
					{
						LeftIndent = INDENTBASE * ( ListLevel + 1 ) ;

						// Create the list level the first time it is used
						if ( FirstListId == 0 )
						{
							string LevelText = "" ;
							int NumType = 0 ;

							if ( ListType == PARA_LIST_UL )
							{
								string bulletFont = "" ;
								// Type 23 marks a bullet level. Level 1 and levels deeper than 2
								// use a bullet from a named font, while level 2 uses the letter o
								// in font 0.
								NumType = 23 ;
								if ( ListLevel == 1 )
								{
									bulletFont = "Symbol" ;
									LevelText = ((char)0xF0B7).ToString() ;
								}
								else if ( ListLevel == 2 )
								{
									LevelText = 'o'.ToString() ;
								}
								else
								{
									bulletFont = "Wingdings" ;
									LevelText = ((char)0xF0A7).ToString() ;
								}

								int FontId ;
								if ( bulletFont == "" )
									FontId = 0 ;
								else
									FontId = tern.TerCreateFont3( -1, true, bulletFont, Owner.HtsFont[0].PointSize, Owner.HtsFont[0].style, TextControl.CLR_BLACK, TextControl.CLR_WHITE, 0, 0, 0, 0, 0, 1 );
								tern.TerEditListLevel( true, ListId, ListLevel - 1, 1, NumType, 0, LevelText, FontId, 0 );
							}
							else if ( ListType == PARA_LIST_OL )
							{
								// The numbering type follows nbr, and the level text embeds the
								// level number, so level 2 gets ~2~.
								if ( nbr == 1 )
									NumType = 3 ;									// 1,2,3...
								else if ( nbr == 2 )
									NumType = 4 ;									// I,II,III...
								else
									NumType = 0 ;

								LevelText = "~" + ListLevel.ToString() + "~.";
								tern.TerEditListLevel( true, ListId, ListLevel - 1, 1, NumType, 0, LevelText, 0, 0 );
							}
							else
							{
								tern.TerEditListLevel( true, ListId, ListLevel - 1, 1, NumType, 0, LevelText, 0, 0 );
							}
						}
					}
				}

				// Definition term / description
				if ( ListType == PARA_LIST_DL && DtDd > 0 )
				{
					// A term gets PARA_DT and a hanging indent of -300; a description clears
					// PARA_DT and gets a first indent of 0.
					if ( DtDd == TERM_DT )
					{
						ParaAux |= PARA_DT ;
						FirstIndent = -300 ;
					}
					else
					{
						ParaAux = HtmlEngine.ResetUintFlag( ref ParaAux, PARA_DT ) ;
						FirstIndent = 0 ;
					}
				}

				// When toggling, an existing override is dropped. Otherwise the level continues
				// from a bulleted previous line, and ListLevel keeps that value for the remaining
				// lines.
				if ( toggle )
				{
					if ( ListOrId > 0 )
					{
						ListOrId = 0 ;
						LevelNo = 1 ;
					}
					else if ( line > 0 && tern.TerGetBulletInfo2( 0, line - 1, out IsBullet, out HtmlEngine.SkipInt, out BulletLevel, out HtmlEngine.SkipInt, out ListOrId, out HtmlEngine.SkipInt ) != 0 )
						ListLevel = BulletLevel + 1 ;
				}

				SetParaSpace( line, ParaAux, out SpaceBefore, out SpaceAfter ) ;	

				// Paragraphs with an override get bullet flag 8 and the first paragraph's bullet
				// id, or a new bullet for the zero-based level.
				if ( ListOrId > 0 )
				{
					ParaFlags |= 8 ;
					if ( FirstBulletId > 0 )
						BulletId = FirstBulletId ;
					else
						BulletId = tern.TerCreateListBulletId( ListOrId, ListLevel - 1 ) ;
				}
				else
					BulletId = 0 ;

				// Later paragraphs copy the first paragraph's indents so the whole list lines up.
				if ( FirstListId > 0 )
				{
					FirstIndent = FirstIndent0 ;
					LeftIndent = LeftIndent0 ;
				}

				NewPara = tern.TerCreateParaIdEx( -1, true, LeftIndent, RightIndent, FirstIndent, TabId, BoxId, ParaAux, shading, PFlags, SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags, BulletId, TextControl.CLR_WHITE ) ; 
				tern.TerSetParaId( line, line, NewPara );

				// Remember the list of the first paragraph
				if ( FirstListId == 0 )
				{
					FirstListId = ListId ;
					FirstListOrId = ListOrId ;
					FirstBulletId = BulletId ;
					FirstIndent0 = FirstIndent ;
					LeftIndent0 = LeftIndent ;
				}
			} 

			// List changes are followed by repagination rather than a plain repaint.
			if ( repaint )
				tern.TerRepaginate( true );

			return true ;
		}

		// Set the header level of the selected paragraphs
		public bool HtsSetHeader( int HdrLevel, bool repaint )
		{
			// Level 0 removes the header; 1 to 7 set it.
			if ( HdrLevel < 0 || HdrLevel > 7 )
				return false ;

			// For each selected non-rule line, sets the header level and clears the misc type and
			// the PRE flag. Spacing is recalculated, a new paragraph id applied, and fonts
			// restyled. An unreadable paragraph stops the method with false.
			int line ;
			int FirstLine, LastLine ;

			if ( !GetParaRange( -1, out FirstLine, out LastLine ) )
				return false ;

			for ( line = FirstLine ; line <= LastLine ; line++ )
			{
				if ( !tern.TerLineSelected( line ) )
					continue ;

				int LeftIndent, RightIndent, FirstIndent, TabId, BoxId ;
				int ParaAuxId, OldAuxId, shading, PFlags ;
				int SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags ;
				int pid ;

				if ( !tern.TerGetParaInfo( line, out LeftIndent, out RightIndent, out FirstIndent, out TabId, out BoxId, out ParaAuxId, out shading, out PFlags, out SpaceBefore, out SpaceAfter, out SpaceBetween, out ParaFlags ) )
					return false ;

				if ( GetFlagMisc( ParaAuxId ) == PARA_HR )
					continue ;

				OldAuxId = ParaAuxId ;
				SetFlagHdr( ref ParaAuxId, HdrLevel ) ;
				SetFlagMisc( ref ParaAuxId, 0 ) ;
				PFlags = HtmlEngine.ResetUintFlag( ref PFlags, 16 ) ;

				SetParaSpace( line, ParaAuxId, out SpaceBefore, out SpaceAfter ) ;
				pid = tern.TerCreateParaId( -1, true, LeftIndent, RightIndent, FirstIndent, TabId, BoxId, ParaAuxId, shading, PFlags, SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags ) ;
				tern.TerSetParaId( line, line, pid ) ;
				UpdateLineFont( line, OldAuxId, ParaAuxId ) ;
			}

			if ( repaint )
				tern.TerRepaint( false ) ;

			return true ;
		}

		// Get the HTML attributes of the current paragraph
		public bool HtsGetParaAttrib( out int HdrLevel, out int ListType, out int ListLevel, out int ParaAuxId, out int MiscType )
		{
			// All outputs are 0 when the cursor paragraph can't be read; otherwise they are
			// decoded from its aux id, which is also returned raw.
			HdrLevel = ListType = ListLevel = ParaAuxId = MiscType = 0 ;

			int AuxId ;
			int ParaFlags ;
			TextControl.StrTerField TerFields ;

			if ( !tern.GetTerFields( out TerFields ) )
				return false ;

			if ( !tern.TerGetParaInfo( TerFields.CurLine, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out AuxId, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out ParaFlags ) )
				return false ;

			HdrLevel = GetFlagHdr( AuxId ) ;
			ListType = GetFlagListType( AuxId ) ;
			ListLevel = GetFlagListLevel( AuxId ) ;
			ParaAuxId = AuxId ;
			MiscType = GetFlagMisc( AuxId ) ;
			return true ;
		}

		// Paragraph spacing is only allowed on plain paragraphs
		internal bool ParaSpaceEnabled( int ParaAuxId )
		{
			// Any aux bit, the form flag included, disables spacing changes.
			return ParaAuxId == 0 ;
		}

		// Get the first and last line of the paragraphs containing the given line, or the selection when LineNo is negative
		internal bool GetParaRange( int LineNo, out int FirstLine, out int LastLine )
		{
			// Outputs the first and last line of the paragraphs spanning a line, or spanning the
			// selection or cursor line when LineNo is negative. A forward selection that ends at
			// column 0 of a later line leaves that line out, so rows 3 to 5 with end column 0 give
			// 3 to 4. Lines with a flag bit in 3 set end a paragraph. Returns false when line info
			// can't be read during the search.
			FirstLine = LastLine = 0 ;

			int line ;
			int BegLine, EndLine ;
			int LineFlags ;
			TextControl.StrTerField TerFields ;

			if ( LineNo >= 0 )
				BegLine = EndLine = LineNo ;
			else
			{
				if ( !tern.GetTerFields( out TerFields ) )
					return false ;

				if ( TerFields.HilightType == 0 )
					BegLine = EndLine = TerFields.CurLine ;
				else if ( TerFields.HilightEndRow >= TerFields.HilightBegRow )
				{
					BegLine = TerFields.HilightBegRow ;
					EndLine = TerFields.HilightEndRow ;
					if ( EndLine > BegLine && TerFields.HilightEndCol == 0 )
						EndLine-- ;
				}
				else
				{
					BegLine = TerFields.HilightEndRow ;
					EndLine = TerFields.HilightBegRow ;
				}
			}

			// Find the start of the first paragraph
			if ( BegLine == 0 )
				FirstLine = BegLine ;
			else
			{
				for ( line = BegLine - 1 ; line >= 0 ; line-- )
				{
					if ( !tern.TerGetLineInfo( line, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out LineFlags, out HtmlEngine.SkipInt ) )
						return false ;
					if ( True( LineFlags & 3 ) )
						break ;
				}
				FirstLine = line + 1 ;
			}

			// Find the end of the last paragraph
			line = EndLine ;
			// Scans forward from the end line to the first line that ends a paragraph; this is how
			// HtsRtfToHtmlEx finds each paragraph's last line.
			while ( true )
			{
				if ( !tern.TerGetLineInfo( line, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out LineFlags, out HtmlEngine.SkipInt ) )
					return false ;
				if ( True( LineFlags & 3 ) )
					break ;
				line++ ;
			}
			LastLine = line ;

			return true ;
		}

		// Find an unused list name
		internal bool GetNewListName( int counter, out string name ) 
		{
			// Builds candidate names from a fixed prefix and the counter, stepping the counter by
			// two after each name already in use, until TerGetListId returns -1. Starting at 0,
			// the suffixes tried are 0, 2, 4 and so on. Returns true on every path.
			name = "" ;
			for (;;)
			{
				name = "HTML-List%d" + counter.ToString() ;
	
				if ( tern.TerGetListId( name ) == -1 )
					break ;
				
				counter++ ;
				counter++ ;
			}
			
			return true ;
		}

		// Set/Reset the form attribute of the selected paragraphs
		public bool HtsSetForm( bool IsForm, bool repaint ) 
		{
			// Sets or clears PARA_FORM on each selected line. In editable documents, form
			// paragraphs get FORM_SHADING unless NO_FORM_SHADING is set, and other paragraphs get
			// none. Rule lines and read-only documents keep their shading. Spacing is recalculated
			// and the selection removed afterwards. An unreadable paragraph stops the method with
			// false.
			int para_new ;
			int ParaAux0 ;
			int shading ;
			int LeftIndent, RightIndent, FirstIndent, TabId, BoxId, PFlags ;
			int SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags ;
			int i ;
			int FirstLine, LastLine ;

			if ( !GetParaRange( -1, out FirstLine, out LastLine ) )
				return false;

			bool ReadOnly ;
			ReadOnly = tern.TerGetReadOnly() ;

			for ( i = FirstLine ; i <= LastLine ; i++ )
			{
				if ( !tern.TerLineSelected( i ) )
					continue ;

				if ( !tern.TerGetParaInfo( i, out LeftIndent, out RightIndent, out FirstIndent, out TabId, out BoxId, out ParaAux0, out shading, out PFlags, out SpaceBefore, out SpaceAfter, out SpaceBetween, out ParaFlags ) )
					return false ;

				if ( IsForm )
					ParaAux0 |= PARA_FORM ;
				else
					ParaAux0 = HtmlEngine.ResetUintFlag( ref ParaAux0, PARA_FORM ) ;

				if ( GetFlagMisc( ParaAux0 ) != PARA_HR && !ReadOnly )
				{
					// Don't reflect form into the color if its turned off
					if ( True( ParaAux0 & PARA_FORM ) && False( Owner.HtsFlags & HFLAG_NO_FORM_SHADING ) )
						shading = FORM_SHADING ;
					else
						shading = 0 ;
				}
				SetParaSpace( i, ParaAux0, out SpaceBefore, out SpaceAfter ) ;

				para_new = tern.TerCreateParaId( -1, true, LeftIndent, RightIndent, FirstIndent, TabId, BoxId,
					ParaAux0, shading, PFlags, SpaceBefore, SpaceAfter, SpaceBetween, ParaFlags ) ;
				tern.TerSetParaId( i, i, para_new );
			}
			
			// Clear the block attribute
			tern.DeselectTerText( false ) ;
			if ( repaint )
				tern.TerRepaint( false ) ;

			return true ;
		}


		// 
		//	Insert a select field with room for 50 options
		//
		
		public int HtsInsertSelectField( string name, bool MultSelect, int NumLines, bool repaint ) 
		{
			// Inserts a list or drop-down select field into the form at the cursor and returns its
			// control id, or 0. Without a name, a dialog supplies name, multiple selection and
			// visible lines. Lines are clamped to 1..20, and one line means a drop-down, which
			// never allows multiple selection. The field starts with no items.
			HtmlEngine.ClsField		fld; 
			HtmlEngine.ClsHtmlGroup	group = null;
			HtmlEngine.ClsHtmlIn		html = null;

			// Bail if inserting a field and we're not a valid position to put one
			if ( !CanInsertField( true ) ) 
				return 0 ;
			
			// Prompt
			if ( False( name ) || name.Length == 0 )
			{
				Owner.DlgInt1 = 0 ;
				MultSelect = false ;
				Owner.DlgInt2 = NumLines = 4 ;
				Owner.DlgString1 = "" ;
				if ( !CallDialogBox( new htsdlg_select_field( Owner ) ) )
					return 0;

				MultSelect = True( Owner.DlgInt1 ) ;
				NumLines = Owner.DlgInt2 ; 
			}
			else
				Owner.DlgString1 = name ;

			// Both paths leave the name in DlgString1.
			name = Owner.DlgString1;
			
			// Bounds checks
			if ( NumLines < 1 ) 
				NumLines = 1 ;
			if ( NumLines > 20 ) 
				NumLines = 20 ;
			if ( NumLines == 1 )
				MultSelect = false ;
			
			// Set up a field, group and HTML structure
			if ( !PreInsertField( out html, out group, out fld ) )
				return 0	;
			
			fld.type = FTYPE_SELECT;
			fld.name = name;
			fld.multiple = MultSelect;
			fld.size = NumLines;
			// iData is the index of the last item, so -1 means empty; HtsAddSelectionItem uses
			// iData + 1 as the item count.
			fld.iData = -1 ;

			// The array has one slot more than MAX_LIST_ITEMS, so inserting can shift items up by
			// one.
			fld.pItem = new HtmlEngine.ClsSelectItem[MAX_LIST_ITEMS + 1] ;

			for ( int i = 0 ; i < MAX_LIST_ITEMS ; i++ )
				fld.pItem[i] = new HtmlEngine.ClsSelectItem() ;

			fld.MaxItems = MAX_LIST_ITEMS ;

			// Display 'selection'
			
			if ( ImportHtmlField( group, false, repaint ) )
				return fld.CtlId ;
			
			return 0 ;
		}
		
		
		// Insert an input, submit, button field with default values

#region HtsInsertButtonField
		public int HtsInsertButtonField( string name, int type, bool IsChecked, string value, bool repaint ) 
		{
			// Inserts a button-like input field and returns its control id, or 0. Without a name,
			// a dialog supplies type, checked state, name and value. An image type is inserted as
			// an input picture from the file in value, and the newest field gets the name. Other
			// types store value in pData and checked state in iData.
			HtmlEngine.ClsField		fld ;
			HtmlEngine.ClsHtmlGroup	group = null;
			HtmlEngine.ClsHtmlIn		html = null;
			
			// Bail if inserting a field and we're not a valid position to put one
			if ( !CanInsertField( true ) ) 
				return 0 ;
			
			// Prompt
			if ( False( name ) || name.Length == 0 )
			{
				Owner.DlgInt1 = -1 ;
				Owner.DlgInt2 = IsChecked ? 1 : 0 ;
				Owner.DlgString1 = "" ;
				Owner.DlgString2 = "" ;
				if ( !CallDialogBox( new htsdlg_button_field( Owner ) ) )
					return 0;

				type = Owner.DlgInt1 ; 
				IsChecked = True( Owner.DlgInt2 ) ;
				name = Owner.DlgString1 ;
				value = Owner.DlgString2 ;
			}
			else
			{
				Owner.DlgString1 = name ;
				name = Owner.DlgString1 ;
				if ( True( value ) )
				{
					Owner.DlgString2 = value ;
					value = Owner.DlgString2 ;
				}
			}

			// An image field is a picture from the file in value, inserted at the cursor
			if ( type == FTYPE_IMAGE )
			{
				if ( HtsInsertPicture( value, 0, false, true, repaint ) == 0 )
					return 0 ;
				// HtsInsertPicture appended the field through PreInsertField, so the last entry is
				// the new one.
				Owner.InField[Owner.TotalFields - 1].name = name ;
				return Owner.InField[Owner.TotalFields - 1].CtlId ;
			}

			// Set up a field, group and HTML structure
			if ( !PreInsertField( out html, out group, out fld ) )
				return 0 ;
			
			fld.type = type;
			fld.name = name;
			if ( True( value ) && value.Length > 0 )
				fld.pData = value ;
			else
				fld.pData = null ;		// no value: buttons show their default caption
			fld.iData = IsChecked ? 1 : 0 ;
			
			// Display field

			if ( ImportHtmlField( group, false, repaint ) )
				return fld.CtlId ;
			
			return 0 ;
		}
#endregion


		// Insert an input or text area field
		public int HtsInsertTextField( string name, int type, int NumCols, int MaxCols, int NumRows, string InitText, bool repaint ) 
		{
			// Inserts a single-line or text-area input field and returns its control id, or 0. The
			// dialog defaults are 30 visible columns, 50 maximum characters and 2 rows. A width
			// below 1, or a text area with fewer than 2 rows, is refused before any field is
			// created. The visible width is stored as both size and cols.
			HtmlEngine.ClsField		fld; 
			HtmlEngine.ClsHtmlGroup	group = null;
			HtmlEngine.ClsHtmlIn		html = null;
			
			if ( !CanInsertField( true ) ) 
				return 0 ;
			
			// Prompt
			if ( False( name ) || name.Length == 0 )
			{
				Owner.DlgInt1 = -1	;
				Owner.DlgInt2 = 30 ;
				Owner.DlgInt3 = 50 ;
				Owner.DlgInt4 = 2 ;
				Owner.DlgString1 = "" ;
				if ( !CallDialogBox( new htsdlg_text_field( Owner ) ) )
					return 0;
				
				type = Owner.DlgInt1 ; 
				NumCols = Owner.DlgInt2 ; 
				MaxCols = Owner.DlgInt3 ; 
				NumRows = Owner.DlgInt4 ; 
				name = Owner.DlgString1;
			}
			else
			{
				Owner.DlgString1 = name;
				name = Owner.DlgString1 ;
			}

			// Bounds checks
			if ( NumCols < 1 ) 
				return 0 ;
			if ( type == FTYPE_TEXTAREA && NumRows < 2 )
				return 0 ;
			
			// Generate new field
			if ( !PreInsertField( out html, out group, out fld ) )
				return 0;

			fld.type = type;
			fld.name = name;
			if ( True( InitText ) )
				fld.pData = InitText ;
			else
				fld.pData = "" ;
			fld.size = fld.cols = NumCols;
			fld.rows = NumRows;
			fld.MaxLength = MaxCols;

			// Display 
			// Return
			if ( ImportHtmlField( group, false, repaint ) )
				return fld.CtlId ;
			return 0 ;
		}

		// Create html and group structures in preparation to inserting a form field
		private bool PreInsertField( out HtmlEngine.ClsHtmlIn html, out HtmlEngine.ClsHtmlGroup group, out HtmlEngine.ClsField fld ) 
		{
			// Appends a new field to the owner's InField table and returns it with a fresh html
			// structure and that structure's first group. The field gets the form of the entry
			// FindFirstFormField returns for the cursor line, or form 0 when there is none. The
			// table grows when full, TotalFields increases by one, and CtlId takes the next
			// NextFieldId. Returns true on every path.
			TextControl.StrTerField	TerFields;			// cursor and window info
			int		idx;

			html = null ;
			group = null;
			fld = null;
	
			// Find what form the cursor is in, if any
			tern.GetTerFields( out TerFields );

			int FormId ;
			idx = FindFirstFormField( TerFields.CurLine );

			if ( idx < 0 )
				FormId = 0 ;
			else
				FormId = Owner.InField[idx].FormId ;

			html = new HtmlEngine.ClsHtmlIn() ;
			
			html.CurForm = FormId ;

			html.group = new HtmlEngine.ClsHtmlGroup[MAX_HTML_GROUPS] ;
			for ( int i = 0 ; i < MAX_HTML_GROUPS ; i++ )
				html.group[i] = new HtmlEngine.ClsHtmlGroup() ;
			group = html.group[0];
			group.html = html;
			group.TextBkColor = Color.White ;
			
			group.html = html;
			
			// Allocate new fields when the table is full
			if ( Owner.TotalFields >= Owner.MaxFields )
				ExpandFields() ;
			
			// Set a default
			fld = Owner.InField[Owner.TotalFields] = new HtmlEngine.ClsField() ;

			// CurField holds the new field's index before TotalFields moves past it.
			html.CurField = Owner.TotalFields;
			Owner.TotalFields++;

			// Register default info
			fld.FormId = html.CurForm;
			fld.CtlId = Owner.NextFieldId;										// each field gets a unique id,
			Owner.NextFieldId++;											// even when an entry is killed, they always increment.

			return true ;
		}

		// Set the form id of the form at the cursor
		public bool HtsSetFormId( int FormId ) 
		{
			// PrintError's result is returned when the form table is empty.
			if ( Owner.TotalForms == 0 )
				return PrintError("Form Table Empty!", HERR_FORM ) ; 

			// Moves the form at the cursor to another form id by changing only the form id of the
			// field FindFirstFormField returns. The cursor paragraph must have PARA_FORM. A
			// negative FormId opens a dialog prefilled with the current id, and its answer comes
			// from DlgResult. Ids at or above TotalForms fail.
			TextControl.StrTerField	TerFields;			// cursor and window info

			// Get cursor info
			if ( !tern.GetTerFields( out TerFields ) )
				return false ;
			
			int		ParaAuxId ;

			// Check if current line is a form
			if ( !tern.TerGetParaInfo( TerFields.CurLine, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out ParaAuxId, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt ) )
				return false ;
			
			if ( False( ParaAuxId & PARA_FORM ) )
				return false ;
			
			// Find the first field of this form
			int idx ;
			idx = FindFirstFormField( TerFields.CurLine ) ;
			if ( idx < 0 )
				return PrintError( "Current Form Empty! The e.form must have atleast one field", HERR_FORM ) ;

			// Prompt for missing FormId 
			if ( FormId < 0 )
			{
				Owner.DlgInt1 = Owner.InField[idx].FormId ;
				// The dialog's return value isn't checked; a negative DlgResult ends the call.
				CallDialogBox( new htsdlg_set_form( Owner )  ) ;
				FormId = Owner.DlgResult;
				if ( FormId < 0 )
					return false;
			}
			
			if ( FormId >= Owner.TotalForms )
				return false;
			Owner.InField[idx].FormId = FormId;
			
			return true ;
		}
		
		public int HtsEditFormId( bool NewForm, int id, int method, string action, bool ShowDialog ) 
		{
			// Show dialog & get form id
			if ( ShowDialog )
			{
				// Creates or edits a form's method and action and returns its id, or -1. In dialog
				// mode the list dialog picks a form, where an id at or past TotalForms means a new
				// one, refused once 100 forms exist. The edit dialog then supplies method and
				// action. An empty action fails, any method other than POST becomes GET, and a new
				// form is appended.
				CallDialogBox( new htsdlg_form_list( Owner ) );
				id = Owner.DlgResult;
				if ( id == -1 )
					return -1;
				if ( id >= Owner.TotalForms )
					NewForm = true ;
				else
					NewForm = false ;
				if ( NewForm && Owner.TotalForms >= 100 )
					return -1;
				
				Owner.DlgInt1 = id ;
				if ( !CallDialogBox( new htsdlg_form_edit( Owner ) ) )
					return -1;
				
				method = Owner.DlgInt2 ;
				action = Owner.DlgString1 ;
			}

			if ( action.Length == 0 )
				return -1;

			if ( method != METHOD_POST ) 
				method = METHOD_GET ;
			
			if ( NewForm )
			{
				if ( Owner.TotalForms >= 100 )
					return -1;
				id = Owner.TotalForms;
				Owner.TotalForms++;
			}
			else if ( id < 0 || id >= Owner.TotalForms )
				return -1;
				
			// Update values
			Owner.form[id].method = method ;
			Owner.form[id].action = action ;
			
			return id;
		}

		internal bool SendFormData( int frm )
		{
			// Submission is left to the owner's form event; this always reports success.
			Owner.FireForm( frm );
			return true ;
		}
		
		/*
		 *	Selection list operations
		 */


		public bool HtsAddSelectionItem( int CtlId, string text, string value, bool selected, bool insert ) 
		{
			// Adds an option to a select field found by control id, or to the focused field when
			// CtlId is negative. The field's item array is kept in step with its list or combo
			// box. Without text, a dialog supplies text, value, selected and insert. Inserting
			// puts the item at the selected index, clamped so it lands no later than before the
			// last item; otherwise it is appended. The array grows by 50 when full, and the
			// document is marked modified.
			HtmlEngine.ClsField	fld ;
			int			i ;

			// Find select fld
			if ( CtlId < 0 )
			{
				// Use the focused element
				for ( i = 0 ; i < Owner.TotalFields; i++ )
				if ( Owner.InField[i].ctl != null && Owner.InField[i].ctl.Focused )
				{
					CtlId = Owner.InField[i].CtlId;
					break;
				}
			}
			else
			{
				// locate the field that has the matching control ID
				for ( i = 0 ; i < Owner.TotalFields; i++ )
					if ( Owner.InField[i].CtlId == CtlId )
						break; 
			}
			// Fails when no field matched, including when no control has focus, or when the field
			// isn't a select field.
			if ( i == Owner.TotalFields )
				return false;
			if ( Owner.InField[i].type != FTYPE_SELECT )
				return false;
			fld = Owner.InField[i];
			
			// Prompt
			if ( False( text ) || text.Length == 0 )
			{
				selected = false ;
				Owner.DlgInt1 = 0 ;
				Owner.DlgInt2 = 1 ;
				insert = true ;
				Owner.DlgString1 = "" ;
				Owner.DlgString2 = "" ;
				if ( !CallDialogBox( new htsdlg_add_sel_item( Owner ) ) )
					return false;

				selected = True( Owner.DlgInt1 ) ;
				insert = True( Owner.DlgInt2 ) ;
				value = Owner.DlgString2;
			}
			else
			{
				Owner.DlgString1 = text;
				if ( True( value ) )
				{
					Owner.DlgString2 = value;
					value = Owner.DlgString2;
				}
			}
			text = Owner.DlgString1;
			
			// Enter new element
			ComboBox cb = null ;
			ListBox lb = null ;
			int new_pos;
			// newsize is the current item count.
			int newsize=fld.iData+1;

			// Resize if overflow
			if ( newsize >= fld.MaxItems )
			{
				// The grown array keeps one spare slot past MaxItems, matching the initial
				// allocation.
				fld.MaxItems = fld.MaxItems + 50 ;
				HtmlEngine.ClsSelectItem[] grown = new HtmlEngine.ClsSelectItem[fld.MaxItems + 1] ;
				if ( fld.pItem != null )
					Array.Copy( fld.pItem, grown, Math.Min( fld.pItem.Length, grown.Length ) ) ;
				fld.pItem = grown ;
			}
				
			HtmlEngine.ClsSelectItem[] pItem = fld.pItem ;
			// A one-line select is a ComboBox; otherwise it is a ListBox.
			if ( fld.size == 1 )
				cb = ( ComboBox )fld.ctl ;
			else
				lb = ( ListBox )fld.ctl ;
			
			if ( insert )
			{
				if ( fld.size == 1 )
					new_pos = cb.SelectedIndex ;
				else
					new_pos = lb.SelectedIndex ;

				// range check
				if ( new_pos >= newsize )
					new_pos = newsize - 1 ;
				// With an empty list, the first clamp gives -1, which this lifts to 0.
				if ( new_pos < 0 )
					new_pos = 0 ;
				
				// With three items and index 1 selected, items 1 and 2 move to 2 and 3, and the
				// new one takes 1.
				if ( fld.size == 1 )
					cb.Items.Insert( new_pos, text ) ;
				else
					lb.Items.Insert( new_pos, text ) ;
				
				for ( i = newsize - 1; i >= new_pos; i-- )
					pItem[i+1] = pItem[i];
			}
			else
			{
				new_pos = newsize;
				if ( fld.size == 1 )
					cb.Items.Add(text);
				else
					lb.Items.Add(text);
			}
			// The selection is set on the control before the item record is written just below.
			if ( selected )
			{
				if ( fld.size == 1 )
					cb.SelectedIndex = new_pos ;
				else
					lb.SelectedIndex = new_pos ;
			}

			// Set element
			pItem[new_pos] = new HtmlEngine.ClsSelectItem() ;
			pItem[new_pos].selected = selected;
			pItem[new_pos].pText = text;
			if ( True( value ) )
				pItem[new_pos].pValue = value;
			
			// update number of items
			newsize++;
			// iData goes back to holding the index of the last item.
			fld.iData=newsize-1;
			
			tern.TerSetModify(true);

			return true ;
		}
		
		
		public bool HtsDelSelectionItem( int CtlId ) 
		{
			// Removes options from a select field chosen the same way as in HtsAddSelectionItem. A
			// drop-down or single-selection list loses its selected item, and a multi-selection
			// list loses every selected item. The item array is shifted down to match and iData
			// updated. The document is marked modified even when nothing was selected.
			HtmlEngine.ClsField fld ;	
			int 		i ;

			// Find select fld
			if ( CtlId < 0 )
			{
				// Use the focused element
				for ( i = 0 ; i < Owner.TotalFields; i++ )
					if ( ( Owner.InField[i].ctl != null ) && Owner.InField[i].ctl.Focused )
				{
					CtlId = Owner.InField[i].CtlId;
					break;
				}
			}
			else
			{
				// locate the field that has the matching control ID
				for ( i = 0 ; i < Owner.TotalFields; i++ )
				if ( Owner.InField[i].CtlId == CtlId )
					break; 
			}
			if ( i == Owner.TotalFields )
				return false;
			if ( Owner.InField[i].type != FTYPE_SELECT )
				return false;
			fld = Owner.InField[i];
			int pos;
			int j;
			
			// Find size
			HtmlEngine.ClsSelectItem[] pItem = fld.pItem;
			int size = fld.iData+1 ;
			// A field with no items fails.
			if ( size <= 0)
				return false;
			
			ComboBox	cb = null ;
			ListBox		lb = null ;

			if ( fld.size == 1 )
				cb = ( ComboBox )fld.ctl ;
			else
				lb = ( ListBox )fld.ctl ;
			
			if ( fld.size == 1 || ! fld.multiple )
			{
				// Get the single selected item
				if ( fld.size == 1 )
					pos = cb.SelectedIndex ;
				else
					pos = lb.SelectedIndex ;
				
				// Bail if nothing is selected
				if ( pos >= 0 && pos < size)
				{
					// Removing index 1 of three items moves item 2 down to 1 and leaves a count of
					// 2.
					if ( fld.size == 1 )
						cb.Items.RemoveAt( pos ) ;
					else
						lb.Items.RemoveAt( pos ) ;
					
					for ( j = pos ; j < size-1 ; j++ )
						pItem[j] = pItem[j+1];
					size-- ;
				}
			}
			else
			{
				// Remove all selections in reverse order
				// Removes selected items from the highest index down, so the indices still to
				// remove keep pointing at the same items.
				for ( j = lb.SelectedIndices.Count-1 ; j >= 0 ; j-- )
				{
					// Remove display item..
					pos = lb.SelectedIndices[j] ;
					lb.Items.RemoveAt( pos ) ;

					// Remove item
					for ( i = pos; i < size-1; i++)
						pItem[i] = pItem[i+1];

					size-- ;
				}
			}
			
			fld.iData=size-1;
			tern.TerSetModify(true);
			
			return true ;
		}


		internal bool CanInsertField( bool msg ) 
		{
			// Checks whether a form field may go at the cursor. A document without forms first
			// gets a default GET form with action empty, even when the check then fails. The
			// cursor must not be on a rule line, must be in a PARA_FORM paragraph, and must not be
			// on a picture or field. With msg true, a non-form paragraph reports an error and a
			// picture or field beeps.
			if ( Owner.TotalForms == 0 )
			{
				// Create a default form
				if ( Owner.TotalForms >= Owner.MaxForms )
					ExpandForms() ;

				Owner.form[0].method = METHOD_GET ;
				Owner.form[0].action = "empty";
				Owner.TotalForms++;
			}

			TextControl.StrTerField	TerFields;			// cursor and window info

			if ( !tern.GetTerFields( out TerFields ) )
				return false;

			// Get cursor info
			int		LineFlags;
			if ( !tern.TerGetLineInfo( TerFields.CurLine, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out LineFlags, out HtmlEngine.SkipInt ) )
				return false;

			// Not a valid operation on a rule line
			if ( True( LineFlags & 256 ) )
				return false;
			
			// Check if current line is a form
			int		ParaAuxId ;
			if ( !tern.TerGetParaInfo( TerFields.CurLine, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out ParaAuxId, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt ) )
				return false;
			
			if (  False( ParaAuxId & PARA_FORM ) )
			{
				if ( msg )
					PrintError( "Must be positioned in a Form", HERR_FORM ) ;
				return false;
			}
			
			// Check if the cursor is on a picture or field
			int font = TerFields.font[TerFields.CurCol];					/* Font Id */

			int pictAttrib ;
			tern.TerGetPictInfo( font, out pictAttrib, out HtmlEngine.SkipRectangle, out HtmlEngine.SkipInt, out HtmlEngine.SkipInt ) ;

			if ( True( pictAttrib & 16448 ) )
			{
				if ( msg )
					HtmlImportOp.Win32.MessageBeep( 0 ) ;
				return false ;
			}
			return true ;
		}


		public int HtsGetFormInfo( int FormNo, out string action, out string method ) 
		{
			// Returns the form's action, its method as GET or POST, and the number of fields
			// assigned to it, or -1 for a form number out of range.
			action = method = "" ;

			if ( FormNo < 0 || FormNo >= Owner.TotalForms )
				return -1;
			
			action = Owner.form[FormNo].action;
			
			if ( Owner.form[FormNo].method == METHOD_GET )
				method = "GET";
			else
				method = "POST";

			// count fields
			int y;
			int count = 0;
			for ( y=0; y<Owner.TotalFields; y++)
				if ( Owner.InField[y].FormId==FormNo )
					count++;

			return count ;
		}
			
		// Get a field's data given a form id and the relative field number within a form (0, 1, 2..)
		public int HtsGetFieldData( int FormNo, int FieldNo, out string name, out int IntData, out string TextData ) 
		{
			// Reads one field's current value. A negative FormNo selects the field last sent by
			// JumpLink; otherwise FieldNo counts the fields of that form in table order. -1 comes
			// back when the form or field doesn't exist. Text fields give their text, radio and
			// check boxes their state in IntData and value in TextData, and image fields the click
			// point as x,y. Select fields give their selected values. The field type is returned.
			name = TextData = "" ; IntData = 0 ;

			HtmlEngine.ClsField		fld;
			int		idx, j;
			
			if (FormNo < 0)	// last form submitted
				idx = Owner.SentField;
			else
			{
				if (FormNo < 0 || FormNo >= Owner.TotalForms)
					return -1;
				
				// FieldNo is checked only against the whole table here; a number past the form's
				// own fields leaves idx at TotalFields and fails below.
				if ( FieldNo < 0 || FieldNo >= Owner.TotalFields )
					return -1;
				
				j = 0;
				for ( idx = 0 ; idx < Owner.TotalFields ; idx++ )
					if ( Owner.InField[idx].FormId == FormNo )
					{
						if ( FieldNo == j )
							break;
						j++;
					}
			}
			if ( idx < 0 || idx >= Owner.TotalFields )
				return -1;

			// Get input fields
			fld = Owner.InField[idx];
			name = fld.name ;
			
			TextBox  tb;
			RadioButton rb;
			CheckBox cb;
			bool	IsDropDown;
			int		i;
			HtmlEngine.ClsSelectItem[] pItem;
			ComboBox  selbox;
			ListBox.SelectedIndexCollection multsel;

			if ( fld.type == FTYPE_TEXT || fld.type == FTYPE_PASSWORD || fld.type == FTYPE_TEXTAREA )
			{
				tb = ( TextBox )fld.ctl ;
				TextData = tb.Text ;
			}
			else if ( fld.type == FTYPE_RADIO )
			{
				rb = ( RadioButton )fld.ctl ;
				IntData = rb.Checked ? 1 : 0 ;
				if ( fld.pData != null )
					TextData = fld.pData;
			}
			else if ( fld.type == FTYPE_CHECKBOX )
			{
				cb = ( CheckBox  )fld.ctl;
				IntData = cb.Checked ? 1 : 0;
				if ( fld.pData != null )
					TextData = fld.pData;
			}
			else if ( fld.type == FTYPE_HIDDEN || fld.type == FTYPE_SUBMIT )
			{
				if ( fld.pData != null )
					TextData = fld.pData;
			}
			else if ( fld.type == FTYPE_IMAGE )
			{
				TextData = fld.x.ToString() + "," + fld.y.ToString() ;
			}
			else if ( fld.type == FTYPE_SELECT )
			{
				IsDropDown = false;
				pItem = fld.pItem ;
				if ( fld.size == 1 )
					IsDropDown = true;
				if ( IsDropDown )
				{
					selbox = ( ComboBox )fld.ctl ;
					i = selbox.SelectedIndex ;
					// A drop-down reports the selected option's value, or its text when it has no
					// value; nothing is reported when no option is selected.
					if ( i != -1 )
					{
						if ( pItem[i].pValue != null )
							TextData = pItem[i].pValue;
						else
							TextData = pItem[i].pText ;
					}
				}
				else
				{
					multsel = (( ListBox )fld.ctl).SelectedIndices;

					// A list joins the selected options with |, so a selected value a and a
					// selected option B with no value give a|B.
					for ( i = 0; i <  multsel.Count; i++ )
					{
						j = multsel[i];
						if ( TextData.Length > 0 )
							TextData = TextData + "|";

						if ( pItem[j].pValue != null )
							TextData = TextData + pItem[j].pValue;
						else
							TextData = TextData + pItem[j].pText;
					}
				}
			}

			return fld.type ;
		}
		
		// Set width in logical unit: -1 for a 100%-sized table
		public bool HtsSetTableWidth(int width, bool repaint)
		{
			// Positive widths are screen units converted to twips, while 0 and negative values,
			// such as -1 for full width, pass unchanged. On success the table is adjusted,
			// repaginated with repaint passed through, and the document marked modified.
			if ( width > 0 )
				width = ScrToTwipsX( width );

			if ( tern.TerSetHtmlTblWidth( -1, width ) )
			{
				tern.TerAdjustHtmlTable();
				tern.TerRepaginate( repaint );
				tern.TerSetModify(true);
				return true;
			}
			return false;
		}
	}
}
