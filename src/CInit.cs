/*
 * Sets up and tears down the shared and per-window state of an HTML viewing window built on a text
 * control. CommonInit fills process-wide tables (font sizes, style names, charset pairs, named
 * character references) once, guarded by HtmlEngine.GlbInitDone. HtsInit calls CommonInit first,
 * then copies the global flags into the window and configures the control, fonts, root frame,
 * screen metrics and script. TernClosing, HtsClearWindow, ResetForms and DestroyFrameWindows undo
 * that per-window state, and frame teardown recurses through nested frame sets. CheckEval and
 * HtsSetLicenseKey decide between licensed and evaluation mode, keeping the evaluation start date
 * in the current user's registry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CalvoTia.TE;

namespace CalvoTia.HT 		/* HTN Initialization, Closing Functions */
{
/// <summary>
/// Operations run for one owning window, reached through Owner, and its text control, reached
/// through tern. Per-window state written here lives on Owner, while the tables written by
/// CommonInit live in static HtmlEngine fields shared by every window.
/// </summary>
internal class CInit : HtmlImportOp
  {
  /// <summary>
  /// Only forwards the window to the HtmlImportOp base; the window's fields are not set up until
  /// HtsInit runs.
  /// </summary>
  internal CInit (HtmlWindow Htn) : base (Htn)
    {
    }

  /// <summary>
  /// Fills the process-wide lookup tables once. The early return on GlbInitDone and the flag being
  /// set as the last step make repeat calls no-ops. Because the flag is set only after CheckEval
  /// returns, an exception anywhere earlier leaves it false, and the next call rebuilds everything.
  /// </summary>
  internal void CommonInit ()
    {
    int n;
    if (HtmlEngine.GlbInitDone)
      return;
    // The count of entries in HtmlEngine.OpenHtn starts at zero; TernClosing scans OpenHtn only up
    // to this count.
    HtmlEngine.TotalOpenWins = 0;

    // Default global flag bits. HtsInit copies this value into each window's HtsFlags, so a window
    // created later sees a changed global value, while existing windows keep their own copy.
    HtmlEngine.HtsGlbFlags = 0x3000400;

    HtmlEngine.HtsGlbFlags2 = HFLAG2_DOCTYPE;
    HtmlEngine.DefBasePictFile = "HTS_";
    HtmlEngine.DownloadDir = "";

    HtmlEngine.TotalCache = 0;

    // Seven ascending point sizes, from 8 at index 0 to 36 at index 6.
    HtmlEngine.FontSize [0] = 8;
    HtmlEngine.FontSize [1] = 10;
    HtmlEngine.FontSize [2] = 11;
    HtmlEngine.FontSize [3] = 14;
    HtmlEngine.FontSize [4] = 17;
    HtmlEngine.FontSize [5] = 24;
    HtmlEngine.FontSize [6] = 36;

    // Display names for each font style slot, keyed by the same FONT_ constants that index
    // Owner.HtsFont in HtsInit.
    HtmlEngine.FontDesc [FONT_TEXT] = "Body Text";
    HtmlEngine.FontDesc [FONT_H1] = "Header 1";
    HtmlEngine.FontDesc [FONT_H2] = "Header 2";
    HtmlEngine.FontDesc [FONT_H3] = "Header 3";
    HtmlEngine.FontDesc [FONT_H4] = "Header 4";
    HtmlEngine.FontDesc [FONT_H5] = "Header 5";
    HtmlEngine.FontDesc [FONT_H6] = "Header 6";
    HtmlEngine.FontDesc [FONT_H7] = "Header 7";
    HtmlEngine.FontDesc [FONT_ADDRESS] = "Address";
    HtmlEngine.FontDesc [FONT_QUOTE] = "Block Quote";
    HtmlEngine.FontDesc [FONT_MENU] = "Menu List";
    HtmlEngine.FontDesc [FONT_DIR] = "Directory List";
    HtmlEngine.FontDesc [FONT_PRE] = "Preformatted Text";
    HtmlEngine.FontDesc [FONT_EXAMPLE] = "Example";
    HtmlEngine.FontDesc [FONT_VAR] = "Variables";
    HtmlEngine.FontDesc [FONT_KBD] = "Keyboard Input";
    HtmlEngine.FontDesc [FONT_SAMP] = "Sample Text";
    HtmlEngine.FontDesc [FONT_HV] = "Helvetica Font";
    HtmlEngine.FontDesc [FONT_TR] = "Times Roman";
    HtmlEngine.FontDesc [FONT_TT] = "Typewriter Style";

    // Each table below is filled by pre-incrementing n from -1, so the first entry lands at index
    // 0 and n ends on the last used index, making the total n+1. Here 13 pairs are added, giving
    // TotalCharSets = 13.
    n = -1;
    // HtmlCharSet and WinCharSet are parallel arrays: the name at index k maps to the Windows
    // charset at the same k. Several names share one charset; for example, the names at indexes 0
    // and 1 both map to ANSI_CHARSET.
    n++; HtmlEngine.HtmlCharSet [n] = "windows-1252"; HtmlEngine.WinCharSet [n] = TextControl.ANSI_CHARSET;
    n++; HtmlEngine.HtmlCharSet [n] = "iso-8859-1"; HtmlEngine.WinCharSet [n] = TextControl.ANSI_CHARSET;
    n++; HtmlEngine.HtmlCharSet [n] = "windows-1253"; HtmlEngine.WinCharSet [n] = TextControl.GREEK_CHARSET;
    n++; HtmlEngine.HtmlCharSet [n] = "iso-8859-7"; HtmlEngine.WinCharSet [n] = TextControl.GREEK_CHARSET;
    n++; HtmlEngine.HtmlCharSet [n] = "windows-1250"; HtmlEngine.WinCharSet [n] = TextControl.EE_CHARSET;
    n++; HtmlEngine.HtmlCharSet [n] = "iso-8859-2"; HtmlEngine.WinCharSet [n] = TextControl.EE_CHARSET;
    n++; HtmlEngine.HtmlCharSet [n] = "windows-1251"; HtmlEngine.WinCharSet [n] = TextControl.RUSSIAN_CHARSET;
    n++; HtmlEngine.HtmlCharSet [n] = "iso-8859-5"; HtmlEngine.WinCharSet [n] = TextControl.RUSSIAN_CHARSET;
    n++; HtmlEngine.HtmlCharSet [n] = "koi8-r"; HtmlEngine.WinCharSet [n] = TextControl.RUSSIAN_CHARSET;
    n++; HtmlEngine.HtmlCharSet [n] = "windows-1254"; HtmlEngine.WinCharSet [n] = TextControl.TURKISH_CHARSET;
    n++; HtmlEngine.HtmlCharSet [n] = "iso-8859-9"; HtmlEngine.WinCharSet [n] = TextControl.TURKISH_CHARSET;
    n++; HtmlEngine.HtmlCharSet [n] = "windows-1257"; HtmlEngine.WinCharSet [n] = TextControl.BALTIC_CHARSET;
    n++; HtmlEngine.HtmlCharSet [n] = "iso-8859-4"; HtmlEngine.WinCharSet [n] = TextControl.BALTIC_CHARSET;
    HtmlEngine.TotalCharSets = n+1;

    /* Special html codes */
    n = -1;
    // SpcWord and SpcVal are parallel arrays pairing each named HTML character reference with its
    // code point; index 0 pairs iexcl with 161. Values rise through the list except for the last
    // five entries (8194 to 8205), which follow 9830, so the table is not in code-point order.
    n++; HtmlEngine.SpcVal [n] = 161; HtmlEngine.SpcWord [n] = "iexcl";
    n++; HtmlEngine.SpcVal [n] = 162; HtmlEngine.SpcWord [n] = "cent";
    n++; HtmlEngine.SpcVal [n] = 164; HtmlEngine.SpcWord [n] = "curren";
    n++; HtmlEngine.SpcVal [n] = 165; HtmlEngine.SpcWord [n] = "yen";
    n++; HtmlEngine.SpcVal [n] = 166; HtmlEngine.SpcWord [n] = "brvbar";
    n++; HtmlEngine.SpcVal [n] = 167; HtmlEngine.SpcWord [n] = "sect";
    n++; HtmlEngine.SpcVal [n] = 168; HtmlEngine.SpcWord [n] = "uml";
    n++; HtmlEngine.SpcVal [n] = 169; HtmlEngine.SpcWord [n] = "copy";
    n++; HtmlEngine.SpcVal [n] = 170; HtmlEngine.SpcWord [n] = "ordf";
    n++; HtmlEngine.SpcVal [n] = 171; HtmlEngine.SpcWord [n] = "laquo";
    n++; HtmlEngine.SpcVal [n] = 172; HtmlEngine.SpcWord [n] = "not";
    n++; HtmlEngine.SpcVal [n] = 173; HtmlEngine.SpcWord [n] = "shy";
    n++; HtmlEngine.SpcVal [n] = 174; HtmlEngine.SpcWord [n] = "reg";
    n++; HtmlEngine.SpcVal [n] = 175; HtmlEngine.SpcWord [n] = "macr";
    n++; HtmlEngine.SpcVal [n] = 176; HtmlEngine.SpcWord [n] = "deg";
    n++; HtmlEngine.SpcVal [n] = 177; HtmlEngine.SpcWord [n] = "plusmn";
    n++; HtmlEngine.SpcVal [n] = 178; HtmlEngine.SpcWord [n] = "sup2";
    n++; HtmlEngine.SpcVal [n] = 179; HtmlEngine.SpcWord [n] = "sup3";
    n++; HtmlEngine.SpcVal [n] = 180; HtmlEngine.SpcWord [n] = "acute";
    n++; HtmlEngine.SpcVal [n] = 181; HtmlEngine.SpcWord [n] = "micro";
    n++; HtmlEngine.SpcVal [n] = 182; HtmlEngine.SpcWord [n] = "para";
    n++; HtmlEngine.SpcVal [n] = 183; HtmlEngine.SpcWord [n] = "middot";
    n++; HtmlEngine.SpcVal [n] = 184; HtmlEngine.SpcWord [n] = "cedil";
    n++; HtmlEngine.SpcVal [n] = 185; HtmlEngine.SpcWord [n] = "sup1";
    n++; HtmlEngine.SpcVal [n] = 186; HtmlEngine.SpcWord [n] = "ordm";
    n++; HtmlEngine.SpcVal [n] = 187; HtmlEngine.SpcWord [n] = "raquo";
    n++; HtmlEngine.SpcVal [n] = 188; HtmlEngine.SpcWord [n] = "frac14";
    n++; HtmlEngine.SpcVal [n] = 189; HtmlEngine.SpcWord [n] = "frac12";
    n++; HtmlEngine.SpcVal [n] = 190; HtmlEngine.SpcWord [n] = "frac34";
    n++; HtmlEngine.SpcVal [n] = 191; HtmlEngine.SpcWord [n] = "iquest";
    n++; HtmlEngine.SpcVal [n] = 192; HtmlEngine.SpcWord [n] = "Agrave";
    n++; HtmlEngine.SpcVal [n] = 193; HtmlEngine.SpcWord [n] = "Aacute";
    n++; HtmlEngine.SpcVal [n] = 194; HtmlEngine.SpcWord [n] = "Acirc";
    n++; HtmlEngine.SpcVal [n] = 195; HtmlEngine.SpcWord [n] = "Atilde";
    n++; HtmlEngine.SpcVal [n] = 196; HtmlEngine.SpcWord [n] = "Auml";
    n++; HtmlEngine.SpcVal [n] = 197; HtmlEngine.SpcWord [n] = "Aring";
    n++; HtmlEngine.SpcVal [n] = 198; HtmlEngine.SpcWord [n] = "AElig";
    n++; HtmlEngine.SpcVal [n] = 199; HtmlEngine.SpcWord [n] = "Ccedil";
    n++; HtmlEngine.SpcVal [n] = 200; HtmlEngine.SpcWord [n] = "Egrave";
    n++; HtmlEngine.SpcVal [n] = 201; HtmlEngine.SpcWord [n] = "Eacute";
    n++; HtmlEngine.SpcVal [n] = 202; HtmlEngine.SpcWord [n] = "Ecirc";
    n++; HtmlEngine.SpcVal [n] = 203; HtmlEngine.SpcWord [n] = "Euml";
    n++; HtmlEngine.SpcVal [n] = 204; HtmlEngine.SpcWord [n] = "Igrave";
    n++; HtmlEngine.SpcVal [n] = 205; HtmlEngine.SpcWord [n] = "Iacute";
    n++; HtmlEngine.SpcVal [n] = 206; HtmlEngine.SpcWord [n] = "Icirc";
    n++; HtmlEngine.SpcVal [n] = 207; HtmlEngine.SpcWord [n] = "Iuml";
    n++; HtmlEngine.SpcVal [n] = 208; HtmlEngine.SpcWord [n] = "ETH";

    n++; HtmlEngine.SpcVal [n] = 209; HtmlEngine.SpcWord [n] = "Ntilde";
    n++; HtmlEngine.SpcVal [n] = 210; HtmlEngine.SpcWord [n] = "Ograve";
    n++; HtmlEngine.SpcVal [n] = 211; HtmlEngine.SpcWord [n] = "Oacute";
    n++; HtmlEngine.SpcVal [n] = 212; HtmlEngine.SpcWord [n] = "Ocirc";
    n++; HtmlEngine.SpcVal [n] = 213; HtmlEngine.SpcWord [n] = "Otilde";
    n++; HtmlEngine.SpcVal [n] = 214; HtmlEngine.SpcWord [n] = "Ouml";
    n++; HtmlEngine.SpcVal [n] = 215; HtmlEngine.SpcWord [n] = "times";
    n++; HtmlEngine.SpcVal [n] = 216; HtmlEngine.SpcWord [n] = "Oslash";
    n++; HtmlEngine.SpcVal [n] = 217; HtmlEngine.SpcWord [n] = "Ugrave";
    n++; HtmlEngine.SpcVal [n] = 218; HtmlEngine.SpcWord [n] = "Uacute";
    n++; HtmlEngine.SpcVal [n] = 219; HtmlEngine.SpcWord [n] = "Ucirc";
    n++; HtmlEngine.SpcVal [n] = 220; HtmlEngine.SpcWord [n] = "Uuml";
    n++; HtmlEngine.SpcVal [n] = 221; HtmlEngine.SpcWord [n] = "Yacute";
    n++; HtmlEngine.SpcVal [n] = 222; HtmlEngine.SpcWord [n] = "THORN";
    n++; HtmlEngine.SpcVal [n] = 223; HtmlEngine.SpcWord [n] = "szlig";
    n++; HtmlEngine.SpcVal [n] = 224; HtmlEngine.SpcWord [n] = "agrave";
    n++; HtmlEngine.SpcVal [n] = 225; HtmlEngine.SpcWord [n] = "aacute";
    n++; HtmlEngine.SpcVal [n] = 226; HtmlEngine.SpcWord [n] = "acirc";
    n++; HtmlEngine.SpcVal [n] = 227; HtmlEngine.SpcWord [n] = "atilde";
    n++; HtmlEngine.SpcVal [n] = 228; HtmlEngine.SpcWord [n] = "auml";
    n++; HtmlEngine.SpcVal [n] = 229; HtmlEngine.SpcWord [n] = "aring";
    n++; HtmlEngine.SpcVal [n] = 230; HtmlEngine.SpcWord [n] = "aelig";
    n++; HtmlEngine.SpcVal [n] = 231; HtmlEngine.SpcWord [n] = "ccedil";
    n++; HtmlEngine.SpcVal [n] = 232; HtmlEngine.SpcWord [n] = "egrave";
    n++; HtmlEngine.SpcVal [n] = 233; HtmlEngine.SpcWord [n] = "eacute";
    n++; HtmlEngine.SpcVal [n] = 234; HtmlEngine.SpcWord [n] = "ecirc";
    n++; HtmlEngine.SpcVal [n] = 235; HtmlEngine.SpcWord [n] = "euml";
    n++; HtmlEngine.SpcVal [n] = 236; HtmlEngine.SpcWord [n] = "igrave";
    n++; HtmlEngine.SpcVal [n] = 237; HtmlEngine.SpcWord [n] = "iacute";
    n++; HtmlEngine.SpcVal [n] = 238; HtmlEngine.SpcWord [n] = "icirc";
    n++; HtmlEngine.SpcVal [n] = 239; HtmlEngine.SpcWord [n] = "iuml";
    n++; HtmlEngine.SpcVal [n] = 240; HtmlEngine.SpcWord [n] = "eth";
    n++; HtmlEngine.SpcVal [n] = 241; HtmlEngine.SpcWord [n] = "ntilde";
    n++; HtmlEngine.SpcVal [n] = 242; HtmlEngine.SpcWord [n] = "ograve";
    n++; HtmlEngine.SpcVal [n] = 243; HtmlEngine.SpcWord [n] = "oacute";
    n++; HtmlEngine.SpcVal [n] = 244; HtmlEngine.SpcWord [n] = "ocirc";
    n++; HtmlEngine.SpcVal [n] = 245; HtmlEngine.SpcWord [n] = "otilde";
    n++; HtmlEngine.SpcVal [n] = 246; HtmlEngine.SpcWord [n] = "ouml";
    n++; HtmlEngine.SpcVal [n] = 247; HtmlEngine.SpcWord [n] = "divide";
    n++; HtmlEngine.SpcVal [n] = 248; HtmlEngine.SpcWord [n] = "oslash";
    n++; HtmlEngine.SpcVal [n] = 249; HtmlEngine.SpcWord [n] = "ugrave";
    n++; HtmlEngine.SpcVal [n] = 250; HtmlEngine.SpcWord [n] = "uacute";
    n++; HtmlEngine.SpcVal [n] = 251; HtmlEngine.SpcWord [n] = "ucirc";
    n++; HtmlEngine.SpcVal [n] = 252; HtmlEngine.SpcWord [n] = "uuml";
    n++; HtmlEngine.SpcVal [n] = 253; HtmlEngine.SpcWord [n] = "yacute";
    n++; HtmlEngine.SpcVal [n] = 254; HtmlEngine.SpcWord [n] = "thorn";
    n++; HtmlEngine.SpcVal [n] = 255; HtmlEngine.SpcWord [n] = "yuml";
    // Entries from here on have code points above 255, beyond the Latin-1 range covered so far.
    n++; HtmlEngine.SpcVal [n] = 338; HtmlEngine.SpcWord [n] = "OElig";
    n++; HtmlEngine.SpcVal [n] = 339; HtmlEngine.SpcWord [n] = "oelig";
    n++; HtmlEngine.SpcVal [n] = 352; HtmlEngine.SpcWord [n] = "Scaron";
    n++; HtmlEngine.SpcVal [n] = 353; HtmlEngine.SpcWord [n] = "scaron";
    n++; HtmlEngine.SpcVal [n] = 376; HtmlEngine.SpcWord [n] = "Yuml";
    n++; HtmlEngine.SpcVal [n] = 402; HtmlEngine.SpcWord [n] = "fnof";
    n++; HtmlEngine.SpcVal [n] = 710; HtmlEngine.SpcWord [n] = "circ";
    n++; HtmlEngine.SpcVal [n] = 732; HtmlEngine.SpcWord [n] = "tilde";
    n++; HtmlEngine.SpcVal [n] = 913; HtmlEngine.SpcWord [n] = "Alpha";
    n++; HtmlEngine.SpcVal [n] = 914; HtmlEngine.SpcWord [n] = "Beta";
    n++; HtmlEngine.SpcVal [n] = 915; HtmlEngine.SpcWord [n] = "Gamma";
    n++; HtmlEngine.SpcVal [n] = 916; HtmlEngine.SpcWord [n] = "Delta";
    n++; HtmlEngine.SpcVal [n] = 917; HtmlEngine.SpcWord [n] = "Epsilon";
    n++; HtmlEngine.SpcVal [n] = 918; HtmlEngine.SpcWord [n] = "Zeta";
    n++; HtmlEngine.SpcVal [n] = 919; HtmlEngine.SpcWord [n] = "Eta";
    n++; HtmlEngine.SpcVal [n] = 920; HtmlEngine.SpcWord [n] = "Theta";
    n++; HtmlEngine.SpcVal [n] = 921; HtmlEngine.SpcWord [n] = "Iota";
    n++; HtmlEngine.SpcVal [n] = 922; HtmlEngine.SpcWord [n] = "Kappa";
    n++; HtmlEngine.SpcVal [n] = 923; HtmlEngine.SpcWord [n] = "Lambda";
    n++; HtmlEngine.SpcVal [n] = 924; HtmlEngine.SpcWord [n] = "Mu";
    n++; HtmlEngine.SpcVal [n] = 925; HtmlEngine.SpcWord [n] = "Nu";
    n++; HtmlEngine.SpcVal [n] = 926; HtmlEngine.SpcWord [n] = "Xi";
    n++; HtmlEngine.SpcVal [n] = 927; HtmlEngine.SpcWord [n] = "Omicron";
    n++; HtmlEngine.SpcVal [n] = 928; HtmlEngine.SpcWord [n] = "Pi";
    n++; HtmlEngine.SpcVal [n] = 929; HtmlEngine.SpcWord [n] = "Rho";
    n++; HtmlEngine.SpcVal [n] = 931; HtmlEngine.SpcWord [n] = "Sigma";
    n++; HtmlEngine.SpcVal [n] = 932; HtmlEngine.SpcWord [n] = "Tau";
    n++; HtmlEngine.SpcVal [n] = 933; HtmlEngine.SpcWord [n] = "Upsilon";
    n++; HtmlEngine.SpcVal [n] = 934; HtmlEngine.SpcWord [n] = "Phi";
    n++; HtmlEngine.SpcVal [n] = 935; HtmlEngine.SpcWord [n] = "Chi";
    n++; HtmlEngine.SpcVal [n] = 936; HtmlEngine.SpcWord [n] = "Psi";
    n++; HtmlEngine.SpcVal [n] = 937; HtmlEngine.SpcWord [n] = "Omega";
    n++; HtmlEngine.SpcVal [n] = 945; HtmlEngine.SpcWord [n] = "alpha";
    n++; HtmlEngine.SpcVal [n] = 946; HtmlEngine.SpcWord [n] = "beta";
    n++; HtmlEngine.SpcVal [n] = 947; HtmlEngine.SpcWord [n] = "gamma";
    n++; HtmlEngine.SpcVal [n] = 948; HtmlEngine.SpcWord [n] = "delta";
    n++; HtmlEngine.SpcVal [n] = 949; HtmlEngine.SpcWord [n] = "epsilon";
    n++; HtmlEngine.SpcVal [n] = 950; HtmlEngine.SpcWord [n] = "zeta";
    n++; HtmlEngine.SpcVal [n] = 951; HtmlEngine.SpcWord [n] = "eta";
    n++; HtmlEngine.SpcVal [n] = 952; HtmlEngine.SpcWord [n] = "theta";
    n++; HtmlEngine.SpcVal [n] = 953; HtmlEngine.SpcWord [n] = "iota";
    n++; HtmlEngine.SpcVal [n] = 954; HtmlEngine.SpcWord [n] = "kappa";
    n++; HtmlEngine.SpcVal [n] = 955; HtmlEngine.SpcWord [n] = "lambda";
    n++; HtmlEngine.SpcVal [n] = 956; HtmlEngine.SpcWord [n] = "mu";
    n++; HtmlEngine.SpcVal [n] = 957; HtmlEngine.SpcWord [n] = "nu";
    n++; HtmlEngine.SpcVal [n] = 958; HtmlEngine.SpcWord [n] = "xi";
    n++; HtmlEngine.SpcVal [n] = 959; HtmlEngine.SpcWord [n] = "omicron";
    n++; HtmlEngine.SpcVal [n] = 960; HtmlEngine.SpcWord [n] = "pi";
    n++; HtmlEngine.SpcVal [n] = 961; HtmlEngine.SpcWord [n] = "rho";
    n++; HtmlEngine.SpcVal [n] = 962; HtmlEngine.SpcWord [n] = "sigmaf";
    n++; HtmlEngine.SpcVal [n] = 963; HtmlEngine.SpcWord [n] = "sigma";
    n++; HtmlEngine.SpcVal [n] = 964; HtmlEngine.SpcWord [n] = "tau";
    n++; HtmlEngine.SpcVal [n] = 965; HtmlEngine.SpcWord [n] = "upsilon";
    n++; HtmlEngine.SpcVal [n] = 966; HtmlEngine.SpcWord [n] = "phi";
    n++; HtmlEngine.SpcVal [n] = 967; HtmlEngine.SpcWord [n] = "chi";
    n++; HtmlEngine.SpcVal [n] = 968; HtmlEngine.SpcWord [n] = "psi";
    n++; HtmlEngine.SpcVal [n] = 969; HtmlEngine.SpcWord [n] = "omega";
    n++; HtmlEngine.SpcVal [n] = 977; HtmlEngine.SpcWord [n] = "thetasym";
    n++; HtmlEngine.SpcVal [n] = 978; HtmlEngine.SpcWord [n] = "upsih";
    n++; HtmlEngine.SpcVal [n] = 982; HtmlEngine.SpcWord [n] = "piv";
    n++; HtmlEngine.SpcVal [n] = 8206; HtmlEngine.SpcWord [n] = "lrm";
    n++; HtmlEngine.SpcVal [n] = 8207; HtmlEngine.SpcWord [n] = "rlm";
    n++; HtmlEngine.SpcVal [n] = 8211; HtmlEngine.SpcWord [n] = "ndash";
    n++; HtmlEngine.SpcVal [n] = 8212; HtmlEngine.SpcWord [n] = "mdash";
    n++; HtmlEngine.SpcVal [n] = 8216; HtmlEngine.SpcWord [n] = "lsquo";
    n++; HtmlEngine.SpcVal [n] = 8217; HtmlEngine.SpcWord [n] = "rsquo";
    n++; HtmlEngine.SpcVal [n] = 8218; HtmlEngine.SpcWord [n] = "sbquo";
    n++; HtmlEngine.SpcVal [n] = 8220; HtmlEngine.SpcWord [n] = "ldquo";
    n++; HtmlEngine.SpcVal [n] = 8221; HtmlEngine.SpcWord [n] = "rdquo";
    n++; HtmlEngine.SpcVal [n] = 8222; HtmlEngine.SpcWord [n] = "bdquo";
    n++; HtmlEngine.SpcVal [n] = 8224; HtmlEngine.SpcWord [n] = "dagger";
    n++; HtmlEngine.SpcVal [n] = 8225; HtmlEngine.SpcWord [n] = "Dagger";
    n++; HtmlEngine.SpcVal [n] = 8226; HtmlEngine.SpcWord [n] = "bull";
    n++; HtmlEngine.SpcVal [n] = 8230; HtmlEngine.SpcWord [n] = "hellip";
    n++; HtmlEngine.SpcVal [n] = 8240; HtmlEngine.SpcWord [n] = "permil";
    n++; HtmlEngine.SpcVal [n] = 8242; HtmlEngine.SpcWord [n] = "prime";
    n++; HtmlEngine.SpcVal [n] = 8243; HtmlEngine.SpcWord [n] = "Prime";
    n++; HtmlEngine.SpcVal [n] = 8249; HtmlEngine.SpcWord [n] = "lsaquo";
    n++; HtmlEngine.SpcVal [n] = 8250; HtmlEngine.SpcWord [n] = "rsaquo";
    n++; HtmlEngine.SpcVal [n] = 8254; HtmlEngine.SpcWord [n] = "oline";
    n++; HtmlEngine.SpcVal [n] = 8260; HtmlEngine.SpcWord [n] = "frasl";
    n++; HtmlEngine.SpcVal [n] = 8364; HtmlEngine.SpcWord [n] = "euro";
    n++; HtmlEngine.SpcVal [n] = 8465; HtmlEngine.SpcWord [n] = "image";
    n++; HtmlEngine.SpcVal [n] = 8472; HtmlEngine.SpcWord [n] = "weierp";
    n++; HtmlEngine.SpcVal [n] = 8476; HtmlEngine.SpcWord [n] = "real";
    n++; HtmlEngine.SpcVal [n] = 8482; HtmlEngine.SpcWord [n] = "trade";
    n++; HtmlEngine.SpcVal [n] = 8501; HtmlEngine.SpcWord [n] = "alefsym";
    n++; HtmlEngine.SpcVal [n] = 8592; HtmlEngine.SpcWord [n] = "larr";
    n++; HtmlEngine.SpcVal [n] = 8593; HtmlEngine.SpcWord [n] = "uarr";
    n++; HtmlEngine.SpcVal [n] = 8594; HtmlEngine.SpcWord [n] = "rarr";
    n++; HtmlEngine.SpcVal [n] = 8595; HtmlEngine.SpcWord [n] = "darr";
    n++; HtmlEngine.SpcVal [n] = 8596; HtmlEngine.SpcWord [n] = "harr";
    n++; HtmlEngine.SpcVal [n] = 8629; HtmlEngine.SpcWord [n] = "crarr";
    n++; HtmlEngine.SpcVal [n] = 8656; HtmlEngine.SpcWord [n] = "lArr";
    n++; HtmlEngine.SpcVal [n] = 8657; HtmlEngine.SpcWord [n] = "uArr";
    n++; HtmlEngine.SpcVal [n] = 8658; HtmlEngine.SpcWord [n] = "rArr";
    n++; HtmlEngine.SpcVal [n] = 8659; HtmlEngine.SpcWord [n] = "dArr";
    n++; HtmlEngine.SpcVal [n] = 8660; HtmlEngine.SpcWord [n] = "hArr";
    n++; HtmlEngine.SpcVal [n] = 8704; HtmlEngine.SpcWord [n] = "forall";
    n++; HtmlEngine.SpcVal [n] = 8706; HtmlEngine.SpcWord [n] = "part";
    n++; HtmlEngine.SpcVal [n] = 8707; HtmlEngine.SpcWord [n] = "exist";
    n++; HtmlEngine.SpcVal [n] = 8709; HtmlEngine.SpcWord [n] = "empty";
    n++; HtmlEngine.SpcVal [n] = 8711; HtmlEngine.SpcWord [n] = "nabla";
    n++; HtmlEngine.SpcVal [n] = 8712; HtmlEngine.SpcWord [n] = "isin";
    n++; HtmlEngine.SpcVal [n] = 8713; HtmlEngine.SpcWord [n] = "notin";
    n++; HtmlEngine.SpcVal [n] = 8715; HtmlEngine.SpcWord [n] = "ni";
    n++; HtmlEngine.SpcVal [n] = 8719; HtmlEngine.SpcWord [n] = "prod";
    n++; HtmlEngine.SpcVal [n] = 8721; HtmlEngine.SpcWord [n] = "sum";
    n++; HtmlEngine.SpcVal [n] = 8722; HtmlEngine.SpcWord [n] = "minus";
    n++; HtmlEngine.SpcVal [n] = 8727; HtmlEngine.SpcWord [n] = "lowast";
    n++; HtmlEngine.SpcVal [n] = 8730; HtmlEngine.SpcWord [n] = "radic";
    n++; HtmlEngine.SpcVal [n] = 8733; HtmlEngine.SpcWord [n] = "prop";
    n++; HtmlEngine.SpcVal [n] = 8734; HtmlEngine.SpcWord [n] = "infin";
    n++; HtmlEngine.SpcVal [n] = 8736; HtmlEngine.SpcWord [n] = "ang";
    n++; HtmlEngine.SpcVal [n] = 8743; HtmlEngine.SpcWord [n] = "and";
    n++; HtmlEngine.SpcVal [n] = 8744; HtmlEngine.SpcWord [n] = "or";
    n++; HtmlEngine.SpcVal [n] = 8745; HtmlEngine.SpcWord [n] = "cap";
    n++; HtmlEngine.SpcVal [n] = 8746; HtmlEngine.SpcWord [n] = "cup";
    n++; HtmlEngine.SpcVal [n] = 8747; HtmlEngine.SpcWord [n] = "int";
    n++; HtmlEngine.SpcVal [n] = 8756; HtmlEngine.SpcWord [n] = "there4";
    n++; HtmlEngine.SpcVal [n] = 8764; HtmlEngine.SpcWord [n] = "sim";
    n++; HtmlEngine.SpcVal [n] = 8773; HtmlEngine.SpcWord [n] = "cong";
    n++; HtmlEngine.SpcVal [n] = 8776; HtmlEngine.SpcWord [n] = "asymp";
    n++; HtmlEngine.SpcVal [n] = 8800; HtmlEngine.SpcWord [n] = "ne";
    n++; HtmlEngine.SpcVal [n] = 8801; HtmlEngine.SpcWord [n] = "equiv";
    n++; HtmlEngine.SpcVal [n] = 8804; HtmlEngine.SpcWord [n] = "le";
    n++; HtmlEngine.SpcVal [n] = 8805; HtmlEngine.SpcWord [n] = "ge";
    n++; HtmlEngine.SpcVal [n] = 8834; HtmlEngine.SpcWord [n] = "sub";
    n++; HtmlEngine.SpcVal [n] = 8835; HtmlEngine.SpcWord [n] = "sup";
    n++; HtmlEngine.SpcVal [n] = 8836; HtmlEngine.SpcWord [n] = "nsub";
    n++; HtmlEngine.SpcVal [n] = 8838; HtmlEngine.SpcWord [n] = "sube";
    n++; HtmlEngine.SpcVal [n] = 8839; HtmlEngine.SpcWord [n] = "supe";
    n++; HtmlEngine.SpcVal [n] = 8853; HtmlEngine.SpcWord [n] = "oplus";
    n++; HtmlEngine.SpcVal [n] = 8855; HtmlEngine.SpcWord [n] = "otimes";
    n++; HtmlEngine.SpcVal [n] = 8869; HtmlEngine.SpcWord [n] = "perp";
    n++; HtmlEngine.SpcVal [n] = 8901; HtmlEngine.SpcWord [n] = "sdot";
    n++; HtmlEngine.SpcVal [n] = 8968; HtmlEngine.SpcWord [n] = "lceil";
    n++; HtmlEngine.SpcVal [n] = 8969; HtmlEngine.SpcWord [n] = "rceil";
    n++; HtmlEngine.SpcVal [n] = 8970; HtmlEngine.SpcWord [n] = "lfloor";
    n++; HtmlEngine.SpcVal [n] = 8971; HtmlEngine.SpcWord [n] = "rfloor";
    n++; HtmlEngine.SpcVal [n] = 9001; HtmlEngine.SpcWord [n] = "lang";
    n++; HtmlEngine.SpcVal [n] = 9002; HtmlEngine.SpcWord [n] = "rang";
    n++; HtmlEngine.SpcVal [n] = 9674; HtmlEngine.SpcWord [n] = "loz";
    n++; HtmlEngine.SpcVal [n] = 9824; HtmlEngine.SpcWord [n] = "spades";
    n++; HtmlEngine.SpcVal [n] = 9827; HtmlEngine.SpcWord [n] = "clubs";
    n++; HtmlEngine.SpcVal [n] = 9829; HtmlEngine.SpcWord [n] = "hearts";
    n++; HtmlEngine.SpcVal [n] = 9830; HtmlEngine.SpcWord [n] = "diams";
    n++; HtmlEngine.SpcVal [n] = 8194; HtmlEngine.SpcWord [n] = "ensp";
    n++; HtmlEngine.SpcVal [n] = 8195; HtmlEngine.SpcWord [n] = "emsp";
    n++; HtmlEngine.SpcVal [n] = 8201; HtmlEngine.SpcWord [n] = "thinsp";
    n++; HtmlEngine.SpcVal [n] = 8204; HtmlEngine.SpcWord [n] = "zwnj";
    n++; HtmlEngine.SpcVal [n] = 8205; HtmlEngine.SpcWord [n] = "zwj";
    // Counting the pre-increments from -1, 246 entries are stored, so TotalSpcWords is 246. Adding
    // or removing an entry line keeps the count right as long as each line keeps its n++.
    HtmlEngine.TotalSpcWords = n+1;

    // Checks the license with no key supplied, which lets CheckEval look for a key file and
    // otherwise start or update the evaluation period. The return value is ignored here; the
    // outcome stays in HtmlEngine.eval and HtmlEngine.expired.
    CheckEval (false, "");

    HtmlEngine.GlbInitDone = true;
    }


  /// <summary>
  /// Initializes this window without script window paths or a script object. Passing 0 as the
  /// object means that, in standalone mode, HtsInit loads a script engine itself.
  /// </summary>
  internal bool HtsInitialize (bool standalone)
    {
    return HtsInit (standalone, null, null, null, 0);
    }


  /// <summary>
  /// Initializes a standalone window inside a scripted window hierarchy. HtsInit replaces a null or
  /// empty path or suffix with top, an empty string or Top, and a nonzero ScriptObj stops HtsInit
  /// from loading its own script engine.
  /// </summary>
  internal bool HtsInitialize2 (string ScriptWinPath, string ScriptParentWinPath, string ScriptClassSuffix, int ScriptObj)
    {
    return HtsInit (true, ScriptWinPath, ScriptParentWinPath, ScriptClassSuffix, ScriptObj);
    }


  /// <summary>
  /// Resets every per-window field of Owner and configures the text control, in this order: global
  /// tables, control handle, form and field arrays, document defaults, script context, fonts,
  /// control settings, root frame geometry, screen metrics and script start-up. The standalone flag
  /// decides whether this code sets the control's tab width, link look, event handlers and flags,
  /// or adopts the link look already set on the control. Always returns true.
  /// </summary>
  internal bool HtsInit (bool standalone, string ScriptWinPath, string ScriptParentWinPath, string ScriptClassSuffix, int ScriptObj)
    {
    int i;
    HtmlImportOp.TEXTMETRIC tm;
    IntPtr hDC, hOldObj;

    // The font and charset tables must exist before the window is set up, so the one-time global
    // setup runs here if no earlier call did it.
    if (!HtmlEngine.GlbInitDone)
      CommonInit ();

    // Creates the control's window handle up front if it does not exist yet; tern.Handle is read
    // later for the window style.
    if (!tern.IsHandleCreated)
       tern.TerCreateControl ();

    // The arrays are sized one slot larger than MaxForms and MaxFields, and the loops fill indexes
    // 0 to Max-1 with initialized objects.
    Owner.MaxForms = MAX_FORMS;
    Owner.form = new HtmlEngine.ClsForm [Owner.MaxForms + 1];
    for (i = 0; i < Owner.MaxForms; i++)
      Owner.form [i] = (new HtmlEngine.ClsForm ()).init ();

    Owner.MaxFields = MAX_FIELDS;
    Owner.InField = new HtmlEngine.ClsField [Owner.MaxFields + 1];
    for (i = 0; i < Owner.MaxFields; i++)
      Owner.InField [i] = (new HtmlEngine.ClsField ()).init ();

    // Counts start at zero, so the freshly allocated arrays hold no live forms or fields yet.
    Owner.TotalForms = 0;
    Owner.TotalFields = 0;
    Owner.TotalStyles = 0;
    Owner.pStyleBuf = null;
    // Copies of the global flags; later per-window flag changes affect only this window.
    Owner.HtsFlags = HtmlEngine.HtsGlbFlags;
    Owner.HtsFlags2 = HtmlEngine.HtsGlbFlags2;
    Owner.SentForm = -1;
    Owner.ParaChar = (char)21;
    Owner.BulletChar = (char)149;
    Owner.ParaSpaceAfter = PARA_SPACE_AFTER;
    Owner.ParaSpaceBefore = 40;
    Owner.LinkBase = "";
    Owner.NextFieldId = FIRST_FIELD_ID;

    Owner.FileName = "";
    Owner.BkndPictFile = "";
    Owner.DocTitle = "";
    Owner.IsHtmlFile = true;

    Owner.BaseFontSize = 3;

    Owner.InRtfToHtml = false;
    Owner.MaxTags = 0;
    Owner.TotalTags = 0;
    Owner.TagTbl = null;

    // View mode follows the control's read-only setting at the moment of initialization.
    Owner.InViewMode = tern.ReadOnlyMode;
    Owner.UsfList = 0;
    Owner.DocHtmlCharSet = "";
    Owner.DocWinCharSet = 1;
    Owner.ScriptLang = JSCRIPT;
    Owner.ScriptObject = ScriptObj;
    // A null or empty script path falls back to a default: window path top, parent path empty,
    // class suffix Top.
    if (ScriptWinPath != null && ScriptWinPath.Length > 0)
      Owner.WinPath = ScriptWinPath;
    else
      Owner.WinPath = "top";

    if (ScriptParentWinPath != null && ScriptParentWinPath.Length > 0)
      Owner.ParentWinPath = ScriptParentWinPath;
    else
      Owner.ParentWinPath = "";

    if (ScriptClassSuffix != null && ScriptClassSuffix.Length > 0)
      Owner.ClassSuffix = ScriptClassSuffix;
    else
      Owner.ClassSuffix = "Top";

    Owner.pScript = null;
    Owner.ScriptLen = 0;
    Owner.TargetFrame = "";
    Owner.FrameName = "";
    Owner.DefTarget = "";
    // A freshly initialized window is its own top window, frame parent and frame; SetFrameParent
    // later replaces only FrmParentHtn.
    Owner.TopHtn = Owner.FrmParentHtn = Owner.FrmHtn = Owner;
    Owner.ActiveHtn = null;
    Owner.IgnoreActiveWnd = false;

    Owner.HtsAnim = new HtmlEngine.StrAnim ();

    // The configured default background is used unless it equals CLR_AUTO, in which case white is
    // used. The current window background starts from the same value, with BkColorSet false.
    if (!IsSameColor (HtmlEngine.DefBkColor, TextControl.CLR_AUTO))
      Owner.TextDefBkColor = HtmlEngine.DefBkColor;
    else
      Owner.TextDefBkColor = Color.White;
    Owner.CurWinBkColor = Owner.TextDefBkColor;
    Owner.BkColorSet = false;
    Owner.CurTextColor = Color.Black;

    // Every font slot starts as a copy of the control's font and colors at index 0, with no style.
    // The lines after the loop override typeface, size or style for particular slots, so the loop
    // must run first.
    for (i = 0; i < FONT_TOTAL; i++)
      {
      Owner.HtsFont [i].init ();

      tern.GetFontInfo (0,
          out Owner.HtsFont [i].typeface,
          out Owner.HtsFont [i].PointSize,
          out HtmlEngine.SkipInt);

      tern.TerGetTextColor (0,
          out Owner.HtsFont [i].TextColor,
          out Owner.HtsFont [i].TextBkColor);

      Owner.HtsFont [i].style = 0;
      }

    Owner.HtsFont [FONT_DIR].typeface = "Century Gothic";
    Owner.HtsFont [FONT_EXAMPLE].typeface = "Courier New";
    Owner.HtsFont [FONT_PRE].typeface = "Courier New";
    Owner.HtsFont [FONT_TT].typeface = "Courier New";
    Owner.HtsFont [FONT_VAR].typeface = "Courier New";
    Owner.HtsFont [FONT_KBD].typeface = "Courier New";
    Owner.HtsFont [FONT_SAMP].typeface = "Courier New";
    Owner.HtsFont [FONT_HV].typeface = "Arial";

    // Only a standalone window forces body text to 10 points; an embedded one keeps the control's
    // current size.
    if (standalone)
      Owner.HtsFont [FONT_TEXT].PointSize = 10;

    Owner.HtsFont [FONT_H1].PointSize = 24;
    Owner.HtsFont [FONT_H2].PointSize = 18;
    Owner.HtsFont [FONT_H3].PointSize = 14;
    Owner.HtsFont [FONT_H4].PointSize = 12;
    Owner.HtsFont [FONT_H5].PointSize = 10;
    Owner.HtsFont [FONT_H6].PointSize = 8;
    Owner.HtsFont [FONT_H7].PointSize = 8;
    Owner.HtsFont [FONT_DIR].PointSize = 14;
    Owner.HtsFont [FONT_EXAMPLE].PointSize = 9;
    Owner.HtsFont [FONT_PRE].PointSize = 10;
    Owner.HtsFont [FONT_TT].PointSize = 9;

    Owner.HtsFont [FONT_H1].style = TextControl.STYLE_BOLD;
    Owner.HtsFont [FONT_H2].style = TextControl.STYLE_BOLD;
    Owner.HtsFont [FONT_H3].style = TextControl.STYLE_BOLD;
    Owner.HtsFont [FONT_H4].style = TextControl.STYLE_BOLD;
    Owner.HtsFont [FONT_H5].style = TextControl.STYLE_BOLD;
    Owner.HtsFont [FONT_H6].style = TextControl.STYLE_BOLD;
    Owner.HtsFont [FONT_H7].style = TextControl.STYLE_BOLD;
    Owner.HtsFont [FONT_ADDRESS].style = TextControl.STYLE_ITALIC;

    if (tern.TerGetParam (TextControl.SPF_IS_RICH_TEXT) == 1)  /* rich text */
      {
      int LineLen = tern.TerGetLine (0, out HtmlEngine.SkipStr, out HtmlEngine.SkipIntArray);
      if (LineLen <= 1)
        {
        for (i = 0; i < FONT_TOTAL; i++)
          RetrieveFont (i, 0, Color.Black, Color.White, false, 0, 0, null, Owner.DocWinCharSet);
        }
      }

    // Filled in both branches below through GetTerFields, so the frame setup after the branch can
    // read the control's window rectangle either way.
    TextControl.StrTerField ter;

    // A standalone window sets the control's tab width, link color and style, field settings,
    // paragraph spacing, command mode, event handlers and flags.
    if (standalone)
      {
      tern.TerSetDefTabWidth (DEF_TAB_WIDTH, false);

      Owner.LinkColor = ToColor (TextControl.CLR_BLUE);
      Owner.LinkStyle = TextControl.STYLE_UNDERLINE;
      // Reads the control's settings, changes the listed ones, and hands them back through
      // SetTerFields.
      tern.GetTerFields (out ter);
      ter.TextBkColor = Owner.TextDefBkColor;
      ter.LinkStyle = 16512;
      ter.LinkColor = Owner.LinkColor;
      ter.LinkDblClick = false;
      ter.ShowProtectCaret = false;
      ter.ModifyProtectColor = false;
      ter.modified = false;
      ter.ShowTableGridLines = false;
      ter.HtmlMode = true;
      tern.SetTerFields (ter);

      // Applies the window's default spacing set earlier in this method: 40 before,
      // PARA_SPACE_AFTER after.
      tern.TerSetParaSpacing (Owner.ParaSpaceBefore, Owner.ParaSpaceAfter, 0, false);

      tern.Command = TextControl.TC_PS_HTML;

      // Hyperlink and resize events go to the edit object's handlers; these handlers are attached
      // only in standalone mode.
      tern.Hypertext += (new CalvoTia.TE.Tern.EventHypertext (this.edit.EvHypertext));
      tern.Resize += (new System.EventHandler (this.edit.EvResize));

      tern.TerSetFlags (true, HFLAG_NO_CSS);
      tern.TerSetFlags3 (true, TextControl.THF3_NO_DELETE_PARA_MARK);

      tern.TerSetFlags5(true, TextControl.THF5_MIRROR_AA_HORZ);
      }
    else
      {
      // An embedded window adopts the link style and color already set on the control instead of
      // setting its own.
      tern.GetTerFields (out ter);
      Owner.LinkStyle = ter.LinkStyle;
      Owner.LinkColor = ter.LinkColor;
      }

    // The root frame is a frame set that spans the control's window rectangle and points back at
    // this window. DestroyFrameWindows later clears its children but keeps the root object.
    Owner.frame = new HtmlEngine.ClsFrame ();
    Owner.frame.IsFrameSet = true;
    Owner.frame.x = ter.TerWinRect.X;
    Owner.frame.y = ter.TerWinRect.Y;
    Owner.frame.htn = Owner;
    Owner.frame.width = ter.TerWinRect.Width;
    Owner.frame.height = ter.TerWinRect.Height;

    // When the control has its own window, the frame grows by the system scroll-bar size for each
    // scroll-bar style bit set, so it spans the scroll bars too. The vertical one counts only if
    // THF_NO_USE_SCROLLBARS is clear in the window flags; the horizontal one counts regardless.
    // For example, a 600-wide rectangle with WS_VSCROLL and a 17-pixel scroll bar gives a frame
    // width of 617.
    if (tern.UseWindow)
      {
      uint lStyle;
      lStyle = (uint) HtmlImportOp.Win32.GetWindowLong (tern.Handle, TextControl.GWL_STYLE);
      if (((lStyle & (uint) TextControl.WS_VSCROLL) != 0) &&
          ((Owner.HtsFlags & (uint) TextControl.THF_NO_USE_SCROLLBARS) == 0))
        Owner.frame.width += HtmlImportOp.Win32.GetSystemMetrics (TextControl.SM_CXVSCROLL);
      if ((lStyle & (uint) TextControl.WS_HSCROLL) != 0)
        Owner.frame.height += HtmlImportOp.Win32.GetSystemMetrics (TextControl.SM_CYHSCROLL);
      }

    // Screen device context for window 0; it must be released with ReleaseDC below once the
    // metrics are read.
    hDC = HtmlImportOp.Win32.GetDC ((IntPtr)0);

    Owner.ScrResX = GetDeviceCaps (hDC, TextControl.LOGPIXELSX);
    Owner.ScrResY = GetDeviceCaps (hDC, TextControl.LOGPIXELSY);

    // The system fixed font is selected only long enough to read its metrics, and the previous
    // object is put back before the DC is released.
    hOldObj = SelectObject (hDC, HtmlImportOp.Win32.GetStockObject (TextControl.SYSTEM_FIXED_FONT));
    HtmlImportOp.Win32.GetTextMetrics (hDC, out tm);
    SelectObject (hDC, hOldObj);

    // Character height and average width of the system fixed font in pixels, stored on the window.
    Owner.SysCharHeight = tm.tmHeight;
    Owner.SysCharWidth = tm.tmAveCharWidth;

    HtmlImportOp.Win32.ReleaseDC ((IntPtr)0, hDC);

    // Scripts start only for standalone windows whose flags lack THF_PS_DONT_INIT_SCRIPT. A script
    // object handed in through HtsInitialize2 is used as is; otherwise an engine is loaded first.
    if (standalone && ((Owner.HtsFlags & (uint) TextControl.THF_PS_DONT_INIT_SCRIPT) == 0))
      {
      if (Owner.ScriptObject == 0)
        LoadScriptEngine ();
      InitScript ();
      }

    // Clears the modified state as the last step, so the setup done above does not leave the
    // control marked as modified.
    tern.TerSetModify (false);

    return  true;
    }


  /// <summary>
  /// Releases this window's state when its control closes. Forms and fields go first, then any
  /// child frame windows after the top window is made active, then this window's slot in the shared
  /// OpenHtn list. The slot is set to null while TotalOpenWins stays the same, so scans of OpenHtn
  /// up to that count can meet null entries. Always returns true.
  /// </summary>
  internal bool TernClosing ()
    {
    int i;

    ResetForms ();

    if (Owner.frame.TotalFrames > 0)
      {
      Owner.HtsSetActiveWnd (Owner.HtsGetTopWin ());
      DestroyFrameWindows (Owner.frame);
      }

    // Linear search for this window; i ends equal to TotalOpenWins when the window is not listed,
    // and then nothing is cleared.
    for (i = 0; i < HtmlEngine.TotalOpenWins; i++)
      if (HtmlEngine.OpenHtn [i] == Owner)
        break;

    if (i < HtmlEngine.TotalOpenWins)
      HtmlEngine.OpenHtn [i] = null;

    return true;
    }


  /// <summary>
  /// Replaces only the frame parent link; TopHtn and FrmHtn keep the values set by HtsInit.
  /// </summary>
  internal bool SetFrameParent (HtmlWindow ParentHtn)
    {
    Owner.FrmParentHtn = ParentHtn;

    return true;
    }


  /// <summary>
  /// Returns the top window recorded on Owner, which HtsInit sets to Owner itself.
  /// </summary>
  public HtmlWindow HtsGetTopWin ()
   {
   return Owner.TopHtn;
   }


  /// <summary>
  /// Drops the references held by each live form and field, then releases both arrays and zeroes
  /// the counts and capacities. Afterwards form and InField are null, and HtsInit is where this
  /// file allocates them again. Always returns true.
  /// </summary>
  internal bool ResetForms ()
    {
    int i;

    // Only the first TotalFields fields and TotalForms forms are visited, since those are the
    // entries in use.
    for (i = 0; i < Owner.TotalFields; i++)
      {
      Owner.InField [i].pItem = null;
      Owner.InField [i].pData = null;
      Owner.InField [i].OnClick = null;
      Owner.InField [i].OnChange = null;
      }

    for (i = 0; i < Owner.TotalForms; i++)
      {
      Owner.form [i].name = null;
      }

    Owner.TotalForms = 0;
    Owner.TotalFields = 0;

    Owner.form = null;
    Owner.InField = null;
    Owner.MaxForms = 0;
    Owner.MaxFields = 0;

    return true;
    }


  /// <summary>
  /// Tears down the frames under FrameSet depth first. Nested frame sets are handled by a recursive
  /// call, and each leaf frame with a window has that window cleared, its control disposed and the
  /// reference dropped. The frame set object itself survives with no children and zero counts, and
  /// an empty set returns at once. Always returns true.
  /// </summary>
  internal bool DestroyFrameWindows (HtmlEngine.ClsFrame FrameSet)
    {
    HtmlEngine.ClsFrame TmpFrame;
    int i;

    if (FrameSet.TotalFrames == 0)
      return true;

    for (i = 0; i < FrameSet.TotalFrames; i++)
      {
      TmpFrame = FrameSet.child [i];
      if (TmpFrame.IsFrameSet)
        DestroyFrameWindows (TmpFrame);
      else
        {
        if (TmpFrame.htn != null)
          {
          // HtsClearWindow works on the child's control, so it runs before that control is
          // disposed.
          TmpFrame.htn.HtsClearWindow ();
          TmpFrame.htn.tern.Dispose ();
          TmpFrame.htn = null;
          }
        }
      }

    FrameSet.child = null;
    FrameSet.TotalFrames = FrameSet.MaxFrames = 0;
    return true;
    }


  /// <summary>
  /// Empties the window: control content and settings, fonts, link base, background picture, forms,
  /// tags and child frames. When a target frame is set and resolves to another window, the call is
  /// passed to that window and its result is returned; otherwise the result is true.
  /// </summary>
  public bool HtsClearWindow ()
    {
    int i;
    string TmpTarget;
    HtmlWindow TmpHtn;

    // GetWindowPointer resolves the target; if it resolves to this same window, clearing continues
    // here instead of calling itself again.
    if (Owner.TargetFrame != "")
      {
      TmpHtn = GetWindowPointer (true);
      if (TmpHtn != Owner)
        return TmpHtn.HtsClearWindow ();
      }

    // A read-only window that is not in view mode is made writable; a view-mode window stays as it
    // is.
    if (!Owner.HtsInViewMode () && tern.TerGetReadOnly ())
      tern.TerSetReadOnly (false);

    // Removes the background picture and the box and paragraph border flags, then empties the
    // text.
    tern.TerSetBkPictId (0, (int)TextControl.TXBKG_PICT_TYPE.TXBKG_PAG_USR, false);
    tern.TerSetFlags (false, TextControl.THF_USE_BOX);
    tern.Data = "";
    tern.TerSetFlags (false, TextControl.THF_PARA_BORDER);

    // Marks each font slot unused and passes it to RetrieveFont with black on white and the
    // document's Windows charset.
    for (i = 0; i < FONT_TOTAL; i++)
      {
      Owner.HtsFont [i].InUse = false;
      RetrieveFont (i, 0, Color.Black, Color.White, false, 0, 0, null, Owner.DocWinCharSet);
      }

    Owner.LinkBase = "";
    Owner.BkndPictFile = "";
    Owner.UsfList = 0;

    ResetForms ();
    ResetTags ();

    // The target setting is saved, blanked while the top window is made active and child frames
    // are destroyed, and restored afterward, so the window keeps its target after clearing.
    if (Owner.frame.TotalFrames > 0)
      {
      Owner.HtsGetTarget (out TmpTarget);
      Owner.HtsSetTarget ("");
      Owner.HtsSetActiveWnd (Owner.HtsGetTopWin ());
      DestroyFrameWindows (Owner.frame);
      Owner.HtsSetTarget (TmpTarget);
      }

    return true;
    }


  /// <summary>
  /// Returns true once the product is licensed: immediately when HtmlEngine.eval is false, or when
  /// a matching key clears eval and expired. Any other key leads to the evaluation-period update
  /// and a false result. With KeyProvided false, the key is read from a fixed file when that file
  /// exists; otherwise the passed string is used.
  /// </summary>
  internal static bool CheckEval (bool KeyProvided, string key)
    {
    if (!HtmlEngine.eval)
      return true;

    string FileName;
    System.IO.StreamReader InFile;

    if (!KeyProvided)
      {
      FileName = "c:\\htn\\key.txt";
      if (System.IO.File.Exists (FileName))
        {
        InFile = null;
        if ((InFile = new System.IO.StreamReader (FileName)) != null)
          {
          key = InFile.ReadToEnd ();
          InFile.Close ();
          // Only the first LicenseKey.Length characters of the file are kept, so trailing text
          // after the key does not change the length check.
          if (key.Length > HtmlEngine.LicenseKey.Length)
            key = key.Substring (0, HtmlEngine.LicenseKey.Length);
          }
        }
      }

    // A key is accepted when it has the stored key's length and its segments starting at 0, 5 and
    // 11 match the same segments of HtmlEngine.LicenseKey.
    if (key.Length == HtmlEngine.LicenseKey.Length &&
      (key.Substring (0, 4) == HtmlEngine.LicenseKey.Substring (0, 4)) &&
      (key.Substring (5, 5) == HtmlEngine.LicenseKey.Substring (5, 5)) &&
      (key.Substring (11, 5) == HtmlEngine.LicenseKey.Substring (11, 5)))
      {
      HtmlEngine.eval = false;
      HtmlEngine.expired = false;
      return true;
      }

    const string subkey = @"Software\ExampleVendor\Htn8\Eval";

    // The evaluation start date is kept under the current user's registry hive, as a tick count in
    // a value named Date.
    Microsoft.Win32.RegistryKey rk = Microsoft.Win32.Registry.CurrentUser;
    Microsoft.Win32.RegistryKey sk1 = null;
    object  value = null;

    DateTime today;

    today = DateTime.Now;

    // fetch the sk1 and value (create if not found)
    try
        {
        // Failures while opening or reading are swallowed. A missing key leaves sk1 null, so the
        // GetValue call throws and is caught; a missing value leaves value null. Both cases lead
        // to the creation step below.
        sk1 = rk.OpenSubKey (subkey, true);
        value = sk1.GetValue ("Date");
        // After a successful read, today holds the stored start date rather than the current date.
        today = new DateTime (Convert.ToInt64 (value.ToString ()));
        }
    catch (Exception)
        {
        }

    // On first run, or when the key or value could not be found, the key is created and today's
    // date is stored, so the period starts now.
    if (sk1 == null || value == null)
      {
      sk1 = rk.CreateSubKey (subkey);
      today = DateTime.Today;
      sk1.SetValue ("Date", today.Ticks);
      }

    // close the registry sk1
    sk1.Close ();

	    // Days elapsed since the stored start. A start date 4 days ago gives 4 used and 11
	    // remaining; on day 15 remaining reaches 0 and expired becomes true.
	    HtmlEngine.EvalDaysUsed = (DateTime.Today - today).Days;
	    HtmlEngine.EvalDaysRemaining = 15 - HtmlEngine.EvalDaysUsed;
    HtmlEngine.expired = HtmlEngine.EvalDaysRemaining <= 0;

    // False means still in evaluation, whether or not the period has run out; HtmlEngine.expired
    // carries that difference.
    return false;
    }


  /// <summary>
  /// Applies a key supplied by the caller, shows a message box when the product is still in
  /// evaluation afterward, and returns true only when it is not. If eval was already false,
  /// CheckEval returns at once and this method returns true.
  /// </summary>
  public static bool HtsSetLicenseKey (string key)
    {
    CheckEval (true, key);

    if (HtmlEngine.eval)
      MessageBox.Show ("Invalid Product License Key for HTML Add-on!");

    return !HtmlEngine.eval;
    }
  }
}
