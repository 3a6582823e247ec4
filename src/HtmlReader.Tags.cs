/*
 * Takes one token from the HTML tokenizer and applies it to the import state: either a tag, with
 * html.GroupBegin or html.GroupEnd telling opening from closing, or a run of text in html.CurWord.
 * For a tag, pending text is flushed first, except around paragraph and break tags. Style info is
 * set on an opening tag, then a long name-based branch updates the group entry at the current
 * level, the current table, form, field or list, or document-wide Owner state. Most branches give
 * back the group level they used with html.GroupLevel-- on the closing tag, or at once for tags
 * without content. Text is routed to the script buffer, the style buffer or html.OutBuf, which
 * SendHtmlText flushes when it would overflow or the character set changes. The method returns 0
 * to go on, 1 when sending text, a marker or a line end fails, and 2 when ImportHtmlData fails.
 */
using System;
using System.Drawing;
using CalvoTia.TE;

namespace CalvoTia.HT
{
	internal partial class HtmlReader : HtmlImportOp
	{
		//================================================================================
		internal int ProcessHtmlControl(HtmlEngine.ClsHtmlIn html, HtmlEngine.ClsHtmlGroup[] group, HtmlEngine.StrStackFont[] StackFont)
		{
			int       i;
			// level caches the group level at entry, and group[level] is the entry most branches
			// edit; branches re-read it after calls or decrements that move html.GroupLevel, so
			// they edit the entry that is current afterwards.
			int	      level = html.GroupLevel;
			bool      b;
			int       n;
			string    pictFile;
			int       pictId;
			string    language;
			bool      paraSent;
			string    styleArgs;
			HtmlEngine.ClsHtmlTable table;
			HtmlEngine.ClsHtmlTable parentTable;
			bool      pageBreak;
			int       coordLeft, coordTop, coordRight, coordBottom;
			string    coords;
			int       start, end, pos;
			string    altText, hrefText, targetText;
			string    tableStyle;
			string    colorText;
			Color     cellColor;
			int       ruleWidth, ruleHeight, ruleAlign, maxWidth, len;
			TextControl.StrTerField terFields;
			HtmlEngine.ClsHtmlGroup ruleGroup;
			HtmlEngine.ClsHtmlGroup fontGroup;
			int       commaPos, sizeDelta;
			HtmlEngine.ClsForm form;
			HtmlEngine.ClsField field;
			HtmlEngine.ClsSelectItem item;
			int       listType, listGroup;
			string    attrValue, listStyle;
			bool      nestedList, addMargin, isPercent, indentSet;
			int       marginTop;
			string    listName;
			string    liStyle;
			int       leftIndent, rightIndent, extraIndent;
			bool      charSetChanged;
			int       newCharSet, curCharSet;
			char      lastChar;

			// Tags are handled here; the else-if chain at the end routes plain text by mode:
			// script, style, or ordinary text.
			if (html.IsControlWord)
			{
				// p, br, ssprebr and div are left unflushed here so that their branches can still
				// run DelLastBreak and SendMarker on the text still pending in the buffer; every
				// other tag first pushes out the text gathered before it.
				if (string.Compare(html.CurWord, "p", true) != 0 && string.Compare(html.CurWord, "br", true) != 0 && string.Compare(html.CurWord, "ssprebr", true) != 0 && string.Compare(html.CurWord, "div", true) != 0)
				{
					// Text seen outside the body is not sent; it stays in OutBuf, which is how the
					// title branch collects its text.
					if (html.InBody)
					{
						// A failed send aborts the whole token with result 1, and the tag is not
						// processed.
						if (!SendHtmlText(html))
						{
							return 1;
						}
					}
				}

				// Style info is applied to the level of every opening tag before the name branches
				// run, so fields such as StyPropUsed, StyBkColor and StyColor are ready when body,
				// table, tr, font and the list branches read them.
				if (html.GroupBegin)
				{
					SetStyleInfo(html, level);
				}


				// InBody follows GroupEnd: an opening head turns body output off and a closing
				// head turns it back on. Clearing OutBuf and OutBufLen together drops anything
				// gathered before the tag, keeping the two in step.
				if (OurCmp(html.CurWord, "head"))
				{
					html.InBody = html.GroupEnd;
					html.OutBuf = "";
					html.OutBufLen = 0;
				}
				else if (OurCmp(html.CurWord, "title"))
				{
					// On the closing title tag OutBuf holds exactly the title text, since the
					// opening tag cleared it and InBody was false in between, so nothing was
					// flushed.
					if(html.GroupEnd)
					{
						// The title event fires only when this reader's Owner is its own TopHtn;
						// DocTitle is stored in every case.
						if (Owner == Owner.TopHtn) Owner.FireFileTitle(html.OutBuf);
						Owner.DocTitle = html.OutBuf;
						if (html.GroupLevel > 0) html.GroupLevel--;
					}

					// Runs for both the opening and closing tag, so title text never leaks into
					// the body output.
					html.OutBuf = "";
					html.OutBufLen = 0;
					html.InBody = html.GroupEnd;
				}
				else if (OurCmp(html.CurWord, "base") && html.GroupBegin)
				{
					// HREF of base is reported through FireDocBase and also stored as the
					// document's entity info; without HREF nothing is recorded.
					b = ExtractHtmlAttrib(html.CtrlArgs, "HREF", out HtmlEngine.TempString);
					if (b)
					{
						Owner.FireDocBase(HtmlEngine.TempString);
						TextEditor.TerSetRtfDocInfo((int)TextControl.DOCINFO_TYPE.DOCINFO_ENTITY, HtmlEngine.TempString);
					}

					// base has no content, so the level entered for it is given back at once.
					if (html.GroupLevel > 0) html.GroupLevel--;
				}
				else if (OurCmp(html.CurWord, "basefont") && html.GroupBegin)
				{
					// BaseFontSize is taken from the out value whether or not size was found; the
					// font branch adds relative +n/-n sizes to it when the group has no size yet.
					b = ExtractHtmlAttrib(html.CtrlArgs, "size", out HtmlEngine.TempString);
					Owner.BaseFontSize = ToInt(HtmlEngine.TempString);
					if (html.GroupLevel > 0) html.GroupLevel--;
				}
				else if (OurCmp(html.CurWord, "meta") && html.GroupBegin)
				{
					// n stays -1 unless a tag is saved, and only a saved tag receives the content
					// value. http-equiv wins over name: a meta with both is saved as control data,
					// not info.
					n = -1;
					b = ExtractHtmlAttrib(html.CtrlArgs, "http-equiv", out HtmlEngine.TempString);
					if (b)
					{
						n = SaveTag(HtmlEngine.HT_TYPE_METAHEADER, HtmlEngine.HT_CONTROL_DATA, HtmlEngine.TempString);
					}
					else
					{
						b = ExtractHtmlAttrib(html.CtrlArgs, "name", out HtmlEngine.TempString);
						if (b)
						{
							n = SaveTag(HtmlEngine.HT_TYPE_METAHEADER, HtmlEngine.HT_CONTROL_INFO, HtmlEngine.TempString);
						}
					}

					// content is stored as the tag's second data field and passed to SetCharSet.
					// Both charset fields of html are then set to the document charset, so the
					// next text run sees no charset change and does not force a flush.
					if (n >= 0)
					{
						b = ExtractHtmlAttrib(html.CtrlArgs, "content", out HtmlEngine.TempString);
						if (b)
						{
							Owner.TagTbl[n].data2= HtmlEngine.TempString;
							SetCharSet(Owner.TagTbl[n].data2);
							html.CurCharSet= html.NewCharSet = Owner.DocWinCharSet;
						}
					}

					// UserTagId and UserTagData are read independently of http-equiv or name; both
					// must be present for HtsSetUserTag to be called.
					b = ExtractHtmlAttrib(html.CtrlArgs, "UserTagId", out HtmlEngine.TempString);
					if (b)
					{
						n = ToInt(HtmlEngine.TempString);
						b = ExtractHtmlAttrib(html.CtrlArgs, "UserTagData", out HtmlEngine.TempString);
						if (b)
						{
							Owner.HtsSetUserTag(n, HtmlEngine.TempString);
						}
					}
				}

				else if (OurCmp(html.CurWord, "body"))
				{
					// Reaching body while already in the body first closes any open paragraph with
					// ParaChar and flushes it, so earlier text is not merged into what follows.
					if (html.InBody)
					{
						if (!html.ParaEnded)
						{
							html.OutBuf += Owner.ParaChar;
							html.OutBufLen++;
						}

						if (!SendHtmlText(html))
						{
							return 1;
						}
					}

					// Attributes are read only on the opening tag; the closing tag just gives back
					// its level.
					if (html.GroupBegin)
					{
						// The picture event fires as soon as BACKGROUND is present; the page
						// background is set, and the file name kept, only when InsertHtmlPict
						// returns a positive id.
						b = ExtractHtmlAttrib(html.CtrlArgs, "BACKGROUND", out pictFile);
						if (b)
						{
							Owner.FireBkPict();
							pictId = InsertHtmlPict(pictFile, 0);
							if (pictId > 0) 
							{
								TextEditor.TerSetBkPictId(pictId, (int)TextControl.TXBKG_PICT_TYPE.TXBKG_PAG_USR, false);
								Owner.BkndPictFile = pictFile;
							}
						}

						// The bgcolor attribute takes precedence over a CSS background colour from
						// the style info applied above.
						b = ExtractHtmlAttrib(html.CtrlArgs, "bgcolor", out HtmlEngine.TempString);
						if (b)
						{
							Owner.NewWinBkColor = ExtractColor(HtmlEngine.TempString);
							Owner.BkColorSet = true;
						}
						else if (True(group[level].StyPropUsed & (int)HtmlEngine.STYLE_PROP.BKGCOLOR))
						{
							Owner.NewWinBkColor = group[level].StyBkColor;
							Owner.BkColorSet = true;
						}

						// BkColorSet may also still be true from an earlier body tag, in which
						// case the page colour is set again with the stored value.
						if (Owner.BkColorSet)
						{
							TextEditor.TerSetPageBkColor(Owner.NewWinBkColor);
						}

						// Text colour uses the same order: the text attribute first, then the CSS
						// colour from the style info.
						b = ExtractHtmlAttrib(html.CtrlArgs, "text", out HtmlEngine.TempString);
						if(b)
						{
							Owner.CurTextColor = ExtractColor(HtmlEngine.TempString);
							Owner.TextColorSet = true;
						}
						else if(True(group[level].StyPropUsed & (int)HtmlEngine.STYLE_PROP.COLOR))
						{
							Owner.CurTextColor = group[level].StyColor;
							Owner.TextColorSet = true;
						}

						// ParaEnded starts true so the first text of the body does not cause a
						// leading paragraph mark.
						html.InBody = true;
						html.ParaEnded = true;
					}
					if (html.GroupEnd)
					{
						if (html.GroupLevel > 0) html.GroupLevel--;
					}
				}
				else if(OurCmp(html.CurWord,"script"))
				{
					// The usage flag is set on both the opening and closing tag, so any script
					// element marks the document.
					Owner.UsfList |= (int)HtmlEngine.HtsUsfFlags.ContainsScript;
					if (html.GroupBegin)
					{
						// In script mode, text tokens go to BuildScript and not to the output, and
						// IgnoreText keeps script text out of OutBuf.
						html.flags |= (int)HtmlEngine.HTS_IN_MODE.SCRIPT;
						html.IgnoreText = true;
						html.IgnoreScript = true;
						// Script is kept only when LANGUAGE names JavaScript or JScript; a script
						// with no LANGUAGE attribute, or any other language, stays ignored and
						// sets the script language to NONE.
						b = ExtractHtmlAttrib(html.CtrlArgs, "LANGUAGE", out language);
						if(b)
						{
							if(OurCmp(language, "JavaScript") || OurCmp(language, "JScript"))
							{
								html.IgnoreScript = false;
							}
						}

						if(html.IgnoreScript)
						{
							Owner.ScriptLang = (int)HtmlEngine.ACTIVE_SCRIPT_LANG.NONE;
						}
					}
					else
					{
						// On the closing tag the collected script is loaded, script mode is
						// cleared and ordinary text is accepted again.
						LoadScript();
						HtmlEngine.ResetUintFlag(ref html.flags, (uint)HtmlEngine.HTS_IN_MODE.SCRIPT);
						if (html.GroupLevel > 0) html.GroupLevel--;
						html.IgnoreText = false;
					}
				}
				else if(OurCmp(html.CurWord, "style"))
				{
					// Same pattern as script: in style mode text tokens are gathered by
					// BuildStyleBuf, and LoadStyle is run on the closing tag.
					if(html.GroupBegin)
					{
						html.flags |= (int)HtmlEngine.HTS_IN_MODE.STYLE;
						html.IgnoreText = true;
					}
					else
					{
						LoadStyle(html);
						HtmlEngine.ResetUintFlag(ref html.flags, (uint)HtmlEngine.HTS_IN_MODE.STYLE);
						if (html.GroupLevel > 0) html.GroupLevel--;
						html.IgnoreText = false;
					}
				}
				else 
				{

					// Outside the body every remaining tag is ignored; for an opening tag the
					// level entered for it is given back, so stray head tags do not grow the
					// stack.
					if(!html.InBody)
					{
						if (html.GroupBegin && html.GroupLevel > 0)
							html.GroupLevel--;
						return 0;
					}

					// p and div share one branch; the opening part starts a new paragraph and sets
					// its alignment, indents and colours, and the closing part ends the paragraph.
					if (OurCmp(html.CurWord, "p") || OurCmp(html.CurWord, "div"))
					{
						if(html.GroupBegin)
						{
							paraSent = false;
							// A paragraph group still open from an earlier p is closed implicitly
							// by giving back its level before the new one is set up.
							if(html.InParaGroup)
							{
								if(html.GroupLevel > 0) html.GroupLevel--;
								html.InParaGroup = false;
							}

							// Only an opening p, and not div, ends an open paragraph here, and
							// never inside preformatted text, where line structure comes from the
							// text itself.
							if(!html.ParaEnded && !group[level].InPreFormat && OurCmp(html.CurWord, "p"))
							{
								// A trailing line break is removed first so that the paragraph
								// mark replaces it and does not follow it.
								if(html.LineBreak) DelLastBreak(html, HtmlEngine.CH_BREAK);

								if(OurCmp(html.CurWord, "div"))
								{
									html.DivEnding = true;
								}

								// SendMarker sends pending text followed by the paragraph mark;
								// paraSent records this so that the list-item flag can be cleared
								// below.
								b = SendMarker(html, Owner.ParaChar, true);
								if(!b) return 1;
								paraSent = true;
								// SendMarker may change the group level, so level is read again before
								// the indents are touched.
								level = html.GroupLevel;
								// Indents are reset only outside lists (ListType 0), so list
								// indents survive the paragraph end.
								if (group[level].ListType == 0)
									group[level].LeftIndent = group[level].RightIndent = group[level].FirstIndent = 0;

								// All four alignment bits are cleared and the default is applied,
								// so the next paragraph does not inherit the previous alignment.
								group[level].ParaFlags = HtmlEngine.ResetUintFlag(ref group[level].ParaFlags, 
								  (uint)(TextControl.FJ.RIGHT | TextControl.FJ.CENTER | TextControl.FJ.JUSTIFY | TextControl.FJ.LEFT));
								group[level].ParaFlags |= HtmlEngine.FJ_DEFAULT_VAL;
							}
							level = html.GroupLevel;
							// Once a paragraph mark has been sent after a list-item start, the
							// begin-item flag is cleared so it is not applied to further
							// paragraphs.
							if(paraSent && True(group[level].AuxFlags & HtmlEngine.PARA_BEGIN_LI))
							{
								group[level].AuxFlags = HtmlEngine.ResetUintFlag(ref group[level].AuxFlags, HtmlEngine.PARA_BEGIN_LI);
							}

							group[level].ParaFlags = HtmlEngine.ResetUintFlag(ref group[level].ParaFlags, 
							  (uint)(TextControl.FJ.RIGHT | TextControl.FJ.CENTER | TextControl.FJ.JUSTIFY | TextControl.FJ.LEFT));

							// Inside a table, the current table's CellAlign becomes the base
							// alignment, replacing the flags wholesale; an ALIGN attribute or
							// text-align below adds to it.
							if (html.InTable)
							{
								table = GetTablePtr(html);
								if(table != null)
								{
									group[level].ParaFlags = table.CellAlign;
								}
							}

							// ALIGN values: right, center, middle (treated as center) and justify;
							// any other value sets LEFT.
							b = ExtractHtmlAttrib(html.CtrlArgs, "ALIGN", out HtmlEngine.TempString);
							if(b)
							{
								if (OurCmp(HtmlEngine.TempString, "right"))
								{
									group[level].ParaFlags |= (int)TextControl.FJ.RIGHT;
								}
								else if (OurCmp(HtmlEngine.TempString, "center"))
								{
									group[level].ParaFlags |= (int)TextControl.FJ.CENTER;
								}
								else if (OurCmp(HtmlEngine.TempString, "middle"))
								{
									group[level].ParaFlags |= (int)TextControl.FJ.CENTER;
								}
								else if (OurCmp(HtmlEngine.TempString, "justify"))
								{
									group[level].ParaFlags |= (int)TextControl.FJ.JUSTIFY;
								}
								else
								{
									group[level].ParaFlags |= (int)TextControl.FJ.LEFT;
								}
							}

							// The inline style attribute supplies indents, text-align, line-height
							// and paragraph background for this paragraph.
							b = ExtractHtmlAttrib(html.CtrlArgs, "style", out styleArgs);
							if(b)
							{
								// The fourth indent output of ExtractHtmlIndent is discarded into
								// SkipInt here, while the li branch keeps it.
								ExtractHtmlIndent(html, styleArgs, out group[level].LeftIndent, out group[level].RightIndent, out group[level].FirstIndent, out HtmlEngine.SkipInt);
								// A non-zero first-line indent with a pending line break turns
								// that break into a paragraph, so the indent starts a paragraph of
								// its own.
								if(group[level].FirstIndent != 0 && html.LineBreak)
								{
									LineBreakToPara(html);
								}

								if (ExtractSpanStyleAttrib(styleArgs, "text-align", out HtmlEngine.TempString))
								{
									if (OurCmp(HtmlEngine.TempString, "right"))
									{
										group[level].ParaFlags |= (int)TextControl.FJ.RIGHT;
									}
									else if (OurCmp(HtmlEngine.TempString, "center"))
									{
										group[level].ParaFlags |= (int)TextControl.FJ.CENTER;
									}
									else if (OurCmp(HtmlEngine.TempString, "justify"))
									{
										group[level].ParaFlags |= (int)TextControl.FJ.JUSTIFY;
									}
									else
									{
										group[level].ParaFlags |= (int)TextControl.FJ.LEFT;
									}
								}

								// line-height is converted to twips and stored negated in
								// SpaceBetween.
								if (ExtractSpanStyleAttrib(styleArgs, "line-height", out HtmlEngine.TempString))
								{
									group[level].SpaceBetween = -SizeToTwips(HtmlEngine.TempString, true, true, ref HtmlEngine.SkipBool);
								}

								// background is tried before background-color; when both are
								// given, only background is used.
								if (ExtractSpanStyleAttrib(styleArgs, "background", out HtmlEngine.TempString))
								{
									group[level].ParaBkColor = ExtractColor(HtmlEngine.TempString);
								}
								else if (ExtractSpanStyleAttrib(styleArgs, "background-color", out HtmlEngine.TempString))
								{
									group[level].ParaBkColor = ExtractColor(HtmlEngine.TempString);
								}
							}

							// Style info is applied again to the current level, which may have
							// changed after SendMarker, and a CSS background colour from it
							// overrides the inline style's background set just above.
							SetStyleInfo(html, level);
							if (True(group[level].StyPropUsed & (int)HtmlEngine.STYLE_PROP.BKGCOLOR))
							{
								group[level].ParaBkColor = group[level].StyBkColor;
							}
						}
						else
						{
							// The closing tag ends the paragraph when it is still open, when the
							// tag is div, or when text is still pending; a closing p after an
							// already ended paragraph with an empty buffer emits nothing.
							if(!html.ParaEnded || OurCmp(html.CurWord,"div") || html.OutBufLen > 0)
							{
								if(OurCmp(html.CurWord, "div"))
								{
									html.DivEnding = true;
								}

								// As on the opening tag, a trailing line break is removed so that
								// the paragraph mark does not follow a break.
								if(html.LineBreak) DelLastBreak(html, HtmlEngine.CH_BREAK);
								b = SendMarker(html, Owner.ParaChar, true);
								if(!b) return 1;
								// The begin-item flag is cleared after the mark, so only the first
								// paragraph of a list item carries it.
								if(True(group[level].AuxFlags & HtmlEngine.PARA_BEGIN_LI))
								{
									group[level].AuxFlags = HtmlEngine.ResetUintFlag(ref group[level].AuxFlags, HtmlEngine.PARA_BEGIN_LI);
								}

								group[level].ParaFlags = HtmlEngine.ResetUintFlag(ref group[level].ParaFlags, 
								  (uint)(TextControl.FJ.RIGHT | TextControl.FJ.CENTER | TextControl.FJ.JUSTIFY));
								// level is re-read after SendMarker, so the indent reset and the
								// default alignment apply to the level that is current afterwards.
								level = html.GroupLevel;
								if (group[level].ListType == 0)
									group[level].LeftIndent = group[level].RightIndent = group[level].FirstIndent = 0;
								group[level].ParaFlags = HtmlEngine.ResetUintFlag(ref group[level].ParaFlags, 
								  (uint)(TextControl.FJ.RIGHT | TextControl.FJ.CENTER | TextControl.FJ.JUSTIFY | TextControl.FJ.LEFT));

								group[level].ParaFlags |= HtmlEngine.FJ_DEFAULT_VAL;
							}

							// The p or div level is given back, and InParaGroup is cleared so that
							// the next opening p does not pop it a second time.
							if(html.GroupLevel > 0) html.GroupLevel--;
							html.InParaGroup = false;
						}
					}
					else if((OurCmp(html.CurWord, "br") || 
						    OurCmp(html.CurWord, "br/") || 
						    OurCmp(html.CurWord, "ssprebr")) && html.GroupBegin)
					{
						// br, its self-closing form and ssprebr insert a line break, or a section
						// break when the style asks for a page break.
						pageBreak = false;
						b = ExtractHtmlAttrib(html.CtrlArgs, "style", out styleArgs);
						if(b)
						{
							// page-break-before is checked first; because || short-circuits,
							// page-break-after is read only when before is absent. Only the value
							// always counts, compared case-insensitively.
							b = ExtractSpanStyleAttrib(styleArgs, "page-break-before", out HtmlEngine.TempString) || 
								ExtractSpanStyleAttrib(styleArgs, "page-break-after", out HtmlEngine.TempString);
							if(b)
							{
								if (string.Compare(HtmlEngine.TempString, "always", true) == 0)
								{
									b = SendMarker(html, HtmlEngine.CH_SECT, true);
									if (!b) return 1;
									pageBreak = true;
								}
							}
						}

						if (!pageBreak)
						{
							// A br with any clear attribute sends no break at all.
							b = ExtractHtmlAttrib(html.CtrlArgs, "clear", out HtmlEngine.TempString);
							if(!b)
							{
								b = SendMarker(html, HtmlEngine.CH_BREAK, true);
								if(!b) return 1;
								// For ssprebr the LineBreak flag is cleared after the break, so
								// later DelLastBreak calls guarded by LineBreak do not remove this
								// break.
								if (OurCmp(html.CurWord, "ssprebr")) html.LineBreak = false;
							}
						}

						// br has no content, so its level is given back at once.
						if(html.GroupLevel > 0) html.GroupLevel--;
					}
					else if (OurCmp(html.CurWord, "map"))
					{
						// The id from TerCreateImageMap becomes html.MapId; area tags add their
						// rectangles to it only while it is positive. A map without a name leaves
						// MapId as it was.
						if(html.GroupBegin)
						{
							b = ExtractHtmlAttrib(html.CtrlArgs, "name", out HtmlEngine.TempString);
							if(b)
							{
								html.MapId = TextEditor.TerCreateImageMap(HtmlEngine.TempString);
							}
						}
						else
						{
							// Closing map sets MapId to 0, so later area tags are ignored until a
							// new map opens.
							html.MapId = 0;
							if (html.GroupLevel > 0) html.GroupLevel--;
						}
					}
					else if (OurCmp(html.CurWord, "area"))
					{
						// An area is added only inside a named map; in every case its level is
						// given back below, since area has no content.
						if (html.MapId > 0)
						{
							// The four coordinates start at 0, so missing values stay 0.
							coordLeft = 0;
							coordTop = 0;
							coordRight = 0;
							coordBottom = 0;
							b = ExtractHtmlAttrib(html.CtrlArgs, "coords", out HtmlEngine.TempString);
							if (b)
							{
								coords = HtmlEngine.TempString;
								// coords is split on commas into up to four integers. For
								// "10,20,30,40" the first scan stops at index 2, giving left 10
								// and start 3, then top 20, right 30, and bottom 40, where the
								// last scan runs to the end of the string.
								start = 0;
								end = coords.Length;
								for (pos = start; pos < end; pos++)
								{
									if (coords[pos] == ',')
									{
										break;
									}
								}
								// If there is no comma, pos reaches end and the whole string is
								// taken as the left value; start then passes the end, so the other
								// three keep 0.
								coordLeft = ToInt(coords.Substring(start, pos - start));
								start = pos + 1;
								end = coords.Length;
								// Each further value is read only while characters remain after
								// the previous comma; "5,6" gives left 5 and top 6 with right and
								// bottom 0.
								if (start < end)
								{
									for (pos = start; pos < end; pos++)
									{
										if (coords[pos] == ',')
										{
											break;
										}
									}
									coordTop = ToInt(coords.Substring(start, pos - start));
									start = pos + 1;
								}
								end = coords.Length;
								if (start < end)
								{
									for (pos = start; pos < end; pos++)
									{
										if (coords[pos] == ',')
										{
											break;
										}
									}
									coordRight = ToInt(coords.Substring(start, pos - start));
									start = pos + 1;
								}
								end = coords.Length;
								if (start < end)
								{
									for (pos = start; pos < end; pos++)
									{
										if (coords[pos] == ',')
										{
											break;
										}
									}
									coordBottom = ToInt(coords.Substring(start, pos - start));
									start = pos + 1;
								}
							}

							// alt, href and target are passed as the out values even when an
							// attribute is absent; the results of these three lookups are not
							// checked.
							b = ExtractHtmlAttrib(html.CtrlArgs, "alt", out altText);
							b = ExtractHtmlAttrib(html.CtrlArgs, "href", out hrefText);
							b = ExtractHtmlAttrib(html.CtrlArgs, "target", out targetText);
							// The rectangle is stored in editor units as parsed, with no
							// conversion from the screen coordinates.
							TextEditor.TerAddImageMapRect(html.MapId, altText, hrefText, targetText, coordLeft, coordTop, coordRight, coordBottom);
						}

						if (html.GroupLevel > 0) html.GroupLevel--;
					}
					else if (OurCmp(html.CurWord, "frameset"))
					{
						// Both the opening and closing frameset end the current line; a failure
						// aborts with result 1.
						b = TerminatePrevLine(html, true);
						if(!b) return 1;
						if(html.GroupBegin)
						{
							BuildFrameSet(html, group[level]);
						}
						else
						{
							if (html.GroupLevel > 0) html.GroupLevel--;
						}
					}
					else if (OurCmp(html.CurWord, "frame"))
					{
						// frame has no content; the frame is added on the opening tag and the
						// level is given back at once.
						if(html.GroupBegin)
						{
							AddFrame(html, group[level]);
						}
						if (html.GroupLevel > 0) html.GroupLevel--;
					}
					else if (OurCmp(html.CurWord, "noframes"))
					{
						// noframes marks its own group entry to ignore text, not html.IgnoreText;
						// the closing tag gives back the level.
						if(html.GroupBegin)
						{
							group[level].IgnoreText = true;
						}
						else
						{
							if (html.GroupLevel > 0) html.GroupLevel--;
						}
					}
					else if (OurCmp(html.CurWord, "table"))
					{
						// A closing table is handed entirely to TerminateTable; everything below
						// sets up an opening table.
						if (html.GroupEnd)
						{
							TerminateTable(html);
						}
						else
						{
							parentTable = null;
							// An open paragraph is ended before the table starts, after removing a
							// trailing line break.
							if(!html.ParaEnded)
							{
								if(html.LineBreak) DelLastBreak(html, HtmlEngine.CH_BREAK);
								b = TerminatePrevLine(html, true);
								if(!b) return 1;
							}

							// The parent table is looked up before TableLevel is raised, so
							// GetTablePtr still returns the enclosing table; it supplies inherited
							// colours below.
							if (html.InTable)
							{
								parentTable = GetTablePtr(html);
							}

							// A nested table raises TableLevel; a top-level table starts at 0.
							if (html.InTable)
							{
								html.TableLevel++;
							}
							else
							{
								html.TableLevel = 0;
							}

							// Tables nested BT_TABLES deep or more are recorded in UsfList and not
							// built. At that depth only a bgcolor is applied to the current cell,
							// and the tr and td branches flatten their content to text.
							if (html.TableLevel >= (int)(TextControl.BS_CONST.BT_TABLES))
							{
								Owner.UsfList |= (int)HtmlEngine.HtsUsfFlags.ExceedTables;
							}

							if (html.TableLevel < (int)(TextControl.BS_CONST.BT_TABLES))
							{
								// Every per-table field is reset here because the table object at
								// this level may hold values from an earlier table.
								table = GetTablePtr(html);

								// IgnoreText stays true until the first tr, so text between table
								// and the first row is dropped.
								html.InTable = true;
								html.TableFound = true;
								html.IgnoreText = true;
								table.RowSpan = 1;
								table.ColSpan = 1;
								table.CellId = 0;
								table.NewRow = true;
								table.InCell = false;
								table.TotalCols = 0;
								table.CurCol = 0;
								table.TableAlign = 0;
								table.CellWidth = 0;
								table.RowHeight = 0;
								// Borders default to none; a non-zero BORDER attribute replaces
								// them with DEF_BORDER.
								table.CellLeftWidth = table.CellRightWidth = table.CellTopWidth = table.CellBotWidth = HtmlEngine.NO_BORDERS;
								table.SaveCaption = false;
								table.pCapFirst = table.pCapLast = null;
								table.CellMargin = -1;
								table.CellBackColor =	HtmlEngine.CLR_WHITE;
								table.RowBackColor =	HtmlEngine.CLR_WHITE;
								table.DefCellAlign = 0;
								table.RowIndent = 0;
								table.cellspacing = 0;
								table.cellpadding = 0;
								table.StyId = group[level].StyId;

								// BORDER="0" and a missing BORDER both keep NO_BORDERS; any other
								// value, even one that is not a number, gives default borders with
								// the 3D look.
								b = ExtractHtmlAttrib(html.CtrlArgs, "BORDER", out HtmlEngine.TempString);
								if (b)
								{
									if (string.Compare(HtmlEngine.TempString, "0", true) != 0)
									{
										table.CellLeftWidth = table.CellRightWidth = table.CellTopWidth = table.CellBotWidth = HtmlEngine.DEF_BORDER;
										table.Border3D = true;
									}
								}

								// Width order: the WIDTH attribute converted to twips, then a CSS
								// width from the style info, else 0.
								b = ExtractHtmlAttrib(html.CtrlArgs, "WIDTH", out HtmlEngine.TempString);
								if(b)
								{
									table.TableWidth = SizeToTwips(HtmlEngine.TempString, true, true, ref HtmlEngine.SkipBool);
								}
								else if(True(group[level].StyPropUsed & (int)HtmlEngine.STYLE_PROP.WIDTH))
								{
									table.TableWidth = group[level].width;
								}
								else
								{
									table.TableWidth = 0;
								}

								// Each ALIGN value is ORed in by separate if statements, so an
								// unknown value leaves TableAlign 0. Without ALIGN, a centred or
								// right-aligned enclosing paragraph passes its alignment on to the
								// table.
								b = ExtractHtmlAttrib(html.CtrlArgs, "ALIGN", out HtmlEngine.TempString);
								if (b)
								{
									if (OurCmp(HtmlEngine.TempString, "center"))
									{
										table.TableAlign |= (int)TextControl.FJ.CENTER;
									}

									if (OurCmp(HtmlEngine.TempString, "middle"))
									{
										table.TableAlign |= (int)TextControl.FJ.CENTER;
									}

									if (OurCmp(HtmlEngine.TempString, "right"))
									{
										table.TableAlign |= (int)TextControl.FJ.RIGHT;
									}

									if (OurCmp(HtmlEngine.TempString, "justify"))
									{
										table.TableAlign |= (int)TextControl.FJ.JUSTIFY;
									}

									if (OurCmp(HtmlEngine.TempString, "left"))
									{
										table.TableAlign |= (int)TextControl.FJ.LEFT;
									}
								}
								else if (True(group[level].ParaFlags & (int)TextControl.FJ.CENTER))
								{
									table.TableAlign |= (int)TextControl.FJ.CENTER;
								}
								else if (True(group[level].ParaFlags & (int)TextControl.FJ.RIGHT))
								{
									table.TableAlign |= (int)TextControl.FJ.RIGHT;
								}

								group[level].FirstIndent = 0;
								// Inside a blockquote the table is indented through RowIndent
								// instead; the group's font, misc flag and left indent are reset
								// so that the cell text is not indented a second time.
								if (group[level].font == HtmlEngine.HFONT_BLOCKQUOTE)
								{
									table.RowIndent = HtmlEngine.INDENTBASE*HtmlEngine.INDENT_TABLE_BLOCKQUOTE;
									group[level].font = (int)HtmlEngine.HTML_THE_FONTS.HFONT_NORMAL;

									SetFlagMisc(ref group[level].AuxFlags, 0);
									group[level].LeftIndent = 0;
								}

								// The raw pixel value is kept in cellpadding, while CellMargin
								// holds it converted to twips; CellMargin stays -1 when no padding
								// is given.
								b = ExtractHtmlAttrib(html.CtrlArgs, "cellpadding", out HtmlEngine.TempString);
								if (b)
								{
									table.CellMargin = table.cellpadding = ToInt(HtmlEngine.TempString);
									table.CellMargin = ScrToTwipsX(table.CellMargin);
								}

								// cellspacing="0" turns off the 3D border. A non-zero spacing with
								// no padding so far is used as the padding instead, and spacing is
								// cleared: cellspacing="4" alone gives CellMargin = ScrToTwipsX(4)
								// and cellspacing 0.
								b = ExtractHtmlAttrib(html.CtrlArgs, "cellspacing", out HtmlEngine.TempString);
								if (b)
								{
									table.cellspacing = ToInt(HtmlEngine.TempString);
									if (table.cellspacing == 0)
									{
										table.Border3D = false;
									}

									// cellpadding is read first, so cellpadding="0" together with
									// cellspacing="4" also moves the 4 into the padding.
									if (table.cellpadding == 0 && table.cellspacing != 0)
									{
										table.CellMargin = table.cellpadding = ToInt(HtmlEngine.TempString);
										table.CellMargin = ScrToTwipsX(table.CellMargin);
										table.cellspacing = 0;
									}
								}

								// Background order: bgcolor attribute, CSS background colour, the
								// parent table's cell colour, the page background colour, then
								// white.
								b = ExtractHtmlAttrib(html.CtrlArgs, "bgcolor", out HtmlEngine.TempString);
								if(b)
								{
									table.TableBackColor = ExtractColor( HtmlEngine.TempString);
								}
								else if(True(group[level].StyPropUsed & (int)HtmlEngine.STYLE_PROP.BKGCOLOR))
								{
									table.TableBackColor = group[level].StyBkColor;
								}
								else if(parentTable != null) 
								{
									table.TableBackColor = parentTable.CellBackColor;
								}
								else if(Owner.BkColorSet)
								{
									table.TableBackColor = Owner.NewWinBkColor;
								}
								else
								{
									table.TableBackColor = HtmlEngine.CLR_WHITE;
								}

								// Border colour order: bordercolor attribute, the parent table's
								// border colour, then CLR_AUTO.
								b = ExtractHtmlAttrib(html.CtrlArgs, "bordercolor", out HtmlEngine.TempString);
								if(b)
								{
									table.TableBorderColor = ExtractColor(HtmlEngine.TempString);
								}
								else if(parentTable != null) 
								{
									table.TableBorderColor = parentTable.TableBorderColor;
								}
								else 
								{
									table.TableBorderColor = HtmlEngine.CLR_AUTO;
								}

								// The inline style overrides any background chosen above;
								// background is read after background-color and wins when both are
								// present.
								b = ExtractHtmlAttrib(html.CtrlArgs, "style", out tableStyle);
								if(b)
								{
									b = ExtractSpanStyleAttrib(tableStyle, "background-color", out colorText);
									if(b)
									{
										table.TableBackColor = ExtractColor(colorText);
										if(IsSameColor(table.TableBackColor, TextControl.CLR_WHITE))
										{
											table.TableBackColor = TextControl.CLR_WHITE_FORCE;
										}
									}

									// As with background-color, an explicit white is replaced by
									// CLR_WHITE_FORCE.
									b = ExtractSpanStyleAttrib(tableStyle, "background", out colorText);
									if(b)
									{
										table.TableBackColor = ExtractColor(colorText);
										if(IsSameColor(table.TableBackColor, TextControl.CLR_WHITE))
										{
											table.TableBackColor = TextControl.CLR_WHITE_FORCE;
										}
									}
								}
							}
							else
							{
								// Beyond the nesting limit only the table's bgcolor is applied, to
								// the cell GetTablePtr reports, and only when that table has a
								// cell id.
								b = ExtractHtmlAttrib(html.CtrlArgs, "bgcolor", out HtmlEngine.TempString);
								if(b)
								{
									cellColor = ExtractColor(HtmlEngine.TempString);
									table = GetTablePtr(html);
									if(table.CellId > 0)
									{
										TextEditor.TerSetCellInfo(table.CellId, cellColor, -1);
									}
								}
							}
						}
					}
					else if (OurCmp(html.CurWord, "tr") && html.InTable)
					{
						// Rows of tables beyond the nesting limit are handled in the else part as
						// plain lines of text.
						if (html.TableLevel < (int)(TextControl.BS_CONST.BT_TABLES))
						{
							table = GetTablePtr(html);

							if (html.GroupBegin)
							{
								// An opening tr with a row still open closes that row first, so a
								// missing closing tr is tolerated.
								if (table.RowOpened)
								{
									CloseTableRow(html);
								}

								// CellId > 0 means cells were already written in this table. A
								// cell still open is ended, after removing a trailing paragraph
								// mark, and its level is given back; then the row is ended.
								if (table.CellId > 0)
								{
									if (table.InCell)
									{
										if (html.ParaEnded)
										{
											DelLastBreak(html, Owner.ParaChar);
										}

										b = SendMarker(html, HtmlEngine.CH_ENDCELL, true);
										if(!b) return 1;
										if (html.GroupLevel > 0) html.GroupLevel--;
									}

									b = SendMarker(html, HtmlEngine.CH_ENDROW, true);
									if(!b) return 1;

								}

								// The new row starts at column 0 with no height; NewRow tells
								// later cell handling that this is the row's first cell.
								table.NewRow = true;
								table.RowOpened = true;
								table.CurCol = 0;
								table.RowHeight = 0;

								// A row ALIGN replaces DefCellAlign (the ref call clears all four
								// bits); the values are ORed by separate ifs, so an unknown value
								// leaves it 0.
								b = ExtractHtmlAttrib(html.CtrlArgs, "align", out HtmlEngine.TempString);
								if(b)
								{
									HtmlEngine.ResetUintFlag(ref table.DefCellAlign, 
									  (uint)(TextControl.FJ.RIGHT | TextControl.FJ.CENTER | TextControl.FJ.JUSTIFY | TextControl.FJ.LEFT));

									if (OurCmp(HtmlEngine.TempString, "center"))
									{
										table.DefCellAlign |= (int)TextControl.FJ.CENTER;
									}

									if (OurCmp(HtmlEngine.TempString, "middle"))
									{
										table.DefCellAlign |= (int)TextControl.FJ.CENTER;
									}

									if (OurCmp(HtmlEngine.TempString, "right"))
									{
										table.DefCellAlign |= (int)TextControl.FJ.RIGHT;
									}

									if (OurCmp(HtmlEngine.TempString, "justify"))
									{
										table.DefCellAlign |= (int)TextControl.FJ.JUSTIFY;
									}

									if (OurCmp(HtmlEngine.TempString, "left"))
									{
										table.DefCellAlign |= (int)TextControl.FJ.LEFT;
									}
								}

								// Row background order: bgcolor attribute, CSS background colour,
								// then the table's background colour.
								b = ExtractHtmlAttrib(html.CtrlArgs, "bgcolor", out HtmlEngine.TempString);
								if(b)
								{
									table.RowBackColor = ExtractColor(HtmlEngine.TempString);
								}
								else if(True(group[level].StyPropUsed & (int)HtmlEngine.STYLE_PROP.BKGCOLOR))
								{
									table.RowBackColor = group[level].StyBkColor;
								}
								else 
								{
									table.RowBackColor = table.TableBackColor;
								}

								// Text is accepted again from the opening tr onward; the table
								// branch had set IgnoreText.
								html.IgnoreText = false;
							}
							else
							{
								// The closing tr closes the row and gives back its level.
								CloseTableRow(html);
								if (html.GroupLevel > 0) html.GroupLevel--;
							}

						}
						else
						{
							// Over the nesting limit a closing tr just ends the line, so each row
							// becomes one line of text.
							if(html.GroupEnd)
							{
								b = TerminatePrevLine(html, false);
								if(!b) return 1;
							}
							if (html.GroupBegin && html.GroupLevel > 0) html.GroupLevel--;
							// Text is accepted after an opening tr and ignored after a closing
							// one, until the next row.
							html.IgnoreText = html.GroupEnd;
						}
					}
					else if (OurCmp(html.CurWord, "td") || OurCmp(html.CurWord, "th"))
					{
						// td and th are treated alike; cells outside any table only give back
						// their level.
						if (html.InTable)
						{
							if (html.TableLevel < (int)(TextControl.BS_CONST.BT_TABLES))
							{
								if (html.GroupBegin)
								{
									// CreateCell does all the work for an opening cell.
									CreateCell(html);
								}
								else
								{
									// A closing cell sends the end-cell marker only while the
									// table reports a cell open, removing a trailing paragraph
									// mark first; the level is given back in any case.
									table = GetTablePtr(html);
									if (table.InCell)
									{
										if (html.ParaEnded)
										{
											DelLastBreak(html, Owner.ParaChar);
										}

										b = SendMarker(html, HtmlEngine.CH_ENDCELL, true);
										if(!b) return 1;
									}

									if (html.GroupLevel > 0) html.GroupLevel--;

								}
							}
							else
							{
								// Over the nesting limit, each closing cell appends a space and
								// flushes, so cells of a row are separated by spaces on one line.
								if(html.GroupEnd) 
								{
									html.OutBuf += ' ';
									html.OutBufLen++;
									b = SendHtmlText(html);
									if(!b) return 1;
								}
								// As with rows, text is accepted after an opening cell and ignored
								// after a closing one.
								if (html.GroupBegin && html.GroupLevel > 0) html.GroupLevel--;
								html.IgnoreText = html.GroupEnd;
							}
						}
						else
						{
							if (html.GroupBegin && html.GroupLevel > 0) html.GroupLevel--;
						}
					}
					else if (OurCmp(html.CurWord, "caption") && html.InTable
						   && html.TableLevel < (int)(TextControl.BS_CONST.BT_TABLES))
					{
						// A caption is centred and bold, and CAPTION mode is set for the time it
						// is open.
						if(html.GroupBegin)
						{
							group[level].ParaFlags |= (int)TextControl.FJ.CENTER;
							group[level].style |= (int)TextControl.FS.BOLD;

							html.flags |= (int)HtmlEngine.HTS_IN_MODE.CAPTION;

							// Only ALIGN="bottom" marks the caption to be saved; any other value
							// keeps it where it appears.
							b = ExtractHtmlAttrib(html.CtrlArgs, "ALIGN", out HtmlEngine.TempString);
							if(b)
							{
								if(OurCmp(HtmlEngine.TempString, "bottom"))
								{
									GetTablePtr(html).SaveCaption = true;
								}
							}

							html.IgnoreText = false;
						}
						else
						{
							// The closing caption ends its line, gives back the level, clears
							// caption mode and the save flag, and ignores text again, as between
							// table rows.
							b = TerminatePrevLine(html, true);
							if(!b) return 1;

							if(html.GroupLevel > 0) html.GroupLevel--;

							HtmlEngine.ResetUintFlag(ref html.flags, (uint)HtmlEngine.HTS_IN_MODE.CAPTION);
							GetTablePtr(html).SaveCaption = false;
							// IgnoreText is set true because a caption sits between table and tr,
							// where text is not wanted.
							html.IgnoreText = true;
						}
					}
					else if (OurCmp(html.CurWord, "center"))
					{
						// center works through html.SetParaFlags and html.ResetParaFlags and not
						// through the group entry.
						if(html.GroupBegin)
						{
							b = TerminatePrevLine(html, true);
							if(!b) return 1;
							// The opening tag ends the current line and asks for centring on the
							// following paragraphs.
							html.SetParaFlags |= (int)TextControl.FJ.CENTER;
						}
						else
						{
							// The closing tag asks for centring to be reset and gives back the
							// level.
							html.ResetParaFlags |= (int)TextControl.FJ.CENTER;
							if (html.GroupLevel > 0) html.GroupLevel--;
							level = html.GroupLevel;
							// When the paragraph has already ended, centring is cleared at once
							// from the new level and from the pending set flags, so the next
							// paragraph is not centred.
							if(html.ParaEnded)
							{
								group[level].ParaFlags = HtmlEngine.ResetUintFlag(ref group[level].ParaFlags, (uint)TextControl.FJ.CENTER);
								html.SetParaFlags = HtmlEngine.ResetUintFlag(ref html.SetParaFlags, (uint)TextControl.FJ.CENTER);
							}
						}
					}
					else if (OurCmp(html.CurWord, "pre"))
					{
						// Both the opening and closing pre end the current line before the mode
						// changes.
						b = TerminatePrevLine(html, true);
						if(!b) return 1;

						// InPreFormat follows the tag, true on opening and false on closing; the
						// font and flags below are applied on both, to the level current at entry.
						group[level].InPreFormat = html.GroupBegin;
						group[level].font = HtmlEngine.HFONT_PRE;
						// Besides the PRE font and flag, a fixed bit is ORed into ParaFlags1.
						group[level].ParaFlags1 |= 16;
						SetFlagMisc(ref group[level].AuxFlags, (int)HtmlEngine.HTS_HP.PRE);

						// Only the closing pre gives back its level.
						if (html.GroupEnd && html.GroupLevel > 0) html.GroupLevel--;
					}
					else if ((OurCmp(html.CurWord, "hr") || OurCmp(html.CurWord, "hr/")) && html.GroupBegin)
					{
						// A rule defaults to 100 (the percentage form) and centre alignment;
						// ruleGroup refers to the current level's group entry.
						ruleWidth = 100;
						ruleAlign = (int)TextControl.FJ.CENTER;
						ruleGroup = group[level];

						b = TerminatePrevLine(html, true);
						if(!b) return 1;

						b = ExtractHtmlAttrib(html.CtrlArgs, "size", out HtmlEngine.TempString);
						if(b)
						{
							// Without a size, ruleHeight is 0.
							ruleHeight = SizeToTwips(HtmlEngine.TempString, true, false, ref HtmlEngine.SkipBool);
						}
						else
						{
							ruleHeight = 0;
						}

						// A width ending in % is kept positive and clamped to 0..100, so "150%"
						// gives 100; any other width becomes twips clamped to the window width and
						// is then negated. The sign thus tells a percentage from an absolute
						// width.
						b = ExtractHtmlAttrib(html.CtrlArgs, "width", out HtmlEngine.TempString);
						if(b)
						{
							len = HtmlEngine.TempString.Length;
							TextEditor.GetTerFields(out terFields);
							// The len > 0 test keeps an empty width from indexing before the start
							// of the string; an empty value takes the twips path.
							if(len > 0 && HtmlEngine.TempString[len - 1] == '%')
							{
								HtmlEngine.TempString = HtmlEngine.TempString.Substring(0,len - 1);
								ruleWidth = ToInt(HtmlEngine.TempString);
								if(ruleWidth < 0) ruleWidth = 0;
								if(ruleWidth > 100) ruleWidth = 100;
							}
							else
							{
								// Example: a width converted to 2000 twips in a window 1500 twips
								// wide becomes 1500 and is stored as -1500.
								ruleWidth = SizeToTwips(HtmlEngine.TempString, false, false, ref HtmlEngine.SkipBool);
								maxWidth = ScrToTwipsX(terFields.TerWinRect.Width);
								if(ruleWidth < 0) ruleWidth = 0;
								if(ruleWidth > maxWidth) ruleWidth = maxWidth;
								// The negative sign is read back below when the width is packed
								// into ParaAux1Id.
								ruleWidth = -ruleWidth;
							}
						}

						b = ExtractHtmlAttrib(html.CtrlArgs, "align", out HtmlEngine.TempString);
						if(b)
						{
							if (OurCmp(HtmlEngine.TempString, "left"))
							{
								ruleAlign = (int)TextControl.FJ.LEFT;
							}
							else if (OurCmp(HtmlEngine.TempString, "right"))
							{
								ruleAlign = (int)TextControl.FJ.RIGHT;
							}
						}

						// SetRuleParam writes indents, spacing, shading and paragraph flags for
						// the rule paragraph directly into the group entry's fields.
						SetRuleParam(ruleWidth, 
									 ruleHeight,
									 ruleAlign,
									 ref ruleGroup.LeftIndent, 
							         ref ruleGroup.RightIndent, 
							         ref ruleGroup.FirstIndent, 
							         ref ruleGroup.SpaceBefore, 
							         ref ruleGroup.SpaceAfter, 
							         ref ruleGroup.SpaceBetween, 
							         ref ruleGroup.shading,
					                 ref ruleGroup.ParaFlags);

						SetFlagMisc(ref group[level].AuxFlags, (int)HtmlEngine.HTS_HP.RULER);
						// ParaAux1Id packs the width into the low part: a percentage as it stands,
						// an absolute width converted back to screen units. A centre or right
						// alignment is shifted 16 bits up; left adds nothing.
						ruleGroup.ParaAux1Id = 0;
						if (ruleWidth >= 0)
						{
							ruleGroup.ParaAux1Id |= ruleWidth;
						}
						else
						{
							ruleGroup.ParaAux1Id |= TwipsToScrX(-ruleWidth);
						}

						// Example: width 50% with align right gives 50 | (RIGHT << 16).
						if (ruleAlign == (int)TextControl.FJ.CENTER || ruleAlign == (int)TextControl.FJ.RIGHT)
						{
							ruleGroup.ParaAux1Id |= ruleAlign << 16;
						}

						// The rule gets a paragraph of its own, ended at once with ParaChar and
						// flushed.
						html.OutBuf += Owner.ParaChar;
						html.OutBufLen++;
						b = SendHtmlText(html);
						if(!b) return 1;
						if (html.GroupLevel > 0) html.GroupLevel--;
					}
					else if (OurCmp(html.CurWord, "h1") ||
							 OurCmp(html.CurWord, "h2") ||
							 OurCmp(html.CurWord, "h3") ||
							 OurCmp(html.CurWord, "h4") ||
							 OurCmp(html.CurWord, "h5") ||
							 OurCmp(html.CurWord, "h6") ||
							 OurCmp(html.CurWord, "h7"))
					{
						// The heading number comes from the digit after h: "h3" gives 3. The name
						// test above allows only h1 to h7, so the clamps to 0..7 keep that range.
						n = html.CurWord[1] - '0';
						if(n <= 0) n = 0;
						if (n > 7)
						{
							n = 7;
						}

						// Both opening and closing headings end the line and reset the character
						// style and paragraph flags; the heading flag is set on both.
						b = TerminatePrevLine(html, true);
						if(!b) return 1;
						group[level].style = 0;
						group[level].ParaFlags = 0;
						SetFlagHdr(ref group[level].AuxFlags, n);

						if (html.GroupBegin)
						{
							if (n == 1)
							{
								group[level].font = HtmlEngine.HFONT_H1;
							}
							else if (n == 2)
							{
								group[level].font = HtmlEngine.HFONT_H2;
							}
							else if (n == 3)
							{
								group[level].font = HtmlEngine.HFONT_H3;
							}
							else if (n == 4)
							{
								group[level].font = HtmlEngine.HFONT_H4;
							}
							else if (n == 5)
							{
								group[level].font = HtmlEngine.HFONT_H5;
							}
							else if (n == 6)
							{
								group[level].font = HtmlEngine.HFONT_H6;
							}
							else if (n == 7)
							{
								group[level].font = HtmlEngine.HFONT_H7;
							}

							// ALIGN resets the four alignment bits and sets one: right, center,
							// middle (as center) or justify; any other value gives LEFT.
							b = ExtractHtmlAttrib(html.CtrlArgs, "ALIGN", out HtmlEngine.TempString);
							if(b)
							{
								level = html.GroupLevel;
								group[level].ParaFlags = 
									HtmlEngine.ResetUintFlag(ref group[level].ParaFlags, 
									(uint)(TextControl.FJ.RIGHT | TextControl.FJ.CENTER | TextControl.FJ.JUSTIFY | TextControl.FJ.LEFT));
								if (OurCmp(HtmlEngine.TempString, "right"))
								{
									group[level].ParaFlags |= (int)TextControl.FJ.RIGHT;
								}
								else if (OurCmp(HtmlEngine.TempString, "center"))
								{
									group[level].ParaFlags |= (int)TextControl.FJ.CENTER;
								}
								else if (OurCmp(HtmlEngine.TempString, "middle"))
								{
									group[level].ParaFlags |= (int)TextControl.FJ.CENTER;
								}
								else if (OurCmp(HtmlEngine.TempString, "justify"))
								{
									group[level].ParaFlags |= (int)TextControl.FJ.JUSTIFY;
								}
								else
								{
									group[level].ParaFlags |= (int)TextControl.FJ.LEFT;
								}
							}
						}
						else
						{
							// The closing heading gives back its level and clears the alignment
							// bits of the level that becomes current.
							if (html.GroupLevel > 0) html.GroupLevel--;
							level = html.GroupLevel;
							group[level].ParaFlags = HtmlEngine.ResetUintFlag(ref group[level].ParaFlags, 
								(uint)(TextControl.FJ.RIGHT | TextControl.FJ.CENTER | TextControl.FJ.JUSTIFY | TextControl.FJ.LEFT));
						}
					}
					else if (OurCmp(html.CurWord, "a"))
					{
						// Pending text is flushed before the anchor, so earlier text does not
						// become part of it.
						if(html.GroupBegin)
						{
							if(!SendHtmlText(html)) return 1;
							// An anchor still open when a new one starts is closed first: the
							// '\x1C' character is sent when no anchor text was found, and the
							// element count and level are decremented.
							if(group[level].InAnchor)
							{
								if(!html.AnchorTextFound)
								{
									// Sent only when AnchorTextFound is false; it is flushed at
									// once through SendHtmlText.
									html.OutBuf += '\x1C';
									html.OutBufLen++;
									if(!SendHtmlText(html)) return 1;
								}
								if(html.EleLevel[HtmlEngine.ELE_A] > 0) 
								{
									html.EleLevel[HtmlEngine.ELE_A]--;
								}
								if(html.GroupLevel > 0) 
								{
									html.GroupLevel--;
								}
								level = html.GroupLevel;
							}

							// HREF text has hex escapes translated unless HFLAG_NO_URL_TO_UNICODE
							// is set, and is then reported through FireLinkUrl.
							b = ExtractHtmlAttrib(html.CtrlArgs, "HREF", out HtmlEngine.TempString);
							if (b)
							{
								if (!True(Owner.HtsFlags & HtmlEngine.HFLAG_NO_URL_TO_UNICODE ))
								{
									XlateHexChars(ref HtmlEngine.TempString);
								}
								Owner.FireLinkUrl(HtmlEngine.TempString);
							}

							// Every anchor is recorded as an anchor field whose code is the whole
							// attribute text of the tag.
							html.FieldId = (int)HtmlEngine.FieldEnums.HFLD_ANCHORS;
							html.FieldCode = html.CtrlArgs;
							// Link colour and style apply only to anchors with HREF; an anchor
							// with only a name is marked InAnchor but keeps its look. b still
							// holds the HREF result here.
							if(b)
							{
								group[level].TextColor = Owner.LinkColor;
								group[level].style |= 16384 | Owner.LinkStyle;
								group[level].InLinkAnchor = true;

							}
							group[level].InAnchor = true;
							// AnchorTextFound is reset so that the closing tag can tell whether
							// any text was written inside.
							html.AnchorTextFound = false;
							// EleLevel[HtmlEngine.ELE_A] counts open anchors. The closing tag is honoured only
							// while it is above 0.
							html.EleLevel[HtmlEngine.ELE_A]++;
						}
						// A closing a acts only while an anchor is counted open and a level can be
						// given back; a stray closing a does nothing.
						if (html.GroupEnd)
						{
							if (html.EleLevel[HtmlEngine.ELE_A] > 0)
							{
								if (html.GroupLevel > 0)
								{
									if(!html.AnchorTextFound)
									{
										html.OutBuf += '\x1C';
										html.OutBufLen++;
										if(!SendHtmlText(html)) return 1;
									}
									html.GroupLevel--;
									html.EleLevel[HtmlEngine.ELE_A]--;
									html.FieldId = (int)HtmlEngine.FieldEnums.HFLD_NONE;
									html.FieldCode = "";
								}
							}
						}
					}
					else if (OurCmp(html.CurWord, "font"))
					{
						fontGroup = new HtmlEngine.ClsHtmlGroup();
						// font does not keep a level of its own: the level entered for the opening
						// tag is given back at once, and the attributes change the enclosing level
						// after its font state has been pushed.
						if (html.GroupBegin && html.GroupLevel > 0) html.GroupLevel--;
						fontGroup.StyColor = TextControl.CLR_BLACK;

						// From here fontGroup refers to the group entry at the current level, so
						// the assignments below change that entry.
						fontGroup = group[html.GroupLevel];
						if (html.GroupBegin)
						{
							// PushFontStack saves the current font state; the closing font
							// restores it with PopFontStack instead of giving back a level.
							PushFontStack(html);
							SetStyleInfo(html, html.GroupLevel);

							// The color attribute wins over a CSS colour from the style info.
							b = ExtractHtmlAttrib(html.CtrlArgs, "color", out HtmlEngine.TempString);
							if(b)
							{
								fontGroup.TextColor = ExtractColor(HtmlEngine.TempString);
							}
							else if(True(fontGroup.StyPropUsed & (int)HtmlEngine.STYLE_PROP.COLOR))
							{
								fontGroup.TextColor = fontGroup.StyColor;
							}

							// Only the first name of a face list is kept: "Arial, sans-serif"
							// gives "Arial".
							b = ExtractHtmlAttrib(html.CtrlArgs, "face", out HtmlEngine.TempString);
							if (b)
							{
								commaPos = HtmlEngine.TempString.IndexOf(",");
								// commaPos > 0 keeps a value that starts with a comma unchanged.
								if (commaPos > 0)
								{
									HtmlEngine.TempString = HtmlEngine.TempString.Substring(0, commaPos);
								}
								fontGroup.FontFace = HtmlEngine.TempString;
							}

							// Absolute sizes are stored as 100 + n, with a minimum of 101; values
							// of 100 and below are relative sizes or 0 for none.
							b = ExtractHtmlAttrib(html.CtrlArgs, "size", out HtmlEngine.TempString);
							if (b && HtmlEngine.TempString.Length > 0)
							{
								// Relative size: with no size yet it is BaseFontSize plus the
								// delta; an absolute size (above 100) is shifted but kept above
								// 100; a relative one is shifted.
								if (HtmlEngine.TempString[0] == '-' || HtmlEngine.TempString[0] == '+')
								{
									sizeDelta = ToInt(HtmlEngine.TempString.Substring(1));
									if (HtmlEngine.TempString[0] == '-')
									{
										sizeDelta = -sizeDelta;
									}

									// Example: BaseFontSize 3 and size="+2" on a group with size 0
									// give 5; size="5" followed by a nested size="-2" gives 105
									// then 103.
									if (fontGroup.FontSize == 0)
									{
										fontGroup.FontSize = Owner.BaseFontSize + sizeDelta;
									}
									else if(fontGroup.FontSize > 100)
									{
										fontGroup.FontSize += sizeDelta;
										if(fontGroup.FontSize <= 100) fontGroup.FontSize = 100 + 1;
									}
									else
									{
										fontGroup.FontSize += sizeDelta;
									}

									// A relative change never leaves the size below 1; size="+0"
									// or "-0" is not clamped.
									if (fontGroup.FontSize < 1 && Math.Abs(sizeDelta) > 0)
									{
										fontGroup.FontSize = 1;
									}

								}
								else
								{
									// Example: size="4" gives 104; size="0" or "-" handled here
									// gives 101 by the clamp.
									fontGroup.FontSize = 100 + ToInt(HtmlEngine.TempString);
									if (fontGroup.FontSize <= 100) fontGroup.FontSize = 100 + 1;
								}
								// PointSize is cleared so the group's size is taken only from
								// FontSize.
								fontGroup.PointSize = 0;
							}

							// ReadFontStyles reads any further styling of the font tag into the
							// current level.
							ReadFontStyles(html);
						}
						else
						{
							// A closing font restores the state saved by the matching opening tag.
							PopFontStack(html);
						}
					}
					else if (OurCmp(html.CurWord, "span"))
					{
						fontGroup = new HtmlEngine.ClsHtmlGroup();
						// span works like font without font attributes: its level is given back,
						// the font state pushed, and style info and font styles applied to the
						// enclosing level.
						if (html.GroupBegin && html.GroupLevel > 0) html.GroupLevel--;
						fontGroup.StyColor = TextControl.CLR_BLACK;
						fontGroup.StyBkColor = TextControl.CLR_WHITE;

						// fontGroup refers to the group entry at the current level after the level
						// was given back.
						fontGroup = group[html.GroupLevel];
						if (html.GroupBegin)
						{
							PushFontStack(html);
							SetStyleInfo(html, html.GroupLevel);
							ReadFontStyles(html);
						}
						else
						{
							PopFontStack(html);
						}
					}

					else if (OurCmp(html.CurWord, "form"))
					{
						// A form starts on a fresh line and gets the next slot in Owner.form; the
						// array grows first when full.
						if(html.GroupBegin)
						{
							b = TerminatePrevLine(html, true);
							if(!b) return 1;

							// ExpandForms is called when TotalForms has reached MaxForms, before
							// the index is taken.
							if(Owner.TotalForms >= Owner.MaxForms)
							{
								ExpandForms();
							}

							// CurForm is the slot index; input, textarea, select and option are
							// accepted only while it is 0 or more.
							html.CurForm = Owner.TotalForms;
							Owner.TotalForms++;

							form = Owner.form[html.CurForm] = new HtmlEngine.ClsForm().init();

							// METHOD="GET" selects GET; any other METHOD value selects POST;
							// without METHOD the default from init stays.
							b = ExtractHtmlAttrib(html.CtrlArgs, "METHOD", out HtmlEngine.TempString);
							if(b)
							{
								if (OurCmp(HtmlEngine.TempString, "GET"))
								{
									form.method = (int)HtmlEngine.HTML_INPUT_METHOD.GET;
								}
								else
								{
									form.method = (int)HtmlEngine.HTML_INPUT_METHOD.POST;
								}
							}

							b = ExtractHtmlAttrib(html.CtrlArgs, "ACTION", out HtmlEngine.TempString);
							if(b)
							{
								form.action = HtmlEngine.TempString;
							}

							// The name is null unless a non-empty NAME is given.
							form.name = null;
							b = ExtractHtmlAttrib(html.CtrlArgs, "NAME", out HtmlEngine.TempString);
							if(b && HtmlEngine.TempString.Length > 0)
							{
								form.name = HtmlEngine.TempString;
							}

							group[level].AuxFlags |= (int)HtmlEngine.HTS_HP.FIELD;
						}
						else
						{
							// The closing form flushes text and ends the line before the form is
							// offered to the script object, when one exists.
							if(!SendHtmlText(html)) return 1;
							b = TerminatePrevLine(html, true);
							if(!b) return 1;
							// AddFormToScript runs only when ScriptObject is non-zero.
							if (Owner.ScriptObject != 0)
								AddFormToScript(html.CurForm);
							if (html.GroupLevel > 0) html.GroupLevel--;
							// CurForm and CurField are set to -1, so field tags after the form are
							// ignored.
							html.CurForm = -1;
							html.CurField = -1;
						}
					}
					else if(OurCmp(html.CurWord,"input") && html.GroupBegin)
					{
						
						// Inputs outside a form are skipped; the level is given back in both
						// cases.
						if(html.CurForm >= 0)
						{
							// The field array is grown when full; the second check below adds the
							// field only if there is room after ExpandFields.
							if(Owner.TotalFields >= Owner.MaxFields)
							{
								ExpandFields();
							}
							// The slot read here is replaced by a fresh field once room is
							// confirmed.
							field = Owner.InField[Owner.TotalFields];

							if(Owner.TotalFields < Owner.MaxFields)
							{
								html.CurField = Owner.TotalFields;
								Owner.TotalFields++;

								field = Owner.InField[html.CurField] = new HtmlEngine.ClsField().init();

								// FormId links the field to its form, CtlId takes a running id
								// across all forms, and FieldNo is its position within the form.
								field.FormId = html.CurForm;
								field.CtlId = Owner.NextFieldId;
								field.FieldNo = Owner.form[html.CurForm].FieldCount;
								Owner.form[html.CurForm].FieldCount++;
								Owner.NextFieldId++;

								// Known TYPE values: TEXT, CHECKBOX, RADIO, SUBMIT, RESET, HIDDEN,
								// PASSWORD and IMAGE; any other value, or no TYPE, keeps the type
								// set by init.
								b = ExtractHtmlAttrib(html.CtrlArgs, "TYPE", out HtmlEngine.TempString);
								if(b)
								{
									if (OurCmp(HtmlEngine.TempString, "TEXT"))
									{
										field.type = (int)HtmlEngine.FieldEnums.HFLD_TEXT;
									}
									else if (OurCmp(HtmlEngine.TempString, "CHECKBOX"))
									{
										field.type = (int)HtmlEngine.FieldEnums.HFLD_CHECKBOX;
									}
									else if (OurCmp(HtmlEngine.TempString, "RADIO"))
									{
										field.type = (int)HtmlEngine.FieldEnums.HFLD_RADIO;
									}
									else if (OurCmp(HtmlEngine.TempString, "SUBMIT"))
									{
										field.type = (int)HtmlEngine.FieldEnums.HFLD_SUBMIT;
									}
									else if (OurCmp(HtmlEngine.TempString, "RESET"))
									{
										field.type = (int)HtmlEngine.FieldEnums.HFLD_RESET;
									}
									else if (OurCmp(HtmlEngine.TempString, "HIDDEN"))
									{
										field.type = (int)HtmlEngine.FieldEnums.HFLD_HIDDEN;
									}
									else if (OurCmp(HtmlEngine.TempString, "PASSWORD"))
									{
										field.type = (int)HtmlEngine.FieldEnums.HFLD_PASSWORD;
									}
									else if (OurCmp(HtmlEngine.TempString, "IMAGE"))
									{
										field.type = (int)HtmlEngine.FieldEnums.HFLD_IMAGE;
									}
								}

								b = ExtractHtmlAttrib(html.CtrlArgs, "NAME", out HtmlEngine.TempString);
								if(b)
								{
									field.name = HtmlEngine.TempString;
								}

								b = ExtractHtmlAttrib(html.CtrlArgs, "VALUE", out HtmlEngine.TempString);
								if(b)
								{
									field.pData = HtmlEngine.TempString;
								}
								

								// SIZE defaults to DEF_TEXT_SIZE.
								b = ExtractHtmlAttrib(html.CtrlArgs, "SIZE", out HtmlEngine.TempString);
								if(b)
								{
									field.size = ToInt(HtmlEngine.TempString);
								}
								else
								{
									field.size = HtmlEngine.DEF_TEXT_SIZE;
								}

								// Without MAXLENGTH the limit is 0.
								b = ExtractHtmlAttrib(html.CtrlArgs, "MAXLENGTH", out HtmlEngine.TempString);
								if(b)
								{
									field.MaxLength = ToInt(HtmlEngine.TempString);
								}
								else
								{ 
									field.MaxLength = 0;
								}


								// CHECKED counts when present at all; its value is not read.
								b = ExtractHtmlAttrib(html.CtrlArgs, "CHECKED", out HtmlEngine.TempString);
								if(b)
								{
									field.iData = HtmlEngine.CHECKED;
								}

								b = ExtractHtmlAttrib(html.CtrlArgs, "ONCLICK", out HtmlEngine.TempString);
								if(b)
								{
									field.OnClick = HtmlEngine.TempString;
								}

								b = ExtractHtmlAttrib(html.CtrlArgs, "ONCHANGE", out HtmlEngine.TempString);
								if(b)
								{
									field.OnChange = HtmlEngine.TempString;
								}

								
								// Hidden inputs neither flush pending text nor reopen the
								// paragraph, so they leave the layout unchanged.
								if(field.type != (int)HtmlEngine.FieldEnums.HFLD_HIDDEN)
								{
									b = SendHtmlText(html);
									if(!b) return 1;
								}
								// ImportHtmlData creates the control for the field at CurField; a
								// failure aborts with result 2.
								b = ImportHtmlData((int)HtmlEngine.ImportHtmlDataEnums.HTML_INPUT_CONTROLS, group[level], group[level], null);
								if (!b)
								{
									return 2;
								}
								// A visible input is content, so the paragraph is marked open and
								// a later paragraph mark is emitted.
								if(field.type != (int)HtmlEngine.FieldEnums.HFLD_HIDDEN)
								{
									html.ParaEnded = false;
								}

								// input has no content, so CurField is cleared right after the
								// control is imported.
								html.CurField = -1;
							}
						}

						// The level is given back because input has no closing tag.
						if (html.GroupLevel > 0) html.GroupLevel--;
					}
					else if(OurCmp(html.CurWord,"textarea"))
					{
						if(html.GroupBegin)
						{
							// A textarea is set up on the opening tag and imported on the closing
							// tag, so CurField stays set in between.
							if(html.CurForm >= 0)
							{
								b = SendHtmlText(html);
								if(!b) return 1;
								// Same growth and room check as for input; pending text was
								// flushed first.
								if(Owner.TotalFields >= Owner.MaxFields)
								{
									ExpandFields();
								}
								field = Owner.InField[Owner.TotalFields];

								// The field is added only when a slot is free after any expansion.
								if(Owner.TotalFields < Owner.MaxFields)
								{
									html.CurField = Owner.TotalFields;
									Owner.TotalFields++;

									field = Owner.InField[html.CurField] = new HtmlEngine.ClsField().init();

									field.FormId = html.CurForm;
									field.CtlId = Owner.NextFieldId;
									field.type = (int)HtmlEngine.FieldEnums.HFLD_TEXTAREA;
									Owner.NextFieldId++;

									b = ExtractHtmlAttrib(html.CtrlArgs, "NAME", out HtmlEngine.TempString);
									if(b)
									{
										field.name = HtmlEngine.TempString;
									}

									b = ExtractHtmlAttrib(html.CtrlArgs, "ROWS", out HtmlEngine.TempString);
									if(b)
									{
										field.rows = ToInt(HtmlEngine.TempString);
									}
									else
									{
										field.rows = HtmlEngine.DEF_TEXT_ROWS;
									}

									b = ExtractHtmlAttrib(html.CtrlArgs, "COLS", out HtmlEngine.TempString);
									if(b)
									{
										field.cols = ToInt(HtmlEngine.TempString);
									}
									else
									{
										field.cols = HtmlEngine.DEF_TEXT_SIZE;
									}
									// MaxLength covers the whole grid plus one: rows 4 and cols 20
									// give 81. ROWS and COLS default to DEF_TEXT_ROWS and
									// DEF_TEXT_SIZE.
									field.MaxLength = field.rows*field.cols+1;
									field.pData = "";

									b = ExtractHtmlAttrib(html.CtrlArgs, "ONCLICK", out HtmlEngine.TempString);
									if(b)
									{
										field.OnClick = HtmlEngine.TempString;
									}

									b = ExtractHtmlAttrib(html.CtrlArgs, "ONCHANGE", out HtmlEngine.TempString);
									if(b)
									{
										field.OnChange = HtmlEngine.TempString;
									}
								}
							}
						}
						else
						{
							// The closing textarea flushes pending text and then imports the
							// control; a failure returns 1 or 2.
							if(html.CurForm >= 0)
							{
								b = SendHtmlText(html);
								if(!b) return 1;
								b = ImportHtmlData((int)HtmlEngine.ImportHtmlDataEnums.HTML_INPUT_CONTROLS, group[level], group[level], null);
								if (!b)
								{
									return 2;
								}
								// CurField is cleared so that text after the textarea is no longer
								// tied to it.
								html.CurField = -1;
							}

							if (html.GroupLevel > 0) html.GroupLevel--;
						}
					}
					else if(OurCmp(html.CurWord,"select"))
					{

						if(html.GroupBegin)
						{
							// A select is a field whose options are added by later option tags
							// while CurField points at it.
							if(html.CurForm >= 0)
							{
								if(Owner.TotalFields >= Owner.MaxFields)
								{
									ExpandFields();
								}

								field = Owner.InField[Owner.TotalFields];

								if(Owner.TotalFields < Owner.MaxFields)
								{
									b = SendHtmlText(html);
									if (!b) return 1;

									html.CurField = Owner.TotalFields;
									Owner.TotalFields++;

									field = Owner.InField[html.CurField] = new HtmlEngine.ClsField().init();

									field.FormId = html.CurForm;
									field.CtlId = Owner.NextFieldId;
									field.type = (int)HtmlEngine.FieldEnums.HFLD_SELECT;
									// iData -1 means no options yet; each option raises it to the
									// new item's index.
									field.iData = -1;
									Owner.NextFieldId++;

									// The item array has one more slot than MaxItems.
									field.pItem = new HtmlEngine.ClsSelectItem[HtmlEngine.DEF_SELECT_SIZE + 1];
									field.MaxItems = HtmlEngine.DEF_SELECT_SIZE;

									b = ExtractHtmlAttrib(html.CtrlArgs, "NAME", out HtmlEngine.TempString);
									if(b)
									{
										field.name = HtmlEngine.TempString;
									}

									// MULTIPLE counts when present at all; its value is not read.
									b = ExtractHtmlAttrib(html.CtrlArgs, "MULTIPLE", out HtmlEngine.TempString);
									if(b)
									{
										field.multiple = true;
									}

									// Without SIZE a multiple select shows 5 rows, a single one
									// DEF_SINGLE_SIZE.
									b = ExtractHtmlAttrib(html.CtrlArgs, "SIZE", out HtmlEngine.TempString);
									if(b)
									{
										field.size = ToInt(HtmlEngine.TempString);
									}
									else 
									{
										if(field.multiple)
										{
											field.size = 5;
										}
										else
										{
											field.size = HtmlEngine.DEF_SINGLE_SIZE;
										}
									}

									b = ExtractHtmlAttrib(html.CtrlArgs, "ONCLICK", out HtmlEngine.TempString);
									if(b)
									{
										field.OnClick = HtmlEngine.TempString;
									}

									b = ExtractHtmlAttrib(html.CtrlArgs, "ONCHANGE", out HtmlEngine.TempString);
									if(b)
									{
										field.OnChange = HtmlEngine.TempString;
									}
								}
							}
						}
						else
						{
							if(html.CurForm >= 0)
							{
								b = SendHtmlText(html);
								if (!b) return 1;
								b = ImportHtmlData((int)HtmlEngine.ImportHtmlDataEnums.HTML_INPUT_CONTROLS, group[level], group[level], null);
								if (!b)
								{
									return 2;
								}
								html.CurField = -1;
							}

							if (html.GroupLevel > 0) html.GroupLevel--;
						}

					}
					else if(OurCmp(html.CurWord,"option") && html.GroupBegin)
					{

						// An option is added only while a form and a field are current, normally
						// the select opened above.
						if(html.CurForm >= 0 && html.CurField >= 0)
						{
							if(Owner.TotalFields >= Owner.MaxFields)
							{
								ExpandFields();
							}

							// The option is added to the field at CurField, not to a new slot; the
							// TotalFields test only checks that room remains after any expansion.
							field = Owner.InField[html.CurField];

							if(Owner.TotalFields < Owner.MaxFields)
							{
								b = SendHtmlText(html);
								if (!b) return 1;
								// iData counts the items of the current field: the first option
								// makes it 0.
								field.iData++;
								// When the next index reaches MaxItems, the array grows by
								// DEF_SELECT_SIZE, again with one spare slot.
								if(field.iData >= field.MaxItems)
								{
									field.MaxItems += HtmlEngine.DEF_SELECT_SIZE;
									field.pItem = ReAlloc(field.pItem, field.MaxItems+1);
								}

								// The item starts with empty text; SELECTED counts when present,
								// and value is stored only when given.
								item = field.pItem[field.iData] = new HtmlEngine.ClsSelectItem().init();
								item.pText = "";

								b = ExtractHtmlAttrib(html.CtrlArgs, "SELECTED", out HtmlEngine.TempString);
								if(b)
								{
									item.selected = true;
								}
								b = ExtractHtmlAttrib(html.CtrlArgs, "value", out HtmlEngine.TempString);
								if(b)
								{
									item.pValue = HtmlEngine.TempString;
								}
							}
						}
						if (html.GroupLevel > 0) html.GroupLevel--;
					}
					else if(OurCmp(html.CurWord,"img") && html.GroupBegin)
					{
						// An image is imported by ImportHtmlData; a failure returns 2, and img has
						// no closing tag so its level is given back.
						b = ImportHtmlData((int)HtmlEngine.ImportHtmlDataEnums.HTML_IMAGES, group[level], group[level], null);
						if (!b)
						{
							return 2;
						}
						if (html.GroupLevel > 0) html.GroupLevel--;
					}
					else if (OurCmp(html.CurWord, "ol") || OurCmp(html.CurWord, "ul")
							|| OurCmp(html.CurWord, "menu") || OurCmp(html.CurWord, "dl") 
							|| OurCmp(html.CurWord, "dir"))
					{
						// ol, ul, menu, dl and dir open a list on this level; the closing tag ends
						// the list's last line and gives back the level.
						if(html.GroupBegin)
						{
							isPercent = false;
							indentSet = false;
							// A list is nested when the current level, above 0, already has a list
							// type; only top-level lists get a margin above them.
							nestedList = level > 0 && group[level].ListType > 0;
							addMargin = !nestedList;
							// A style margin-top that converts to 0 also removes the margin.
							if (ExtractHtmlAttrib(html.CtrlArgs, "style", out listStyle) &&
							   ExtractSpanStyleAttrib(listStyle, "margin-top", out attrValue))
							{
								marginTop = SizeToTwips(attrValue, true, true, ref isPercent);
								if (marginTop == 0)
								{
									addMargin = false;
								}
							}

							group[level].ListMargin = addMargin;
							// The previous line ends with or without a margin as decided above; a
							// failure returns 1.
							if (!TerminatePrevLine(html, addMargin))
							{
								return 1;
							}

							// Tag-to-type mapping; dir is the only remaining case, so it is the
							// fallback.
							if (OurCmp(html.CurWord, "ol"))
							{
								listType = (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_ORDERED;
							}
							else if (OurCmp(html.CurWord, "ul"))
							{
								listType = (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_BULLET;
							}
							else if (OurCmp(html.CurWord, "menu"))
							{
								listType = (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_MENU;
							}
							else if (OurCmp(html.CurWord, "dl"))
							{
								listType = (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_DEFN;
							}
							else
							{
								listType = (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_DIR;
							}

							// The list type is also recorded in the level's aux flags.
							if (listType == (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_ORDERED)
							{
								SetFlagListType(ref group[level].AuxFlags, (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_ORDERED);
							}
							else if (listType == (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_BULLET)
							{
								SetFlagListType(ref group[level].AuxFlags, (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_BULLET);
							}
							else if (listType == (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_MENU)
							{
								SetFlagListType(ref group[level].AuxFlags, (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_MENU);
							}
							else if (listType == (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_DEFN)
							{
								SetFlagListType(ref group[level].AuxFlags, (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_DEFN);
							}
							else if (listType == (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_DIR)
							{
								SetFlagListType(ref group[level].AuxFlags, (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_DIR);
							}

							// The inline style supplies indent, alignment, bullet font and bullet
							// colour.
							if (ExtractHtmlAttrib(html.CtrlArgs, "style", out listStyle))
							{
								// Indents are taken from the style only when text-indent is
								// present; indentSet then stops the default list indent below.
								if (ExtractSpanStyleAttrib(listStyle, "text-indent", out HtmlEngine.TempString))
								{
									ExtractHtmlIndent(html, listStyle, out group[level].LeftIndent, 
										out group[level].RightIndent, out group[level].FirstIndent, out HtmlEngine.SkipInt);
									indentSet = true;
								}

								if (ExtractSpanStyleAttrib(listStyle, "text-align", out HtmlEngine.TempString))
								{
									if (OurCmp(HtmlEngine.TempString, "right"))
									{
										group[level].ParaFlags |= (int)TextControl.FJ.RIGHT;
									}
									else if (OurCmp(HtmlEngine.TempString, "center"))
									{
										group[level].ParaFlags |= (int)TextControl.FJ.CENTER;
									}
									else if (OurCmp(HtmlEngine.TempString, "justify"))
									{
										group[level].ParaFlags |= (int)TextControl.FJ.JUSTIFY;
									}
									else
									{
										group[level].ParaFlags |= (int)TextControl.FJ.LEFT;
									}
								}

								// The bullet font face comes from font-family, or else from the
								// group's FontFace when the style info set a point size.
								if (ExtractSpanStyleAttrib(listStyle, "font-family", out HtmlEngine.TempString))
								{
									html.BltFontFace = HtmlEngine.TempString;
								}
								else if (True(group[level].StyPropUsed & (int)HtmlEngine.STYLE_PROP.POINTSIZE))
								{
									html.BltFontFace = group[level].FontFace;
								}

								// Only sizes ending in pt are used: "12pt" gives 12. Other units
								// leave BltSize unchanged; a one-character value is skipped by the
								// len > 1 test.
								if (ExtractSpanStyleAttrib(listStyle, "font-size", out HtmlEngine.TempString))
								{
									len = HtmlEngine.TempString.Length;
									if (len > 1)
									{
										if (OurCmp(HtmlEngine.TempString.Substring(len - 2), "pt"))
										{
											HtmlEngine.TempString = HtmlEngine.TempString.Substring(0, len - 2);
											html.BltSize = ToInt(HtmlEngine.TempString);
										}
									}
								}
								else if(True(group[level].StyPropUsed & (int)HtmlEngine.STYLE_PROP.POINTSIZE))
								{
									html.BltSize = group[level].PointSize;
								}


								// italic, bold and underline are ORed onto BltStyle; other values
								// of these properties add nothing.
								if (ExtractSpanStyleAttrib(listStyle, "font-style", out HtmlEngine.TempString))
								{
									if (OurCmp(HtmlEngine.TempString, "italic"))
									{
										html.BltStyle |= (int)TextControl.FS.ITALIC;
									}
								}

								if (ExtractSpanStyleAttrib(listStyle, "font-weight", out HtmlEngine.TempString))
								{
									if (OurCmp(HtmlEngine.TempString, "bold"))
									{
										html.BltStyle |= (int)TextControl.FS.BOLD;
									}
								}

								if (ExtractSpanStyleAttrib(listStyle, "font-decoration", out HtmlEngine.TempString))
								{
									if (OurCmp(HtmlEngine.TempString, "underline"))
									{
										html.BltStyle |= (int)TextControl.FS.UNDERLINE;
									}
								}

								// Bullet colour comes from the style's color, or else from the CSS
								// colour in the style info.
								if (ExtractSpanStyleAttrib(listStyle, "color", out HtmlEngine.TempString))
								{
									group[level].BulletColor = ExtractColor(HtmlEngine.TempString);
								}
								else if (True(group[level].StyPropUsed & (int)HtmlEngine.STYLE_PROP.COLOR))
								{
									group[level].BulletColor = group[level].StyColor;
								}

							}

							group[level].ListType = listType;
							// ListCounter starts at 1 and rises with each item; ListGroupIndex
							// records this list's level for li, dt and dd.
							group[level].ListCounter = 1;
							// Items use this index to find the group entry that holds the list's
							// counter and indent.
							group[level].ListGroupIndex = html.GroupLevel;
							// menu and dir lists use fonts of their own; the other types use the
							// normal font.
							if (listType == (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_MENU)
							{
								group[level].font = HtmlEngine.HFONT_MENU;
							}
							else if (listType == (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_DIR)
							{
								group[level].font = HtmlEngine.HFONT_DIR;
							}
							else
							{
								group[level].font = (int)HtmlEngine.HTML_THE_FONTS.HFONT_NORMAL;
							}

							group[level].ListNumType = (listType == (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_ORDERED) 
									? (int)HtmlEngine.CONV_TYPE.CONV_NUMBER
									: 23;

							// For ol, type is compared case-sensitively: "A" and "a" select
							// letters, "I" and "i" roman numerals; "1" or any other value keeps
							// plain numbers.
							if (listType == (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_ORDERED)
							{
								if (ExtractHtmlAttrib(html.CtrlArgs, "type", out attrValue))
								{
									if (attrValue == "A")
									{
										group[level].ListNumType = (int)HtmlEngine.CONV_TYPE.CONV_UPPERCASE;
									}
									else if (attrValue == "a")
									{
										group[level].ListNumType = (int)HtmlEngine.CONV_TYPE.CONV_LOWERCASE;
									}
									else if (attrValue == "I")
									{
										group[level].ListNumType = (int)HtmlEngine.CONV_TYPE.CONV_UPPERROMAN;
									}
									else if (attrValue == "i")
									{
										group[level].ListNumType = (int)HtmlEngine.CONV_TYPE.CONV_LOWERROMAN;
									}
								}
							}

							group[level].ListStart = 1;
							// start is taken only for ordered lists; otherwise numbering starts at
							// 1.
							if (listType == (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_ORDERED)
							{
								if (ExtractHtmlAttrib(html.CtrlArgs, "start", out attrValue))
								{
									group[level].ListStart = ToInt(attrValue);
								}
							}

							group[level].ListLevel++;
							// ListLevel rises with each list opened and is capped at
							// MAX_LIST_LEVELS.
							if (group[level].ListLevel > HtmlEngine.MAX_LIST_LEVELS) group[level].ListLevel = HtmlEngine.MAX_LIST_LEVELS;

							// Ordered and bullet lists at the first level create a new editor list
							// and list override, named from the running html.ListCount.
							if (listType == (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_ORDERED ||
							   listType == (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_BULLET)
							{
								if (group[level].ListLevel == 1)
								{
									html.ListCount++;
									GetNewListName(html.ListCount, out listName);
									// The name used is always "HTML-List" followed by the count,
									// e.g. "HTML-List2" for the second top-level list.
									listName = "HTML-List" + html.ListCount.ToString();
									group[level].ListId = TextEditor.TerEditList(true, 0, false, 
										listName, true, 0);
									group[level].ListOrId = TextEditor.TerEditListOr(true, 0, false, 
										group[level].ListId, false, 0);
								}
							}

							group[level].BltId = 0;
							// Without a style indent, the list indent is INDENTBASE per list level
							// on top of the indent found when the first level opened, plus one
							// more INDENTBASE except for definition lists.
							if (!indentSet)
							{
								group[level].FirstIndent = 0;
								if(group[level].ListLevel == 1)
								{
									// InitIndent is captured only at level 1, so nested lists keep
									// measuring from the outer list's starting indent.
									group[level].InitIndent = group[level].LeftIndent;
								}
								group[level].LeftIndent = HtmlEngine.INDENTBASE * group[level].ListLevel + group[level].InitIndent;
								// Example: level 2 with InitIndent 0 gives 2 * INDENTBASE, plus
								// INDENTBASE for a non-definition list, so 3 * INDENTBASE; the
								// result is stored as ListIndent for the items.
								if (listType != (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_DEFN)
								{
									group[level].LeftIndent += HtmlEngine.INDENTBASE;
								}
							}
							group[level].ListIndent = group[level].LeftIndent;
							// The list level is also recorded in the aux flags.
							SetFlagListLevel(ref group[level].AuxFlags, group[level].ListLevel);

						}
						else
						{
							// If no text was written since the last item, the paragraph is marked
							// open so that TerminatePrevLine still ends the list's last line.
							listGroup = group[level].ListGroupIndex;
							// ListTextWritten is read from the list's own group entry, located
							// through ListGroupIndex.
							if(!group[listGroup].ListTextWritten)
							{
								html.ParaEnded = false;
							}

							if (!TerminatePrevLine(html, false)) 
							{
								return 1;
							}

							// After the list's level is given back, the paragraph is left marked
							// open.
							if(html.GroupLevel > 0) html.GroupLevel--;
							html.ParaEnded = false;
						}	
					}

					else if (OurCmp(html.CurWord, "li") && html.GroupBegin)
					{
						// li reads the list's level and type from the current group; with no list,
						// listType is 0 and only the bullet setup applies.
						listGroup = group[level].ListGroupIndex;
						listType = group[level].ListType;
						// From the second item on, an item without written text is still ended, so
						// an empty item gets its own line.
						if(!group[listGroup].ListTextWritten && group[listGroup].ListCounter > 1)
						{
							html.ParaEnded = false;
						}
						// The previous item ends without a margin; a failure returns 1.
						if(!TerminatePrevLine(html, false)) return 1;
						group[level].AuxFlags |= HtmlEngine.PARA_BEGIN_LI;
						group[level].BulletColor = TextControl.CLR_BLACK;
						// The BULLET bit is set in both SetParaFlags and ResetParaFlags.
						html.SetParaFlags |= (int)HtmlEngine.HTS_SET_PARA_FLAGS.BULLET;
						html.ResetParaFlags |= (int)HtmlEngine.HTS_SET_PARA_FLAGS.BULLET;
						html.BltColor = group[level].TextColor;
						// The bullet inherits the text's colour, size, style and face; the inline
						// style below can change each of them.
						html.BltSize = SizeToPointSize(group[level].FontSize, group[level].PointSize, 0);
						html.BltStyle = group[level].style;
						html.BltFontFace = group[level].FontFace;
						// The item's own indents start at 0 and stay 0 without a style attribute.
						leftIndent = 0;
						extraIndent = 0;
						rightIndent = 0;
						if (ExtractHtmlAttrib(html.CtrlArgs, "style", out liStyle))
						{
							// Here the first-line indent output is discarded and the fourth output
							// kept as extraIndent, unlike the p branch.
							ExtractHtmlIndent(html, liStyle, out leftIndent, out rightIndent, out HtmlEngine.SkipInt, out extraIndent);
							if (ExtractSpanStyleAttrib(liStyle, "text-align", out HtmlEngine.TempString))
							{
								if (OurCmp(HtmlEngine.TempString, "right"))
								{
									group[level].ParaFlags |= (int)TextControl.FJ.RIGHT;
								}
								else if (OurCmp(HtmlEngine.TempString, "center"))
								{
									group[level].ParaFlags |= (int)TextControl.FJ.CENTER;
								}
								else if (OurCmp(HtmlEngine.TempString, "justify"))
								{
									group[level].ParaFlags |= (int)TextControl.FJ.JUSTIFY;
								}
								else
								{
									group[level].ParaFlags |= (int)TextControl.FJ.LEFT;
								}
							}

							// Bullet font, size, style and colour follow the same rules as the
							// list tag's style: face from font-family or the group's face, size
							// only from pt values, style bits ORed.
							if (ExtractSpanStyleAttrib(liStyle, "font-family", out HtmlEngine.TempString))
							{
								html.BltFontFace = HtmlEngine.TempString;
							}
							else if (True(group[level].StyPropUsed & (int)HtmlEngine.STYLE_PROP.POINTSIZE))
							{
								html.BltFontFace = group[level].FontFace;
							}

							// Only pt sizes are used: "9pt" gives BltSize 9; a one-character value
							// is skipped by the len > 1 test.
							if (ExtractSpanStyleAttrib(liStyle, "font-size", out HtmlEngine.TempString))
							{
								len = HtmlEngine.TempString.Length;
								if (len > 1)
								{
									if (OurCmp(HtmlEngine.TempString.Substring(len - 2), "pt"))
									{
										HtmlEngine.TempString = HtmlEngine.TempString.Substring(0, len - 2);
										html.BltSize = ToInt(HtmlEngine.TempString);
									}
								}
							}
							else if(True(group[level].StyPropUsed & (int)HtmlEngine.STYLE_PROP.POINTSIZE))
							{
								html.BltSize = group[level].PointSize;
							}

							if (ExtractSpanStyleAttrib(liStyle, "font-style", out HtmlEngine.TempString))
							{
								if (OurCmp(HtmlEngine.TempString, "italic"))
								{
									html.BltStyle |= (int)TextControl.FS.ITALIC;
								}
							}

							if (ExtractSpanStyleAttrib(liStyle, "font-weight", out HtmlEngine.TempString))
							{
								if (OurCmp(HtmlEngine.TempString, "bold"))
								{
									html.BltStyle |= (int)TextControl.FS.BOLD;
								}
							}

							if (ExtractSpanStyleAttrib(liStyle, "font-decoration", out HtmlEngine.TempString))
							{
								if (OurCmp(HtmlEngine.TempString, "underline"))
								{
									html.BltStyle |= (int)TextControl.FS.UNDERLINE;
								}
							}

							if (ExtractSpanStyleAttrib(liStyle, "color", out HtmlEngine.TempString))
							{
								group[level].BulletColor = ExtractColor(HtmlEngine.TempString);
							}
							else if (True(group[level].StyPropUsed & (int)HtmlEngine.STYLE_PROP.COLOR))
							{
								group[level].BulletColor = group[level].StyColor;
							}
						}

						// Inside a list, every level from the list's own level up to the current
						// one gets the item's indents, flags, bullet colour and alignment.
						if (listType > 0)
						{
							// The range runs up from the list's own level because tags opened
							// between the list and the item have levels of their own.
							for (i = listGroup; i <= level; i++)
							{
								// FirstIndent hangs back by 375 plus extraIndent.
								group[i].FirstIndent = -375 - extraIndent;
								// Without style indents the left indent equals the list's
								// ListIndent; with them it is ListIndent + left + extra - 300.
								// Example: ListIndent 1000, left 200, extra 0 gives 900, with
								// FirstIndent -375.
								if (leftIndent == 0 && extraIndent == 0 && rightIndent == 0)
								{
									group[i].LeftIndent = group[listGroup].ListIndent;
								}
								else
								{
									group[i].LeftIndent = group[listGroup].ListIndent + 
													leftIndent + extraIndent - 300;
								}

								group[i].RightIndent = rightIndent;
								// The aux flags carrying PARA_BEGIN_LI and the paragraph flags are
								// copied, so each of these levels starts the item the same way.
								group[i].AuxFlags = group[level].AuxFlags;
								group[i].BulletColor = group[level].BulletColor;
								group[i].ParaFlags = group[level].ParaFlags;
							}

							group[listGroup].ListCounter++;
							// The counter rises and ListTextWritten is cleared, so the next item
							// or the list end knows whether this item got text.
							group[listGroup].ListTextWritten = false;
						}
						// li keeps no level of its own; the level entered for it is given back at
						// once.
						if (html.GroupLevel > 0) html.GroupLevel--;
						// An li outside any list is reported to SetOpenList with ISTYPE.
						if (listType == (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_NONE)
						{
							SetOpenList(html, HtmlEngine.ISTYPE, false);
						}
						// ParaEnded is set after the item so that the next text does not cause
						// another paragraph mark first.
						html.ParaEnded = true;

					}
					else if (OurCmp(html.CurWord, "dt") && html.GroupBegin)
					{
						// dt starts a definition term: bold, with a first-line hang of 300, across
						// the levels from the list's own one to the current.
						listGroup = group[level].ListGroupIndex;
						listType = group[level].ListType;
						if(!TerminatePrevLine(html, false)) return 1;
						// PARA_DT marks a term; the dd branch clears it.
						group[level].AuxFlags |= HtmlEngine.PARA_BEGIN_LI | HtmlEngine.PARA_DT;
						if (listType > 0)
						{
							// Inside a list, the term's style and flags are copied to every level
							// from the list's level up to the current one.
							for (i = listGroup; i <= level; i++)
							{
								group[i].FirstIndent = -300;
								group[i].style |= (int)TextControl.FS.BOLD;
								group[i].AuxFlags = group[level].AuxFlags;
							}
						}
						group[listGroup].ListCounter++;
						if (html.GroupLevel > 0) html.GroupLevel--;
						if (listType == (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_NONE)
						{
							SetOpenList(html, HtmlEngine.ISPARENT, true);
						}
					}
					else if (OurCmp(html.CurWord, "dd") && html.GroupBegin)
					{
						listGroup = group[level].ListGroupIndex;
						listType = group[level].ListType;
						if(!TerminatePrevLine(html, false)) return 1;
						// dd clears the term flag and bold and removes the hang, so the definition
						// text starts flush with the list indent.
						group[level].AuxFlags = HtmlEngine.ResetUintFlag(ref group[level].AuxFlags, HtmlEngine.PARA_DT);
						group[level].AuxFlags |= HtmlEngine.PARA_BEGIN_LI;
						// As with dt, the change is copied to every level from the list's own
						// level up to the current one.
						if (listType > 0)
						{
							for (i = listGroup; i <= level; i++)
							{
								group[i].FirstIndent = 0;
								group[i].style = HtmlEngine.ResetUintFlag(ref group[i].style, (uint)TextControl.FS.BOLD);
								group[i].AuxFlags = group[level].AuxFlags;
							}
						}
						group[listGroup].ListCounter++;
						if (html.GroupLevel > 0) html.GroupLevel--;
						// A dt or dd outside any list is reported with ISPARENT: true for dt and
						// false for dd.
						if (listType == (int)HtmlEngine.HTML_LIST_TYPES.HTML_LIST_NONE)
						{
							SetOpenList(html, HtmlEngine.ISPARENT, false);
						}
					}
					else if (OurCmp(html.CurWord, "em"))
					{
						// Phrase tags map to a character style bit passed to SetCharStyle: em, i
						// and cite give italic, strong, b and dfn give bold.
						SetCharStyle(html, (int)TextControl.FS.ITALIC);
					}
					else if (OurCmp(html.CurWord, "u"))
					{
						SetCharStyle(html, (int)TextControl.FS.UNDERLINE);
					}
					else if (OurCmp(html.CurWord, "strong"))
					{
						// strong uses the same bold bit as b and dfn.
						SetCharStyle(html, (int)TextControl.FS.BOLD);
					}
					else if (OurCmp(html.CurWord, "i"))
					{
						SetCharStyle(html, (int)TextControl.FS.ITALIC);
					}
					else if (OurCmp(html.CurWord, "b"))
					{
						SetCharStyle(html, (int)TextControl.FS.BOLD);
					}
					else if (OurCmp(html.CurWord, "sup"))
					{
						SetCharStyle(html, (int)TextControl.FS.SUPER);
					}
					else if (OurCmp(html.CurWord, "sub"))
					{
						SetCharStyle(html, (int)TextControl.FS.SUB);
					}
					else if (OurCmp(html.CurWord, "strike") || OurCmp(html.CurWord, "s"))
					{
						// strike and s share the strike-through bit.
						SetCharStyle(html, (int)TextControl.FS.STRIKE);
					}
					else if (OurCmp(html.CurWord, "cite"))
					{
						SetCharStyle(html, (int)TextControl.FS.ITALIC);
					}
					else if (OurCmp(html.CurWord, "tt"))
					{
						// tt, code, var, kbd, samp and hv set a font of their own on the opening
						// tag; the closing tag only gives back the level.
						if(html.GroupBegin)
						{
							group[level].font = HtmlEngine.HFONT_TT;
						}
						else
						{
							if (html.GroupLevel > 0) html.GroupLevel--;
						}
					}
					else if (OurCmp(html.CurWord, "dfn"))
					{
						SetCharStyle(html, (int)TextControl.FS.BOLD);
					}
					else if (OurCmp(html.CurWord, "code"))
					{
						if(html.GroupBegin)
						{
							group[level].font = HtmlEngine.HFONT_CODE;
						}
						else
						{
							if (html.GroupLevel > 0) html.GroupLevel--;
						}
					}
					else if (OurCmp(html.CurWord, "var"))
					{
						if(html.GroupBegin)
						{
							group[level].font = HtmlEngine.HFONT_VAR;
						}
						else
						{
							if (html.GroupLevel > 0) html.GroupLevel--;
						}
					}
					else if (OurCmp(html.CurWord, "kbd"))
					{
						if(html.GroupBegin)
						{
							group[level].font = HtmlEngine.HFONT_KBD;
						}
						else
						{
							if (html.GroupLevel > 0) html.GroupLevel--;
						}
					}
					else if (OurCmp(html.CurWord, "samp"))
					{
						if (html.GroupBegin)
						{
							group[level].font = HtmlEngine.HFONT_SAMP;
						}
						else
						{
							if (html.GroupLevel > 0) html.GroupLevel--;
						}
					}
					else if (OurCmp(html.CurWord, "hv"))
					{
						if(html.GroupBegin)
						{
							group[level].font = HtmlEngine.HFONT_HV;
						}
						else
						{
							if (html.GroupLevel > 0) html.GroupLevel--;
						}
					}
					else if (OurCmp(html.CurWord, "blockquote"))
					{
						// blockquote ends the line on both opening and closing, and on opening
						// sets its font, a deeper left indent, no hyphenation and the BLOCKQUOTE
						// flag.
						b = TerminatePrevLine(html, true);
						if(!b) return 1;
						if(html.GroupBegin)
						{
							group[level].font = HtmlEngine.HFONT_BLOCKQUOTE;
							// The indent is added to the current left indent; the table branch
							// turns it into RowIndent when a table opens inside.
							group[level].LeftIndent += HtmlEngine.INDENTBASE * HtmlEngine.INDENT_BLOCKQUOTE;
							group[level].ParaFlags |= (int)(TextControl.FJ.IGNRHYPH);
							SetFlagMisc(ref group[level].AuxFlags, (int)HtmlEngine.HTS_HP.BLOCKQUOTE);
						}
						else
						{
							if (html.GroupLevel > 0) html.GroupLevel--;
						}
					}
					else if (OurCmp(html.CurWord, "address"))
					{
						// address ends the line on both tags and sets its font and flag on the
						// opening tag.
						b = TerminatePrevLine(html, true);
						if(!b) return 1;

						if (html.GroupBegin)
						{
							group[level].font = HtmlEngine.HFONT_ADDRESS;
							SetFlagMisc(ref group[level].AuxFlags, (int)HtmlEngine.HTS_HP.ADDRESS);
						}
						else
						{
							if (html.GroupLevel > 0) html.GroupLevel--;
						}
					}
					else 
					{
						// Unknown tags are otherwise ignored, but the level entered for an opening
						// one is given back so that it does not grow the stack.
						if(html.GroupBegin)
						{
							if(html.GroupLevel > 0) html.GroupLevel--;
						}
					}
				}
			}

			else if(True(html.flags & (uint)HtmlEngine.HTS_IN_MODE.SCRIPT))
			{
				// Script text is kept only when the script language was accepted; otherwise it is
				// dropped.
				if (!html.IgnoreScript)
				{
					BuildScript(html.CurWord, false);
				}
			}
			else if(True(html.flags & (uint)HtmlEngine.HTS_IN_MODE.STYLE))
			{
				// CSS text is gathered only when HFLAG_NO_CSS is not set.
				if (!True(Owner.HtsFlags & HFLAG_NO_CSS))
				{
					BuildStyleBuf(html, html.CurWord);
				}
			}
			else if (html.WordLen > 0)
			{
				// Ordinary text: empty words and text under IgnoreText are dropped; other text is
				// appended to OutBuf.
				if (!html.IgnoreText)
				{
					// Local copies are normalised so that charset 1 compares equal to 0:
					// NewCharSet 1 with CurCharSet 0 counts as no change and forces no flush.
					newCharSet = html.NewCharSet;
					curCharSet = html.CurCharSet;

					lastChar = '\0';
					html.LineBreak = false;

					// The normalisation applies only to the comparison; CurCharSet is later set
					// from the raw NewCharSet.
					if (newCharSet == 1) 
					{
						newCharSet = 0;
					}

					if (curCharSet == 1)
					{
						curCharSet = 0;
					}

					// A charset change forces the text gathered so far to be sent before the new
					// word is appended.
					charSetChanged = newCharSet != curCharSet;

					// lastChar stays '\0' when the buffer is empty, so a leading space is never
					// merged with text already sent.
					if (html.OutBufLen > 0)
					{
						lastChar = html.OutBuf[html.OutBufLen-1];
					}

					// DelDblSpace merges one pair: when the buffer ends in a space or CH_WORD and
					// the word starts with one, the buffer's last character is dropped. The flag
					// clears once the buffer ends in one of these, whether or not a pair was
					// found.
					if (html.DelDblSpace)
					{
						if(lastChar == ' ' || lastChar == HtmlEngine.CH_WORD)
						{
							// Example: buffer "foo " and word " bar" give "foo bar".
							if(html.CurWord[0] == ' ' || html.CurWord[0] == HtmlEngine.CH_WORD)
							{
								html.OutBufLen--;
								// OutBufLen is decremented even though OutBuf is trimmed only when
								// non-empty, because the two are kept as separate counts.
								if (html.OutBuf.Length > 0)
								{
									html.OutBuf = html.OutBuf.Substring(0, html.OutBuf.Length - 1);
								}
							}

							// DelDblSpace is cleared here, so it acts once per time it is set.
							html.DelDblSpace = false;
						}
					}

					// A flush happens when the word would push the buffer past OUT_BUF_SIZE or the
					// charset changes, but only in the body; outside it the buffer keeps growing,
					// as the title text does.
					if(html.OutBufLen + html.WordLen > HtmlEngine.OUT_BUF_SIZE || charSetChanged)
					{
						// The flush sends only text already gathered; the new word is appended
						// afterwards.
						if(html.InBody)
						{
							if(!SendHtmlText(html))
							{
								return 1;
							}
						}
					}

					// OutBuf and OutBufLen are both advanced by the word, keeping them in step.
					html.OutBuf += html.CurWord;
					html.OutBufLen += html.WordLen;
					// CurCharSet takes the raw new value, so the next word compares against the
					// charset of this one.
					html.CurCharSet = html.NewCharSet;
				}
			}

			// 0 means the token was handled and reading continues; failures returned 1 or 2
			// earlier.
			return 0;
		}
	}
}
