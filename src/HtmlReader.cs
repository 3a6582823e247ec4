/*
 * Loads HTML into the text control `tern` and turns parsed HTML events into text, paragraphs,
 * pictures and live Windows Forms controls. HtsReadFromTer and HtsOpenFile start a read through
 * HtsRead, which reports each event to ImportHtmlData. HTML_BEGIN prepares the control, and the
 * text, picture and field events append content at the end of the document. HTML_END applies
 * colors, pagination, frames and flags. State is shared through the engine `e`: its form-field
 * table InField, its tag table TagTbl and its color flags. The group's `html` object carries
 * table, list and line-break state from one event to the next.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using CalvoTia.TE;

namespace CalvoTia.HT
{
	internal partial class HtmlReader : HtmlImportOp
	{
	   /// <summary>
	   /// Sets the length of both the AttrString and AttrValue arrays allocated below.
	   /// </summary>
	   internal const int MaxArgStrings = 30;
	   internal string AttrArgs="";
	   internal string[] AttrString = new string[MaxArgStrings];
	   internal string[] AttrValue = new string[MaxArgStrings];
	   internal char AttrAssignChar = ' ';
	   internal char AttrDelim = ' ';
	   internal int AttrCount = 0;

	   internal HtmlReader(HtmlWindow Htn) : base(Htn)
	   {
	   }

	   /// <summary>
	   /// Compares two strings ignoring case. It first compares the first letters with ASCII a–z
	   /// folded to upper case, then calls String.Compare with ignoreCase. An empty or null
	   /// argument makes the x[0]/y[0] access throw, and the catch turns that into false. Example:
	   /// OurCmp("middle","MIDDLE") folds 'm' to 'M', the first letters match, Compare returns 0,
	   /// so the result is true.
	   /// </summary>
	   internal bool OurCmp(string x,string y)
	   {
	   char ch,ch1;
	     try
	     {
		ch = x[0];
		ch1 = y[0];
	     }
	     catch (Exception)
	     {
		return false;
	     }
	     // Only a–z are folded here, so other first letters must match exactly before the full
	     // case-insensitive compare runs.
	     if (ch >= 'a' && ch <= 'z') ch = (char)('A'+(ch-'a'));
	     if (ch1>= 'a' && ch1<= 'z') ch1 = (char)('A'+(ch1-'a'));
	     if (ch!=ch1) return false;
	     if (String.Compare(x,y,true)==0) return true;
	     return false;
	   }

//******************* Application control ******************************

	 public bool HtsReadFromTer(bool FromFile,string InFile,string data,string key)
         {
	   // Reads HTML from a file (FromFile true, path in InFile) or from the string in data. While
	   // the read runs, the engine's link style and color are replaced with the control's own
	   // settings, and they are put back afterwards whatever the result. A successful read also
	   // clears the control's modified flag.
	   bool RtfFile=false,rc;
	   TextControl.StrTerField TerFields;
	   int save=0;
	   Color save1=Color.FromArgb(0,0,255);

	     // A license key is applied only when one is passed and it is non-empty.
	     if (key != null && key.Length > 0) HtmlWindow.HtsSetLicenseKey(key);
	     if (RtfFile)
	     {
		   HtsInit(false,null,null,null,0);
		   e.HtsSetFlags(true,16);
		   e.InRtfToHtml=true;
	     }
	     else
	     {
		   // Keeps the engine's link settings so the values restored after HtsRead are the ones
		   // that were active before the call.
		   save = e.LinkStyle;
		   save1 = e.LinkColor;
		   tern.GetTerFields(out TerFields);
		   e.LinkStyle = TerFields.LinkStyle;
		   // Clears bit 128 in the link style taken from the control before the import uses it.
		   HtmlEngine.ResetUintFlag(ref e.LinkStyle,128); 
		   e.LinkColor = TerFields.LinkColor;
	     }
	     rc = HtsRead(FromFile ? HTML_FILE : HTML_BUF,InFile,data,null);
	     if (RtfFile)
		TernClosing();
	     else
	     {
		// Restores the engine's link settings even when HtsRead failed.
		e.LinkColor = save1;
		e.LinkStyle = save;
	     }
	     if (rc) 
		tern.TerSetModify(false);
	     return rc;
         }

	/// <summary>
	/// Unless the engine is in view mode, a modified document prompts for saving first. Cancel
	/// returns false, Yes saves and returns false if the save fails, and No discards the changes.
	/// The file name is then cleared and the window emptied, and the result of that clear is
	/// returned.
	/// </summary>
	public bool HtsNewFile()
	{
	  if (!e.HtsInViewMode())
	  {
		TextControl.StrTerField  DlgField;
		DialogResult confirm;

		tern.GetTerFields(out DlgField);
		if (DlgField.modified)
		{
		   confirm=ShowMessage("File Modified. Do You Wish to Save the Modifications?", "", MessageBoxButtons.YesNoCancel);
		   if (DialogResult.Cancel == confirm) return false;
		   if (DialogResult.Yes == confirm)
		   {
		      if (!e.HtsSave(0,e.FileName,out HtmlEngine.SkipStr)) return false;
		   }
		}
	  }
	  e.FileName="";
	  return e.HtsClearWindow();
	}

	public bool HtsOpenFile()
	{
	  string InFile="";
	  int FileType;

	    // GetFileName returns 0 when no file is chosen, and 2 for the second filter entry (RTF).
	    if (0==(FileType = GetFileName(true,ref InFile,"htm",
		"HTML Format(*.HTM)|*.HTM|Rich Text Format(*.RTF)|*.RTF|")))
		    return false;

	    if (InFile.Length>256) return PrintError("File name too int!",HERR_OPEN);

	    // Runs the save prompt and clears the window before FileName is overwritten, so a modified
	    // document is saved under its old name.
	    if(!HtsNewFile()) return false;
	    e.FileName = InFile;
	    // An RTF file is loaded through the control and then converted with HtsRtfToHtmlEx.
	    // IsHtmlFile stays false for this path, and HtsRead is not used.
	    if (FileType==2)  // rtf
	    {
               bool rc;
		e.IsHtmlFile=false;
		rc = tern.ReadTerFile(InFile);
		if (rc) rc = e.HtsRtfToHtmlEx(InFile, 1);
		return rc;
	    }
	    return HtsRead(HTML_FILE,InFile,"",null);
	}

//*********************  Data Reading for Import HTML   ************************
   internal bool ImportHtmlData(int action,HtmlEngine.ClsHtmlGroup CurGroup,HtmlEngine.ClsHtmlGroup NextGroup,string data)
   {
      // Routes one import event. TEXT, PICT and FIELD pass their result straight back. BEGIN and
      // END do their work in place and return true, and so does any other action value.
      HtmlEngine.ClsHtmlIn html;

	switch (action)
	{
	      case HTML_BEGIN:
		html = CurGroup.html;
		TextControl.StrTerField TerFields;
		tern.GetTerFields(out TerFields);
		// A control holding a single line of length 1 is reset to an empty line before imported
		// text is appended to it.
		if (TerFields.TotalLines == 1 && TerFields.LineLen == 1)
		    tern.TerSetLine(0,"",null);
		// Resets the color tracking so that HTML_END can tell whether the document set its own
		// text or background color.
		e.NewWinBkColor = e.TextDefBkColor;
		e.BkColorSet=false;
		e.TextColorSet=false;
		// Flag 65536 stays set for the whole import and is cleared again by HTML_END.
		tern.TerSetFlags3(true,65536);
		// Only the top-level window shows the wait cursor. Frame windows leave the cursor alone.
		if (e==e.TopHtn) tern.Cursor=Cursors.WaitCursor;
		break;

	      case HTML_END:
		html = CurGroup.html;
		e.HtsSetTarget("");
		// Tables collected while reading are adjusted once, before the document is repaginated.
		if (html.TableFound)
			tern.TerAdjustHtmlTable();
		e.IsHtmlFile=true;
		tern.TerRepaginate(false);
		// When the loaded address names a target, the view is positioned at that name.
		if (True(html.dest) && html.dest.Length > 0)
		    e.HtsPositionName(html.dest);
		tern.TerSetModify(false);
		{
		    Color save;
		    // The default text color becomes the document's color if one was set, and black
		    // otherwise.
		    save = e.TextColorSet ? e.CurTextColor : Color.Black;
		    tern.TerSetDefTextColor(save,false);
		    e.CurTextColor = save;
		}
		// The page background is updated when the document set one explicitly, or when the new
		// default differs from the current background.
		if (e.BkColorSet || e.NewWinBkColor != e.CurWinBkColor)
		{
		    e.CurWinBkColor = e.NewWinBkColor;
		    tern.TerSetPageBkColor(e.CurWinBkColor);
		}
		tern.TerRepaint(true);	/* repaint all rows */
		// Frames are sized and created only when frameset data was parsed and the control has a
		// window. The frame-holding document is then made read-only.
		if (e.frame.TotalFrames > 0 && tern.UseWindow)
		{
		   CalcFrameSizes(e.frame);
		   CreateFrames(e.frame);
		   tern.TerSetReadOnly(true);
		}
		if (e==e.TopHtn) tern.Cursor=Cursors.Arrow;
		// Flag 32768 is turned on unless bit 128 of HtsFlags is set.
		if (!True(e.HtsFlags & 128)) tern.TerSetFlags(true,32768);
		tern.TerSetFlags3(false,65536);
		break;

	      case HTML_TEXT:
		return ImportHtmlTextLine(CurGroup,data);

	      case HTML_PICT:
		return ImportHtmlPict(CurGroup);

	      case HTML_FIELD:
		return ImportHtmlField(CurGroup,true,false);
	} 
	return true;
      }

      /// <summary>
      /// Appends one run of text. It resolves the run's font id, creates the list level and bullet
      /// on the first line of a list item, and builds a paragraph id only when some paragraph
      /// attribute is non-default. The text is then either stored as a table caption or appended to
      /// the current table cell (cell 0 outside tables).
      /// </summary>
      internal bool ImportHtmlTextLine(HtmlEngine.ClsHtmlGroup group,string text)
      {
	HtmlEngine.ClsHtmlTable  table;
	int font,paraid=0,FontId;
	int indent,att=0,bltid=0;
	HtmlEngine.ClsHtmlIn html;
	bool RdOnly;

	  html= group.html;
	  RdOnly=tern.TerGetReadOnly();
	  table= GetTablePtr(html);
	  font = group.font;

	  // Maps the group's character formatting to a font id. Inside a field, TerGetFieldFont then
	  // derives the field's variant of that font.
	  FontId=RetrieveFont(font, group.style, group.TextColor, group.TextBkColor, group.InAnchor,
		group.FontSize, group.PointSize, group.FontFace,html.CurCharSet);

	  if (html.FieldId > 0)
	     FontId = tern.TerGetFieldFont(FontId,html.FieldId,html.FieldCode);

	  if (group.InAnchor) html.AnchorTextFound = true;
	  // Marks the owning list group, not this group, so list handling can tell that the item
	  // already has text.
	  html.group[group.ListGroupIndex].ListTextWritten=true;
	  // Runs once per list item, the first time it has text and no bullet id yet. An ordered list
	  // at level 2 gets numbering text "~2~.", while unordered levels 1, 2 and 3 or deeper use a
	  // Symbol bullet, an "o" in the current face, or a Wingdings glyph. The control's levels are
	  // zero-based, hence ListLevel-1. The new bullet id is stored in group.BltId so later runs of
	  // the same item skip this block.
	  if (group.ListId!=0 && group.BltId==0)
	  {
		string TypeFace="",BltText;
		int BltFontId=0,style,PointSize,CharSet;
		Color TextColor,TextBkColor;

		CharSet=1;
		tern.GetFontInfo(FontId,out TypeFace,out PointSize,out style);
		tern.TerGetTextColor(FontId,out TextColor,out TextBkColor);
		if (group.ListType==PARA_LIST_OL)
		{
		   BltText="~"+group.ListLevel.ToString()+"~.";
		}
		else if (group.ListLevel==1)
		{
		  BltText="\xF0B7";
		  TypeFace="Symbol";
		}
		else if (group.ListLevel==2)
		{
		  BltText="o";
		}
		else
		{
		  BltText="\xF0A7";
		  TypeFace="Wingdings";
		}
		BltFontId=tern.TerCreateFont3(-1,true,TypeFace,PointSize,style,TextColor,TextBkColor,0,0,0,0,0,CharSet);
		tern.TerEditListLevel(true,group.ListId,group.ListLevel-1,
		     group.ListStart,group.ListNumType,0,BltText,BltFontId,0);
		bltid=group.BltId=tern.TerCreateListBulletId2(group.ListOrId,group.ListLevel-1,-1);
	  }
	    // A bullet is attached only to a paragraph that begins an LI. Any other paragraph gets
	    // bullet 0, even right after the block above.
	    bltid = True(group.AuxFlags & PARA_BEGIN_LI) ? group.BltId : 0;
	  indent=group.LeftIndent;
	  // Blockquote indentation is reduced by 600 inside tables and clamped at zero, so 400 becomes
	  // 0 rather than -200.
	  if (group.font==HFONT_BLOCKQUOTE && html.InTable) indent-=600;
	  if (indent<0) indent=0;

	  // After DelLastBreak removed a trailing break, the text continues that paragraph's
	  // formatting (LastPfmt). Otherwise a new paragraph id is created only when an attribute,
	  // table, list or bullet needs one, and 0 is used for plain text.
	  if (html.LastBreakDeleted)
		    paraid = html.LastPfmt;
	  else if (True(group.SpaceBefore) || True(group.SpaceAfter) 
	      || True(group.SpaceBetween) 
	      || True(group.FirstIndent) || True(indent) 
	      || True(group.RightIndent) || True(group.shading)
	      || True(group.ParaFlags)
	      || html.InTable || True(group.ParaFlags1)
	      || True(group.AuxFlags)
	      || bltid>0 || True(group.ParaAux1Id) || group.ListId!=0)
	  {
		if (True(group.ParaAux1Id))
			tern.TerSetNextParaAux1Id(group.ParaAux1Id);
		// The aux id is used for one paragraph only and then cleared.
		group.ParaAux1Id=0;
		att = group.shading;
		// Paragraphs inside a form get FORM_SHADING, but not in read-only mode or when
		// HFLAG_NO_FORM_SHADING is set.
		if (True(group.AuxFlags & PARA_FORM) && !RdOnly && !True(e.HtsFlags & HFLAG_NO_FORM_SHADING))
			att = FORM_SHADING;

		paraid = tern.TerCreateParaIdEx(-1, true, indent, group.RightIndent,
		     group.FirstIndent, 0, 0, group.AuxFlags,
		     att,
		     group.ParaFlags1, group.SpaceBefore, group.SpaceAfter,
		     group.SpaceBetween, group.ParaFlags,bltid,group.ParaBkColor);
	  }
	  // Caption text is queued on the table's pCapFirst..pCapLast list, with its font and
	  // paragraph ids, instead of being appended right away.
	  if (html.InTable && table.SaveCaption)
	  {
	    HtmlEngine.ClsCaption caption;
		caption = new HtmlEngine.ClsCaption();
		caption.pText=text; caption.FontId=FontId; caption.ParaId=paraid;
		caption.pNext=null;
		if (True(table.pCapFirst))
		{
		     table.pCapLast.pNext=caption;
		     table.pCapLast=caption;
		}
		else
		     table.pCapFirst = table.pCapLast=caption;
	   }
	   else
	   {
	     int	CellId;
	     int level;

		CellId = 0;
		level = html.TableLevel;
		// The level is clamped to the table array. While in a caption inside a table the enclosing
		// level is used instead. Example: TableLevel 0 in a caption gives level -1, so CellId
		// stays 0.
		if (level >= MAX_TABLE_LEVELS) level=MAX_TABLE_LEVELS-1;
		if (True(html.flags & HFLAG_IN_CAPTION) && html.InTable)
		  level--;
		if (level>=0)
		   CellId=html.table[level].CellId;
		tern.TerAppendTextEx(text,FontId,paraid,CellId,-1,false);
	   }
	   return true;
      }

	/// <summary>
	/// Removes BreakChar from the end of the document's last line. When it does, it records
	/// LastBreakDeleted and that line's paragraph format, so ImportHtmlTextLine continues the same
	/// paragraph. An empty document or an empty last line returns true unchanged.
	/// </summary>
	internal bool DelLastBreak(HtmlEngine.ClsHtmlIn html,char BreakChar)
	{
	  TextControl.StrTerField TerFlds;
	  int LastLine;
	  string buffer;
	  int len;

	    tern.GetTerFields(out TerFlds);
	    LastLine = TerFlds.TotalLines-1;
	    if (LastLine<0) return true;
	    tern.GetTerFieldsAlt(out TerFlds,LastLine);
	    // Inside a table, character 21 is removed only when the last line belongs to the current
	    // cell and its ParaSpaceBetween is not negative.
	    if (BreakChar==21 && html.InTable)
	    {
	     HtmlEngine.ClsHtmlTable table = GetTablePtr(html);
		if (TerFlds.ParaCellId != table.CellId) return true;
		if (TerFlds.ParaSpaceBetween < 0) return true;
	    }
	    len = tern.TerGetLine(LastLine,out buffer,out HtmlEngine.SkipInts);
	    if (len==0) return true;
	    if (buffer[len-1]==BreakChar)
	    {
		buffer = buffer.Substring(0,len-1);
		tern.TerSetLine(LastLine,buffer,null);
		html.LastBreakDeleted = true;
		html.LastPfmt = TerFlds.pfmt;
	    }
	    // Only CH_BREAK clears the pending line-break flag, and it does so whether or not a
	    // character was removed.
	    if (BreakChar==CH_BREAK) html.LineBreak=false;
	    return true;
	}

	/// <summary>
	/// Turns a trailing CH_BREAK on the last line into character 21, the same code DelLastBreak
	/// handles for tables. LineBreak is cleared whenever the last line is non-empty, changed or
	/// not.
	/// </summary>
	internal bool LineBreakToPara(HtmlEngine.ClsHtmlIn html)
	{
	  TextControl.StrTerField TerFlds;
	  int LastLine;
	  string buffer;
	  int len;

	    tern.GetTerFields(out TerFlds);
	    LastLine = TerFlds.TotalLines-1;
	    if (LastLine<0) return true;
	    tern.GetTerFieldsAlt(out TerFlds,LastLine);
	    len = tern.TerGetLine(LastLine,out buffer,out HtmlEngine.SkipInts);
	    if (len==0) return true;
	    if (buffer[len-1]==CH_BREAK)
	    {
		buffer = buffer.Substring(0,len-1) +'\u0015';
		tern.TerSetLine(LastLine,buffer,null);
	    }
	    html.LineBreak=false;
	    return true;
	}

        internal bool ImportHtmlPict(HtmlEngine.ClsHtmlGroup group)
	{
	  HtmlEngine.ClsHtmlIn html;
	  string data;
	  int alignVal=0;
	  int pict;
	  int width=0;
	  // A height of -1 means no HEIGHT attribute was given, and only a positive height counts as a
	  // size request below.
	  int height=-1;
	  int align;
	  bool ismap;
	  int pictFlag;
	  int CellId=0,FieldVal,ImapId=0;

	    html = group.html;
	    html.ParaEnded=false;
	    if (html.InTable) CellId=html.table[html.TableLevel].CellId;
	    html.LineBreak=false;
	    align=0;
	    if (ExtractHtmlAttrib(html.CtrlArgs,"ALIGN",out data))
	    {
		// MIDDLE, BOTTOM and TOP set the vertical alignment. LEFT and RIGHT instead make the
		// picture a floating frame (see TerSetPictFrame below).
		if (OurCmp(data,"MIDDLE")) align=1;
		else if (OurCmp(data,"BOTTOM")) align=0;
		else if (OurCmp(data,"TOP")) align=2;
		else if (OurCmp(data,"LEFT")) alignVal=1;
		else if (OurCmp(data,"RIGHT")) alignVal=2;
	    }
	    // A negative width means a percentage and is applied by TerSetPictPctWidth below. A positive width is
	    // converted to screen units.
	    if (ExtractHtmlAttrib(html.CtrlArgs,"WIDTH",out data))
	    {
		width=SizeToTwips(data,true,true,ref HtmlEngine.SkipBool);
		if (width>0) width=TwipsToScrX(width);
	    }
	    if (ExtractHtmlAttrib(html.CtrlArgs,"HEIGHT",out data))
	    {
		height=SizeToTwips(data,false,false,ref HtmlEngine.SkipBool);
		height=TwipsToScrX(height);
	    }

	    ismap = ExtractHtmlAttrib(html.CtrlArgs,"ISMAP",out data);

	    if (ExtractHtmlAttrib(html.CtrlArgs,"usemap",out data))
	    {
	    int i=0;
		// A leading '#' is dropped, so "#map1" looks up the image map named "map1".
		if(data.Length>0 && data[i]=='#') i++;
		ImapId=tern.TerImageMapNameToId(data.Substring(i));
	    }

	    if (ExtractHtmlAttrib(html.CtrlArgs,"SRC",out data))
	    {
		XlateHexChars(ref data);
		// InsertHtmlPict returns 0 when the host skips the picture or the file cannot be found or
		// inserted.
		if ((pict=InsertHtmlPict(data,align))!=0)
		{
		int tagid;

		    tern.TerPictLinkName(pict,false,ref data);
		    if (width!=0 || height>0)
		    {
		       // Records the requested width and height against the picture id, so HtsSetPicture
		       // can apply them again when the picture is replaced.
		       if ((tagid=SaveTag(TAG_PICT_SIZE,pict,""))>=0)
		       { 
			   e.TagTbl[tagid].int1=width;
			   e.TagTbl[tagid].int2=height; 
		       }
		    }
		    if (ExtractHtmlAttrib(html.CtrlArgs,"USEMAP",out data))
		    	SaveTag(TAG_PICT_USEMAP,pict,data);

		    // Bit 128 is always set here. Bit 16384 is added for pictures inside a link anchor and
		    // for ISMAP pictures.
		    pictFlag = 128;
		    if (group.InLinkAnchor)
			pictFlag |=16384;
		    if (group.InAnchor)
		    {
			html.AnchorTextFound = true;
		    }
		    FieldVal=0;
		    if (ismap) 
			{ FieldVal=1; pictFlag |=16384; }
		    // FieldVal is 0 for a plain picture, 1 for ISMAP, and 2 plus the field index for an
		    // image form field. Example: CurField 3 gives 5, which replaces the ISMAP value.
		    if (html.CurField>=0 && 
			FTYPE_IMAGE == e.InField[html.CurField].type)
			FieldVal= 2 + html.CurField;
		    tern.TerSetPictInfo(pict,pictFlag,align,FieldVal);
		    if (width>0 || height>0)
			tern.TerSetPictSize(pict,width,height);

		    // Here a negative width is passed on as a positive percentage, so -50 becomes 50.
		    if (width<0) tern.TerSetPictPctWidth(pict,-width);
		    if (alignVal != 0) tern.TerSetPictFrame(pict,alignVal,false);
		    if (ImapId >0)
		      tern.TerSetPictMapId(pict,ImapId);

		    if (html.FieldId>0)
			tern.TerGetFieldFont(pict,html.FieldId, html.FieldCode);

		    // The single placeholder character uses the picture id in the font-id position, which
		    // ties the character to the picture.
		    data = new string('\u0018',1);
		    tern.TerAppendTextEx(data,pict,-1,CellId,-1,false);
		    e.FirePictId(pict);
		    return true;
		}
	    }

	    if (ExtractHtmlAttrib(html.CtrlArgs,"ALT",out data))
	    {
		html.OutBuf +=data;
		html.OutBufLen += data.Length;
	    }

	    return true;
	}

	/// <summary>
	/// Lets the host change or replace the path through FirePicture. Status 7 skips the picture.
	/// Status 0, or any web-based path or document, goes through LocatePicture. The picture id is
	/// returned, or 0 on failure.
	/// </summary>
	internal int InsertHtmlPict(string pFile,int align)
	{
	  int status = 7;
	  int pict = 0;
	  string path = pFile;

	    status  = e.FirePicture(ref path);
	    if (status == 7) return 0;

	    if (status == 0 || 
		e.HtsIsHttpFile(path) || e.HtsIsHttpFile(e.FileName))
		if (!LocatePicture(ref path)) return 0;

	    if ((pict = tern.TerInsertPictureFile(path,false,align,false))==0)
		return 0;

	    return pict;
	}

	/// <summary>
	/// Resolves a picture reference to a local file path, writing the result back into path. Web
	/// pictures, and relative paths under a web document, are downloaded to DefBasePictFile + "tmp"
	/// + extension. A bare file name gets the document's directory prepended. The result is true
	/// only when the file could be fetched or exists.
	/// </summary>
	internal bool LocatePicture(ref string path)
	{
	string save;
	string ext="";
	int len,i;

	   save=path;	/* remember the original as we may lose it */
	   save.ToUpper();
	   len=save.Length;
	   // The extension includes the dot and is kept only when at most three characters follow it.
	   // "a.gif" gives ".gif", while "a.jpeg" gives no extension.
	   for (i=len-1;i>=0;i--)
		if (save[i]=='.') break;
	   if (i>0 && i+4>=len) ext = save.Substring(i);

	   if (e.HtsIsHttpFile(path))
	   {
		// just try to get it from the server
	  	string	HtnFileName;
		HtnFileName=HtmlEngine.DefBasePictFile; HtnFileName+="tmp";
		HtnFileName+=ext;
		if (!e.HtsInternetGet(path,HtnFileName,true)) return false;
		path = HtnFileName;
		return true;
	   }
	    save=path.ToUpper();
	    // A "//LOCALHOST/" prefix, in any case, is stripped so the rest is treated as a local
	    // path.
	    if (save.IndexOf("//LOCALHOST")==0)
	    {
		save=path;
		path = save.Substring("//LOCALHOST/".Length);
	     }

	   if (e.HtsIsHttpFile(e.FileName) && !e.HtsIsLocalFile(path))
	   {
	   string	FullPath,HtnFileName;
		MakeHttpPath(e.FileName,path,out FullPath);
		HtnFileName=HtmlEngine.DefBasePictFile; HtnFileName+="tmp"; HtnFileName+=ext;
		if (!e.HtsInternetGet(FullPath,HtnFileName,true)) return false;
		path = HtnFileName;
		return true;
	   }
	    // A path with no directory part is resolved against the directory of the current document
	    // file.
	    tern.TerGetDir(path,out save);
	    if (save.Length == 0 && path.Length >0)
	    { 
		tern.TerGetDir(e.FileName,out save);
		save +=path;
		path = save;
	    }

	    if (!File.Exists(path)) return false;
	    return true;
	}

	/// <summary>
	/// Replaces an existing picture with the file PictFile. The old flags, position, alignment and
	/// field value are read before the insert and restored after it. A size recorded in
	/// TAG_PICT_SIZE for the id is reapplied, with negative stored values replaced by the old
	/// picture's dimensions.
	/// </summary>
	public bool HtsSetPicture(int pict,int PictType,string PictFile)
	{
	  int i,align,flags,FieldVal;
	  Rectangle Pos;
	  int width,height;

	   if (!tern.TerGetPictInfo(pict,out flags,out Pos,out align,out FieldVal))
		return false;

	   if (!tern.TerSetFontId(pict)) return false;

	   // The new picture takes the old one's place under the same id, so the size tagged for that
	   // id below applies again.
	   if ((pict=tern.TerInsertPictureFile(PictFile,false,align,false))==0)
		return false;

	   // Only the first size tag found for the id is used. Without one, the inserted picture keeps
	   // its own size.
	   for (i=0;i<e.TotalTags;i++)
		if (e.TagTbl[i].type == TAG_PICT_SIZE && e.TagTbl[i].id == pict)
		    break;
	   if (i < e.TotalTags)
	   {
		width = e.TagTbl[i].int1;
		height = e.TagTbl[i].int2;
		if (width<0) width = Pos.Width;
		if (height<0) height = Pos.Height;
		 tern.TerSetPictSize(pict,width,height);
	   }
	   tern.TerSetPictInfo(pict,flags,align,FieldVal);
	   tern.TerRepaint(false);
	   return true;
	}

	internal bool AnimatePict(int pict,HtmlEngine.StrAnim anim,int align)
	{
	 return true;
	}

	/// <summary>
	/// Builds the Windows Forms control for the current form field e.InField[html.CurField],
	/// inserts it with TerInsertControl and gives it its initial state through InitControl. The
	/// result is false when the control cannot be inserted. While reading HTML the control's
	/// placeholder is appended at the end of the document, and otherwise it is inserted as an
	/// object. Field types not handled here return true and add nothing.
	/// </summary>
	internal bool ImportHtmlField(HtmlEngine.ClsHtmlGroup group,bool InHtmlRead,bool repaint)
	{
	  HtmlEngine.ClsHtmlIn html;
	  HtmlEngine.ClsField FormField;
	  int CtlId=0,i;
	  
	    html = group.html;
	    // With no current field there is nothing to create.
	    if (html.CurField<0) return true;
	    FormField = e.InField[html.CurField];
	    if (FTYPE_TEXT == FormField.type)
	    {
		TextBox ctl;

		ctl = new TextBox();
		FormField.CtlName="TextBox";
		FormField.ctl = ctl;
		// Width counts character cells plus 3, so size 20 with a character width of 8 gives 184
		// pixels.
		ctl.Width = e.SysCharWidth*(FormField.size+3);
		ctl.Height = e.SysCharHeight*7/4;
		if ((CtlId= tern.TerInsertControl(FormField.ctl,FormField.CtlName,1,FormField.CtlId,false)) == 0) 
			return false;
		if (FormField.MaxLength>0) 
		    ctl.MaxLength =FormField.MaxLength;
		InitControl(FormField);
	    }
	    else if (FTYPE_RADIO == FormField.type)
	    {
	    RadioButton ctl;
		// When the new radio field is checked, earlier checked fields with the same name (compared
		// without case) in the same form are unchecked, so only the last one stays checked.
		for (i=0;i<e.TotalFields-1;i++)
	    	     if (FTYPE_RADIO == e.InField[i].type
			     && e.InField[i].FormId == html.CurForm 
			     && OurCmp(e.InField[i].name,FormField.name)
			     && True(FormField.iData)
			     && True(e.InField[i].iData))
		     {
			 e.InField[i].iData=0;
			 ctl = (RadioButton)e.InField[i].ctl;
			 ctl.Checked=True(e.InField[i].iData);
		     }

		FormField.CtlName="RadioButton";
		ctl = new RadioButton();
		FormField.ctl = ctl;
		ctl.Width = e.SysCharHeight;
		ctl.Height = e.SysCharHeight;
		// AutoCheck is off, so RadioButtonClick checks the button itself and
		// RadioButtonCheckedChanged unchecks the rest of its group.
		ctl.AutoCheck=false;
		if ((CtlId= tern.TerInsertControl(FormField.ctl,FormField.CtlName,1,FormField.CtlId,false)) == 0)
			return false;
		InitControl(FormField);
		ctl.Click +=new System.EventHandler(RadioButtonClick);
		ctl.CheckedChanged +=new System.EventHandler(RadioButtonCheckedChanged);
	    }
	    else if (FTYPE_CHECKBOX == FormField.type)
	    {
		CheckBox ctl;

		ctl = new CheckBox();
		FormField.CtlName="CheckBox";
		FormField.ctl = ctl;
		ctl.Width = e.SysCharHeight;
		ctl.Height = e.SysCharHeight;
		if ((CtlId= tern.TerInsertControl(FormField.ctl,FormField.CtlName,1,FormField.CtlId,false)) == 0)
			return false;
		InitControl(FormField);
	    }
	    else if (FTYPE_SUBMIT == FormField.type || FTYPE_RESET == FormField.type)
	    {
		int numch=4;
		Button ctl;

		ctl = new Button();
		FormField.ctl = ctl;
		FormField.CtlName="Button";
		// Button width follows the caption length plus 3, using the same default captions as
		// InitControl when none was given.
		if (True(FormField.pData))
		    numch=FormField.pData.Length+3;
		else if (FTYPE_SUBMIT == FormField.type)
		    numch="Submit".Length+3;
		else if (FTYPE_RESET == FormField.type)
		    numch="Reset".Length+3;
		ctl.Width = e.SysCharWidth*(numch);
		ctl.Height = e.SysCharHeight*7/4;
		if ((CtlId= tern.TerInsertControl(FormField.ctl,FormField.CtlName,1,FormField.CtlId,false)) == 0) 
			return false;
		InitControl(FormField);

		ctl.Click +=new System.EventHandler(ButtonClick);
	    }
	    else if (FTYPE_TEXTAREA == FormField.type)
	    {
		TextBox ctl;

		ctl = new TextBox();
		FormField.CtlName="TextBox";
		FormField.ctl = ctl;
		ctl.Width = e.SysCharWidth*(FormField.cols+3);
		ctl.Height = e.SysCharHeight*(FormField.rows+1);
		ctl.Multiline =true;
		if ((CtlId= tern.TerInsertControl(FormField.ctl,FormField.CtlName,1,FormField.CtlId,false)) == 0) 
			return false;
		InitControl(FormField);
	    }
	    else if (FTYPE_PASSWORD == FormField.type)
	    {
		TextBox ctl;

		ctl = new TextBox();
		FormField.CtlName="TextBox";
		FormField.ctl = ctl;
		ctl.Width = e.SysCharWidth*(FormField.size+3);
		ctl.Height = e.SysCharHeight*7/4;
		ctl.PasswordChar='*';
		if ((CtlId= tern.TerInsertControl(FormField.ctl,FormField.CtlName,1,FormField.CtlId,false)) == 0) 
			return false;
		if (FormField.MaxLength>0) 
		    ctl.MaxLength =FormField.MaxLength;
		InitControl(FormField);
	    }
	    else if (FTYPE_IMAGE == FormField.type)
	    {
		// Image fields become pictures inside a link anchor. ImportHtmlPict appends their
		// placeholder itself.
		group.InLinkAnchor=true;
		if (!ImportHtmlPict(group)) return false;
	    }
	    else if (FTYPE_SELECT == FormField.type)
		CtlId=CreateListBox(group);
	    else
		return true;

	    if (8 != FormField.type)
	    {
		string SpCh;
		int CellId=0;

		// The placeholder character carries the control id, as picture placeholders carry picture
		// ids.
		SpCh = new string('\u0018',1);
		if (html.InTable) CellId=html.table[html.TableLevel].CellId;
		if (InHtmlRead)
		    tern.TerAppendTextEx(SpCh,CtlId,-1,CellId,-1,false);
		else
		    tern.TerInsertObjectId(CtlId,repaint);
	    }
		
	    return true;
	}

	internal void RadioButtonClick(System.Object sender,EventArgs ev)
	{
	RadioButton button = (RadioButton)sender;

	    button.Checked=true;
	}

	/// <summary>
	/// Finds the form field that owns the clicked button by control reference, and does nothing if
	/// none owns it. A reset button re-initializes every field of its form except reset buttons,
	/// from the values stored when the page was read. A submit button sends its form's data.
	/// </summary>
	internal void ButtonClick(System.Object  sender,EventArgs ev)
	{
	Button button = (Button)sender;
	int i;
	HtmlEngine.ClsField FormField;

	  for (i=0;i<e.TotalFields;i++)
		if (e.InField[i].ctl == sender) break;
	  if (i == e.TotalFields) return;;
	  FormField = e.InField[i];
	  if (FTYPE_RESET == FormField.type)
	  {
	    for (i=0;i<e.TotalFields;i++)
		if (e.InField[i].FormId == FormField.FormId 
		    && e.InField[i].type != FTYPE_RESET)
			InitControl(e.InField[i]);
	    return;
	  }
	  if (FTYPE_SUBMIT == FormField.type)
	  {
 	     SendFormData(FormField.FormId);  	
	  }
	}

	/// <summary>
	/// Unchecks every other radio field with the same name, form and type. Events for a button
	/// being unchecked return at once, so the unchecks made here do no further work.
	/// </summary>
	internal void RadioButtonCheckedChanged(System.Object sender,EventArgs ev)
	{
	RadioButton button = (RadioButton)sender;
	int i,form;
	String group;

	  if (!button.Checked) return;
	  for (i=0;i<e.TotalFields;i++)
		if (e.InField[i].ctl == sender) break;
	  if (i == e.TotalFields) return;;
	  group=e.InField[i].name;
	  form=e.InField[i].FormId;
	  // Unchecks the other radio buttons with the same name in the same form. This name comparison
	  // is case-sensitive.
	  for (i=0;i<e.TotalFields;i++)
	     if (e.InField[i].ctl!=sender
		  && e.InField[i].name==group
		  && e.InField[i].FormId==form
		  && FTYPE_RADIO == e.InField[i].type)
		  {
			button =(RadioButton)e.InField[i].ctl;
			button.Checked=false;
		  }
	}

	/// <summary>
	/// Builds a select field as a drop-down ComboBox (size 1 or less) or a ListBox showing size+2
	/// rows, fills it with the item texts and initializes its selection. It returns the inserted
	/// control id, or 0 on failure.
	/// </summary>
	internal int CreateListBox(HtmlEngine.ClsHtmlGroup group)
	{
	  HtmlEngine.ClsHtmlIn html;
	  HtmlEngine.ClsField FormField;
	  HtmlEngine.ClsSelectItem[] pItem;
	  int i,NumItems,CtlId=0;
	  int width,len=0,height;
	  bool combo=true;
	  ComboBox box=null;
	  ListBox list=null;
	
	    html = group.html;
	    FormField = e.InField[html.CurField];
	    pItem = FormField.pItem;
	    // iData holds the last item index, so -1 means no items.
	    NumItems = FormField.iData+1;

	    if (FormField.size >1) combo=false;
	    for (i=0;i<NumItems;i++)
	    {
		if (True(pItem[i].pText) && pItem[i].pText.Length>len)
		    len=pItem[i].pText.Length;
	    }
	    if (NumItems ==0) len=15;
	    if (len<3) len=3;
	    if (len>60) len=60;
	    // Width is based on the longest item text clamped to 3–60 characters, with 15 when there
	    // are no items. A longest item of 10 characters with a character width of 7 gives 7*13 =
	    // 91 pixels.
	    width=e.SysCharWidth*(len+3);
	    if (combo)
	    {
		box = new ComboBox();
		FormField.ctl = box;
		FormField.CtlName="ComboBox";
		box.Width =width;
		box.Height = e.SysCharHeight*8;
		if ((CtlId = tern.TerInsertControl(FormField.ctl,FormField.CtlName,1,FormField.CtlId,false)) == 0)
			return 0;
		height=e.SysCharHeight*5/4;
		box.ItemHeight = height;
		// The object's height in the document is the item height plus 5, while the control's own
		// height leaves room for the drop-down list.
		tern.TerSetPictSize(CtlId,-1,height+5);
	    }
	    else
	    {
		list = new ListBox();
		FormField.ctl = list;
		FormField.CtlName="ListBox";
		list.Width =width;
		list.Height = e.SysCharHeight*(FormField.size + 2);
		if (FormField.multiple)
		    list.SelectionMode = SelectionMode.MultiExtended;
		if ((CtlId= tern.TerInsertControl(FormField.ctl,FormField.CtlName,1,FormField.CtlId,false)) == 0)
			return 0;
		tern.TerSetPictSize(CtlId,list.Width,list.Height);
	    }
	    for (i=0;i<NumItems;i++)
	    {
		 if (combo) box.Items.Add(pItem[i].pText);
		 else       list.Items.Add(pItem[i].pText);
	    }
	    InitControl(FormField);
	    return CtlId;
	}

		/// <summary>
		/// Resets a form control to the initial value stored in its field. It runs when the control
		/// is created and again on a form reset. The control must already be of the type matching
		/// fld.type, because each branch casts fld.ctl. The result is always true.
		/// </summary>
		internal bool InitControl(HtmlEngine.ClsField fld)
		{
		  if (FTYPE_TEXT == fld.type || FTYPE_TEXTAREA == fld.type
			|| FTYPE_PASSWORD == fld.type)
		  {
		    TextBox text;
		    string buf;

			text = (TextBox)fld.ctl;
			text.BorderStyle = BorderStyle.Fixed3D;
			if (True(fld.pData))
			{
		            buf=fld.pData;
			    if (buf.Length>=2)
			    {
				if (buf[0]== '\r' && buf[1]=='\n')
				   buf = buf.Substring(1);
			    }
			    text.Text = buf;
			}
			else
		          text.Text = "";
		  }
		  else if (FTYPE_RADIO == fld.type)
		  {
		    RadioButton rb;

			rb = (RadioButton)fld.ctl;
			rb.Text = fld.pData;
			rb.Checked = True(fld.iData);
		  }
		  else if (FTYPE_CHECKBOX == fld.type)
		  {
		    CheckBox check;

			check = (CheckBox)fld.ctl;
			check.Text = fld.pData;
			check.Checked = True(fld.iData);
		  }
		  else if (FTYPE_SUBMIT == fld.type)
		  {
		    Button button;

			button = (Button)fld.ctl;
			if (True(fld.pData))
			    button.Text = fld.pData;
			else
			    button.Text = "Submit";
		  }
		  else if (FTYPE_RESET == fld.type)
		  {
		    Button button;

			button = (Button)fld.ctl;
			if (True(fld.pData))
			    button.Text = fld.pData;
			else
			    button.Text = "Reset";
		  }
		  else if (FTYPE_SELECT == fld.type)
		  {
		  ComboBox Box;
		  ListBox ListBox;
		  HtmlEngine.ClsSelectItem[] pItem;
		  int i,NumItems=fld.iData+1;
		  bool combo=true;
		  bool selectedFound=false;

			pItem = fld.pItem;
			if (fld.size > 1) combo=false;
			if (combo)
			{
			    Box = (ComboBox)fld.ctl;
			    for (i=0;i<NumItems;i++)
			    {
				if (pItem[i].selected)
				{
				    Box.SelectedIndex=i;
				    selectedFound=true;
				    break;
				}
			    }
			    // A combo selects the first item marked selected, or item 0 when no item is
			    // marked.
			    if (!selectedFound && NumItems>0) Box.SelectedIndex=0;
			}
			else
			{
			    ListBox = (ListBox)fld.ctl;
			    // A multi-select list is cleared first so that only the marked items end up
			    // selected. A single-select list keeps the last marked item, because each
			    // assignment replaces the previous one, and falls back to item 0.
			    if (fld.multiple)
			      for (i=0;i<NumItems;i++)
				ListBox.SetSelected(i,false);
			    for (i=0;i<NumItems;i++)
			    {
				if (pItem[i].selected)
				{
				    if (fld.multiple)
					ListBox.SetSelected(i,true);
				    else
				      ListBox.SelectedIndex=i;
				    selectedFound=true;
				}
			    }
			    if (!selectedFound && NumItems>0) 
			    {
				if (fld.multiple)
				    ListBox.SetSelected(0,true);
				else
				    ListBox.SelectedIndex=0;
			    }
			}
		  }

		  return true;
		}
	}
}
