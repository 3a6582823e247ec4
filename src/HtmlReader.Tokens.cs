/*
 * Splits HTML input into text words and tags, and turns CSS-style text into style records.
 * GetHtmlChar takes characters from a pushback stack first, then from a file-backed text buffer
 * that it refills in chunks, and otherwise from an in-memory buffer; PushHtmlChar returns the
 * current character to that stack. GetHtmlWord builds one text word per call, hands off to
 * ExtractHtmlControl when '<' opens a tag, returns script and style content a line at a time, and
 * decodes entities such as "&amp;" in a second pass. ExtractHtmlControl splits a tag into its name
 * (CurWord) and arguments (CtrlArgs), sets GroupBegin and GroupEnd, and pushes a copy of the group
 * state. GetStyleProps fills a ClsHtsStyle from property text, and ExtractStyles stores it under
 * each comma-separated selector in Owner.HtsStyle.
 */
using System;
using CalvoTia.TE;

namespace CalvoTia.HT
    {
	internal partial class HtmlReader : HtmlImportOp
    {

/// <summary>
/// Walks pSel up to and including index SelLen, where x == SelLen acts as the terminator, and adds
/// one Owner.HtsStyle entry per comma-separated selector. Example "div.note p, h1" gives element
/// "p" with parent "div" and ParentClass "note", then element "h1" with an empty parent.
/// </summary>
internal bool ExtractStyles(HtmlEngine.ClsHtmlIn html, string pSel, int SelLen, HtmlEngine.ClsHtsStyle pStyle)
{ // extract all styles listed for the selector in the shorthand string
string EleName, EleParent;
int x, s;
// A space only sets this flag; the next non-space character moves the current name into EleParent.
// In "a b c" this leaves only "b" as the parent, so ancestors before it are dropped.
bool descendant = false;
	EleName = EleParent = "";
	for (x = 0; x <= SelLen; x++)
	{ // form the element name & parent
		if (x == SelLen || pSel[x] == ',')
		{
			// Removes a single trailing newline left in the selector text.
			if (EleName.Length > 0 && EleName[EleName.Length-1] == '\n')
				EleName = EleName.Substring (0, EleName.Length - 1);
			// When the style table is full, the remaining selectors are dropped and the result is
			// still success.
			if (Owner.TotalStyles >= MAX_HTS_STYLES)
				return true;
			Owner.HtsStyle[Owner.TotalStyles] = pStyle;
			Owner.HtsStyle[Owner.TotalStyles].element = EleName;

			 // split out any class / ID definition
			for (s=0; s<EleName.Length; s++)
			{
				if (EleName[s] == '.' || EleName[s] == '#')
					break;
			}
			// The element is the text before the first '.' or '#'. "p.intro" gives element "p" and
			// EleClass "intro", and "p.a#b" gives EleClass "a#b", because only the first marker
			// splits.
			Owner.HtsStyle[Owner.TotalStyles].element = EleName.Substring(0, s);
			Owner.HtsStyle[Owner.TotalStyles].EleClass = Owner.HtsStyle[Owner.TotalStyles].EleId = "";
			if (s < EleName.Length && EleName[s] == '.')
				Owner.HtsStyle[Owner.TotalStyles].EleClass = EleName.Substring (s+1);
			if (s < EleName.Length && EleName[s] == '#')
				Owner.HtsStyle[Owner.TotalStyles].EleId = EleName.Substring (s+1);

			Owner.HtsStyle[Owner.TotalStyles].parent = EleParent;

			for (s=0; s<EleParent.Length; s++)
			{
				if (EleParent[s] == '.' || EleParent[s] == '#' || EleParent[s] == '\n')
					break;
			}
			// The parent name stops at '.', '#' or a newline and is trimmed. Only a '.' there
			// fills ParentClass; a parent id is not stored.
			Owner.HtsStyle[Owner.TotalStyles].parent = EleParent.Substring(0, s);
			Owner.HtsStyle[Owner.TotalStyles].parent = Owner.HtsStyle[Owner.TotalStyles].parent.Trim();
			string parentCls;
			if (EleParent.Length > s && EleParent[s] == '.')
			{
				parentCls = EleParent.Substring (s+1);
				Owner.HtsStyle[Owner.TotalStyles].ParentClass = parentCls;
				for (s=0; s<parentCls.Length; s++)
				{
					if (parentCls[s] == '.' || parentCls[s] == '#' || parentCls[s] == '\n')
						break;
				}
				Owner.HtsStyle[Owner.TotalStyles].ParentClass = parentCls.Substring(0, s);
				Owner.HtsStyle[Owner.TotalStyles].ParentClass = Owner.HtsStyle[Owner.TotalStyles].ParentClass.Trim();
			}
			Owner.TotalStyles ++;

			// Stops after the final entry so the name buffers are not cleared and scanning does
			// not run past SelLen.
			if (x == SelLen)
				break;
			EleName = EleParent = "";
			descendant = false;
		}
		else if (pSel[x] == ' ')
			descendant = true;
		else
		{
			if (descendant && EleName.Length > 0)
			{
				EleParent = EleName;
				EleName = "";
			}
			EleName += pSel[x];
			descendant = false;
		}
	}
	return true;
}
/// <summary>
/// Cuts pProp to PropLen and looks up each supported property with ExtractSpanStyleAttrib. Every
/// value it recognizes sets its field and the matching PropUsed bit, so readers can tell set fields
/// from defaults. HtmlEngine.TempString holds each extracted value in turn, and the method always
/// returns true.
/// </summary>
internal bool GetStyleProps (HtmlEngine.ClsHtmlIn html, string pProp, int PropLen, out HtmlEngine.ClsHtsStyle pStyle)
{
bool WasPercent = false;
	pStyle = new HtmlEngine.ClsHtsStyle();
	pProp = pProp.Substring (0, PropLen);
	if (ExtractSpanStyleAttrib (pProp, "font-family", out HtmlEngine.TempString))
	{ // font face
		int len, start;
		len = HtmlEngine.TempString.Length;
		// Keeps only the first family before a comma and caps it at 33 characters, so "Arial,
		// sans-serif" gives "Arial".
		for (start=0; start<len; start++)
		{
			if (HtmlEngine.TempString[start] == ',')
				break;
		}
		if (start > 33)
			start = 33;
		HtmlEngine.TempString = HtmlEngine.TempString.Substring (0, start);
		pStyle.TypeFace = HtmlEngine.TempString;
		pStyle.PropUsed |= SPROP_TYPE_FACE;
	}
	if (ExtractSpanStyleAttrib (pProp, "font-style", out HtmlEngine.TempString))
	{ // font style
		if (OurCmp (HtmlEngine.TempString, "italic") || OurCmp (HtmlEngine.TempString, "oblique"))
		{
			pStyle.FontStyles |= (int)TextControl.FS.ITALIC;
			pStyle.PropUsed |= SPROP_ITALIC;
		}
	}
	if (ExtractSpanStyleAttrib(pProp, "font-weight", out HtmlEngine.TempString))
	{ // font weight
		if (OurCmp(HtmlEngine.TempString, "bold") || OurCmp(HtmlEngine.TempString, "bolder") ||
			OurCmp (HtmlEngine.TempString, "600") || OurCmp (HtmlEngine.TempString, "700") ||
			OurCmp (HtmlEngine.TempString, "800"))
		{
			pStyle.FontStyles |= (int)TextControl.FS.BOLD;
			pStyle.PropUsed |= SPROP_BOLD;
		}
	}
	if (ExtractSpanStyleAttrib(pProp, "font-size", out HtmlEngine.TempString))
	{ // font size
	// The base size is FontSize[3] minus one, times 20 twips per point, and each keyword steps by
	// 1.25. If FontSize[3] were 13, medium would be 240, small 192, large 300 and x-large 375.
	int size = (HtmlEngine.FontSize[3] - 1) * 20;
	double Ratio = 1.25;
		if (OurCmp(HtmlEngine.TempString, "xx-small"))
		{
			pStyle.TwipsSize = (int) (size / Ratio / Ratio / Ratio);
			pStyle.PropUsed |= SPROP_TWIPS_SIZE;
		}
		else if (OurCmp(HtmlEngine.TempString, "x-small"))
		{
			pStyle.TwipsSize = (int) (size / Ratio / Ratio);
			pStyle.PropUsed |= SPROP_TWIPS_SIZE;
		}
		else if (OurCmp(HtmlEngine.TempString, "small"))
		{
			pStyle.TwipsSize = (int) (size / Ratio);
			pStyle.PropUsed |= SPROP_TWIPS_SIZE;
		}
		else if (OurCmp(HtmlEngine.TempString, "medium"))
		{
			pStyle.TwipsSize = size;
			pStyle.PropUsed |= SPROP_TWIPS_SIZE;
		}
		else if (OurCmp(HtmlEngine.TempString, "large"))
		{
			pStyle.TwipsSize = (int) (size * Ratio);
			pStyle.PropUsed |= SPROP_TWIPS_SIZE;
		}
		else if (OurCmp(HtmlEngine.TempString, "x-large"))
		{
			pStyle.TwipsSize = (int) (size * Ratio * Ratio);
			pStyle.PropUsed |= SPROP_TWIPS_SIZE;
		}
		else if (OurCmp(HtmlEngine.TempString, "xx-large"))
		{
			pStyle.TwipsSize = (int) (size * Ratio * Ratio * Ratio);
			pStyle.PropUsed |= SPROP_TWIPS_SIZE;
		}
		else
		{
		int len = HtmlEngine.TempString.Length;
			// "10pt" gives 200 twips, and "px" goes through ScrToTwipsY. "150%" is stored as -150,
			// so a negative TwipsSize marks a percentage. Any other unit leaves the size and its
			// bit unset.
			if (len - 2 >= 0 && OurCmp (HtmlEngine.TempString.Substring (len - 2), "pt"))
			{
				HtmlEngine.TempString = HtmlEngine.TempString.Substring(0, len - 2);
				pStyle.TwipsSize = ToInt (HtmlEngine.TempString) * 20;
				pStyle.PropUsed |= SPROP_TWIPS_SIZE;
			}
			else if (len - 2 >= 0 && OurCmp (HtmlEngine.TempString.Substring (len - 2), "px"))
			{
				HtmlEngine.TempString = HtmlEngine.TempString.Substring(0, len - 2);
				int pixels = ToInt (HtmlEngine.TempString);
				pStyle.TwipsSize = ScrToTwipsY (pixels);
				pStyle.PropUsed |= SPROP_TWIPS_SIZE;
			}
			else if (len - 1 >= 0 && OurCmp (HtmlEngine.TempString.Substring (len - 1), "%"))
			{
				HtmlEngine.TempString = HtmlEngine.TempString.Substring(0, len - 1);
				pStyle.TwipsSize = -ToInt (HtmlEngine.TempString);
				pStyle.PropUsed |= SPROP_TWIPS_SIZE;
			}
		}
	}
	if (ExtractSpanStyleAttrib(pProp, "font-variant", out HtmlEngine.TempString))
	{ // font variants
		if (OurCmp(HtmlEngine.TempString, "small-caps"))
		{
			pStyle.FontStyles |= 131072;
			pStyle.PropUsed |= SPROP_SCAPS;
		}
	}
	if (ExtractSpanStyleAttrib(pProp, "text-decoration", out HtmlEngine.TempString))
	{ // font decorations
		// StartsWith looks only at the start of the value, so a second keyword in the same value
		// is not seen.
		if (HtmlEngine.TempString.StartsWith ("underline"))
		{
			pStyle.FontStyles |= (int)TextControl.FS.UNDERLINE;
			pStyle.PropUsed |= SPROP_ULINE;
		}
		if (HtmlEngine.TempString.StartsWith ("line-through"))
		{
			pStyle.FontStyles |= (int)TextControl.FS.STRIKE;
			pStyle.PropUsed |= SPROP_STRIKE;
		}
	}
	if (ExtractSpanStyleAttrib(pProp, "margin-left", out HtmlEngine.TempString))
	{ // para indent
	// The negation below means SizeToTwips hands back a percentage as a negative number. For
	// example, -10 with WinWidth 800 gives 80 screen units before ScrToTwipsX converts them. The
	// same pattern repeats for the other margins and text-indent.
	int ind = SizeToTwips (HtmlEngine.TempString, true, true, ref WasPercent);
		if (WasPercent)
		{
			ind = html.WinWidth * -ind / 100;
			ind = ScrToTwipsX (ind);
		}
		pStyle.LeftIndent = ind;
		pStyle.PropUsed |= SPROP_LEFT_INDENT;
	}
	if (ExtractSpanStyleAttrib(pProp, "margin-right", out HtmlEngine.TempString))
	{ // right indent
	int ind = SizeToTwips (HtmlEngine.TempString, true, true, ref WasPercent);
		if (WasPercent)
		{
			ind = html.WinWidth * -ind / 100;
			ind = ScrToTwipsX (ind);
		}
		pStyle.RightIndent = ind;
		pStyle.PropUsed |= SPROP_RIGHT_INDENT;
	}
	if (ExtractSpanStyleAttrib(pProp, "margin-top", out HtmlEngine.TempString))
	{ // para space before
	int ind = SizeToTwips (HtmlEngine.TempString, true, true, ref WasPercent);
		if (WasPercent)
		{
			ind = html.WinWidth * -ind / 100;
			ind = ScrToTwipsX (ind);
		}
		pStyle.SpaceBefore = ind;
		pStyle.PropUsed |= SPROP_SPACE_BEF;
	}
	if (ExtractSpanStyleAttrib(pProp, "margin-bottom", out HtmlEngine.TempString))
	{ // para space after
	int ind = SizeToTwips (HtmlEngine.TempString, true, true, ref WasPercent);
		if (WasPercent)
		{
			ind = html.WinWidth * -ind / 100;
			ind = ScrToTwipsX (ind);
		}
		pStyle.SpaceAfter = ind;
		pStyle.PropUsed |= SPROP_SPACE_AFT;
	}
	if (ExtractSpanStyleAttrib(pProp, "color", out HtmlEngine.TempString))
	{ // text color
		pStyle.color = ExtractColor (HtmlEngine.TempString);
		pStyle.PropUsed |= SPROP_COLOR;
	}
	if (ExtractSpanStyleAttrib(pProp, "background-color", out HtmlEngine.TempString))
	{ // text bkgnd color
		pStyle.BkColor = ExtractColor (HtmlEngine.TempString);
		pStyle.PropUsed |= SPROP_BK_COLOR;
	}
	if (ExtractSpanStyleAttrib (pProp, "vertical-align", out HtmlEngine.TempString))
	{ // text vertical align
		// The property resets valign to none first. "super" and "sub" set font styles instead, so
		// for them valign stays none.
		pStyle.valign = VALIGN_NONE;
		if (OurCmp (HtmlEngine.TempString, "baseline"))
		{
			pStyle.valign = VALIGN_BASELINE;
			pStyle.PropUsed |= SPROP_VALIGN;
		}
		else if (OurCmp (HtmlEngine.TempString, "top"))
		{
			pStyle.valign = VALIGN_TOP;
			pStyle.PropUsed |= SPROP_VALIGN;
		}
		else if (OurCmp (HtmlEngine.TempString, "bottom"))
		{
			pStyle.valign = VALIGN_BOT;
			pStyle.PropUsed |= SPROP_VALIGN;
		}
		else if (OurCmp (HtmlEngine.TempString, "middle"))
		{
			pStyle.valign = VALIGN_MIDDLE;
			pStyle.PropUsed |= SPROP_VALIGN;
		}
		else if (OurCmp (HtmlEngine.TempString, "super"))
		{
			pStyle.FontStyles |= (int)TextControl.FS.SUPER;
			pStyle.PropUsed |= SPROP_SUPSCR;
		}
		else if (OurCmp (HtmlEngine.TempString, "sub"))
		{
			pStyle.FontStyles |= (int)TextControl.FS.SUB;
			pStyle.PropUsed |= SPROP_SUBSCR;
		}
	}
	if (ExtractSpanStyleAttrib (pProp, "text-transform", out HtmlEngine.TempString))
	{
		if (OurCmp (HtmlEngine.TempString, "capitalize") || OurCmp (HtmlEngine.TempString, "uppercase"))
		{
			pStyle.FontStyles |= 65536;
			pStyle.PropUsed |= SPROP_CAPS;
		}
	}
	if (ExtractSpanStyleAttrib (pProp, "text-align", out HtmlEngine.TempString))
	{ // text align
		// Any value that is not right, center or justify counts as left, and the text-align bit is
		// set in every case.
		if (OurCmp (HtmlEngine.TempString, "right"))
			pStyle.ParaFlags |= (int)TextControl.FJ.RIGHT;
		else if (OurCmp (HtmlEngine.TempString, "center"))
			pStyle.ParaFlags |= (int)TextControl.FJ.CENTER;
		else if (OurCmp (HtmlEngine.TempString, "justify"))
			pStyle.ParaFlags |= (int)TextControl.FJ.JUSTIFY;
		else
			pStyle.ParaFlags |= (int)TextControl.FJ.LEFT;
		pStyle.PropUsed |= SPROP_TEXT_ALIGN;
	}
	if (ExtractSpanStyleAttrib(pProp, "text-indent", out HtmlEngine.TempString))
	{ // first line indent
	int indent = SizeToTwips (HtmlEngine.TempString, true, true, ref WasPercent);
		if (WasPercent)
		{
			indent = html.WinWidth * -indent / 100;
			indent = ScrToTwipsX (indent);
		}
		pStyle.InitIndent = indent;
		pStyle.PropUsed |= SPROP_INIT_INDENT;
	}
	if (ExtractSpanStyleAttrib(pProp, "width", out HtmlEngine.TempString))
	{
		// Width and height discard the percent flag, so a percentage value is stored as
		// SizeToTwips returned it.
		pStyle.width = SizeToTwips (HtmlEngine.TempString, true, true, ref HtmlEngine.SkipBool);
		pStyle.PropUsed |= SPROP_WIDTH;
	}
	if (ExtractSpanStyleAttrib(pProp, "height", out HtmlEngine.TempString))
	{
		pStyle.height = SizeToTwips (HtmlEngine.TempString, true, true, ref HtmlEngine.SkipBool);
		pStyle.PropUsed |= SPROP_HEIGHT;
	}
	if (ExtractSpanStyleAttrib(pProp, "border", out HtmlEngine.TempString))
	{ // "4px inset #0000FF"
	string borderwords = HtmlEngine.TempString;
	// The value is split on single spaces. The first token is read as the width and the second
	// goes to ExtractColor; later tokens are ignored.
	string[] sa = borderwords.Split(new Char [] {' '});
		if (sa.Length > 0)
		{
			pStyle.BorderWidth = SizeToTwips (sa[0], true, true, ref HtmlEngine.SkipBool);
			pStyle.PropUsed |= SPROP_BORDER_WIDTH;
		}
		if (sa.Length > 1)
		{
			pStyle.BorderColor = ExtractColor (sa[1]);
			pStyle.PropUsed |= SPROP_BORDER_COLOR;
		}
	}
	return true;
}
/// <summary>
/// Adds raw style sheet text to Owner.pStyleBuf, creating it on first use. Null or empty text is
/// ignored, and the result is always true.
/// </summary>
internal bool BuildStyleBuf(HtmlEngine.ClsHtmlIn html, string pStyText)
{
	if (pStyText == null || pStyText.Length == 0)
		return true;
	if (Owner.pStyleBuf == null)
		Owner.pStyleBuf = "";
	Owner.pStyleBuf += pStyText;
	return true;
}

/// <summary>
/// Reads the next text word into html.CurWord and WordLen, or hands off to ExtractHtmlControl for a
/// tag. Returns false at end of input with nothing read.
/// </summary>
internal bool GetHtmlWord(HtmlEngine.ClsHtmlIn html)
{	
char c = '\0', prevc = '\0';
int MaxWordLen = 300;
char[] xbuf = new char[MaxWordLen +1];
string s;
int xbufx, len, x, pos;
bool LBfnd = false;
// InTag carries over whether the previous token was a tag, and the lone-space check below uses it.
bool InTag = html.IsControlWord;
// DontLB starts from the pending line-break flag and is cleared when output is already buffered,
// so a pre-formatted newline is not skipped then.
bool DontLB = html.LineBreak;
bool GotSpecWord = false;
bool ChkSpec;
bool InField = false;

	if (html.OutBufLen > 0)
		DontLB = false;

	// Repeats only when a lone space word is suppressed below; every other path leaves through
	// return or the final break.
	for ( ; ; )
	{ // once for each character
	    if (html.eof)
			return false;

		html.GroupBegin = html.GroupEnd = html.SubEntry = false;
		html.IsControlWord = false;
		html.NewCharSet = Owner.DocWinCharSet;

		pos = html.GroupLevel;
		var pgr = html.group;
		html.CurWord = html.CtrlArgs = "";
		html.WordLen = 0;
		xbufx = 0;

		while (GetHtmlChar(html))
		{
			// Keeps 20 slots of headroom and grows by 100 at a time.
			if (xbufx + 20 > MaxWordLen)
			{ // enlarge tmp input word buffer & text word buffer
				MaxWordLen += 100;
				xbuf = ReAlloc(xbuf, MaxWordLen);
			}

			prevc = c;
			c = html.CurChar;
			// Control characters other than CR and LF are dropped here.
			if (c >= ' ' || c == '\n' || c == '\r')
			{
				if (c == '<')
				{ // check for '<'
					// For a '<' at the start of a word, it peeks past any line breaks at the next
					// character and pushes it back. It is a tag if that character is '/', '!', '?'
					// or a letter, or if the reader is inside a script or style section.
					if (xbufx == 0)
					{
						if (GetHtmlChar(html))
						{
							while (html.CurChar == '\r' || html.CurChar == '\n')
							{ // skip any line-feeds
								if (!GetHtmlChar(html))
									break;
							}
							PushHtmlChar (html);
							if (html.CurChar == '/' || html.CurChar == '!' ||
								(True(html.flags & (HFLAG_IN_SCRIPT | HFLAG_IN_STYLE))) ||
								(html.CurChar >= 'a' && html.CurChar <= 'z') ||
								(html.CurChar >= 'A' && html.CurChar <= 'Z') ||
								html.CurChar == '?')
							{ // control char sequence detected (properly open with '<')
								bool extract = true;
								// Inside script or style, only a case-insensitive "/script" or
								// "/style" after '<' counts as a tag. The test characters are
								// pushed back in reverse so the stack gives them back in their
								// original order.
								if (True(html.flags & (HFLAG_IN_SCRIPT | HFLAG_IN_STYLE)))
								{ // check for command / control ends after eating quantity of tokens
								string s2 = "";
								string ls;
									if (True(html.flags & HFLAG_IN_SCRIPT))
										ls = "/script";
									else // 8
										ls = "/style";
									len = ls.Length;
									for (x=0; x<len; x++)
									{ // build check string
										if (!GetHtmlChar(html))
											break;
										s2 += html.CurChar;
									}
									while (--x>=0)
									{ // push back chars onto input to try again since we ate them
										html.CurChar = s2[x];
										PushHtmlChar (html);
									}
									if (string.Compare (s2, ls, true) != 0)
									{ // did not match ending string, extract & return after no more ">"s follow
										extract = false;
									}
								}

								if (extract)
								{ // embed OR in-style/script contol detected
								// A comment tag returns with WordLen 0, so scanning goes on for
								// the next word instead of returning an empty token.
								bool ok = ExtractHtmlControl (html, null);
									if (!ok || html.WordLen > 0)
										return ok;
									continue;
								}
							}
						}
					}
					else
					{ // get this string back, since we only want to check it for field labels ("label:")
						// A '<' in the middle of a word is pushed back and ends the word, so the
						// next call handles it as a tag.
						PushHtmlChar (html);
						if (True(html.flags & (HFLAG_IN_SCRIPT | HFLAG_IN_STYLE)) && xbufx > 0)
							return true;	// because we want to begin processing at the current position
						break;
					}
				}

				if (!True(html.flags & (HFLAG_IN_SCRIPT | HFLAG_IN_STYLE)))
				{ // if not processing a style or script section
					// A leading '&' marks an entity word that ends at ';'. A '&' in the middle of
					// a word is pushed back so the entity starts a word of its own.
					if (c =='&')
					{
						if (xbufx == 0)
						{
							GotSpecWord = true;
						}
						else
						{
							PushHtmlChar (html);
							break;
						}
					}
					else if (c == ';')
					{
						if (GotSpecWord)
						{
							xbuf[xbufx] = c;
							xbufx++;
							break;
						}
					}
				}

				// Script text is added raw to CurWord and returned one line at a time.
				if (True(html.flags & HFLAG_IN_SCRIPT))
				{ // we are processing a script section
					html.CurWord += c;
					xbufx ++;
					if (c == '\n') // check for end of scanning, return so we can get next sentence
						return true;
				}
				else if (True(html.flags & HFLAG_IN_STYLE))
				{ // we are processing a style sheet (buffer up content as if it's another input stream)
					html.CurWord += c;
					xbufx ++;
					if (c == '\n')
					{ // return buffered style
						// Style lines have a CRLF ending cut and a space added, so "a{x}\r\n" is
						// returned as "a{x} ".
						if (xbufx-1 > 0 && html.CurWord[xbufx-2] == '\r')
						{ // convert '\r' '\n' to '\n'
							xbufx -= 2;
							html.CurWord = html.CurWord.Substring (0, xbufx);
						}
						html.CurWord += ' ';
						xbufx ++;
						return true;
					}
				}
				else
				{ // process the html content contained (source document)
					// A newline inside a textarea field sets InField, which keeps newlines and
					// stops spaces from ending the word.
					if (c == '\r' || c == '\n')
					{
						LBfnd = true;
						if (html.CurForm >= 0 && html.CurField >= 0)
						{
						HtmlEngine.ClsField pf = Owner.InField[html.CurField];
							if (pf.type == FTYPE_TEXTAREA)
								InField = true;
						}
						// In pre-formatted text, CR is skipped. LF becomes the "ssprebr" control
						// unless a line break was just issued, and if a word is pending, LF is
						// pushed back to end that word first.
						if (pgr[pos].InPreFormat)
						{
							if (c == '\r') // convert '\r' '\n' to '\n'
								continue; // get more chars
							if (DontLB)
							{ // we just issued a previous line break, don't issue another
								html.LineBreak = DontLB = false;
								continue; // get more chars
							}
							if (xbufx == 0)
							{
								return ExtractHtmlControl (html, "ssprebr");
							}
							else
							{
								PushHtmlChar (html);
								break;
							}
						}
						else if (!InField)
						{ // input data buffer has a newline somewhere
							// A newline is skipped before any non-space text is written or after a
							// space; otherwise it turns into the 0x15 marker.
							if (xbufx == 0 && !html.NonSpaceTextWritten)
								continue;
							if (prevc == ' ')
								continue; // get more chars
							c = (char) 0x15;
							html.DelDblSpace = true;
						}
					}

					if (c == '\t')
						 c = ' ';
				
				    // 0x15 is only set when InField is false, so this step turns it into a space.
				    // A control character survives only as a newline inside a textarea field.
				    if ((c <= 26))
				    {
				        if (!LBfnd || !InField)
				            c = ' ';
				    }

					xbuf[xbufx] = c;
					xbufx ++;

					DontLB = false;
					// A space ends the word and stays as its last character, except inside a
					// textarea field.
					if (c == ' ' && !InField)
					   break;
				} // end if processing html content
			} // end if c >= ' ' || c == '\n' || c == '\r'
		} // end while more chars

		if (html.eof && xbufx == 0)
			return false;

	    xbuf[xbufx] = (char) 0;

		// A newline in this word clears InTag, so the previous tag does not stop the
		// trailing-space check.
		if (LBfnd)
			InTag = false;

		// Skips a lone space when the previous word already ended in a space, or when a paragraph
		// or line has just ended with nothing pending. Owner flag HFLAG_PRESERVE_SPACES turns this suppression off.
		if (xbufx == 1 && xbuf[xbufx-1] == ' ' && !pgr[pos].InPreFormat)
		{ // for block making better.
			if (!True (Owner.HtsFlags & HFLAG_PRESERVE_SPACES))
			{
				len = html.PrevWord.Length;
				if (!InTag && len > 0)
				{
					if (html.PrevWord[len-1] == ' ')
						continue;
				}
				if (html.OutBufLen == 0 && (html.ParaEnded || html.LineBreak))
					continue;
			}
		}
		break;

	} // end for ever

	// Second pass: x reads xbuf and pos writes ar, so the output can be shorter than the input
	// when an entity is decoded.
	char[] ar = new char[xbufx + 1];
	for (x=pos=0; x<xbufx; x++, pos++)
	{ // convert special words (&amp;) to ansi chars
		if (xbuf[x] == '&')
		{
			// Looks for the closing ';'. Without one, the '&' is copied as a literal character.
			for (len=x+1; len<xbufx; len++)
			{
				if (xbuf[len] == ';')
					break;
			}
			if (len < xbufx)
			{ // found "&spec;"
			int NameLen, spos, sidx;
			char[] ars;
				NameLen = 0;
				spos = 0;
				ars = new char[len + 1];
				for (sidx=x+1; sidx < len; sidx++, spos++)
				{ // form spec string
					// Characters with value 21 are left out of the entity name. spos still counts
					// them, so the skip below covers the whole "&name;". For "&amp;", spos is 3
					// and x advances to the end.
					if (xbuf[sidx] != 21)
					{
						ars[NameLen] = xbuf[sidx];
						NameLen ++;
					}
				}
				s = new string(ars, 0, NameLen);
				if (OurCmp (s, "amp"))
					ar[pos] = '&';
				else if (OurCmp (s, "lt"))
					ar[pos] = '<';
				else if (OurCmp (s, "gt"))
					ar[pos] = '>';
				else if (OurCmp (s, "quot"))
					ar[pos] = '"';
				else if (OurCmp (s, "nbsp"))
					ar[pos] = (char) 0x0E;
				else if (SpecWordToAnsi (html, s, pos, ref ar))
				{ // it set fonts
					html.NewCharSet = 0;
				}
				else if (s.Length > 0 && s[0] == '#')
				{
					HtmlEngine.TempString = s.Substring (1);
				char wch = (char) ToInt (HtmlEngine.TempString);
					ChkSpec = false;
					if (wch == '\n' || wch == '\r')
					{
						if (html.CurForm >= 0 && html.CurField >= 0)
						{
						HtmlEngine.ClsField pf = Owner.InField[html.CurField];
							if (pf.type == FTYPE_TEXTAREA)
								ChkSpec = true;
						}
						if (!ChkSpec)
							wch = ' ';
					}
					else if (wch < ' ')
						wch = ' ';
					if (wch == 160)
						ar[pos] = (char) 0x0E;
					else
						ar[pos] = wch;
					html.NewCharSet = 0;
				}
				else
				{
					// For an unknown name only the '&' is copied, and the continue skips the
					// advance, so the name and ';' are copied as plain text afterwards.
					ar[pos] = xbuf[x];
					continue;
				}
				x += spos + 1;	// skip over the "&spec;" string in the source
			}
			else
				ar[pos] = xbuf[x];
		}
		else
		{ // move 1 char at a time, then space compress it
			c = xbuf[x];
			// A 0x15 marker is dropped at the start or after a space, because pos-- cancels the
			// loop's increment; otherwise it becomes a space.
			if (c == 21)
			{
				if (pos == 0 || ar[pos-1] == ' ')
				{
					pos --;
					continue;
				}
				else
					c = ' ';
			}
			ar[pos] = c;
		}
	}
	html.CurWord = new string (ar, 0, pos);
	html.WordLen = pos;
	html.PrevWord = html.CurWord;
	return true;
}

/// <summary>
/// Looks up SpecWord by exact, case-sensitive match in the SpcWord table and writes its SpcVal
/// character at CurWord[idx]. Returns false if no entry matches.
/// </summary>
internal bool SpecWordToAnsi (HtmlEngine.ClsHtmlIn html, string SpecWord, int idx, ref char[] CurWord)
{
	for (int i = 0; i < HtmlEngine.TotalSpcWords; i++)
	{
		if (HtmlEngine.SpcWord[i] == SpecWord)
		{
			CurWord[idx] = (char) HtmlEngine.SpcVal[i];
			return true;
		}
	}
	return false;
}
/// <summary>
/// Reads a tag after its '&lt;' up to '&gt;'. The first space splits the name, kept in cbuf, from
/// the arguments, kept in abuf, and x indexes whichever buffer is active. A non-empty CtrlWord,
/// such as "ssprebr", is used as the tag name without reading any input.
/// </summary>
internal bool ExtractHtmlControl(HtmlEngine.ClsHtmlIn html, string CtrlWord)
{
int x;
char c = '\0', prc = (char) 0, preprc = (char) 0;
int MaxWordLen = 300;
int MaxCtlLen = 300;
char[] cbuf = new char[MaxWordLen + 1];
char[] abuf = new char[MaxCtlLen + 1];
bool FullArg = false;
bool IsCommentTag = false;
bool InQuoteTag = false;
char WrapChar = '"';

	x = 0;
	html.CurWord = html.CtrlArgs = "";
	html.IsControlWord = true;
	if (CtrlWord != null && CtrlWord.Length > 0)
	{ // special handling of striped down (to save space) tag/control
		html.CurWord = CtrlWord;
		x = CtrlWord.Length;
	}
	else
	{ // do standard HTML word grab
		while (GetHtmlChar(html))
		{
			if (!FullArg && x + 20 > MaxWordLen)
			{ // enlarge tmp input word buffer & text word buffer
				MaxWordLen = x + 100;
				cbuf = ReAlloc(cbuf, MaxWordLen + 1);
			}
			if (FullArg && x + 20 > MaxCtlLen)
			{ // enlarge tmp input word buffer & text word buffer
				MaxCtlLen = x + 100;
				abuf = ReAlloc(abuf, MaxCtlLen + 1);
			}

			preprc = prc;
			prc = c;
			c = html.CurChar;
			// '>' ends the tag except inside a comment, which ends only at "-->" and comes back as
			// an empty non-control word.
			if (c == '>')
			{
				if (prc=='-' && preprc=='-')
				{
					if (IsCommentTag)
					{
						html.CurWord = html.CtrlArgs = "";
						html.WordLen = 0;
						html.IsControlWord = false;
						return true;
					}
				}
				else if (!IsCommentTag)
					break;
			}

			// Quote state only controls newline handling below; it does not hide a '>'.
			if (c == WrapChar && !InQuoteTag)
			{
				InQuoteTag = true;
			}
			else if (c == WrapChar)
			{
				if (InQuoteTag)
					InQuoteTag = false;
			}

			// A newline becomes a single space, and it is dropped at the start, after a space, or
			// inside quotes.
			if (c == '\r' || c == '\n')
			{
				if (x == 0 || prc == ' ' || InQuoteTag)
					continue;	// get the next character
				c = ' ';		// convert newlines to spaces
			}

			if (c == ' ' && !FullArg && !IsCommentTag)
			{ // we already have full command portion, store any args in next buffer
				html.CurWord = new string(cbuf, 0, x);
				html.WordLen = x;
				x = 0;
				FullArg = true;
				continue;
			}

			// Inside a comment nothing is stored, and control characters are always dropped.
			if (!IsCommentTag && c > 26)
			{
				if (FullArg)
					abuf[x] = c;
				else
					cbuf[x] = c;
				x ++;
			}

			// Once the name starts with "!--", the tag is treated as a comment.
			if (!IsCommentTag && x==3 && cbuf[0]=='!' && cbuf[1]=='-' && cbuf[2]=='-')
			{
				IsCommentTag = true;
			}
		}
		if (FullArg)
		{
			html.CtrlArgs = new string (abuf, 0, x);
		}
		else
		{
			html.CurWord = new string (cbuf, 0, x );
			html.WordLen = x;
		}
	}
	html.CurWord = html.CurWord.Trim();
	html.CtrlArgs = html.CtrlArgs.Trim();

	// "</p>" sets GroupEnd and leaves CurWord as "p"; any other tag begins a group.
	if (html.CurWord[0] == '/')
	{ // control group end
		html.GroupEnd = true;
		html.CurWord = html.CurWord.Substring (1);
	}
	else
	{ // control group begin
		html.GroupBegin = true;
	}

	if (html.GroupBegin)
	{ // check for and strip off any "/" on the ctrl args end
		// A trailing '/' marks a self-closing tag. "<br/>" sets both flags with CurWord "br", and
		// for a tag with arguments the slash is removed from CtrlArgs.
		if (FullArg)
		{
			x = html.CtrlArgs.Length;
			if (x > 0 && html.CtrlArgs[x-1] == '/')
			{
				html.GroupEnd = true;
				x --;
				html.CtrlArgs = html.CtrlArgs.Substring (0, x);
			}
		}
		else
		{
			x = html.CurWord.Length;
			if (x > 0 && html.CurWord[x-1] == '/')
			{
				html.GroupEnd = true;
				x --;
				html.CurWord = html.CurWord.Substring (0, x);
			}
		}
	}

	// Pending text is sent before the new group starts, then the parent group's state is copied
	// one level down so the tag inherits it.
	if (html.GroupBegin)
	{
		if (!SendHtmlText (html))
			return false;
	    if (html.GroupLevel >= MAX_HTML_GROUPS)
			return PrintError ("Ran out of Group Table for HTML data (GetHtmlWord).", HERR_MEM);
		html.GroupLevel ++;
		if (html.GroupLevel > 0)
			html.group[html.GroupLevel] = html.group[html.GroupLevel-1].Copy();
		html.group[html.GroupLevel].ControlCount = 0;
	}
	// Counts both begin and end controls against the current group.
	html.group[html.GroupLevel].ControlCount ++;

	return true;
}

/// <summary>
/// Reads the next character into html.CurChar. Pushed-back characters come first, then the file
/// buffer, then the in-memory buffer, and FilePos advances on each read.
/// </summary>
internal bool GetHtmlChar(HtmlEngine.ClsHtmlIn html)
{
	if(html.StackLen > 0)
	{ // get pushed back character & return
		html.StackLen--;
		html.CurChar = html.stack[html.StackLen];
		html.FilePos++;
		return true;
	}
	html.eof = false;
	if(html.hFile != null)
	{ // general text file references

	    if(html.TextIndex < html.TextLen)
		{
			html.CurChar = html.text[html.TextIndex];
			html.TextIndex++;
			html.FilePos++;
			return true;
		}
		// Refills the buffer from hFile, turning each byte into the char with the same code value
		// with no text decoding. A read of zero bytes marks eof.
		var asciiVal = new byte[html.text.Length];
		html.TextLen = html.hFile.Read(asciiVal, 0, html.text.Length);
	    for (int x = 0; x < html.TextLen; x++)
			html.text[x] = (char) asciiVal[x];
		if(html.TextLen == 0)
		{
			html.eof = true;
			return false;
		}
		html.TextIndex = 0;
		html.CurChar = html.text[html.TextIndex];
		html.TextIndex++;
		html.FilePos++;
		return true;
	}

	// Only a non-negative BufLen is checked against BufIndex to set eof.
	if (html.BufLen >= 0)
	{
		if (html.BufIndex >= html.BufLen)
		{
			html.eof = true;
			return false;
		}
	}
	html.CurChar = html.buf[html.BufIndex];
	html.BufIndex ++;
	html.FilePos ++;

	return true;
}

/// <summary>
/// The stack is last-in first-out, so characters pushed in reverse come back in their original
/// order. FilePos is stepped back to match, and a full stack reports a memory error.
/// </summary>
internal bool PushHtmlChar (HtmlEngine.ClsHtmlIn html)
{ // store the character for emptying later
	if (html.StackLen >= html.stack.Length)
		return PrintError("Out of HTML character stack.", HERR_MEM);
	html.stack[html.StackLen] = html.CurChar;
	html.StackLen = html.StackLen + 1;
	html.FilePos = html.FilePos - 1;
	return true;
} /* PushHtmlChar */

    }
}
