/*
 * Applies HTML and inline-style formatting to the parser's group stack and turns table, cell,
 * list, form-field and frameset markup into calls on the host document and the text editor. A tag
 * handler reads html.CtrlArgs and updates the ClsHtmlIn state, which includes the group stack
 * indexed by GroupLevel, the per-level table slots, the font stack and the output buffer. Text and
 * structural markers collect in html.OutBuf, and SendHtmlText flushes that buffer into a form
 * field or into the document. Cells follow a fixed order: CreateCell gathers attributes, SetCellId
 * creates the cell, and SendMarker emits the end-of-cell and end-of-row characters. Frameset tags
 * build a tree of ClsFrame nodes, and AddFrame fills in the children that BuildFrameSet created in
 * advance.
 */
using System;
using System.Drawing;
using CalvoTia.TE;

namespace CalvoTia.HT
{
    internal partial class HtmlReader : HtmlImportOp
    {
        //*************************************************************
        // name:        HCReadFontStyles
        //
        // description:
        // Apply the font settings of a style attribute to the current group
        //*************************************************************
        internal bool ReadFontStyles(HtmlEngine.ClsHtmlIn html)
        {
            string pAttrList;
            
            // Only the group at the current GroupLevel is changed, so the settings last until that
            // group is popped.
            var pGroup = html.group[html.GroupLevel];

            // Without a style attribute the group is left as it is and the method still returns
            // true.
            if (ExtractHtmlAttrib(html.CtrlArgs, "style", out pAttrList))
            {
                // HtmlEngine.TempString is shared scratch space that each extraction overwrites.
                // An explicit color wins; otherwise a color the group's stylesheet marked with
                // SPROP_COLOR is used, and if neither exists the current color stays.
                if (ExtractSpanStyleAttrib(pAttrList, "color", out HtmlEngine.TempString))
                {
                    pGroup.TextColor = ExtractColor(HtmlEngine.TempString);
                }
                else if (True(pGroup.StyPropUsed & HtmlEngine.SPROP_COLOR))
                {
                    pGroup.TextColor = pGroup.StyColor;
                }

                // The "background" shorthand is tried first, and "background-color" is consulted
                // only when it is absent. The stylesheet background from SPROP_BK_COLOR is the
                // last fallback.
                if (ExtractSpanStyleAttrib(pAttrList, "background", out HtmlEngine.TempString))
                {
                    pGroup.TextBkColor = ExtractColor(HtmlEngine.TempString);
                }
                else if (ExtractSpanStyleAttrib(pAttrList, "background-color", out HtmlEngine.TempString))
                {
                    pGroup.TextBkColor = ExtractColor(HtmlEngine.TempString);
                }
                else if (True(pGroup.StyPropUsed & HtmlEngine.SPROP_BK_COLOR))
                {
                    pGroup.TextBkColor = pGroup.StyBkColor;
                }

                if (ExtractSpanStyleAttrib(pAttrList, "font-family", out HtmlEngine.TempString))
                {
                    // Face names are cut to 31 characters, so a 40-character family list keeps
                    // only its first 31 characters.
                    if (HtmlEngine.TempString.Length > 31)
                    {
                        HtmlEngine.TempString = HtmlEngine.TempString.Substring(0, 31);
                    }
                    pGroup.FontFace = HtmlEngine.TempString;
                }

                if (ExtractSpanStyleAttrib(pAttrList, "font-size", out HtmlEngine.TempString))
                {
                    var l = HtmlEngine.TempString.Length;
                    // A "pt" suffix needs at least one character before it, so "12pt" becomes "12"
                    // and gives PointSize 12, while a bare "pt" falls through to the keyword
                    // checks.
                    if (l > 2 && OurCmp(HtmlEngine.TempString.Substring(l - 2), "pt"))
                    {
                        HtmlEngine.TempString = HtmlEngine.TempString.Substring(0, l - 2);
                        pGroup.PointSize = ToInt(HtmlEngine.TempString);
                    }
                    else if (HtmlEngine.TempString.IndexOf("x-large") >= 0)
                    {
                        // "x-large" must be tested before "large" because it contains that word.
                        // Keyword sizes are offsets from the base font HtsFont[0], so a 10-point
                        // base gives 20 for x-large (and also xx-large) and 14 for large.
                        pGroup.PointSize = HostDocument.HtsFont[0].PointSize + 10;
                    }
                    else if (HtmlEngine.TempString.IndexOf("large") >= 0)
                    {
                        pGroup.PointSize = HostDocument.HtsFont[0].PointSize + 4;
                    }
                    else if (HtmlEngine.TempString.IndexOf("small") >= 0)
                    {
                        // Every value containing "small", such as "x-small" or "xx-small", gives
                        // the same base size minus 2.
                        pGroup.PointSize = HostDocument.HtsFont[0].PointSize - 2;
                    }
                    // FontSize is zeroed whenever font-size is present, even when no branch above
                    // matched and PointSize kept its old value.
                    pGroup.FontSize = 0; /* ignore HTML 4.0 font sizes in favor of pt */
                }

                if (ExtractSpanStyleAttrib(pAttrList, "text-decoration", out HtmlEngine.TempString))
                {
                    // Both decorations can be set from one value such as "underline line-through".
                    // Bits are only added here, so "none" does not clear an inherited underline.
                    if (HtmlEngine.TempString.IndexOf("underline") >= 0)
                    {
                        pGroup.style |= (int)TextControl.FS.UNDERLINE;
                    }
                        
                    if (HtmlEngine.TempString.IndexOf("line-through") >= 0)
                    {
                        pGroup.style |= (int)TextControl.FS.STRIKE;
                    }
                }

                if (ExtractSpanStyleAttrib(pAttrList, "font-weight", out HtmlEngine.TempString))
                {
                    // A substring test, so "bolder" also sets bold, while "normal" leaves an
                    // inherited bold in place.
                    if (HtmlEngine.TempString.IndexOf("bold") >= 0)
                    {
                        pGroup.style |= (int)TextControl.FS.BOLD;
                    }
                }

                if (ExtractSpanStyleAttrib(pAttrList, "font-style", out HtmlEngine.TempString))
                {
                    if (HtmlEngine.TempString.IndexOf("italic") >= 0)
                    {
                        pGroup.style |= (int)TextControl.FS.ITALIC;
                    }
                }

                if (ExtractSpanStyleAttrib(pAttrList, "vertical-align", out HtmlEngine.TempString))
                {
                    // "super" is checked before "sub", so only one of the two script bits is added
                    // from a single value.
                    if (HtmlEngine.TempString.IndexOf("super") >= 0)
                    {
                        pGroup.style |= (int)TextControl.FS.SUPER;
                    }
                    else if (HtmlEngine.TempString.IndexOf("sub")>= 0)
                    {
                        pGroup.style |= (int)TextControl.FS.SUB;
                    }
                }
            } /* pStyle */

            // Returns true on every path; callers can treat it as a step that does not fail.
            return true;
        }


        //*************************************************************
        // name:        HCExpandFields
        // description:
        // Expand Fields.
        //*************************************************************
        internal bool ExpandFields()
        {
            int i;

            // MaxFields of zero means the field table was never allocated. The table always has
            // MaxFields + 1 entries, so index MaxFields is valid.
            if (HostDocument.MaxFields == 0)
            {
                HostDocument.MaxFields = HtmlEngine.MAX_FIELDS;
                HostDocument.InField = new HtmlEngine.ClsField[HostDocument.MaxFields + 1];
                for (i = 0; i < HostDocument.MaxFields + 1; i++)
                {
                    HostDocument.InField[i] = new HtmlEngine.ClsField().init();
                }

            }
            else 
            {
                var oldmax = HostDocument.MaxFields;
                // Later calls grow the table by 50 each time. For example, MaxFields 100 becomes
                // 150, ReAlloc is asked for 151 entries, and the loop fills indices 100 through
                // 150 with fresh fields.
                HostDocument.MaxFields += 50;
                HostDocument.InField = ReAlloc(HostDocument.InField, HostDocument.MaxFields + 1);
                // Filling starts at the old maximum, and every slot from there to the new maximum
                // receives a newly initialised ClsField.
                for (i = oldmax; i < HostDocument.MaxFields + 1; i++)
                {
                    HostDocument.InField[i] = new HtmlEngine.ClsField().init();
                }
            }
            
            return true;
        }


        //*************************************************************
        // name:        hInExpandForms
        // description:
        // Expand Forms.
        //*************************************************************
        internal bool ExpandForms()
        {
            int i;

            // Uses the same scheme as ExpandFields for the form table: MAX_FORMS + 1 entries at
            // first, then 50 more per call.
            if (HostDocument.MaxForms == 0)
            {
                HostDocument.MaxForms = HtmlEngine.MAX_FORMS;
                HostDocument.form = new HtmlEngine.ClsForm[HostDocument.MaxForms + 1];
                for (i = 0; i < HostDocument.MaxForms + 1; i++)
                {
                    HostDocument.form[i] = new HtmlEngine.ClsForm().init();
                }
            }
            else
            {
                int oldmax = HostDocument.MaxForms;
                HostDocument.MaxForms += 50;
                // The loop below refills indices oldmax through the new MaxForms, so every slot
                // the grown array exposes holds an initialised ClsForm.
                HostDocument.form = ReAlloc(HostDocument.form, HostDocument.MaxForms + 1);
                for (i = oldmax; i < HostDocument.MaxForms + 1; i++)
                {
                    HostDocument.form[i] = new HtmlEngine.ClsForm().init();
                }
            }

            return true;
        }


        //*************************************************************
        // name:        HCPushFontStack
        // description:
        // Push Style Chars onto Font Stack
        //*************************************************************
        internal bool PushFontStack(HtmlEngine.ClsHtmlIn html)
        {
            int oldLvl;
            // mdStackFont refers to the same array as html.StackFont, so writes through it change
            // the shared stack.
            var mdStackFont = html.StackFont;  // shortcut

            var pGroup = html.group[html.GroupLevel];

            // The counter is raised before the write, so LastStackFont always indexes the top
            // entry. A value below zero means the stack is empty, which is how PopFontStack treats
            // it.
            html.LastStackFont++;
            oldLvl = html.LastStackFont;

            // Only indices 0 to 99 are stored. A deeper push still raises the counter, so the
            // matching pop lowers it again and the stack stays balanced.
            if (oldLvl >= 0 && oldLvl < 100)
            {
                mdStackFont[oldLvl].FontFace = pGroup.FontFace;
                mdStackFont[oldLvl].FontSize = pGroup.FontSize;
                mdStackFont[oldLvl].PointSize = pGroup.PointSize;
                mdStackFont[oldLvl].TextColor = pGroup.TextColor;
                mdStackFont[oldLvl].TextBkColor = pGroup.TextBkColor;
                mdStackFont[oldLvl].style = pGroup.style;
                // The group level at push time is kept so that PopFontStack knows which range of
                // groups to restore.
                mdStackFont[oldLvl].GroupLevel = html.GroupLevel;
            }

            return true;
        }


        //*************************************************************
        // name:        HCPopFontStack
        // description:
        // Pop Style Chars onto Font Stack
        //*************************************************************
        internal bool PopFontStack(HtmlEngine.ClsHtmlIn html)
        {
            HtmlEngine.ClsHtmlGroup pGroupg;
            int oldLvl, nstLvl, nstrtLvl;
            int i;
            var mdStackFont = html.StackFont;

            // Popping an empty stack changes nothing, which tolerates an unmatched closing tag.
            if (html.LastStackFont < 0) /* check */
            {
                return true;
            }
            oldLvl = html.LastStackFont;

            if (oldLvl >= 0 && oldLvl < 100)
            {
                nstLvl = html.GroupLevel; /* Level we are coming from */
                // The saved level is clamped into 0..current. For example, a push at level 2
                // followed by a pop at level 4 restores groups 2, 3 and 4, and a saved level of 5
                // seen from level 3 restores only group 3.
                nstrtLvl = mdStackFont[oldLvl].GroupLevel; /* Level we are going to */

                if (nstrtLvl < 0)
                {
                    nstrtLvl = 0;
                }

                if (nstrtLvl > nstLvl)
                {
                    nstrtLvl = nstLvl;
                }

                // Every group in the range gets the same saved face, sizes, colors and style bits,
                // undoing changes made inside any of them since the push.
                for (i = nstrtLvl; i <= nstLvl; i++)
                {
                    pGroupg = html.group[i];
                    pGroupg.FontFace = mdStackFont[oldLvl].FontFace;
                    pGroupg.FontSize = mdStackFont[oldLvl].FontSize;
                    pGroupg.PointSize = mdStackFont[oldLvl].PointSize;
                    pGroupg.TextColor = mdStackFont[oldLvl].TextColor;
                    pGroupg.TextBkColor = mdStackFont[oldLvl].TextBkColor;
                    pGroupg.style = mdStackFont[oldLvl].style;
                }
            }
            // The counter drops even when the index was out of range. The popped entry is not
            // cleared and is overwritten by the next push.
            html.LastStackFont--;

            return true;
        }


        //*************************************************************
        // name:        hInTerminateTable
        // description:
        // Check for and Reset HTML Info at End of a table
        //*************************************************************
        internal bool TerminateTable(HtmlEngine.ClsHtmlIn html)
        {
            // The closing work is done only for table levels below BT_TABLES. Deeper levels just
            // unwind the two counters at the end.
            if (html.TableLevel < (int)(TextControl.BS_CONST.BT_TABLES))
            {
                HtmlEngine.ClsCaption pNxt;
                HtmlEngine.ClsCaption pCap;
                int StyId;

                var pTbl = GetTablePtr(html);

                // Closes a row left open by a missing </tr> before the table itself is finished.
                if (pTbl.RowOpened)
                {
                    CloseTableRow(html);        /* a previous </tr> might be missing */
                }

                // A CellId above zero means at least one cell was created for this table, so there
                // is a row to end.
                if (pTbl.CellId > 0)
                {
                    if (pTbl.InCell)
                    {
                        /* try to prevent paragraph closed at end of cell */
                        if (html.ParaEnded)
                        {
                            DelLastBreak(html, HostDocument.ParaChar);
                        }

                        // If the marker cannot be sent, false is returned before TableLevel and
                        // GroupLevel are lowered.
                        if (!SendMarker(html, HtmlEngine.CH_ENDCELL, true))
                        {
                            return false;
                        }

                        // Pops the group that was opened for the cell's contents.
                        if (html.GroupLevel > 0)
                        {
                            html.GroupLevel--;
                        }
                    }
                    /* close Table */
                    if (!SendMarker(html, HtmlEngine.CH_ENDROW, true))
                    {
                        // The CH_ENDROW marker ends the last row; a failure here also returns
                        // before the counters change.
                        return false;
                    }
                }

                // Passes the last cell id and the widest column count gathered by CreateCell, so
                // the editor can even out the rows of this table.
                TextEditor.TerEquateHtmlTable(pTbl.CellId, pTbl.TotalCols);
                StyId = pTbl.StyId;
                // A stylesheet border width on the table draws an outline around it, in the
                // style's border color or black when none was given.
                if (StyId >= 0 && True(HostDocument.HtsStyle[StyId].PropUsed & HtmlEngine.SPROP_BORDER_WIDTH))
                {
                    int Wd = HostDocument.HtsStyle[StyId].BorderWidth;
                    Color Cr = True(HostDocument.HtsStyle[StyId].PropUsed & HtmlEngine.SPROP_BORDER_COLOR)
                                   ? HostDocument.HtsStyle[StyId].BorderColor
                                   : TextControl.CLR_BLACK;

                    TextEditor.TerTableOutlineBorder(pTbl.CellId, Wd, Cr, false);
                }


                // Captions stored while the table was parsed are appended after it, each with its
                // own font and paragraph ids. pNxt is read from the caption's pNext link before
                // the next step of the loop.
                for (pCap = pTbl.pCapFirst; pCap != null; pCap = pNxt)
                {
                    TextEditor.TerAppendTextEx(pCap.pText, pCap.FontId, pCap.ParaId, 0, -1, false);
                    pNxt = pCap.pNext;
                }
                // Resets this slot so the next table at the same level starts with no cell and no
                // captions. A zero CellId also lets SendHtmlText create a first cell when needed.
                pTbl.CellId = 0;
                pTbl.SaveCaption = false;
                pTbl.pCapFirst = pTbl.pCapLast = null;

                // TableLevel is tested before it is lowered, so zero here means the outermost
                // table is ending.
                if (html.TableLevel == 0)
                {
                    html.InTable = false;
                }

                /* Turn off any pending IgnoreText */
                html.IgnoreText = false;
            }
            // These decrements run on every call, including calls for tables too deep to build.
            if (html.TableLevel > 0)
            {
                html.TableLevel--;
            }
            if (html.GroupLevel > 0)
            {
                html.GroupLevel--;
            }

            return true;
        }


        //*************************************************************
        // name:        hInCloseTableRow
        // description:
        // This function closes the current row. It is called when a
        // new table row is discovered or after the table has ended
        // to close the last row (since it wasn't explicitly terminated
        // with a </tr> tag.
        // It should however be called whenever we see the end of the
        // Table (</table>).
        //*************************************************************
        internal bool CloseTableRow(HtmlEngine.ClsHtmlIn html)
        {
            // The level is captured before the open cell's group is popped below, so the NOWRAP
            // bit is cleared on the group that received it.
            int level = html.GroupLevel;
            var mdGroup = html.group;   // shortcut

            var pTable = GetTablePtr(html);

            // NewRow still set means no cell exists on this row yet. CreateCell is run with empty
            // CtrlArgs to make a default cell; it clears NewRow and sets InCell, so the step below
            // then closes that cell. html.CtrlArgs is overwritten here.
            if (pTable.NewRow) /* force 1st cell on row */
            {
                html.CtrlArgs = "";
                CreateCell(html);
            }

            /* close any open Cell */
            if (!pTable.NewRow && pTable.CellId > 0 && pTable.InCell)
            {
                /* try to prevent paragraph closed at end of cell */
                if (html.ParaEnded)     /* try to prevent paragraph closed at end of cell */
                {
                    DelLastBreak(html, HostDocument.ParaChar);
                }

                if (!SendMarker(html, HtmlEngine.CH_ENDCELL, true))
                {
                    return false;
                }

                if (html.GroupLevel > 0)
                {
                    html.GroupLevel--;
                }
            }
            // Adds padding cells to the row that was just closed.
            CreateColSpanCells(html); /* pad lower row with additional cells */
            // Clears the flag value 16 in ParaFlags1, which CreateCell sets when it finds NOWRAP,
            // so it does not carry past the row.
            HtmlEngine.ResetUintFlag(ref mdGroup[level].ParaFlags1, 16);

            // Text between the end of a row and the next cell is dropped until CreateCell clears
            // IgnoreText again.
            html.IgnoreText = true;
            pTable.RowOpened = false;

            return true;
        }


        //*************************************************************
        // name:        hInCreateCell
        // description:
        // This function is called when the parser discovers a html
        // <td> tag. It just needs to check for table attributes for 
        // the cell. It saves these values and then recalls them as
        // text is discovered.
        //*************************************************************
        internal bool CreateCell(HtmlEngine.ClsHtmlIn html)
        {
            int level = html.GroupLevel;
            int i;
            var mdGroup = html.group;       // shortcut

            // The slot for the current nesting level holds every attribute collected for the cell
            // until SetCellId uses them.
            var pTable = GetTablePtr(html);

            /* close any open Cell */
            if (!pTable.NewRow && pTable.InCell)
            {
                if (html.ParaEnded) /* try to prevent paragraph closed at end of cell */
                {
                    DelLastBreak(html, HostDocument.ParaChar);
                }

                // The previous cell is ended only when this is not the first cell of its row; the
                // first cell of a row has nothing before it to close.
                if (!SendMarker(html, HtmlEngine.CH_ENDCELL, true))
                {
                    return false;
                }

                if (html.GroupLevel > 0)
                {
                    html.GroupLevel--;
                }
            }

            // Padding happens before this cell's attributes are read, while CurCol still points at
            // the column this cell will take.
            CreateColSpanCells(html); /* pad lower row with additional cells */

            if (ExtractHtmlAttrib(html.CtrlArgs, "ROWSPAN", out HtmlEngine.TempString)) /* cell attributes */
            {
                // ROWSPAN is clamped to 1..299: "0" or a negative value gives 1, and "500" gives
                // 299. A missing attribute means 1.
                pTable.RowSpan = ToInt(HtmlEngine.TempString);
                if (pTable.RowSpan >= 300)
                {
                    pTable.RowSpan = 299;
                }
                if (pTable.RowSpan < 1)
                {
                    pTable.RowSpan = 1;
                }
            }
            else
            {
                pTable.RowSpan = 1;
            }

            if (pTable.CurCol >= 0 && pTable.CurCol < pTable.TblRowSpan.Length)
            {
                // The array keeps the number of further rows this column is covered for, so
                // rowspan 3 stores 2.
                pTable.TblRowSpan[pTable.CurCol] = pTable.RowSpan - 1;
            }

            if (ExtractHtmlAttrib(html.CtrlArgs, "COLSPAN", out HtmlEngine.TempString))
            {
                // COLSPAN uses the same 1..299 clamp as ROWSPAN.
                pTable.ColSpan = ToInt(HtmlEngine.TempString);
                if (pTable.ColSpan >= 300)
                {
                    pTable.ColSpan = 299;
                }
                if (pTable.ColSpan < 1)
                {
                    pTable.ColSpan = 1;
                }

            }
            else
            {
                pTable.ColSpan = 1;
            }

            if (pTable.CurCol >= 0 && pTable.CurCol < pTable.TblColSpan.Length)
            {
                // The starting column records the full span.
                pTable.TblColSpan[pTable.CurCol] = pTable.ColSpan;
            }
            
            // Each column the cell covers after its first is zeroed in both arrays. For example,
            // with CurCol 2 and colspan 3, TblColSpan[2] is 3 and TblColSpan[3] and [4] are 0.
            for (i = 1; i < pTable.ColSpan; i++) /* Mark Spanned col's */
            {
                int col = pTable.CurCol + i;
                if (col < 0)
                {
                    continue;
                }
                if (col < pTable.TblColSpan.Length)
                {
                    pTable.TblColSpan[col] = 0; /* or'd following cells */
                }
                if (col < pTable.TblRowSpan.Length)
                {
                    pTable.TblRowSpan[col] = 0;
                }
            }

            if (ExtractHtmlAttrib(html.CtrlArgs, "width", out HtmlEngine.TempString))
            {
                // The converted width is widened by the spacing and padding on both sides. With
                // cellspacing 2 and cellpadding 3, ScrToTwipsX(10) is added; a width of zero or
                // less is left unpadded.
                pTable.CellWidth = SizeToTwips(HtmlEngine.TempString, true, true, ref HtmlEngine.SkipBool);
                if (pTable.CellWidth > 0)
                {
                    pTable.CellWidth += ScrToTwipsX(2 * (pTable.cellspacing + pTable.cellpadding));
                }
            }
            else
            {
                pTable.CellWidth = 0;
            }

            if (ExtractHtmlAttrib(html.CtrlArgs, "height", out HtmlEngine.TempString))
            {
                // The height is read as a whole number, converted with ScrToTwipsX and floored at
                // 0. Without the attribute RowHeight keeps the value it already held.
                pTable.RowHeight = ToInt(HtmlEngine.TempString);
                pTable.RowHeight = ScrToTwipsX(pTable.RowHeight);
                if (pTable.RowHeight < 0)
                {
                    pTable.RowHeight = 0;
                }
            }

            if (ExtractHtmlAttrib(html.CtrlArgs, "bgcolor", out HtmlEngine.TempString))
            {
                // Background precedence: the bgcolor attribute, then the group stylesheet
                // background, then the row's background. A style background-color further down
                // overrides all three.
                pTable.CellBackColor = ExtractColor(HtmlEngine.TempString);
            }
            else if (True(mdGroup[level].StyPropUsed & HtmlEngine.SPROP_BK_COLOR))
            {
                pTable.CellBackColor = mdGroup[level].StyBkColor;
            }
            else
            {
                pTable.CellBackColor = pTable.RowBackColor;
            }

            // Alignment starts from the table's default.
            pTable.CellAlign = pTable.DefCellAlign; /* mimic Netscape default */
            if (ExtractHtmlAttrib(html.CtrlArgs, "align", out HtmlEngine.TempString))
            {
                // The four justification bits are cleared before the match is ORed in, so an
                // unknown value such as "char" leaves none of them set.
                HtmlEngine.ResetUintFlag(ref pTable.CellAlign, (uint)(TextControl.FJ.RIGHT | TextControl.FJ.CENTER | TextControl.FJ.JUSTIFY | TextControl.FJ.LEFT));
                if (OurCmp(HtmlEngine.TempString, "center")) /* cell chars align */
                {
                    pTable.CellAlign |= (int)TextControl.FJ.CENTER;
                }
                if (OurCmp(HtmlEngine.TempString, "middle"))
                {
                    pTable.CellAlign |= (int)TextControl.FJ.CENTER;
                }
                if (OurCmp(HtmlEngine.TempString, "right"))
                {
                    pTable.CellAlign |= (int)TextControl.FJ.RIGHT;
                }
                if (OurCmp(HtmlEngine.TempString, "justify"))
                {
                    pTable.CellAlign |= (int)TextControl.FJ.JUSTIFY;
                }
                if (OurCmp(HtmlEngine.TempString, "left"))
                {
                    pTable.CellAlign |= (int)TextControl.FJ.LEFT;
                }
            }
            else if (True(mdGroup[level].StyPropUsed & HtmlEngine.SPROP_TEXT_ALIGN))
            {
                HtmlEngine.ResetUintFlag(ref pTable.CellAlign, (uint)(TextControl.FJ.RIGHT | TextControl.FJ.CENTER | TextControl.FJ.JUSTIFY | TextControl.FJ.LEFT));
                // With no align attribute, a stylesheet text-align on the group supplies the cell
                // alignment from the group's paragraph flags.
                pTable.CellAlign = mdGroup[level].ParaFlags & (int)(TextControl.FJ.RIGHT | TextControl.FJ.CENTER | TextControl.FJ.JUSTIFY | TextControl.FJ.LEFT);
            }

            /* Net Scape default */
            if (ExtractHtmlAttrib(html.CtrlArgs, "valign", out HtmlEngine.TempString))
            {
                if (OurCmp(HtmlEngine.TempString, "center"))
                {
                    // "center" and "middle" give 4096 and "bottom" gives 8192. "top" and any other
                    // value give 0, the same as no valign at all.
                    pTable.CellVertAlign = 4096;
                }
                else if (OurCmp(HtmlEngine.TempString, "middle"))
                {
                    pTable.CellVertAlign = 4096;
                }
                else if (OurCmp(HtmlEngine.TempString, "bottom"))
                {
                    pTable.CellVertAlign = 8192;
                }
                else
                {
                    pTable.CellVertAlign = 0;
                }
            }
            else
            {
                pTable.CellVertAlign = 0;
            }

            string StyleAttr;
            // Inline style values are read after the attributes, so where both name a property the
            // style value decides.
            if (ExtractHtmlAttrib(html.CtrlArgs, "style", out StyleAttr))
            {
                string Value;

                if (ExtractSpanStyleAttrib(StyleAttr, "border", out Value))
                {
                    // The shorthand sets all four sides. The side-specific properties checked
                    // after it override single sides, so "border" together with "border-top" takes
                    // the top width from "border-top".
                    pTable.CellTopWidth = 
                        pTable.CellBotWidth = 
                        pTable.CellLeftWidth = 
                        pTable.CellRightWidth = ExtractBorderWidth(html, Value);
                    // Any explicit border width turns off Border3D, which SetCellId uses to choose
                    // its flags and its padding rule.
                    pTable.Border3D = false;
                }
                if (ExtractSpanStyleAttrib(StyleAttr, "border-top", out Value))
                {
                    pTable.CellTopWidth = ExtractBorderWidth(html, Value);
                    pTable.Border3D = false;
                }
                if (ExtractSpanStyleAttrib(StyleAttr, "border-bottom", out Value))
                {
                    pTable.CellBotWidth = ExtractBorderWidth(html, Value);
                    pTable.Border3D = false;
                }
                if (ExtractSpanStyleAttrib(StyleAttr, "border-left", out Value))
                {
                    pTable.CellLeftWidth = ExtractBorderWidth(html, Value);
                    pTable.Border3D = false;
                }
                if (ExtractSpanStyleAttrib(StyleAttr, "border-right", out Value))
                {
                    pTable.CellRightWidth = ExtractBorderWidth(html, Value);
                    pTable.Border3D = false;
                }

                // Office Border Support
                if (ExtractSpanStyleAttrib(StyleAttr, "mso-border-alt", out Value))
                {
                    // The mso-border-*-alt properties are checked last, so they override both the
                    // shorthand and the side-specific widths.
                    pTable.CellTopWidth = 
                        pTable.CellBotWidth = 
                        pTable.CellLeftWidth = 
                        pTable.CellRightWidth = ExtractBorderWidth(html, Value);
                    pTable.Border3D = false;
                }
                if (ExtractSpanStyleAttrib(StyleAttr, "mso-border-top-alt", out Value))
                {
                    pTable.CellTopWidth = ExtractBorderWidth(html, Value);
                    pTable.Border3D = false;
                }
                if (ExtractSpanStyleAttrib(StyleAttr, "mso-border-bottom-alt", out Value))
                {
                    pTable.CellBotWidth = ExtractBorderWidth(html, Value);
                    pTable.Border3D = false;
                }
                if (ExtractSpanStyleAttrib(StyleAttr, "mso-border-left-alt", out Value))
                {
                    pTable.CellLeftWidth = ExtractBorderWidth(html, Value);
                    pTable.Border3D = false;
                }
                if (ExtractSpanStyleAttrib(StyleAttr, "mso-border-right-alt", out Value))
                {
                    pTable.CellRightWidth = ExtractBorderWidth(html, Value);
                    pTable.Border3D = false;
                }

                if (ExtractSpanStyleAttrib(StyleAttr, "background-color", out Value))
                {
                    // Overrides the background chosen from bgcolor, the stylesheet or the row.
                    pTable.CellBackColor = ExtractColor(Value);
                }

                // The style width is used only when no positive width came from the width
                // attribute, and it is padded the same way.
                if (pTable.CellWidth == 0) /* don't override the Table width if set before */
                {
                    string Width;  // string with width

                    if (ExtractSpanStyleAttrib(StyleAttr, "width", out Width))
                    {
                        pTable.CellWidth = SizeToTwips(Width, true, true, ref HtmlEngine.SkipBool);
                        if (pTable.CellWidth > 0)
                        {
                            pTable.CellWidth += ScrToTwipsX(2 * (pTable.cellspacing + pTable.cellpadding));
                        }
                    }
                }

                if (ExtractSpanStyleAttrib(StyleAttr, "text-align", out HtmlEngine.TempString))
                {
                    // Style text-align replaces whatever the align attribute or the stylesheet
                    // gave. Unlike the attribute tests, this is an else-if chain, so the first
                    // match wins.
                    HtmlEngine.ResetUintFlag(ref pTable.CellAlign, (uint)(TextControl.FJ.RIGHT | TextControl.FJ.CENTER | TextControl.FJ.JUSTIFY | TextControl.FJ.LEFT));
                    if (OurCmp(HtmlEngine.TempString, "center"))
                    {
                        pTable.CellAlign |= (int)TextControl.FJ.CENTER;
                    }
                    else if (OurCmp(HtmlEngine.TempString, "middle"))
                    {
                        pTable.CellAlign |= (int)TextControl.FJ.CENTER;
                    }
                    else if (OurCmp(HtmlEngine.TempString, "right"))
                    {
                        pTable.CellAlign |= (int)TextControl.FJ.RIGHT;
                    }
                    else if (OurCmp(HtmlEngine.TempString, "justify"))
                    {
                        pTable.CellAlign |= (int)TextControl.FJ.JUSTIFY;
                    }
                    else if (OurCmp(HtmlEngine.TempString, "left"))
                    {
                        pTable.CellAlign |= (int)TextControl.FJ.LEFT;
                    }
                }
            }

            // SetCellId reads every property collected above, so it must run after all of them and
            // before anything needs the new CellId.
            if (!SetCellId(html))
            {
                return false;
            }

            if (ExtractHtmlAttrib(html.CtrlArgs, "qfn", out HtmlEngine.TempString)) /* look for cell qfn */
            {
                // The tag is keyed by the CellId just created, which is why it follows SetCellId.
                SaveTag(HtmlEngine.TAG_CELL_QFN, pTable.CellId, HtmlEngine.TempString);  /* mode 2 is used by caption & table */
            }

            // For example, CurCol 2 with colspan 3 becomes 5, and TotalCols is raised to at least
            // 5.
            pTable.CurCol += pTable.ColSpan; /* Increment Column, Check Table Width, Set Mode */
            if (pTable.CurCol > pTable.TotalCols)
            {
                pTable.TotalCols = pTable.CurCol;
            }

            level = html.GroupLevel;
            // The cell's content group gets the collected alignment. A th cell with no alignment
            // of its own is centred.
            mdGroup[level].ParaFlags = HtmlEngine.ResetUintFlag(ref mdGroup[level].ParaFlags, (uint)(TextControl.FJ.RIGHT | TextControl.FJ.CENTER | TextControl.FJ.JUSTIFY | TextControl.FJ.LEFT));
            if (True(pTable.CellAlign))
            {
                mdGroup[level].ParaFlags |= pTable.CellAlign; /* contents align over-rides */
            }
            else if (OurCmp(html.CurWord, "th")) /* default center */
            {
                mdGroup[level].ParaFlags |= (int)TextControl.FJ.CENTER;
            }

            // Header cells add bold, and data cells clear it, so a bold from an enclosing th does
            // not carry over.
            if (OurCmp(html.CurWord, "th")) /* if header, make bold */
            {
                mdGroup[level].style = mdGroup[level].style | (int)TextControl.FS.BOLD;
            }
            else
            {
                mdGroup[level].style = HtmlEngine.ResetUintFlag(ref mdGroup[level].style, (int)TextControl.FS.BOLD);
            }

            /* Check for new align flags */
            if (ExtractHtmlAttrib(html.CtrlArgs, "ALIGN", out HtmlEngine.TempString))
            {
                // The ALIGN attribute is applied to the group's paragraph flags again, so it
                // overrides the alignment set just above, including the th default.
                mdGroup[level].ParaFlags = HtmlEngine.ResetUintFlag(ref mdGroup[level].ParaFlags, (uint)(TextControl.FJ.RIGHT | TextControl.FJ.CENTER | TextControl.FJ.JUSTIFY | TextControl.FJ.LEFT));
                if (OurCmp(HtmlEngine.TempString, "center")) /* cell chars align */
                {
                    mdGroup[level].ParaFlags |= (int)TextControl.FJ.CENTER;
                }
                if (OurCmp(HtmlEngine.TempString, "middle"))
                {
                    mdGroup[level].ParaFlags |= (int)TextControl.FJ.CENTER;
                }
                if (OurCmp(HtmlEngine.TempString, "right"))
                {
                    mdGroup[level].ParaFlags |= (int)TextControl.FJ.RIGHT;
                }
                if (OurCmp(HtmlEngine.TempString, "justify"))
                {
                    mdGroup[level].ParaFlags |= (int)TextControl.FJ.JUSTIFY;
                }
                if (OurCmp(HtmlEngine.TempString, "left"))
                {
                    mdGroup[level].ParaFlags |= (int)TextControl.FJ.LEFT;
                }
            }

            /*
             * Record any <NOWRAP> attributes available
             */
            if (ExtractHtmlAttrib(html.CtrlArgs, "NOWRAP", out HtmlEngine.TempString))
            {
                // The flag value 16 in ParaFlags1 marks NOWRAP on the cell's group, and
                // CloseTableRow clears it at the end of the row.
                mdGroup[level].ParaFlags1 |= 16;
            }
            else
            {
                HtmlEngine.ResetUintFlag(ref mdGroup[level].ParaFlags1, 16);
            }

            // The width of a cell spanning several rows is saved under its own column, where
            // TblRowSpan holds the span; CurCol has already been advanced past it.
            if (pTable.RowSpan > 1 && pTable.CurCol - pTable.ColSpan >= 0 && pTable.CurCol - pTable.ColSpan < pTable.TblRowSpanWidth.Length)
            {
                // Uses the column index from before CurCol was advanced, and is skipped when it
                // falls outside TblRowSpanWidth.
                pTable.TblRowSpanWidth[pTable.CurCol - pTable.ColSpan] = pTable.CellWidth;
            }
            // InCell tells the next CreateCell, CloseTableRow or TerminateTable that a cell is
            // open to close, and SendMarker clears it on CH_ENDCELL.
            pTable.InCell = true;         /* allow !NewRow following  (test next)*/
            html.IgnoreText = false;          /* possible turned off at end of cell */

            return true;
        }


        //*************************************************************
        // name:        hInSetOpenList
        // description:
        // Update Paragraph Flags to Indicate Open List is Being Created
        //*************************************************************
        internal bool SetOpenList(HtmlEngine.ClsHtmlIn html, int ListType, bool IsDt)
        {
            int i;
            var mdGroup = html.group;   // shortcut

            // Only the group at the current level is changed.
            i = html.GroupLevel;

            if (ListType == HtmlEngine.ISTYPE)
            {
                // ISTYPE lists get a negative first-line indent of INDENTBASE, a hanging indent;
                // other lists start at zero.
                mdGroup[i].FirstIndent = -HtmlEngine.INDENTBASE;
            }
            else
            {
                mdGroup[i].FirstIndent = 0;
            }


            // The first list call in a group saves the starting left indent. Later calls go back
            // to it, so the indent does not grow with each item: with a start of 0, every call
            // ends at INDENTBASE.
            if (!mdGroup[i].InOpenList)
            {
                mdGroup[i].InitIndent = mdGroup[i].LeftIndent;
            }
            else
            {
                mdGroup[i].LeftIndent = mdGroup[i].InitIndent;
            }

            if (ListType == HtmlEngine.ISTYPE || (ListType == HtmlEngine.ISPARENT && !IsDt))
            {
                // The extra indent is added for ISTYPE lists and for ISPARENT lists unless the
                // entry is a term (IsDt).
                mdGroup[i].LeftIndent += HtmlEngine.INDENTBASE;
            }

            // The list type, level 1 and PARA_BEGIN_LI are recorded in AuxFlags, and InOpenList
            // makes the next call restore InitIndent.
            SetFlagListType(ref mdGroup[i].AuxFlags, ListType);
            SetFlagListLevel(ref mdGroup[i].AuxFlags, 1);
            mdGroup[i].AuxFlags |= HtmlEngine.PARA_BEGIN_LI;
            mdGroup[i].InOpenList = true;

            return true;
        }


        //*************************************************************
        // name:        hInGetTablePtr
        // description:
        // Return Pointer to Table Level
        // Used to extract rest of table dimensions at declaration
        //*************************************************************
        internal HtmlEngine.ClsHtmlTable GetTablePtr(HtmlEngine.ClsHtmlIn html)
        {
            int tableLvl = 0;

            // Outside a table slot 0 is used; levels past the last slot (tables nested too deep
            // to be built) share the last one, so their text stays in its cell.
            if (html.InTable)
            {
                tableLvl = html.TableLevel;
                /* Make sure there is such a thing as a Nested Table */
                if (tableLvl >= HtmlEngine.MAX_TABLE_LEVELS)
                {
                    tableLvl = HtmlEngine.MAX_TABLE_LEVELS - 1;
                }
            }
            return html.table[tableLvl];
        }


        //*************************************************************
        // name:        hInSetCellId
        // description:
        // Create the Cell Emulated by the HTML TD Tag
        // Nothing is Emitted Into the Text until HCSendMarker
        // is Called
        //*************************************************************
        internal bool SetCellId(HtmlEngine.ClsHtmlIn html)
        {
            int CellParaFlags, ParentCellId;

            var pTable = GetTablePtr(html);

            var pGroupl = html.group[html.GroupLevel];

            // A th cell starts from flag value 160 and a td cell from 32.
            if (OurCmp(html.CurWord, "th"))
            {
                CellParaFlags = 160;
            }
            else
            {
                CellParaFlags = 32;
            }

            if (pTable.Border3D)
            {
                // The 3D-border flag is set only while no explicit border width was read for the
                // cell.
                CellParaFlags |= 131072;
            }

            // The vertical alignment value chosen in CreateCell (0, 4096 or 8192) is merged into
            // the same flags.
            CellParaFlags |= pTable.CellVertAlign;

            // The table's own alignment is used first. If it is 0, the cell is given 1 when the
            // pending paragraph flags ask for centring, otherwise 0.
            var HtmlCellAlign = pTable.TableAlign;
            if (HtmlCellAlign == 0)
            {
                HtmlCellAlign = True(html.SetParaFlags & (int)TextControl.FJ.CENTER) ? 1 : 0;
            }

            // The current CellId and NewRow are passed in so the editor can reuse the id, and the
            // returned id replaces the stored one.
            pTable.CellId = TextEditor.TerCreateCellId(pTable.NewRow,          /* must be true for 1st cell only */
                                                 pTable.CellId,          /* recycle CellId for subsequent */
                                                 HtmlCellAlign,          /* horizontal cell justification */
                                                 pTable.RowIndent,       /* offset from Left Margin in Twips */
                                                 pTable.RowHeight,       /* cell block height in Twips */
                                                 pTable.CellWidth,               /* current width */
                                                 0, /* percent width <0 fixed way (not now )*/
                                                 pTable.CellLeftWidth,           /* border width */
                                                 pTable.CellRightWidth,          /* border width */
                                                 pTable.CellTopWidth,            /* border width */
                                                 pTable.CellBotWidth,            /* border width */
                                                 pTable.RowSpan,            /* cells spanned */
                                                 pTable.ColSpan,            /* cols spanned */
                                                 CellParaFlags);      /* paraflags */
            // Clearing NewRow makes every later cell on the row a following cell, and
            // CloseTableRow checks it to see whether the row got any cell.
            pTable.NewRow = false;               /* done with this one (next line should be true)*/

            // A nested table links its cell to the current cell of the enclosing table level;
            // top-level cells get parent 0.
            ParentCellId = 0;
            if (html.TableLevel > 0)
            {
                ParentCellId = html.table[html.TableLevel - 1].CellId;
            }

            // Without the 3D flag the padding is raised to twice a border width that exceeds half
            // of it. For example, margin 40 and left width 30 gives 60, and then a right width of
            // 25 does not exceed 30, so 60 stays. The right side is compared with the updated
            // value.
            int CellPadding = pTable.CellMargin;

            if (!True(CellParaFlags & 131072))
            {
                if (pTable.CellLeftWidth > CellPadding / 2)
                {
                    CellPadding = 2 * pTable.CellLeftWidth;
                }
                if (pTable.CellRightWidth > CellPadding / 2)
                {
                    CellPadding = 2 * pTable.CellRightWidth;
                }
            }

            /*
             * must be called after the TerCreateCellId() function in case the Cell Id is recycled.
             */
            TextEditor.TerSetCellInfo2(pTable.CellId, pTable.CellBackColor, /* background color */
                                 CellPadding,
                                 ParentCellId); /* table to parent */

            // A pending table width goes only to the first cell created after it was set, then it
            // is zeroed.
            if (True(pTable.TableWidth))
            {
                TextEditor.TerSetHtmlTblWidth(pTable.CellId, pTable.TableWidth);
                pTable.TableWidth = 0;
            }

            // Unless the table color is CLR_AUTO, all four borders of each cell take the table's
            // border color.
            if (pTable.TableBorderColor != TextControl.CLR_AUTO)
            {
                TextEditor.TerSetCellBorderColor(pTable.CellId, pTable.TableBorderColor, pTable.TableBorderColor, pTable.TableBorderColor, pTable.TableBorderColor);
            }


            return true;
        }


        //*************************************************************
        // name:        hInSendMarker
        // description:
        // Send data to TextBuf. First check whether the Mode is
        // any of the Special Modes, like Header, Title, Caption.
        //*************************************************************
        internal bool SendMarker(HtmlEngine.ClsHtmlIn html, char MarkerChar, bool UseParaSpacing)
        {
            HtmlEngine.ClsHtmlGroup pGroupg;
            Color TextCol = TextControl.CLR_BLACK;
            int level, Lvl;
            int TextSize = 0;
            int TextStyle = 0;
            string TextFace = "";
            int ListType;
            int SpBfr;
            int SpAfr;
            bool RetVal;

            level = html.GroupLevel;
            pGroupg = html.group[level];

            // The group's current spacing is saved so that stylesheet spacing can be put back
            // after the defaults below.
            SpBfr = pGroupg.SpaceBefore;
            SpAfr = pGroupg.SpaceAfter;

            ListType = GetFlagListType(pGroupg.AuxFlags);
            if ((ListType == HtmlEngine.PARA_LIST_UL || ListType == HtmlEngine.PARA_LIST_OL) && pGroupg.ListLevel == 1)
            {
                Lvl = pGroupg.ListGroupIndex; /* index for group level of List Start */
                // ListGroupIndex points at the group where the list started. When that group's
                // ListCounter is 2 and ListMargin is set, space before becomes the base point size
                // times 20, for example 200 for a 10-point font.
                if (html.group[Lvl].ListCounter == 2 && pGroupg.ListMargin)
                {
                    pGroupg.SpaceBefore = HostDocument.HtsFont[0].PointSize * 20;
                }
            }
            else if (UseParaSpacing && MarkerChar == HostDocument.ParaChar && !html.DivEnding)
            {
                var Hdr = GetFlagHdr(pGroupg.AuxFlags);
                var Misc = GetFlagMisc(pGroupg.AuxFlags);

                // Inside PRE and ADDRESS blocks the spacing is left as it is.
                if (Misc != HtmlEngine.PARA_PRE && Misc != HtmlEngine.PARA_ADDRESS) /* insert column marker (ignore para spacing) */
                {
                    if (html.LineBreak)
                    {
                        // A paragraph marker that directly follows a line break gets no spacing.
                        pGroupg.SpaceAfter = pGroupg.SpaceBefore = 0;        /* Don't apply spacing */
                    }
                    else
                    {
                        // Headers move half of each default to the space before. For example, with
                        // 120 before and 120 after, a header gets 180 before and 60 after.
                        pGroupg.SpaceAfter = HostDocument.ParaSpaceAfter;
                        pGroupg.SpaceBefore = HostDocument.ParaSpaceBefore;

                        if (Hdr > 0)
                        {
                            pGroupg.SpaceBefore += HostDocument.ParaSpaceBefore / 2;
                            pGroupg.SpaceAfter -= HostDocument.ParaSpaceAfter / 2;
                        }
                    }
                }
            }


            /* check for para style sheet spacing */
            if (True(pGroupg.StyPropUsed & HtmlEngine.SPROP_SPACE_BEF) || True(pGroupg.GrpStyPropUsed & HtmlEngine.SPROP_SPACE_BEF))
            {
                // Spacing set by a stylesheet on the element or its group always wins over the
                // defaults chosen above.
                pGroupg.SpaceBefore = SpBfr;
            }
            if (True(pGroupg.StyPropUsed & HtmlEngine.SPROP_SPACE_AFT) || True(pGroupg.GrpStyPropUsed & HtmlEngine.SPROP_SPACE_AFT))
            {
                pGroupg.SpaceAfter = SpAfr;
            }

            // DivEnding suppresses the default paragraph spacing for one marker only.
            html.DivEnding = false;

            if (MarkerChar == HtmlEngine.CH_ENDCELL)
            {
                // After an end-of-cell marker no cell is open on the current table level.
                GetTablePtr(html).InCell = false;
            }

            // For list types the bullet color, size, style and face are used just for the marker
            // and put back afterwards.
            if (ListType == HtmlEngine.PARA_LIST_UL || ListType == HtmlEngine.PARA_LIST_OL)
            {
                // The text attributes are saved so that the marker character alone is sent in the
                // bullet's color, size, style and face.
                TextCol = pGroupg.TextColor;
                TextSize = pGroupg.PointSize;
                TextStyle = pGroupg.style;
                TextFace = pGroupg.FontFace;

                pGroupg.TextColor = pGroupg.BulletColor;
                pGroupg.PointSize = html.BltSize;
                pGroupg.style = html.BltStyle;

                if (True(html.BltFontFace) && html.BltFontFace.Length > 0)
                {
                    pGroupg.FontFace = html.BltFontFace;
                }
            }

            // The marker goes after any text still waiting in the buffer, so both are flushed
            // together.
            html.OutBuf += MarkerChar;
            html.OutBufLen++;

            RetVal = SendHtmlText(html); /* to current text field */

            if (ListType == HtmlEngine.PARA_LIST_UL || ListType == HtmlEngine.PARA_LIST_OL)
            {
                pGroupg.TextColor = TextCol;
                pGroupg.PointSize = TextSize;
                pGroupg.style = TextStyle;
                pGroupg.FontFace = TextFace;
            }

            // Bullet settings last for one marker. Color, size and face go back to black, the base
            // point size and no face.
            html.BltColor = TextControl.CLR_BLACK;
            html.BltSize = HostDocument.HtsFont[0].PointSize;
            html.BltFontFace = "";

            // Clearing LastBreakDeleted marks that a marker was emitted after any break removal.
            html.LastBreakDeleted = false;

            return RetVal;
        }


        //*************************************************************
        // name:        hInSendHtmlText
        // description:
        //
        //*************************************************************
        internal bool SendHtmlText(HtmlEngine.ClsHtmlIn html)
        {
            bool RetVal = true;
            int level;
            HtmlEngine.ClsHtmlGroup[] mdGroup;
            HtmlEngine.ClsField pField = new HtmlEngine.ClsField();
            bool IsTextArea = false;
            bool IsSelect = false;
            char LastCh;

            level = html.GroupLevel;
            mdGroup = html.group;

            // A group that ignores text discards the buffer, which then counts as empty.
            if (mdGroup[level].IgnoreText) /* for <TITLE>, <SELECT>, <APPLET>, <SCRIPT> */
            {
                html.OutBufLen = 0;
                html.OutBuf = "";
            }
            // Nothing to send is a success.
            if (html.OutBufLen == 0)
            {
                return true;
            }

            // In a table outside caption mode, text arriving before any cell exists creates a cell
            // first, and a failure to create it stops the flush.
            if (html.InTable && !True(html.flags & (int)HtmlEngine.HTS_IN_MODE.CAPTION) && GetTablePtr(html).CellId == 0 && !SetCellId(html))  /* <td> bypassed (<th>)*/
            {
                return false;
            }

            // With a current form and field, text goes to a textarea, or to a select whose iData
            // marks the current option, instead of the document.
            if (html.CurForm >= 0 && html.CurField >= 0)
            {
                pField = HostDocument.InField[html.CurField];

                if (pField.type == HtmlEngine.FTYPE_TEXTAREA)
                {
                    IsTextArea = true;
                }
                else if (pField.type == HtmlEngine.FTYPE_SELECT && pField.iData >= 0)  /* ignore when <option> tag */
                {
                    IsSelect = true;
                }
            }

            // Outside the body, for example in the head, the buffer is only cleared below.
            if (html.InBody) /* ignore <title> */
            {
                if (IsTextArea) /* put Textarea data in buffer */
                {
                    var sData = pField.pData;
                    var len1 = sData.Length;
                    // MaxLength is raised to the new length plus 100 whenever the appended text
                    // would reach it.
                    if (len1 + html.OutBufLen >= pField.MaxLength)
                    {
                        pField.MaxLength = len1 + html.OutBufLen + 100;
                    }

                    sData += html.OutBuf;
                    len1 = sData.Length;
                    // A trailing paragraph character becomes CR LF, so "ab" plus "c" and the
                    // paragraph character gives "abc\r\n".
                    if (len1 > 0 && sData[len1 - 1] == HostDocument.ParaChar)
                    {
                        sData = sData.Substring(0, len1 - 1);
                        sData += "\r\n"; /* DOS CR/LF ordering */
                    }

                    pField.pData = sData;
                    html.ParaEnded = false;
                }
                else if (IsSelect) /* TerAppend it as qm_Item, vertical spacing would be extra */
                {
                    // Option text accumulates in the item iData points at.
                    pField.pItem[pField.iData].pText += html.OutBuf;
                    html.ParaEnded = false;
                }
                else
                {
                    // Pending paragraph flags are merged into the group only for this import.
                    // Inside a table the centre bit is left out so the table's own alignment
                    // decides.
                    var ITmp = html.SetParaFlags;
                    if (html.InTable)
                    {
                        ITmp = HtmlEngine.ResetUintFlag(ref ITmp, (int)TextControl.FJ.CENTER);
                    }

                    if (True(html.SetParaFlags))
                    {
                        mdGroup[level].ParaFlags |= ITmp;
                    }

                    // Text in the document goes through ImportHtmlData with the current group
                    // supplying both its character and its paragraph settings.
                    RetVal = ImportHtmlData(HtmlEngine.HTML_TEXT,
                                            mdGroup[level],
                                            mdGroup[level],
                                            html.OutBuf);
                    // The merged pending flags are taken back out after the import, so they do not
                    // stay on the group.
                    if (True(html.SetParaFlags))
                    {
                        mdGroup[level].ParaFlags = HtmlEngine.ResetUintFlag(ref mdGroup[level].ParaFlags, ITmp);
                    }

                    // The last character sent decides the paragraph and line-break state for the
                    // next text.
                    LastCh = html.OutBuf[html.OutBuf.Length - 1];

                    // A paragraph, end-of-cell or end-of-row character ends the paragraph unless
                    // style bit 64 is set on the group.
                    if ((LastCh == HostDocument.ParaChar || LastCh == HtmlEngine.CH_ENDCELL || LastCh == HtmlEngine.CH_ENDROW) && !True(mdGroup[level].style & 64))
                    {
                        html.ParaEnded = true;
                    }
                    else if (LastCh != '\u001c')
                    {
                        html.ParaEnded = false;
                    }

                    if (LastCh == HtmlEngine.CH_BREAK)
                    {
                        html.LineBreak = true;
                    }
                    else
                    {
                        html.LineBreak = false;
                    }

                    // Records whether the buffer ended on visible text: not a space, a line break
                    // or a paragraph end.
                    html.NonSpaceTextWritten = !html.LineBreak && !html.ParaEnded && (LastCh != ' ');

                    // Flags queued for reset are cleared from both the pending and the group flags
                    // once a paragraph has ended, then the queue is emptied.
                    if (html.ParaEnded && True(html.ResetParaFlags)) /* reset indent flags */
                    {
                        html.SetParaFlags = HtmlEngine.ResetUintFlag(ref html.SetParaFlags, html.ResetParaFlags);
                        mdGroup[level].ParaFlags = HtmlEngine.ResetUintFlag(ref mdGroup[level].ParaFlags, html.ResetParaFlags);
                        html.ResetParaFlags = 0;
                    }
                }
            }

            /*
             * Clear the buffer for future settings
             */
            html.OutBuf = "";
            // The buffer is emptied on every path that reaches this point, including text outside
            // the body.
            html.OutBufLen = 0;

            /*
             * if we just ended a paragraph with in this group with a list item the
             * indicator will not have been reset and we will have passed it to the next
             * paragraph This doesn't happen for text within a list item since the next
             * item kills any existing markers Here we kill the first indent for the list,
             * setting its value to zero
             */

            if (html.ParaEnded && mdGroup[level].ListCounter > 0)
            {
                // After a paragraph ends in a list, every group from the list's start group to the
                // current one gets a zero first-line indent.
                for (int i = mdGroup[level].ListGroupIndex; i <= level; i++)
                {
                    mdGroup[i].FirstIndent = 0;
                }
            }
            return RetVal;
        }


        //*************************************************************
        // name:        hInSetCharStyle
        // description:
        //
        //*************************************************************
        internal bool SetCharStyle(HtmlEngine.ClsHtmlIn html, int style)
        {
            int level = html.GroupLevel;
            var mdGroup = html.group;  // shortcut

            // Just after a group begins, the method steps back one level and adds the style bits
            // there. Otherwise it clears those bits on the current group.
            if (html.GroupBegin)
            {
                if (html.GroupLevel > 0)
                {
                    html.GroupLevel--;
                }
                level = html.GroupLevel;
                mdGroup[level].style |= style;
            }
            else
            {
                mdGroup[level].style = HtmlEngine.ResetUintFlag(ref mdGroup[level].style, style);
            }
            return true;
        }


        //*************************************************************
        // name:        HCBuildFrameSet
        //
        // Build "master" Frame in parse phase.  Assume frames contain
        // URL references only.
        //
        // The frame tree structure is built dynamically because the
        // size of each frame is unknown at this point.  In the graphic
        // layout stage all the frames are positioned.
        //*************************************************************
        internal bool BuildFrameSet(HtmlEngine.ClsHtmlIn html, HtmlEngine.ClsHtmlGroup pGroup)
        {
            string Attrib = "";
            string Dim = "";
            int i, len;
            int nRows = 0;
            int nCols = 0;
            string ptr;
            HtmlEngine.ClsFrame pFrame, pFrameNew, pFrameTmp;

            // A frameset inside another one becomes a new child of the enclosing frameset. It
            // reuses a child slot made earlier by the column or row list, or appends a new one
            // when all are used.
            if (pGroup.FrameSet != null)
            {
                pFrameNew = pGroup.FrameSet;     /* frame to be made a higher level */
                // The child array is grown by one when no unused slot is left, and MaxFrames
                // follows TotalFrames.
                if (pFrameNew.TotalFrames + 1 > pFrameNew.MaxFrames)
                {
                    if (pFrameNew.MaxFrames == 0)
                    {
                        pFrameNew.child = new HtmlEngine.ClsFrame[pFrameNew.TotalFrames + 1];
                    }
                    else
                    {
                        pFrameNew.child = ReAlloc(pFrameNew.child, pFrameNew.TotalFrames + 1);
                    }
                    pFrameTmp = pFrameNew.child[pFrameNew.TotalFrames] = new HtmlEngine.ClsFrame().init();
                    pFrameNew.TotalFrames++;
                    pFrameNew.MaxFrames = pFrameNew.TotalFrames;
                }
                else
                {
                    // Takes the next child that the enclosing frameset pre-created from its rows
                    // or cols list.
                    pFrameTmp = pFrameNew.child[pFrameNew.TotalFrames];
                    pFrameNew.TotalFrames++;
                }
                pFrameTmp.parent = pFrameNew;
                pFrame = pFrameTmp;
            }
            else if (HostDocument.frame.MaxFrames == 0)
            {
                // The first top-level frameset uses the root frame, which has no children yet.
                pFrame = HostDocument.frame;    /* Frame Root */
            }
            else
            {
                // A second top-level frameset is not built; only USF_MULTIPLE_FRAMESETS is
                // recorded.
                HostDocument.UsfList |= HtmlEngine.USF_MULTIPLE_FRAMESETS;
                return true;
            }

            pFrame.IsFrameSet = true;
            pGroup.FrameSet = pFrame;

            // Entries are counted as commas plus one, so rows="20%,*,100" gives 3.
            if (ExtractHtmlAttrib(html.CtrlArgs, "rows", out Attrib))
            {
                for (i = 0; i < Attrib.Length; i++)
                {
                    if (Attrib[i] == ',')
                    {
                        nRows++;
                    }
                }
                nRows++;
            }

            if (ExtractHtmlAttrib(html.CtrlArgs, "cols", out Dim))
            {
                for (i = 0; i < Dim.Length; i++)
                {
                    if (Dim[i] == ',')
                    {
                        nCols++;
                    }
                }
                nCols++;
            }

            // The list with more entries sets the split direction. A tie goes to cols.
            if (nRows > nCols)
            {
                ptr = Attrib;
                pFrame.flags |= HtmlEngine.HFFLAG_ROW;
            }
            else
            {
                ptr = Dim;
                pFrame.flags |= HtmlEngine.HFFLAG_COL;
            }

            Attrib = "";
            // The loop runs one step past the end, so the last entry, which has no trailing comma,
            // is also stored.
            for (i = 0; i <= ptr.Length; i++)
            {
                if (i == ptr.Length || ptr[i] == ',')
                {
                    Attrib = Attrib.Trim();

                    // One child is created per entry and counted in MaxFrames while TotalFrames
                    // stays as it is. AddFrame and nested framesets later fill these children in
                    // order.
                    pFrame.MaxFrames++;
                    if (pFrame.MaxFrames == 1)
                    {
                        pFrame.child = new HtmlEngine.ClsFrame[pFrame.MaxFrames];
                    }
                    else
                    {
                        pFrame.child = ReAlloc(pFrame.child, pFrame.MaxFrames);
                    }
                    pFrameTmp = pFrame.child[pFrame.MaxFrames - 1] = new HtmlEngine.ClsFrame().init();
                    pFrameTmp.parent = pFrame;
                    // Children start with the parent's width and height; the real sizes are worked
                    // out later during layout.
                    pFrameTmp.width = pFrame.width;
                    pFrameTmp.height = pFrame.height;

                    /*
                     * extract dimension 
                     */
                    len = Attrib.Length;
                    // A "%" suffix marks a percentage and a "*" suffix a relative share, and the
                    // suffix is removed. For example, "20%" stores size 20 with HFFLAG_PCT.
                    if (len > 0 && Attrib[len - 1] == '%')
                    {
                        pFrameTmp.flags |= HtmlEngine.HFFLAG_PCT;
                        Attrib = Attrib.Substring(0, len - 1);
                    }
                    else if (len > 0 && Attrib[len - 1] == '*')
                    {
                        pFrameTmp.flags |= HtmlEngine.HFFLAG_REL;
                        Attrib = Attrib.Substring(0, len - 1);
                    }

                    // The size is read from the remaining text and the token buffer is reset for
                    // the next entry.
                    pFrameTmp.size = ToInt(Attrib);
                    Attrib = "";
                }
                else
                {
                    Attrib += ptr[i];
                }
            }

            // Borders are on unless the attributes below turn them off.
            pFrame.flags |= HtmlEngine.HFFLAG_BORDER;    /* mark for resizing at GraphicLayout stage */

            /* Border settings */
            if (ExtractHtmlAttrib(html.CtrlArgs, "frameborder", out Attrib))
            {
                // frameborder is checked first; border is only used when frameborder is absent.
                // Either one turns borders off with "no" or "0".
                if (OurCmp(Attrib, "no") || OurCmp(Attrib, "0"))
                {
                    HtmlEngine.ResetUintFlag(ref pFrame.flags, HtmlEngine.HFFLAG_BORDER);
                }
            }
            else if (ExtractHtmlAttrib(html.CtrlArgs, "border", out Attrib))
            {
                if (OurCmp(Attrib, "no") || OurCmp(Attrib, "0"))
                {
                    HtmlEngine.ResetUintFlag(ref pFrame.flags, HtmlEngine.HFFLAG_BORDER);
                }
            }

            return true;
        }


        //*************************************************************
        // name:        HCAddFrame
        //
        // description:
        // Add Frame Child Entry.
        //*************************************************************
        internal bool AddFrame(HtmlEngine.ClsHtmlIn html, HtmlEngine.ClsHtmlGroup pGroup)
        {
            HtmlEngine.ClsFrame pParent, pFrame;
            string Attrib = "";

            // A frame outside any frameset is attached to the root frame.
            if (pGroup.FrameSet == null)
            {
                pGroup.FrameSet = HostDocument.frame;   /* root frame */
            }
            pParent = pGroup.FrameSet;

            /*
             * Check space for children
             */
            if (pParent.TotalFrames + 1 > pParent.MaxFrames)
            {
                // The child array is grown by one only when every existing slot is already taken.
                if (pParent.MaxFrames == 0)
                {
                    pParent.child = new HtmlEngine.ClsFrame[pParent.TotalFrames + 1];
                }
                else
                {
                    pParent.child = ReAlloc(pParent.child, pParent.TotalFrames + 1);
                }
            }
            // Takes the next slot, which may hold a child pre-created by BuildFrameSet.
            // Incrementing first lets the count stay right even for frames with no attributes.
            pFrame = pParent.child[pParent.TotalFrames];
            pParent.TotalFrames++;   /* set it this way for emtpy frame pages */

            // When the count passes MaxFrames no pre-created child exists, so a new frame is made
            // and linked to the parent.
            if (pParent.TotalFrames > pParent.MaxFrames)
            {
                pParent.MaxFrames = pParent.TotalFrames;
                pFrame = pParent.child[pParent.TotalFrames - 1] = new HtmlEngine.ClsFrame().init();
                pFrame.parent = pParent;
            }

            if (!ExtractHtmlAttrib(html.CtrlArgs, "name", out Attrib))
            {
                Attrib = "";
            }
            // A missing name, src or target is stored as an empty string. The name is then passed
            // to NormalizeName.
            pFrame.name = Attrib;
            NormalizeName(ref pFrame.name);

            if (!ExtractHtmlAttrib(html.CtrlArgs, "src", out Attrib))
            {
                Attrib = "";
            }
            pFrame.src = Attrib;

            if (!ExtractHtmlAttrib(html.CtrlArgs, "target", out Attrib))
            {
                Attrib = "";
            }
            pFrame.target = Attrib;

            // noresize counts by its presence alone, whatever its value.
            if (ExtractHtmlAttrib(html.CtrlArgs, "noresize", out Attrib))
            {
                pFrame.flags |= HtmlEngine.HFFLAG_NORESIZE;
            }

            if (ExtractHtmlAttrib(html.CtrlArgs, "scrolling", out Attrib))
            {
                // Scrolling is turned off only for "no" or "0"; other values leave the frame flags
                // unchanged.
                if (OurCmp(Attrib, "no") || OurCmp(Attrib, "0"))
                {
                    pFrame.flags |= HtmlEngine.HFFLAG_NOSCROLL;
                }
            }

            return true;
        }


    } /* end class HtmlReader */
} /* end of namespace HT */
