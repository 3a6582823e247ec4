/*
 * Reads HTML from a local file, from an HTTP source fetched into a temporary file, or from an
 * in-memory string, and feeds each token to ProcessHtmlControl in a loop. When a table row or cell
 * opening is missing, the loop inserts a synthetic tr or td tag first. Helpers parse tag
 * attributes (name=value) and inline style declarations (name:value;) and cache the pairs of the
 * last argument string; SizeToTwips turns lengths into twips. ExtractHtmlIndent builds on these to
 * set indents, paragraph spacing and border flags on the current group. SetFakeTag and
 * ResetFakeTag share one save slot in Owner.SaveHtml, so they must be used as a pair around a
 * single ProcessHtmlControl call.
 */
namespace CalvoTia.HT {
internal partial class HtmlReader:HtmlImportOp
{

/// <summary>
/// Converts a length to twips (1/1440 inch). It skips to the first digit, sign or dot, takes the
/// token up to the next space, and picks the conversion from the token's last two characters.
/// Returns 0 when no numeric character is found. With HandlePercentage set, "50%" returns -50 and
/// sets pIsPercentage; values below 1 become -1, so callers negate the result to get the
/// percentage.
/// </summary>
internal int SizeToTwips(string size, bool horz, bool HandlePercentage, ref bool pIsPercentage)
{
int i, j, k, len, value, n1;
string units;

pIsPercentage = false;
len = size.Length;
for (i=0; i < len; i++)
   {
    if (size[i] >= '0' && size[i] <= '9' || 
        size[i] == '.' || size[i] == '-' || size[i] == '+')
      {
       break;
      }
   }
if (i == len)
  {
   return 0;
  }
j = i;
for (; i < len; i++)
   {
    if (size[i] == ' ')
      {
       break;
      }
   }
k = i;
HtmlEngine.TempString1 = size.Substring(j, k-j);
HtmlEngine.TempString1.ToUpper();
len = HtmlEngine.TempString1.Length;
if (len > 1) {
 if (HtmlEngine.TempString1[len-1] == '%') {
   if (HandlePercentage) {
     HtmlEngine.TempString1 = HtmlEngine.TempString1.Substring(0, len-1);
     n1 = ToInt(HtmlEngine.TempString1);
     if (n1 < 1)
       n1 = 1;
     pIsPercentage = true;
     return -n1;
   }
 }
}
// Units are checked only for tokens longer than two characters. Worked values: "12pt" gives 12*20
// = 240, "1in" gives 1440, "10mm" gives 10*1440/25 = 576, "2cm" gives 2*14400/25 = 1152.
if (len > 2)
   {
    if (len  >= 2)
       units = HtmlEngine.TempString1.Substring(len-2);
	else
	   units = "";
    if (OurCmp(units, "pt")) {
       HtmlEngine.TempString1 = HtmlEngine.TempString1.Substring(0, len-2);
       value = (int)(ToDouble(HtmlEngine.TempString1) * 20);
    }
    else if (OurCmp(units, "pi")) {
       HtmlEngine.TempString1 = HtmlEngine.TempString1.Substring(0, len-2);
       // One pica is taken as 12 points, so "2pi" gives 2*12*20 = 480.
       value = ToInt(HtmlEngine.TempString1) * 12 * 20;
    }
    else if (OurCmp(units, "in")) {
       HtmlEngine.TempString1 = HtmlEngine.TempString1.Substring(0, len-2);
       value = (int)(ToDouble(HtmlEngine.TempString1) * 1440);
    }
    else if (OurCmp(units, "mm")) {
       HtmlEngine.TempString1 = HtmlEngine.TempString1.Substring(0, len-2);
       value = (int)(ToDouble(HtmlEngine.TempString1) * 1440/25);
    }
    else if (OurCmp(units, "cm")) {
       HtmlEngine.TempString1 = HtmlEngine.TempString1.Substring(0, len-2);
       value = (int)(ToDouble(HtmlEngine.TempString1) * 1440*10/25);
    }
    else if (OurCmp(units, "em")) {
       HtmlEngine.TempString1 = HtmlEngine.TempString1.Substring(0, len-2);
       // One em is taken as 12 points, so "2em" gives 480 twips, the same as picas.
       value = ToInt(HtmlEngine.TempString1) * 12*20;
    }
    else if (OurCmp(units, "px")) {
       HtmlEngine.TempString1 = HtmlEngine.TempString1.Substring(0, len-2);
       n1 = ToInt(HtmlEngine.TempString1);
       if (horz)
          value = ScrToTwipsX(n1);
       else
          value = ScrToTwipsY(n1);
    }
    else {
       // A token with no known suffix, such as "100", is treated as screen pixels on the axis
       // chosen by horz.
       n1 = ToInt(HtmlEngine.TempString1);
       if (horz)
          value = ScrToTwipsX(n1);
       else
          value = ScrToTwipsY(n1);

    }
   }
   else {
       n1 = ToInt(HtmlEngine.TempString1);
       if (horz)
          value = ScrToTwipsX(n1);
       else
          value = ScrToTwipsY(n1);
   }

   return value;
}

internal bool ExtractSpanStyleAttrib(string args, string locate, out string OutText)
{
   return ExtractHtmlAttrib2(args, locate, out OutText, ':', ';');
}

internal bool ExtractHtmlAttrib(string args, string locate, out string OutText)
{
   return ExtractHtmlAttrib2(args, locate, out OutText, '=', '\0');
}

/// <summary>
/// Parses the whole args string once, storing up to 29 name/value pairs in AttrString/AttrValue
/// along with the args and separators used. Later lookups on the same string then skip the parse.
/// </summary>
internal bool ExtractHtmlAttrib2(string args, string locate, out string OutText, char AssignChar, char delim)
{
   string	 CurWord;
   string    outstr = "";
   OutText = "";
   int skip, i;
   bool b = false;

   
   // The cache is used only when args and both separator characters match the last parse. If the
   // table filled up to 29 entries, AttrCount < 29 fails and the string is parsed again, so pairs
   // beyond the 29th can still be found.
   if (args == AttrArgs && AttrAssignChar == AssignChar && AttrDelim == delim && AttrCount < 29) {
		// We can use our cached attrib data!
		for (i=0; i < AttrCount; i++) {
		   if (string.Compare(locate, AttrString[i], true) == 0) {
		     OutText = AttrValue[i];
			 return true;
		   }
		}
		return false;
   }
   AttrArgs = args;
   AttrAssignChar = AssignChar;
   AttrDelim = delim;
   AttrCount = 0;

   int pos = 0;

   // ExtractNextPair returns how many characters it consumed, and returns 0 only for an empty or
   // all-space remainder. That 0 ends the loop.
   while ((skip = ExtractNextPair(args.Substring(pos), out CurWord, out OutText, AssignChar, delim)) > 0) {
         if (AttrCount + 1 < 30) {
            AttrString[AttrCount] = CurWord;
            AttrValue[AttrCount] = OutText;
            AttrCount++;
         }
         // The first pair whose name matches wins; later duplicates are still cached but don't
         // replace outstr.
         if (!b) {
           if (OurCmp(CurWord, locate)) {
             outstr = OutText;
             b = true;
           }
         }
         pos = pos + skip;
   }

   if (b) {
      OutText = outstr;
      return true;
   }

   OutText = "";
   return false;
}

/// <summary>
/// Parses one pair from the start of str and returns the index just past it. The name ends at
/// AssignChar, '=' or a space. A bare name such as "checked id=x" yields CurWord "checked", an
/// empty value, and returns 8, the index of 'i', so the next call starts at the following pair.
/// </summary>
internal int ExtractNextPair(string str, out string CurWord, out string value, char AssignChar, char delim)
{
int i = 0;
int j, k, n;
char Ch = HtmlEngine.QUOTE;
char Ch2 = '\'';
char TerminateChar = '\0';
bool bQuote = false;

CurWord = value = "";


j = str.Length;
if (j == 0)
   return 0;


while (i < j && str[i] == ' ')
     i++;
if (i == j)
   return 0;
k = i;
while (i < j && str[i] != AssignChar && str[i] != '=' && str[i] != ' ')
    i++;
n = i - k;
CurWord = str.Substring(k, n);
if (i == j)
   return i;

while (i < j && str[i] == ' ')
     i++;

if (i == j)
   return i;

if (str[i] != AssignChar && str[i] != '=')
      return i;

i++;

while (i < j && str[i] == ' ')
    i++;
if (i == j)
   return i;

// A quoted value runs to the matching quote and may hold spaces or the delimiter. Unquoted values
// end at a space when there is no delimiter, or at the delimiter otherwise, less the spaces before
// it: "color: red ;" gives "red".
if (str[i] == Ch || str[i] == Ch2) {
	bQuote = true;
	TerminateChar = str[i];
    i++;
}
k = i;

// An unquoted value has TerminateChar '\0', so only the space/delimiter test inside can stop it
// before the end of the string.
while (i < j && str[i] != TerminateChar) {
     if (!bQuote) {
     if ((delim == '\0' && str[i] == ' ') || str[i] == delim)
   	      break;
	 }
    i++;
	}
 n = i - k;
value = str.Substring(k, n);
if (!bQuote)
   value = value.TrimEnd(' ');

// Consumes the closing quote, or else the delimiter, so the next call starts after it.
if (i < j && str[i] == TerminateChar)
    i++;
else if (i < j && delim != '\0' && str[i] == delim)
    i++;

return  i;
}

/// <summary>
/// Finds the first word that begins with a digit and measures it. For example, "solid 2px red"
/// passes "2px red", and SizeToTwips reads only "2px". "none", or no digit-led word, gives 0.
/// Percentages are not handled; HtmlEngine.SkipBool just receives the unused flag.
/// </summary>
internal int ExtractBorderWidth(HtmlEngine.ClsHtmlIn html, string BorderWidth)
{
int i, n;
int width = 0;

  if (OurCmp(BorderWidth, "none")) {
      width = 0;
  }
  else {
     n = BorderWidth.Length;
     for (i=0; i < n; i++) {
       if (i == 0 || BorderWidth[i-1] == ' ') {
          char Ch = BorderWidth[i];
          if (Ch >= '0' && Ch <= '9')
             break;
       }
     }
     if (i < n) {
       width = SizeToTwips(BorderWidth.Substring(i), true, false, ref HtmlEngine.SkipBool);
     }
  }
  return width;
}
  

/// <summary>
/// Reads margin, text-indent, padding-left and border properties from a style string. Indents go to
/// the out parameters, while spacing and border flags go directly onto the current group. Returns
/// true in every case.
/// </summary>
internal bool ExtractHtmlIndent(HtmlEngine.ClsHtmlIn html, string style, out int pLeftIndent, out int pRightIndent, out int pFirstIndent, out int pPaddingLeft)
{
string border;
string[] margins;
int width;
int i, val;
bool IsPercentage = false;

 pLeftIndent = pRightIndent = pFirstIndent = pPaddingLeft = 0;
 // The space-before/after "used" flags are cleared first, so only margins present in this style
 // mark them as set.
 HtmlEngine.ResetUintFlag(ref html.group[html.GroupLevel].GrpStyPropUsed, HtmlEngine.SPROP_SPACE_BEF | HtmlEngine.SPROP_SPACE_AFT);
 if (ExtractSpanStyleAttrib(style, "margin-left", out HtmlEngine.TempString)) {
    val = SizeToTwips(HtmlEngine.TempString, true, true, ref IsPercentage);
    if (IsPercentage) {
   	  // SizeToTwips returned a negative percentage, so -val * WinWidth/100 gives pixels of the
   	  // window width before conversion. For example, "10%" with WinWidth 800 gives 80 pixels.
   	  // Vertical margins use this horizontal base too.
   	  val = unchecked((-val) * html.WinWidth/100);
    	val = ScrToTwipsX(val);
    }
    pLeftIndent = val;
 }
 if (ExtractSpanStyleAttrib(style, "margin-right", out HtmlEngine.TempString)) {
    val = SizeToTwips(HtmlEngine.TempString, true, true, ref IsPercentage);
    if (IsPercentage) {
   	  val = unchecked((-val) * html.WinWidth/100);
    	val = ScrToTwipsX(val);
    }
    pRightIndent = val;
 }

 if (ExtractSpanStyleAttrib(style, "margin-top", out HtmlEngine.TempString)) {
    val = SizeToTwips(HtmlEngine.TempString, true, true, ref IsPercentage);
    if (IsPercentage) {
   	  val = unchecked((-val) * html.WinWidth/100);
    	val = ScrToTwipsX(val);
    }
    html.group[html.GroupLevel].SpaceBefore = val;
	html.group[html.GroupLevel].GrpStyPropUsed |= HtmlEngine.SPROP_SPACE_BEF;
 }

 if (ExtractSpanStyleAttrib(style, "margin-bottom", out HtmlEngine.TempString)) {
    val = SizeToTwips(HtmlEngine.TempString, true, true, ref IsPercentage);
    if (IsPercentage) {
   	  val = unchecked((-val) * html.WinWidth/100);
    	val = ScrToTwipsX(val);
    }
    html.group[html.GroupLevel].SpaceAfter = val;
	html.group[html.GroupLevel].GrpStyPropUsed |= HtmlEngine.SPROP_SPACE_AFT;
 }

 // The shorthand is applied only with exactly four space-separated values, in top, right, bottom,
 // left order. It overrides any longhand margins read above; other value counts are ignored.
 if (ExtractSpanStyleAttrib(style, "margin", out HtmlEngine.TempString)) {
    margins = HtmlEngine.TempString.Split(' ');
    if (margins.Length == 4) {
       for (i=0; i < 4; i++) {
    		val = SizeToTwips(margins[i], true, true, ref IsPercentage);
   			if (IsPercentage) {
   				val = unchecked((-val) * html.WinWidth/100);
    			val = ScrToTwipsX(val);
    		}
    		if (i == 0) {
   				html.group[html.GroupLevel].SpaceBefore = val;
				html.group[html.GroupLevel].GrpStyPropUsed |= HtmlEngine.SPROP_SPACE_BEF;
		    }
    		else if (i == 1) {
       			pRightIndent = val;
    		}
    		else if (i == 2) {
   				html.group[html.GroupLevel].SpaceAfter = val;
				html.group[html.GroupLevel].GrpStyPropUsed |= HtmlEngine.SPROP_SPACE_AFT;
		    }
    		else if (i == 3) {
       			pLeftIndent = val;
    		}
       }
    }
 }

 if (ExtractSpanStyleAttrib(style, "text-indent", out HtmlEngine.TempString)) {
    val = SizeToTwips(HtmlEngine.TempString, true, true, ref IsPercentage);
    if (IsPercentage) {
   	  val = unchecked((-val) * html.WinWidth/100);
    	val = ScrToTwipsX(val);
    }
    pFirstIndent = val;
 }

 if (ExtractSpanStyleAttrib(style, "padding-left", out HtmlEngine.TempString)) {
    val = SizeToTwips(HtmlEngine.TempString, true, true, ref IsPercentage);
    if (IsPercentage) {
   	  val = unchecked((-val) * html.WinWidth/100);
    	val = ScrToTwipsX(val);
    }
    pPaddingLeft = val;
 }

  // The side bits here are 0x10 top, 0x20 bottom, 0x40 left and 0x80 right. "border" sets all four
  // plus 0x10000. Flags are only ever added, so a zero-width side property does not clear a bit
  // set earlier.
  if (ExtractSpanStyleAttrib(style, "border", out border)) {
    	width = ExtractBorderWidth(html, border);
		if (width > 0) {
			html.group[html.GroupLevel].ParaFlags |= 0x100F0;
		}
  }
  if (ExtractSpanStyleAttrib(style, "border-top", out border)) {
    	width = ExtractBorderWidth(html, border);
		if (width > 0) {
			html.group[html.GroupLevel].ParaFlags |= 0x10;
		}
  }
  if (ExtractSpanStyleAttrib(style, "border-bottom", out border)) {
    	width = ExtractBorderWidth(html, border);
		if (width > 0) {
			html.group[html.GroupLevel].ParaFlags |= 0x20;
		}
  }
  if (ExtractSpanStyleAttrib(style, "border-left", out border)) {
    	width = ExtractBorderWidth(html, border);
		if (width > 0) {
			html.group[html.GroupLevel].ParaFlags |= 0x40;
		}
  }
  if (ExtractSpanStyleAttrib(style, "border-right", out border)) {
    	width = ExtractBorderWidth(html, border);
		if (width > 0) {
			html.group[html.GroupLevel].ParaFlags |= 0x80;
		}
  }
    
  return true;
}

/// <summary>
/// Returns true for non-empty text and for the tags p, br, hr, img, ul and ol, plus td/th when the
/// token is not a group opening. HtsRead uses this to decide whether a table needs a synthetic tr
/// or td before the token.
/// </summary>
internal bool HtmlIsTextWord(HtmlEngine.ClsHtmlIn html)
{
    if (!html.IsControlWord) {
		return html.CurWord.Length > 0;
	}
	else {
   		if (OurCmp(html.CurWord, "p")) {
        	return true;
		}
   		if (OurCmp(html.CurWord, "br")) {
        	return true;
		}
   		if (OurCmp(html.CurWord, "hr")) {
        	return true;
		}
   		if (OurCmp(html.CurWord, "img")) {
        	return true;
		}
   		if (OurCmp(html.CurWord, "ul")) {
        	return true;
		}
   		if (OurCmp(html.CurWord, "ol")) {
        	return true;
		}
   		if (OurCmp(html.CurWord, "td") && !html.GroupBegin) {
        	return true;
		}
   		if (OurCmp(html.CurWord, "th") && !html.GroupBegin) {
        	return true;
		}
	}
	return false;

}

public bool HtsRead(int input, string pInFile, string HtmlData, string dest)
{
System.IO.FileStream hInputFile = null;
HtmlEngine.ClsHtmlIn html = null;
HtmlEngine.ClsHtmlGroup[] group = null;
HtmlEngine.StrStackFont[] StackFont = null;
CalvoTia.TE.TextControl.StrTerField TerField;
bool result = true;
bool isHttp = false;
bool aborted = false;
int err;
bool beginGroup;
string lastword; 
string outTempName = "";
string InFile;
char[] InBuffer = null;
int InLen = 0;


   if (!DrawEval())
      return false;

   // With a target frame set, the read is handed to the window GetWindowPointer returns, unless
   // that is this same window.
   if (Owner.TargetFrame != "") {
      HtmlWindow g = GetWindowPointer(true);
      if (g != Owner) {
        return g.HtsRead(input, pInFile, HtmlData, dest);
      }
   }    

   if (input == HtmlEngine.HTML_FILE) {
      InFile = pInFile;	
      InFile = InFile.Trim();
      if (InFile.Length == 0)
	     return false;
      isHttp = Owner.HtsIsHttpFile(InFile);
	  if (isHttp) {
         // Remote content is downloaded to DefBasePictFile + "TMP.HTM". The isHttp flag makes sure
         // that file is deleted after parsing.
         outTempName = HtmlEngine.DefBasePictFile;
         outTempName += "TMP.HTM";
	     if (!Owner.HtsInternetGet(InFile, outTempName, true)) 
	        return false;
      }
	  else if (Owner.HtsIsHttpFile(Owner.FileName) && !Owner.HtsIsLocalFile(pInFile)) {
	    isHttp = true;
	    MakeHttpPath(Owner.FileName, pInFile, out InFile);
        outTempName = HtmlEngine.DefBasePictFile;
        outTempName += "TMP.HTM";
	    if (!Owner.HtsInternetGet(InFile, outTempName, true)) 
	       return false;
	  }
	  else {
		outTempName = InFile;
      }
      try	{
		// Only IOException is caught here; on that the read returns false before any parser state
		// is built.
		hInputFile = new System.IO.FileStream(outTempName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
      }
      catch (System.IO.IOException)
	  {
	    return false;
      }
      Owner.FileName = InFile;
   }
   else {
      InBuffer = HtmlData.ToCharArray();
      InLen = HtmlData.Length;
      if (False(True(Owner.HtsOpFlags & 1)))
        Owner.FileName = "";
   }

   TextEditor.TerGetReadOnly();

   html = new HtmlEngine.ClsHtmlIn();
   html.InBody = true;
   html.ParaEnded = true;
   html.dest = dest;
   html.CurForm = -1;
   html.CurField = -1;
   html.IgnoreText = false;
   html.BltColor = CalvoTia.TE.TextControl.CLR_BLACK;
   html.BltSize = Owner.HtsFont[0].PointSize;
   html.BltFontFace = "";
   html.BltStyle = 0;
   html.CurCharSet = html.NewCharSet = Owner.DocWinCharSet;
   html.PrevWord = "";
   TextEditor.GetTerFields(out TerField);
   // The window width is kept as the base for percentage margins in ExtractHtmlIndent.
   html.WinWidth = TerField.TerWinRect.Width;
   Owner.SaveHtml = new HtmlEngine.ClsSaveHtml();

   if (input == HtmlEngine.HTML_FILE) {
      html.hFile = hInputFile;
   }
   else {
      html.buf = InBuffer;
      html.BufLen = InLen;
      html.hFile = null;
   }

   html.group = group = new HtmlEngine.ClsHtmlGroup[HtmlEngine.MAX_HTML_GROUPS];
   for (int i=0; i < HtmlEngine.MAX_HTML_GROUPS; i++)
      group[i] = new HtmlEngine.ClsHtmlGroup();
    
   group[0].html = html;
   group[0].TextBkColor = System.Drawing.Color.White;
   group[0].ParaBkColor = System.Drawing.Color.White;
   group[0].EleClass = "";
   group[0].EleName = "";
   group[0].StyId = -1;

   html.StackFont = StackFont = new HtmlEngine.StrStackFont[100];
   for (int i=0; i < 100; i++)
      StackFont[0] = new HtmlEngine.StrStackFont().init();
   html.LastStackFont = -1;

   BuildWinObject();
   // If HTML_BEGIN fails, the token loop is skipped, but the table cleanup, HTML_END and file
   // cleanup below still run.
   if (ImportHtmlData(HtmlEngine.HTML_BEGIN, group[html.GroupLevel], group[html.GroupLevel], null)) {
     result = true;
     // lastword and beginGroup capture the previous token before GetHtmlWord advances, so the
     // checks below can compare the previous tag with the new one.
     do {
        if (html.IsControlWord) {
           lastword = html.CurWord;
		}
        else {
           lastword = "";
		}
        beginGroup = html.GroupBegin;

		if (!GetHtmlWord(html)) {
            break;
		}

		// After an opening table, any following token except tr gets a synthetic opening tr first.
		// lastword then becomes "tr", so the next block can add a td as well. For example,
		// "<table>x" gets a fake tr and then a fake td before the text, while "<table><td>" gets
		// only the tr.
		if (OurCmp(lastword, "table")) {
		  if (beginGroup && html.InTable && 
		  	string.Compare(html.CurWord, "tr", true) != 0) {
			if (HtmlIsTextWord(html) || 
		        (html.IsControlWord && OurCmp(html.CurWord, "td")) ||
		        (html.IsControlWord && OurCmp(html.CurWord, "table") && html.GroupBegin) ) {
		       // top level try to be neat and add TR command if necessary
			   SetFakeTag(html, "tr", true);
		       err = ProcessHtmlControl(html, group, StackFont);
		       if (err == 1)
		          break;	// parse end w/o error
		       if (err == 2) {
		          aborted = true;	// hard error
		          break;
		       }
			   ResetFakeTag(html);
			   lastword = "tr";
			   beginGroup = true;
			  }
		  }
		}

		// A td, or a nested table opening, that follows a non-opening tr token gets a synthetic
		// opening tr processed ahead of it.
		if (OurCmp(lastword, "tr") && !beginGroup &&
		   html.InTable && string.Compare(html.CurWord, "tr", true) != 0)
		  {
		  if ((html.IsControlWord && OurCmp(html.CurWord, "td")) ||
		      (html.IsControlWord && OurCmp(html.CurWord, "table") && html.GroupBegin) ) {
		       // terminate preceding TR
			   SetFakeTag(html, "tr", true);
		       err = ProcessHtmlControl(html, group, StackFont);
		       if (err == 1)
		          break;	// parse end w/o error
		       if (err == 2) {
		          aborted = true;	// hard error
		          break;
		       }
			   ResetFakeTag(html);
			   lastword = "tr";
			   beginGroup = true;
		  }
		}	
		// Right after an opening tr, text or a tag other than td/th gets a synthetic opening td.
		if (OurCmp(lastword, "tr")) {
		  if (beginGroup && html.InTable && 
		  											string.Compare(html.CurWord, "td", true) != 0 && string.Compare(html.CurWord, "th", true) != 0) {
		       if (HtmlIsTextWord(html) || 
		           (html.IsControlWord && OurCmp(html.CurWord, "tr")) ||
		           (html.IsControlWord && OurCmp(html.CurWord, "table") && html.GroupBegin) ) {
		            // top level try to be neat and add TD command if necessary
			        SetFakeTag(html, "td", true);
		            err = ProcessHtmlControl(html, group, StackFont);
		            if (err == 1)
		               break;	// parse end w/o error
		            if (err == 2) {
		               aborted = true;	// hard error
		               break;
		            }
			   ResetFakeTag(html);
			   lastword = "td";
			   beginGroup = true;
		  }
		  }
		}
		  
   		// err 1 ends the parse normally, err 2 stops it as aborted, and any other value continues
   		// with the next token.
   		err = ProcessHtmlControl(html, group, StackFont);
   		if (err == 1) 
           	break;	// parse end w/o error
   		if (err == 2)
   			aborted = true;
	} while (!aborted);
   if (aborted) {
      // An abort shows a message and prints the parser position and current token; result is still
      // returned as true.
      ShowMessage("Read aborted", null, System.Windows.Forms.MessageBoxButtons.OK);
      OurPrintf("pos: ", html.FilePos, "control: ", html.IsControlWord, "beg group:", html.GroupBegin, "end group: ",
                 html.GroupEnd, " word: ", html.CurWord, " word len", html.WordLen);
   }
   }

   SendHtmlText(html);
   // Tables left open by unterminated markup are closed before the end-of-document step.
   while (html.InTable)
      TerminateTable(html);
   ImportHtmlData(HtmlEngine.HTML_END, group[0], group[0], null);
   if (hInputFile != null)
     hInputFile.Close();
   if (isHttp) {
      System.IO.File.Delete(outTempName);
   }
   StackFont = null;
   group = null;
   html = null;

   return result;
}

/// <summary>
/// Saves the current token's fields into Owner.SaveHtml and replaces them with a bare tag that has
/// no arguments. There is only one save slot, so ResetFakeTag must run before the next SetFakeTag,
/// or the real token is lost.
/// </summary>
internal bool SetFakeTag(HtmlEngine.ClsHtmlIn html, string FakeTag, bool FakeTagBegin)
{
 	Owner.SaveHtml.CurWord = html.CurWord;
   	Owner.SaveHtml.CtrlArgs = html.CtrlArgs;
   	Owner.SaveHtml.GroupBegin = html.GroupBegin;
   	Owner.SaveHtml.GroupEnd = html.GroupEnd;
   	Owner.SaveHtml.IsControlWord = html.IsControlWord;
   	html.CurWord = FakeTag;
   	html.IsControlWord = true;
   	html.CtrlArgs = "";
   	html.GroupBegin = FakeTagBegin;
    html.GroupEnd = !FakeTagBegin;
	return true;
}
/// <summary>
/// Restores the token saved by SetFakeTag, so the real token is processed next, after the synthetic
/// one.
/// </summary>
internal bool ResetFakeTag(HtmlEngine.ClsHtmlIn html)
{
   	html.CurWord = Owner.SaveHtml.CurWord;
   	html.CtrlArgs = Owner.SaveHtml.CtrlArgs;
   	html.GroupBegin = Owner.SaveHtml.GroupBegin;
   	html.GroupEnd = Owner.SaveHtml.GroupEnd;
	html.IsControlWord = Owner.SaveHtml.IsControlWord;
	return true;
}
} //end HtmlReader
} //end ns
