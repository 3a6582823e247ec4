/*
 * Holds the constants, record types and low-level helpers shared by an HTML reader and writer that
 * work inside an HtmlWindow. Each HtmlEngine is built for one window. Once SetRef has run, it
 * reaches that window's other modules through its instance fields; until then those fields are
 * null. The static fields are shared by every engine in the process, including the open-window
 * table, font descriptions, charset tables and the string cache. The nested classes are plain data
 * records: reader state (ClsHtmlIn with its per-level tables), writer state (ClsHtmlOut), and
 * forms, fields, frames, styles and captions. The methods provide MulDiv-based rounded unit
 * conversion, C-style handling of NUL-terminated char arrays, overlap-aware block moves and
 * ReAlloc overloads that resize arrays by copying.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using TE = CalvoTia.TE;

namespace CalvoTia.HT
{
   public class HtmlEngine
   {
      /// <summary>
      /// Set only by the constructor. SetRef reads every module reference from it, so it must be
      /// non-null before SetRef is called.
      /// </summary>
      internal HtmlWindow Owner = null;
      internal CalvoTia.TE.Tern tern = null;
      /// <summary>
      /// SetRef does not assign this field, so the constructor and SetRef both leave it null.
      /// </summary>
      internal HtmlImportOp Operations = null;
      internal CEdit edit = null;
      internal CInit init = null;
      internal CMisc misc = null;
      internal CScr Scripting = null;
      internal HtmlReader Input = null;
      internal COut outp = null;
      internal CMnu Menus = null;
      internal CImg img = null;

      /// <summary>
      /// Indices 0 through 19 into per-font tables such as FontDesc, which is sized by FONT_TOTAL.
      /// FONT_TOTAL is a count, one past the last index, and is not itself a font.
      /// </summary>
      public const int FONT_TEXT = 0;
      public const int FONT_H1 = 1;
      public const int FONT_H2 = 2;
      public const int FONT_H3 = 3;
      public const int FONT_H4 = 4;
      public const int FONT_H5 = 5;
      public const int FONT_H6 = 6;
      public const int FONT_H7 = 7;
      public const int FONT_ADDRESS = 8;
      public const int FONT_QUOTE = 9;
      public const int FONT_MENU = 10;
      public const int FONT_DIR = 11;
      public const int FONT_PRE = 12;
      public const int FONT_EXAMPLE = 13;
      public const int FONT_VAR = 14;
      public const int FONT_KBD = 15;
      public const int FONT_SAMP = 16;
      public const int FONT_TR = 17;
      public const int FONT_HV = 18;
      public const int FONT_TT = 19;
      public const int FONT_TOTAL = 20;
      public const int HTML_FILE = 0;
      public const int HTML_BUF = 1;
      public const int HTML_FILE_DLG = 2;
      /// <summary>
      /// Declared static rather than const because Color is a struct and cannot be a constant.
      /// CLR_AUTO is opaque but its RGB bytes differ from those of CLR_BLACK, so a comparison of
      /// the two colours tells them apart.
      /// </summary>
      public static Color CLR_WHITE = Color.White;
      public static Color CLR_BLACK = Color.Black;
      public static Color CLR_AUTO = Color.FromArgb(255, 1, 1, 1);
      /// <summary>
      /// STRONG and EMPHASIZE are separate bits (2 and 4). CITE is an alias of EMPHASIZE, so once
      /// the bit is set, cited text cannot be told apart from emphasized text.
      /// </summary>
      public const int STRONG = 2;
      public const int EMPHASIZE = 4;
      public const int CITE = EMPHASIZE;
      /// <summary>
      /// Picture type codes 0 to 7. PICT_NONE (7) is a separate value from PICT_UNKNOWN (0).
      /// </summary>
      public const int PICT_UNKNOWN = 0;
      public const int PICT_BMP = 1;
      public const int PICT_GIF = 2;
      public const int PICT_WMF = 3;
      public const int PICT_TIFF = 4;
      public const int PICT_JPG = 5;
      public const int PICT_PNG = 6;
      public const int PICT_NONE = 7;
      public const int METHOD_GET = 0;
      public const int METHOD_POST = 1;
      /// <summary>
      /// Form field type codes 0 to 9. FieldEnums below reuses them, so an enum value cast to int
      /// equals the matching FTYPE_ constant.
      /// </summary>
      public const int FTYPE_TEXT = 0;
      public const int FTYPE_RADIO = 1;
      public const int FTYPE_SUBMIT = 2;
      public const int FTYPE_RESET = 3;
      public const int FTYPE_TEXTAREA = 4;
      public const int FTYPE_CHECKBOX = 5;
      public const int FTYPE_HIDDEN = 6;
      public const int FTYPE_PASSWORD = 7;
      public const int FTYPE_IMAGE = 8;
      public const int FTYPE_SELECT = 9;
      /// <summary>
      /// List type codes 0 to 5. They fit in the 3 bits given by PARA_BITS_LIST_TYPE, whose largest
      /// value is 7.
      /// </summary>
      public const int PARA_LIST_NONE = 0;
      public const int PARA_LIST_OL = 1;
      public const int PARA_LIST_UL = 2;
      public const int PARA_LIST_MENU = 3;
      public const int PARA_LIST_DIR = 4;
      public const int PARA_LIST_DL = 5;
      /// <summary>
      /// The first four are small codes from 1 to 4. PARA_FORM, PARA_BEGIN_LI and PARA_DT are
      /// single bits (0x1000, 0x2000, 0x4000) lying above those codes, so ORing one of them with a
      /// code leaves both readable.
      /// </summary>
      public const int PARA_BLOCKQUOTE = 1;
      public const int PARA_ADDRESS = 2;
      public const int PARA_HR = 3;
      public const int PARA_PRE = 4;
      public const int PARA_FORM = 0x1000;
      public const int PARA_BEGIN_LI = 0x2000;
      public const int PARA_DT = 0x4000;
      public const int TERM_DT = 1;
      public const int TERM_DD = 2;
      public const int RFLAG_NO_HDR = 1;
      /// <summary>
      /// Each HFLAG_ value is a distinct power of two, from 1 (bit 0) up to 1073741824 (bit 30), so
      /// any combination fits in one int. Bit 31 is HFLAG_NO_URL_TO_UNICODE further down, which is
      /// declared as uint because 0x80000000 exceeds int.MaxValue.
      /// </summary>
      public const int HFLAG_OUTPUT_DEF_FONT = 1;
      public const int HFLAG_NO_TAG_FONT = 2;
      public const int HFLAG_NO_PICT_PATH = 4;
      public const int HFLAG_NO_DIV = 8;
      public const int HFLAG_SAVE_CELL_WIDTH = 16;
      public const int HFLAG_NO_FORM_SHADING = 32;
      public const int HFLAG_NO_TOGGLE_MSG = 64;
      public const int HFLAG_FIXED_VSCROLL = 128;
      public const int HFLAG_PRESERVE_SPACES = 256;
      public const int HFLAG_SAVE_PICT_AS_WMF = 512;
      public const int HFLAG_NO_SCRIPT = 1024;
      public const int HFLAG_ROUND_BULLET = 2048;
      public const int HFLAG_NO_SPAN_TAG = 4096;
      public const int HFLAG_WRITE_LINK_STYLE = 8192;
      public const int HFLAG_NO_INTERNET = 16384;
      public const int HFLAG_NO_HEAD = 32768;
      public const int HFLAG_NO_BODY = 65536;
      public const int HFLAG_NO_FONT = 131072;
      public const int HFLAG_NO_STYLE = 262144;
      public const int HFLAG_NO_LIST_MARGIN = 524288;
      public const int HFLAG_OUTPUT_DEF_FONTSIZE = 1048576;
      public const int HFLAG_OUTPUT_DEF_FONTCOLOR = 2097152;
      public const int HFLAG_NO_XLATE_LINK = 4194304;
      public const int HFLAG_NO_HTML = 8388608;
      public const int HFLAG_WELL_FORMED = 16777216;
      public const int HFLAG_XML = 33554432;
      public const int HFLAG_NO_CSS = 67108864;
      public const int HFLAG_SAVE_CELL_WIDTH_PCT = 134217728;
      public const int HFLAG_SET_CELL_SPACE = 268435456;
      public const int HFLAG_COPY_CELL_PCT = 536870912;
      public const int HFLAG_WRITE_NUM_CHAR_CODE = 1073741824;
      public const int HFLAG2_DOCTYPE = 1;
      public const int HMETA_HTTP_EQUIV = 1;
      public const int HMETA_NAME = 2;
      public const int TAG_EMPTY = 0;
      public const int TAG_CELL_QFN = 1;
      public const int TAG_PICT_SIZE = 2;
      public const int TAG_META = 3;
      public const int TAG_PICT_USEMAP = 4;
      public const int TAG_USER = 5;
      public const int HALIGN_LEFT = 3;
      public const int HALIGN_RIGHT = 4;
      /// <summary>
      /// Distinct bits 1, 2, 4, 8 and 16, so several can be set at once. HtsUsfFlags below reuses
      /// two of them.
      /// </summary>
      public const int USF_TABLE_LEVEL_2 = 1;
      public const int USF_TABLE_LEVEL_N = 2;
      public const int USF_MULTIPLE_FRAMESETS = 4;
      public const int USF_FRAMESET_AND_TEXT = 8;
      public const int USF_SCRIPT = 16;
      /// <summary>
      /// HTM_FIRST_COMMAND is 0x2F40, which is 12096 and the same value as HTM_CLOSE. The ids then
      /// rise towards HTM_LAST_COMMAND (12179, equal to HTM_TBL_CELL_COLOR), so a first-to-last
      /// range test spans every command id here.
      /// </summary>
      public const int HTM_FIRST_COMMAND = 0x2F40;
      public const int HTM_CLOSE = 0x2F40;
      public const int HTM_PRINT_OPTIONS = 12097;
      public const int HTM_PRINT_PREVIEW = 12098;
      public const int HTM_COPY = 12099;
      public const int HTM_SAVE = 12100;
      public const int HTM_SAVE_AS = 12101;
      public const int HTM_NEW = 12102;
      public const int HTM_OPEN = 12103;
      public const int HTM_EDITOR = 12104;
      public const int HTM_VIEWER = 12105;
      public const int HTM_SHOW_HIDDEN = 12106;
      public const int HTM_SHOW_PARA_MARK = 12107;
      public const int HTM_FONTS = 12108;
      public const int HTM_LINK = 12109;
      public const int HTM_PRINT = 12110;
      public const int HTM_REFORMAT = 12111;
      /// <summary>
      /// Equals HTM_HDR1 (12112). Ids 12112 to 12179 form the block that begins with the header
      /// commands, and 12096 to 12111 lie before it.
      /// </summary>
      public const int HTM_FIRST_EDIT_COMMAND = 12112;
      /// <summary>
      /// The seven header ids are consecutive, so the level follows from id - HTM_HDR1 + 1. For
      /// example, HTM_HDR3 gives 12114 - 12112 + 1 = 3, the same number as FONT_H3.
      /// </summary>
      public const int HTM_HDR1 = 12112;
      public const int HTM_HDR2 = 12113;
      public const int HTM_HDR3 = 12114;
      public const int HTM_HDR4 = 12115;
      public const int HTM_HDR5 = 12116;
      public const int HTM_HDR6 = 12117;
      public const int HTM_HDR7 = 12118;
      public const int HTM_BLOCKQUOTE = 12119;
      public const int HTM_PRE = 12121;
      public const int HTM_TT = 12122;
      public const int HTM_ADDRESS = 12123;
      public const int HTM_PARA_NORMAL = 12124;
      public const int HTM_LEFT = 12125;
      public const int HTM_RIGHT = 12126;
      public const int HTM_CENTER = 12127;
      public const int HTM_JUSTIFY = 12128;
      public const int HTM_BOLD = 12129;
      public const int HTM_ITALIC = 12130;
      public const int HTM_ULINE = 12131;
      public const int HTM_SUPSCR = 12132;
      public const int HTM_SUBSCR = 12133;
      public const int HTM_STRIKE = 12134;
      public const int HTM_CHAR_NORMAL = 12135;
      public const int HTM_LIST_OL = 12136;
      public const int HTM_LIST_UL = 12137;
      /// <summary>
      /// Seven consecutive level ids, matching MAX_LIST_LEVELS = 7. Level n is HTM_LIST_LVL1 + n -
      /// 1; for example, level 4 is 12138 + 3 = 12141.
      /// </summary>
      public const int HTM_LIST_LVL1 = 12138;
      public const int HTM_LIST_LVL2 = 12139;
      public const int HTM_LIST_LVL3 = 12140;
      public const int HTM_LIST_LVL4 = 12141;
      public const int HTM_LIST_LVL5 = 12142;
      public const int HTM_LIST_LVL6 = 12143;
      public const int HTM_LIST_LVL7 = 12144;
      public const int HTM_NEW_LIST_ITEM = 12145;
      public const int HTM_LIST_DT = 12146;
      public const int HTM_LIST_DD = 12147;
      public const int HTM_EXAMPLE = 12148;
      public const int HTM_KBD = 12149;
      public const int HTM_SAMP = 12150;
      public const int HTM_VAR = 12151;
      public const int HTM_CHAR_TYPE_NORMAL = 12152;
      public const int HTM_INSERT_RULE = 12153;
      public const int HTM_EDIT_RULE = 12154;
      public const int HTM_INSERT_PICT = 12155;
      public const int HTM_INSERT_LINK = 12156;
      public const int HTM_EDIT_FORM_ID = 12157;
      public const int HTM_PARA_FORM = 12158;
      public const int HTM_SET_FORM_ID = 12159;
      public const int HTM_INSERT_TEXT_FIELD = 12160;
      public const int HTM_INSERT_BUTTON_FIELD = 12161;
      public const int HTM_INSERT_IMAGE_FIELD = 12162;
      public const int HTM_INSERT_SELECT_FIELD = 12163;
      public const int HTM_ADD_SELECT_ITEM = 12164;
      public const int HTM_DEL_SELECT_ITEM = 12165;
      public const int HTM_TBL_CREATE = 12166;
      public const int HTM_TBL_INSERT_ROW = 12167;
      public const int HTM_TBL_APPEND_ROW = 12168;
      public const int HTM_TBL_DELETE_ROW = 12169;
      public const int HTM_TBL_INSERT_COL = 12170;
      public const int HTM_TBL_APPEND_COL = 12171;
      public const int HTM_TBL_DELETE_COL = 12172;
      public const int HTM_CUT = 12173;
      public const int HTM_FONT_COLOR = 12174;
      public const int HTM_FONT_SIZE = 12175;
      public const int HTM_EDIT_LINK = 12176;
      public const int HTM_TBL_CELL_WIDTH_FLAG = 12177;
      public const int HTM_PARA_SPACE = 12178;
      public const int HTM_TBL_CELL_COLOR = 12179;
      public const int HTM_LAST_COMMAND = 12179;
      /// <summary>
      /// Error codes 1 to 15. None is zero, so zero stays free to be tested as a separate value.
      /// </summary>
      public const int HERR_MEM = 1;
      public const int HERR_INIT = 2;
      public const int HERR_EOF = 3;
      public const int HERR_SYNTAX = 4;
      public const int HERR_IO = 5;
      public const int HERR_OPEN = 6;
      public const int HERR_GIF = 7;
      public const int HERR_LZW = 8;
      public const int HERR_WMF = 9;
      public const int HERR_TIFF = 10;
      public const int HERR_VERSION = 11;
      public const int HERR_PICT = 12;
      public const int HERR_FORM = 13;
      public const int HERR_JPEG = 14;
      public const int HERR_SCRIPT = 15;
      /// <summary>
      /// 0x400 is the Windows base value for application-defined window messages.
      /// </summary>
      internal const int WM_USER = 0x400;
      /// <summary>
      /// Consecutive codes from 0xCCA (3274) to 0xCD6 (3286).
      /// </summary>
      public const int HTS_TITLE = 0xCCA;
      public const int HTS_LINK = 0xCCB;
      public const int HTS_PICTURE = 0xCCC;
      public const int HTS_FORM = 0xCCD;
      public const int HTS_PICT_ID = 0xCCE;
      public const int HTS_BASE = 0xCCF;
      public const int HTS_LINK_URL = 0xCD0;
      public const int HTS_LINK_INFO = 0xCD1;
      public const int HTS_BK_PICT = 0xCD2;
      public const int HTS_INT_LINK = 0xCD3;
      public const int HTS_FRAME_FILE = 0xCD4;
      public const int HTS_FRAME_NAME = 0xCD5;
      public const int HTS_SAVE_PICTURE = 0xCD6;
      /// <summary>
      /// Capacities for fixed-size tables. For example, OpenHtn is sized by MAX_OPEN_WINS (200),
      /// cache by MAX_CACHE (1000), the charset pair by MAX_CHARSETS and each ClsHtmlTable column
      /// array by MAX_COLS (300).
      /// </summary>
      internal const int MAX_HTML_GROUPS = 100;
      internal const int MAX_HUFF_CODES = 0x68;
      internal const int MAX_HUFF_UNIQUE_CODES = 0x5B;
      internal const int MAX_FIELDS_PER_FORM = 100;
      internal const int MAX_FORMS = 100;
      internal const int MAX_FIELDS = 200;
      internal const int MAX_LIST_ITEMS = 50;
      internal const int MAX_OPEN_WINS = 200;
      internal const int MAX_COLS = 300;
      internal const int MAX_FONT_SIZE = 7;
      internal const int MAX_ANIM_GIFS = 100;
      /// <summary>
      /// 0x13 is 19. Both ClsHtmlIn and ClsHtmlOut allocate this many table slots, so valid table
      /// level indices run from 0 to 18.
      /// </summary>
      internal const int MAX_TABLE_LEVELS = 0x13;
      internal const int MAX_OUT_TABLE_LEVELS = 20;
      internal const int MAX_LIST_LEVELS = 7;
      internal const int MAX_CACHE = 1000;
      internal const int MAX_CHARSETS = 20;
      internal const int MAX_SPC_WORDS = 300;
      internal const int MAX_HTS_STYLES = 100;
      internal const int MAX_ELE_NAME_LEN = 30;
      internal const int DEF_BORDER_WIDTH = 15;
      /// <summary>
      /// Each SPROP_ value is a distinct bit, from bit 0 (1) to bit 23 (0x800000), so any set of
      /// them fits in one int. STYLE_PROP below reuses four of them.
      /// </summary>
      internal const int SPROP_LEFT_INDENT = 1;
      internal const int SPROP_RIGHT_INDENT = 2;
      internal const int SPROP_INIT_INDENT = 4;
      internal const int SPROP_ITALIC = 8;
      internal const int SPROP_SCAPS = 16;
      internal const int SPROP_BOLD = 0x20;
      internal const int SPROP_TWIPS_SIZE = 0x40;
      internal const int SPROP_TYPE_FACE = 0x80;
      internal const int SPROP_COLOR = 0x100;
      internal const int SPROP_BK_COLOR = 0x200;
      internal const int SPROP_ULINE = 0x400;
      internal const int SPROP_STRIKE = 0x800;
      internal const int SPROP_VALIGN = 0x1000;
      internal const int SPROP_SUPSCR = 0x2000;
      internal const int SPROP_SUBSCR = 0x4000;
      internal const int SPROP_CAPS = 0x8000;
      internal const int SPROP_TEXT_ALIGN = 0x10000;
      internal const int SPROP_WIDTH = 0x20000;
      internal const int SPROP_HEIGHT = 0x40000;
      internal const int SPROP_RIGHT_JUSTIFY = 0x80000;
      internal const int SPROP_SPACE_BEF = 0x100000;
      internal const int SPROP_SPACE_AFT = 0x200000;
      internal const int SPROP_BORDER_WIDTH = 0x400000;
      internal const int SPROP_BORDER_COLOR = 0x800000;
      internal const int VALIGN_NONE = 0;
      internal const int VALIGN_TOP = 1;
      internal const int VALIGN_BOT = 2;
      internal const int VALIGN_MIDDLE = 3;
      internal const int VALIGN_BASELINE = 4;
      internal const int HTML_END_FILE = 1;
      internal const int HTML_SYNTAX_ERROR = 2;
      internal const int UCHAR = 1;
      internal const int FONT_BASE = 100;
      internal const int JSCRIPT = 1;
      /// <summary>
      /// Field widths in bits. Three bits hold 0 to 7, which covers the list types 0 to 5 and the
      /// seven header levels, and the 4-bit extra field holds 0 to 15. Together the five widths
      /// total 16 bits.
      /// </summary>
      internal const int PARA_BITS_LIST_LEVEL = 3;
      internal const int PARA_BITS_LIST_TYPE = 3;
      internal const int PARA_BITS_HDR = 3;
      internal const int PARA_BITS_MISC = 3;
      internal const int PARA_BITS_EXTRA = 4;
      /// <summary>
      /// 0x7D0 is 2000.
      /// </summary>
      internal const int FIRST_FIELD_ID = 0x7D0;
      internal const double PI = 3.1415926535;
      /// <summary>
      /// 0x1000 is 4096 chars. OUT_BUF_SIZE further down is an alias for this value, so the input
      /// and output sizes change together.
      /// </summary>
      internal const int HTML_BUF_LEN = 0x1000;
      internal const int HTML_LINE_LEN = 80;
      /// <summary>
      /// Codes 1 to 6. ImportHtmlDataEnums reuses HTML_PICT and HTML_FIELD, so its values equal
      /// these ints.
      /// </summary>
      internal const int HTML_BEGIN = 1;
      internal const int HTML_END = 2;
      internal const int HTML_CONTROL = 3;
      internal const int HTML_TEXT = 4;
      internal const int HTML_PICT = 5;
      internal const int HTML_FIELD = 6;
      internal const int HTML_FILE_INCOMPLETE = 1;
      internal const int PARA_SPACE_AFTER = 40;
      internal const int DEF_TAB_WIDTH = 300;
      internal const int MAX_INIT_TAGS = 50;
      internal const int LIST_OL = 1;
      internal const int LIST_UL = 2;
      internal const int LIST_MENU = 3;
      internal const int LIST_DIR = 4;
      internal const int LIST_DL = 5;
      internal const string NAME_PREFIX = "NAME=";
      internal const string NAME_SUFFIX = "ENDNAME";
      /// <summary>
      /// TIFF field data type codes 1 to 12, as defined by the TIFF format.
      /// </summary>
      internal const int TIF_BYTE = 1;
      internal const int TIF_ASCII = 2;
      internal const int TIF_SHORT = 3;
      internal const int TIF_LONG = 4;
      internal const int TIF_RATIONAL = 5;
      internal const int TIF_SBYTE = 6;
      internal const int TIF_UNDEFINED = 7;
      internal const int TIF_SSHORT = 8;
      internal const int TIF_SLONG = 9;
      internal const int TIF_SRATIONAL = 10;
      internal const int TIF_FLOAT = 11;
      internal const int TIF_DOUBLE = 12;
      /// <summary>
      /// TIFF tag numbers, for example 0x100 (256) for image width and 0x101 (257) for height.
      /// TIF_COLOR_MAP is written in decimal (320, which is 0x140).
      /// </summary>
      internal const int TIF_BITS_PER_SAMPLE = 0x102;
      internal const int TIF_COLOR_MAP = 320;
      internal const int TIF_COMPRESSION = 0x103;
      internal const int TIF_HEIGHT = 0x101;
      internal const int TIF_WIDTH = 0x100;
      internal const int TIF_PHOTO_INTERPRET = 0x106;
      internal const int TIF_RESOLUTION = 0x128;
      internal const int TIF_ROWS_PER_STRIP = 0x116;
      internal const int TIF_SAMPLES_PER_PIXEL = 0x115;
      internal const int TIF_STRIP_BYTE_COUNTS = 0x117;
      internal const int TIF_STRIP_OFFSETS = 0x111;
      /// <summary>
      /// TIFF compression codes: 1, 2, 5 and 0x8005, which is 32773.
      /// </summary>
      internal const int TIF_CMP_NONE = 1;
      internal const int TIF_CMP_HUFFMAN = 2;
      internal const int TIF_CMP_LZW = 5;
      internal const int TIF_CMP_PACKBITS = 0x8005;
      internal const int TIF_MAX_IN_BUF_SIZE = 320000;
      internal const int RUN_NONE = 0;
      internal const int RUN_WHITE = 1;
      internal const int RUN_BLACK = 2;
      internal const int HTS_HIT_ENTER = 0x3E8;
      internal const int HTS_HIT_SPACE = 0x3EA;
      internal const int HTS_LBUTTONDOWN = 0x3EB;
      /// <summary>
      /// These reuse the values 2, 4 and 8 that HFLAG_NO_TAG_FONT, HFLAG_NO_PICT_PATH and
      /// HFLAG_NO_DIV already use, so they can only be told apart if kept in a flags word separate
      /// from the public HFLAG_ set.
      /// </summary>
      internal const int HFLAG_IN_CAPTION = 2;
      internal const int HFLAG_IN_SCRIPT = 4;
      internal const int HFLAG_IN_STYLE = 8;
      /// <summary>
      /// Distinct bits from 1 to 64, so several can be combined in one flags value.
      /// </summary>
      internal const int HFFLAG_BORDER = 1;
      internal const int HFFLAG_ROW = 2;
      internal const int HFFLAG_COL = 4;
      internal const int HFFLAG_REL = 8;
      internal const int HFFLAG_PCT = 16;
      internal const int HFFLAG_NORESIZE = 32;
      internal const int HFFLAG_NOSCROLL = 64;
      internal const int HOFLAG_IN_REFORMAT = 1;
      internal const char TAB = '\t';
      internal const char QUOTE = '"';
      internal const int FORM_SHADING = 0x1388;
      internal const int HFRAME_MARGIN = 0;
      /// <summary>
      /// Indices 0 to 2 into the EleLevel arrays of ClsHtmlIn and ClsHtmlOut, both of which are
      /// allocated with ELE_COUNT (3) slots.
      /// </summary>
      internal const int ELE_A = 0;
      internal const int ELE_FONT = 1;
      internal const int ELE_FONT_IN_A = 2;
      internal const int ELE_COUNT = 3;
      /// <summary>
      /// Aliases of the FONT_ indices, so either name reaches the same table slot. HFONT_BLOCKQUOTE
      /// is FONT_QUOTE (9) and HFONT_CODE is FONT_EXAMPLE (13).
      /// </summary>
      internal const int HFONT_H1 = FONT_H1;
      internal const int HFONT_H2 = FONT_H2;
      internal const int HFONT_H3 = FONT_H3;
      internal const int HFONT_H4 = FONT_H4;
      internal const int HFONT_H5 = FONT_H5;
      internal const int HFONT_H6 = FONT_H6;
      internal const int HFONT_H7 = FONT_H7;
      internal const int HFONT_ADDRESS = FONT_ADDRESS;
      internal const int HFONT_BLOCKQUOTE = FONT_QUOTE;
      internal const int HFONT_MENU = FONT_MENU;
      internal const int HFONT_DIR = FONT_DIR;
      internal const int HFONT_PRE = FONT_PRE;
      internal const int HFONT_CODE = FONT_EXAMPLE;
      internal const int HFONT_VAR = FONT_VAR;
      internal const int HFONT_KBD = FONT_KBD;
      internal const int HFONT_SAMP = FONT_SAMP;
      internal const int HFONT_HV = FONT_HV;
      internal const int HFONT_TT = FONT_TT;
      internal enum HTML_THE_FONTS { HFONT_NORMAL = FONT_TEXT }
      /// <summary>
      /// Control characters with values 15, 21, 19, 18 and 12. All are below 32, so none equals a
      /// printable character.
      /// </summary>
      internal const char CH_BREAK = (char)15;
      internal const char CH_WORD = (char)21;
      internal const char CH_ENDCELL = (char)0x13;
      internal const char CH_ENDROW = (char)0x12;
      internal const char CH_SECT = (char)12;
      internal const int CHECKED = 1;
      internal const int DEF_TEXT_SIZE = 20;
      internal const int DEF_TEXT_ROWS = 2;
      internal const int DEF_SELECT_SIZE = 10;
      internal const int DEF_SINGLE_SIZE = 1;
      internal const int NO_BORDERS = 0;
      internal const int DEF_BORDER = DEF_BORDER_WIDTH;
      internal const int INDENTBASE = 300;
      internal const int INDENT_BLOCKQUOTE = 2;
      internal const int INDENT_TABLE_BLOCKQUOTE = 2;
      internal const int ISTYPE = PARA_LIST_UL;
      internal const int ISPARENT = PARA_LIST_DL;
      internal const int OUT_BUF_SIZE = HTML_BUF_LEN;
      /// <summary>
      /// Taken from the text control's FJ.LEFT value by an enum-to-int cast, so it follows that
      /// enum's numbering.
      /// </summary>
      internal const int FJ_DEFAULT_VAL = (int)TE.TextControl.FJ.LEFT;
      /// <summary>
      /// Declared as uint because bit 31 (0x80000000) cannot be written as a positive int. The uint
      /// overload of ResetUintFlag exists to clear it from an int flags word.
      /// </summary>
      internal const uint HFLAG_NO_URL_TO_UNICODE = 0x80000000;
      internal const int HT_TYPE_METAHEADER = TAG_META;
      internal const int HT_CONTROL_DATA = HMETA_HTTP_EQUIV;
      internal const int HT_CONTROL_INFO = HMETA_NAME;
      internal enum HTML_LIST_TYPES { HTML_LIST_NONE = PARA_LIST_NONE, HTML_LIST_ORDERED = PARA_LIST_OL, HTML_LIST_BULLET = PARA_LIST_UL, HTML_LIST_MENU = PARA_LIST_MENU, HTML_LIST_DIR = PARA_LIST_DIR, HTML_LIST_DEFN = PARA_LIST_DL }
      /// <summary>
      /// HFLD_NONE and HFLD_TEXT both have the value 0. HFLD_ANCHORS (14) lies outside the FTYPE_
      /// range 0 to 9.
      /// </summary>
      internal enum FieldEnums { HFLD_NONE = 0, HFLD_TEXT = FTYPE_TEXT, HFLD_RADIO = FTYPE_RADIO, HFLD_SUBMIT = FTYPE_SUBMIT, HFLD_RESET = FTYPE_RESET, HFLD_TEXTAREA = FTYPE_TEXTAREA, HFLD_CHECKBOX = FTYPE_CHECKBOX, HFLD_HIDDEN = FTYPE_HIDDEN, HFLD_PASSWORD = FTYPE_PASSWORD, HFLD_IMAGE = FTYPE_IMAGE, HFLD_SELECT = FTYPE_SELECT, HFLD_ANCHORS = 14 }
      internal enum STYLE_PROP { POINTSIZE = SPROP_TWIPS_SIZE, COLOR = SPROP_COLOR, BKGCOLOR = SPROP_BK_COLOR, WIDTH = SPROP_WIDTH }
      internal enum HTS_IN_MODE { CAPTION = HFLAG_IN_CAPTION, SCRIPT = HFLAG_IN_SCRIPT, STYLE = HFLAG_IN_STYLE }
      internal enum HTS_HP { BLOCKQUOTE = PARA_BLOCKQUOTE, ADDRESS = PARA_ADDRESS, RULER = PARA_HR, PRE = PARA_PRE, FIELD = PARA_FORM }
      internal enum HTS_SET_PARA_FLAGS { BULLET = 8 }
      internal enum HtsUsfFlags { ExceedTables = USF_TABLE_LEVEL_N, ContainsScript = USF_SCRIPT }
      internal enum HTML_INPUT_METHOD { GET = METHOD_GET, POST = METHOD_POST }
      internal enum ImportHtmlDataEnums { HTML_IMAGES = HTML_PICT, HTML_INPUT_CONTROLS = HTML_FIELD }
      internal enum ACTIVE_SCRIPT_LANG { NONE = 0, JSCRIPT = HtmlEngine.JSCRIPT }
      internal enum CONV_TYPE { CONV_NUMBER = 3, CONV_UPPERROMAN = 4, CONV_LOWERROMAN = 5, CONV_UPPERCASE = 6, CONV_LOWERCASE = 7 }
      internal static bool GlbInitDone = false;
      internal static nint hHtsInst = 0;
      internal static string TempString;
      internal static string TempString1;
      /// <summary>
      /// One entry per FONT_ index, 20 in all. The entries start out null.
      /// </summary>
      internal static string[] FontDesc = new string[FONT_TOTAL];
      /// <summary>
      /// Static, so every engine shares it. TotalOpenWins counts the entries in use, up to
      /// MAX_OPEN_WINS (200).
      /// </summary>
      internal static HtmlWindow[] OpenHtn = new HtmlWindow[MAX_OPEN_WINS];
      internal static int TotalOpenWins = 0;
      internal static Color DefBkColor = TE.TextControl.CLR_AUTO;
      /// <summary>
      /// MAX_FONT_SIZE (7) entries with indices 0 to 6, all starting at 0.
      /// </summary>
      internal static int[] FontSize = new int[MAX_FONT_SIZE];
      internal static string LinkPath;
      internal static bool eval = true;
      internal static bool expired = false;
      internal static int EvalDaysRemaining = 15;
      internal static int EvalDaysUsed = 0;
      internal static string LicenseKey = "XXXXX-XXXXX-XXXXX";
      internal static int EvalCounter = 0;
      internal static int HtsGlbFlags;
      internal static int HtsGlbFlags2;
      internal static string DefBasePictFile = "";
      internal static string DownloadDir = "";
      /// <summary>
      /// Parallel arrays: index i of HtmlCharSet pairs with index i of WinCharSet. TotalCharSets
      /// counts the used pairs, up to 20.
      /// </summary>
      internal static string[] HtmlCharSet = new string[MAX_CHARSETS];
      internal static int[] WinCharSet = new int[MAX_CHARSETS];
      internal static int TotalCharSets;
      /// <summary>
      /// Parallel arrays of up to 300 word/value pairs, with TotalSpcWords counting the used ones.
      /// </summary>
      internal static string[] SpcWord = new string[MAX_SPC_WORDS];
      internal static int[] SpcVal = new int[MAX_SPC_WORDS];
      internal static int TotalSpcWords;
      /// <summary>
      /// StrCache is a struct, so all 1000 slots exist from the start with null url and name.
      /// TotalCache counts the filled ones.
      /// </summary>
      internal static StrCache[] cache = new StrCache[MAX_CACHE];
      internal static int TotalCache;
      internal static string[] WindowProps = new string[] { "closed", "defaultStatus", "document", "frames", "history", "length", "location", "name", "offscreenBuffering", "opener", "parent", "self", "status", "top", "window", "ssFrameNames", "" };
      internal static string[] DocProps = new string[] { "alinkColor", "anchor", "anchors", "applet", "applets", "area", "bgColor", "cookie", "domain", "embeds", "fgColor", "form", "forms", "image", "images", "lastModified", "link", "links", "linkColor", "plugin", "plugins", "referrer", "title", "URL", "vlinkColor", "ssFormNames", "ssFormCount", "" };
      internal static string[] NavigatorProps = new string[] { "appCodeName", "AppMinorVersion", "appName", "appVersion", "browserLanguage", "ConnectionSpeed", "cookieEnabled", "cpuClass", "onLine", "Language", "mimeTypes", "platform", "plugins", "systemLanguage", "userAgent", "userLanguage", "userProfile", "" };
      /// <summary>
      /// Pairs display text with one payload. Each constructor sets item and one of value,
      /// TextValue or ObjectValue, leaving the other two at 0 or null. Because ToString returns
      /// item, WinForms list controls show that text for a ClsBox entry.
      /// </summary>
      internal class ClsBox
      {
         internal string item;
         internal int value;
         internal string TextValue;
         internal object ObjectValue;
         public ClsBox(string ArgItem, int ArgValue)
         {
            this.item = ArgItem;
            this.value = ArgValue;
         }
         public ClsBox(string ArgItem, string ArgValue)
         {
            this.item = ArgItem;
            this.TextValue = ArgValue;
         }
         public ClsBox(string ArgItem, object ArgValue)
         {
            this.item = ArgItem;
            this.ObjectValue = ArgValue;
         }
         public override string ToString()
         {
            return item;
         }
      }
      internal class ClsSelectItem
      {
         internal bool selected;
         internal string pValue;
         internal string pText;
         /// <summary>
         /// Returns the same instance with nothing changed, so it can be chained after new.
         /// </summary>
         internal ClsSelectItem init()
         {
            return this;
         }
      }
      /// <summary>
      /// Without init, delay is null. Because struct methods act on the variable they are called
      /// on, init allocates delay (100 slots, MAX_ANIM_GIFS) in that variable and returns a copy
      /// that shares the same array.
      /// </summary>
      internal struct StrAnim
      {
         internal int AnimLoops;
         internal int AnimPicts;
         internal int[] delay;
         internal int InitDelay;
         internal StrAnim init()
         {
            delay = new int[MAX_ANIM_GIFS];
            return this;
         }
      }
      internal struct StrStackFont
      {
         internal Color TextColor;
         internal Color TextBkColor;
         internal int FontSize;
         internal int PointSize;
         internal string FontFace;
         internal int GroupLevel;
         internal int style;
         /// <summary>
         /// Returns a copy of the struct with no field changed.
         /// </summary>
         internal StrStackFont init()
         {
            return this;
         }
      }
      internal struct StrFont
      {
         internal bool InUse;
         internal int FontId;
         internal string typeface;
         internal int PointSize;
         internal int style;
         internal Color TextColor;
         internal Color TextBkColor;
         /// <summary>
         /// Returns a copy of the struct with no field changed.
         /// </summary>
         internal StrFont init()
         {
            return this;
         }
      }
      /// <summary>
      /// All fields start at 0, null or Color.Empty until they are assigned.
      /// </summary>
      internal class ClsHtsStyle
      {
         internal string element;
         internal string parent;
         internal string EleClass;
         internal string ParentClass;
         internal string EleId;
         internal int PropUsed;
         internal string TypeFace;
         internal int TwipsSize;
         internal int FontStyles;
         internal int SpaceBefore;
         internal int SpaceAfter;
         internal int SpaceBetween;
         internal int LeftIndent;
         internal int FirstIndent;
         internal int RightIndent;
         internal int InitIndent;
         internal int shading;
         internal int ParaFlags;
         internal int ParaFlags1;
         internal int valign;
         internal Color color;
         internal Color BkColor;
         internal int width;
         internal int height;
         internal int BorderWidth;
         internal Color BorderColor;
      }
      internal class ClsForm
      {
         internal string name;
         internal int method;
         internal int FieldCount;
         internal string action;
         /// <summary>
         /// Returns the same instance with nothing changed.
         /// </summary>
         internal ClsForm init()
         {
            return this;
         }
      }
      internal class ClsField
      {
         internal int type;
         internal string name;
         internal int FormId;
         internal int FieldNo;
         internal int iData;
         internal string pData;
         /// <summary>
         /// This array can be resized with the ClsSelectItem[] overload of ReAlloc, which fills
         /// every newly added slot with an object, so slots past the old length are never null.
         /// </summary>
         internal ClsSelectItem[] pItem;
         internal string OnClick;
         internal string OnChange;
         internal int size;
         internal int MaxLength;
         internal int CtlId;
         internal Control ctl;
         internal string CtlName;
         internal int rows;
         internal int cols;
         internal int x;
         internal int y;
         internal bool multiple;
         internal int MaxItems;
         internal ClsField init()
         {
            return this;
         }
      }
      /// <summary>
      /// Frames form a tree: each node points to its parent and holds its children in child. The
      /// ClsFrame[] overload of ReAlloc grows that array and fills the new slots with fresh frames.
      /// </summary>
      public class ClsFrame
      {
         internal bool IsFrameSet;
         internal int TotalFrames;
         internal int MaxFrames;
         internal ClsFrame[] child;
         internal ClsFrame parent;
         internal int size;
         internal int x;
         internal int y;
         internal int height;
         internal int width;
         internal HtmlWindow htn;
         internal string name;
         internal string src;
         internal string target;
         internal int flags;
         internal ClsFrame init()
         {
            return this;
         }
      }
      internal class ClsTag
      {
         internal int type;
         internal int id;
         internal int int1;
         internal int int2;
         internal string data1;
         internal string data2;
      }
      /// <summary>
      /// A singly linked node. ClsHtmlTable keeps both pCapFirst and pCapLast, so a new caption can
      /// be linked after the tail without walking the list.
      /// </summary>
      internal class ClsCaption
      {
         internal string pText;
         internal int FontId;
         internal int ParaId;
         internal ClsCaption pNext;
      }
      internal class ClsHtmlIn
      {
         internal FileStream hFile;
         internal char[] buf;
         internal int BufLen;
         internal int BufIndex;
         internal string OutBuf;
         internal int OutBufLen;
         internal char[] text;
         internal int TextLen;
         internal int TextIndex;
         internal char CurChar;
         internal char[] stack;
         internal int StackLen;
         internal string CurWord;
         internal string CtrlArgs;
         internal string PrevWord;
         internal int CurCharSet;
         internal int NewCharSet;
         internal int WordLen;
         internal bool GroupBegin;
         internal bool GroupEnd;
         internal bool IsControlWord;
         internal bool IgnoreText;
         internal bool SubEntry;
         internal bool eof;
         internal bool IgnoreCrLfInControlWord;
         internal string param;
         internal int IntParam;
         internal double DoubleParam;
         internal int GroupLevel;
         internal ClsHtmlGroup[] group;
         internal StrStackFont[] StackFont;
         internal int LastStackFont;
         internal int TotalColors;
         internal bool InBody;
         internal bool ParaEnded;
         internal bool LineBreak;
         internal bool DivEnding;
         internal int CurForm;
         internal int CurField;
         internal int SetParaFlags;
         internal int ResetParaFlags;
         internal bool NonSpaceTextWritten;
         internal bool DelDblSpace;
         internal bool LastBreakDeleted;
         internal int LastPfmt;
         internal int ListCount;
         internal bool TableFound;
         internal bool InTable;
         internal int TableLevel;
         internal ClsHtmlTable[] table;
         internal Color BltColor;
         internal int BltSize;
         internal int BltStyle;
         internal string BltFontFace;
         internal bool IgnoreScript;
         internal int flags;
         internal int FilePos;
         internal string dest;
         internal int[] EleLevel;
         internal int WinWidth;
         internal int MapId;
         internal int FieldId;
         internal string FieldCode;
         internal bool AnchorTextFound;
         internal bool InParaGroup;
         /// <summary>
         /// stack and text are fixed at 300 chars each. All 19 table levels are created up front,
         /// so table[i] is non-null for i from 0 to 18. This constructor leaves buf, group and
         /// StackFont null.
         /// </summary>
         public ClsHtmlIn()
         {
            stack = new char[300];
            text = new char[300];
            table = new ClsHtmlTable[MAX_TABLE_LEVELS];
            for (int i = 0; i < MAX_TABLE_LEVELS; ++i) table[i] = new ClsHtmlTable();
            EleLevel = new int[ELE_COUNT];
            for ( int j = 0; j < ELE_COUNT; ++j ) EleLevel[j] = 0;
         }
      }
      /// <summary>
      /// Holds the state for one table nesting level. ClsHtmlIn keeps one instance per level in its
      /// table array.
      /// </summary>
      internal class ClsHtmlTable
      {
         internal bool InCell;
         internal bool SaveCaption;
         internal int RowSpan;
         internal int ColSpan;
         internal int CellId;
         internal bool NewRow;
         internal bool RowOpened;
         internal int[] TblRowSpan;
         internal int[] TblRowSpanWidth;
         internal int[] TblColSpan;
         internal int TableWidth;
         internal int TotalCols;
         internal int CurCol;
         internal int cellspacing;
         internal int cellpadding;
         internal int CellWidth;
         internal int CellLeftWidth;
         internal int CellRightWidth;
         internal int CellTopWidth;
         internal int CellBotWidth;
         internal int CellMargin;
         internal Color CellBackColor;
         internal Color RowBackColor;
         internal Color TableBackColor;
         internal Color TableBorderColor;
         internal int CellVertAlign;
         internal int TableAlign;
         internal int DefCellAlign;
         internal bool Border3D;
         internal int CellAlign;
         internal int RowHeight;
         internal int RowIndent;
         internal ClsCaption pCapFirst;
         internal ClsCaption pCapLast;
         internal int StyId;
         /// <summary>
         /// Allocates three per-column arrays of MAX_COLS (300) ints each, all zero.
         /// </summary>
         public ClsHtmlTable()
         {
            TblRowSpan = new int[MAX_COLS];
            TblRowSpanWidth = new int[MAX_COLS];
            TblColSpan = new int[MAX_COLS];
            for (int i = 0; i < MAX_COLS; i++)
               TblRowSpan[i] = TblRowSpanWidth[i] = TblColSpan[i] = 0;
         }
      }
      /// <summary>
      /// Its fields have the same names and types as five fields of ClsHtmlIn.
      /// </summary>
      internal class ClsSaveHtml
      {
         internal string CurWord;
         internal string CtrlArgs;
         internal bool GroupBegin;
         internal bool GroupEnd;
         internal bool IsControlWord;
      }
      internal class ClsHtmlGroup
      {
         internal ClsHtmlIn html;
         internal string ControlWord;
         internal bool IgnoreText;
         internal int ControlCount;
         internal int font;
         internal int style;
         internal Color TextColor;
         internal Color TextBkColor;
         internal int SpaceBefore;
         internal int SpaceAfter;
         internal int SpaceBetween;
         internal int LeftIndent;
         internal int FirstIndent;
         internal int RightIndent;
         internal int InitIndent;
         internal int shading;
         internal int ParaFlags;
         internal int ParaFlags1;
         internal int AuxFlags;
         internal int ParaAux1Id;
         internal Color ParaBkColor;
         internal int GrpStyPropUsed;
         internal int ListType;
         internal int ListLevel;
         internal int ListStart;
         internal int ListCounter;
         internal int ListGroupIndex;
         internal int ListNumType;
         internal int ListIndent;
         internal bool ListTextWritten;
         internal bool ListMargin;
         internal Color BulletColor;
         internal int BltId;
         internal bool InPreFormat;
         internal bool InAnchor;
         internal bool InLinkAnchor;
         internal bool InOpenList;
         internal int ListId;
         internal int ListOrId;
         internal int FontSize;
         internal int PointSize;
         internal string FontFace;
         internal int StyPropUsed;
         internal Color StyColor;
         internal Color StyBkColor;
         internal int width;
         internal string EleClass;
         internal string EleName;
         internal int StyId;
         internal ClsFrame FrameSet;
         /// <summary>
         /// MemberwiseClone makes a shallow copy. Value fields such as colours and indents are
         /// duplicated, but html, FrameSet and the string fields still refer to the original
         /// group's objects.
         /// </summary>
         internal ClsHtmlGroup Copy()
         {
            return (ClsHtmlGroup)this.MemberwiseClone();
         }
      }
      internal class ClsHtmlOut
      {
         internal int output;
         internal System.IO.StreamWriter oFile;

         internal char[] buf;
         internal int BufLen;
         internal int BufIndex;
         internal char[] text;
         internal int TextLen;
         internal int MaxTextLen;
         internal bool WritingTag;
         internal bool CheckFlush;
         internal bool NoCrLfOnFlush;
         internal bool NoIndent;
         internal int GroupLevel;
         internal int TagFontId;
         internal int TagCharStyles;
         internal int TagParaStyles;
         internal Color TagTextColor;
         internal Color TagTextBkColor;
         internal bool IgnoreText;
         internal bool InPreformat;
         internal int TableBqCount;
         internal int IndentLevel;
         internal int[] EleLevel;
         internal ClsHtmlTableOut[] table;
         internal int[] ListType;
         internal int[] ListId;
         /// <summary>
         /// Creates 19 table slots (MAX_TABLE_LEVELS) and 10-entry ListType and ListId arrays. buf
         /// and text are left null here.
         /// </summary>
         internal ClsHtmlOut()
         {
            EleLevel = new int[ELE_COUNT];
            table = new ClsHtmlTableOut[MAX_TABLE_LEVELS];
            for (int i = 0; i < MAX_TABLE_LEVELS; ++i)
               table[i] = new ClsHtmlTableOut();
            ListType = new int[10];
            ListId = new int[10];
         }

      }
      internal class ClsHtmlTableOut
      {
         internal int cellspacing;
         internal int cellpadding;
         internal bool CellIsEmpty;
         internal int TableAlign;
      }
      /// <summary>
      /// One url/name pair per entry of the static cache array.
      /// </summary>
      internal struct StrCache
      {
         internal string url;
         internal string name;
      }
      internal static int SkipInt = 0;
      internal static int SkipUint = 0;
      internal static byte SkipByte = 0;
      internal static byte[] SkipBytes = null;
      internal static char[] SkipChars = null;
      internal static int[] SkipInts = null;
      internal static bool SkipBool = false;
      internal static string SkipStr = "";
      internal static HtmlImportOp.RECT SkipRect;
      internal static Rectangle SkipRectangle;
      internal static int[] SkipIntArray;
      internal static ushort[] SkipUshortArray;
      internal static Color SkipColor;

      /// <summary>
      /// Only stores the window. The module fields stay null until SetRef runs.
      /// </summary>
      internal HtmlEngine( HtmlWindow Htn ){ Owner = Htn; }

      /// <summary>
      /// Copies the owner window's module references into this engine so the other methods can
      /// reach them. It must run after the owner has created those modules, since it copies
      /// whatever they hold at that moment, and it always returns true.
      /// </summary>
      internal bool SetRef()
      {
         tern = Owner.tern;
         edit = Owner.edit;
         init = Owner.init;
         misc = Owner.misc;
         Scripting = Owner.scr;
         Input = Owner.inp;
         outp = Owner.outp;
         Menus = Owner.mnu;
         img = Owner.img;
         return true;
      }

      /// <summary>
      /// Points are 1/72 inch, so x points become x * dpi / 72 pixels, rounded by MulDiv. For
      /// example, 10 points at 96 dpi gives 960 / 72 = 13 remainder 24; since 24 is below 36 the
      /// result stays 13.
      /// </summary>
      internal int PointsToScrX( int x ){ return MulDiv( x, Owner.ScrResX, 72 ); }
      internal int ScrToPointsX( int x ){ return MulDiv( x, 72, Owner.ScrResX ); }
      internal int PointsToScrY( int x ){ return MulDiv( x, Owner.ScrResY, 72 ); }
      internal int ScrToPointsY( int x ){ return MulDiv( x, 72, Owner.ScrResY ); }
      /// <summary>
      /// A twip is 1/1440 inch. For example, 100 twips at 96 dpi gives 9600 / 1440 = 6 remainder
      /// 960; since 960 is at least 720 the result rounds up to 7.
      /// </summary>
      internal int TwipsToScrX( int x ){ return MulDiv( x, Owner.ScrResX, 1440 ); }
      internal int ScrToTwipsX( int x ){ return MulDiv( x, 1440, Owner.ScrResX ); }
      internal int TwipsToScrY( int x ){ return MulDiv( x, Owner.ScrResY, 1440 ); }
      internal int ScrToTwipsY( int x ){ return MulDiv( x, 1440, Owner.ScrResY ); }
      /// <summary>
      /// Integer division truncates toward zero. For example, 914400 EMU (one inch) gives exactly
      /// 1440 twips, while 1000 EMU gives 1.
      /// </summary>
      internal int EmuToTwips( int x ){ return x / 635; }       //1 twip = 0.0176 mm = 635  EMU
      internal int TwipsToEmu( int x ){ return x * 635; }

      internal float TwipsToInches( int x ){ return (float)(x / 1440.0); }
      /// <summary>
      /// The product is truncated to int before being returned as float. For example, 1.5 inches
      /// gives 2160 and 0.0007 inches gives 1.008, which truncates to 1.
      /// </summary>
      internal float InchesToTwips( double x ){ return (int)(x * 1440); }
      /// <summary>
      /// For example, 1440 twips gives 2.54 cm.
      /// </summary>
      internal float TwipsToCm(int x){ return (float) (2.54/1440*x);}         //1440 twips = 1 inch = 2.54 cm
      internal int CmToTwips( double x ){ return (int) (x * 1440 / 2.54);}
      internal float PointsToInches( int x ){ return (float)(x / 72.0); }
      internal int InchesToPoints( float x ){ return (int)(x*72); }
      /// <summary>
      /// Division in floating point keeps fractions, so 250 twips gives 12.5 points. PointsToTwips
      /// reverses this, with 12.5 giving 250.
      /// </summary>
      internal float TwipsToPoints( int x ){ return (float)(x / 20.0); }  //20 twips = 1 point = 1/72 inch = 0.3527 mm
      internal int PointsToTwips( float x ){ return (int)(x * 20); }
      internal float MmToInches(int x){return (float) (x)/(float)(25.4);}         //25.4 mm - 1 inch = 2.54 cm
      internal float InchesToMm(float x){return (float) (x*25.4);}
      internal float CmToInches(float x){return (float) (x/2.54);}
      internal float InchesToCm(float x){return (float) (x*2.54);}

      /// <summary>
      /// Clears the bits of flag in the caller's variable and also returns the new value. For
      /// example, flags 11 (binary 1011) with flag 2 becomes 9 (binary 1001).
      /// </summary>
      internal static int ResetUintFlag( ref int flags, int flag ){ return flags &= ~flag; }
      /// <summary>
      /// Inverts the uint and casts the result to int, which lets bit 31 (HFLAG_NO_URL_TO_UNICODE)
      /// be cleared from an int flags word.
      /// </summary>
      internal static int ResetUintFlag( ref int flags, uint flag ){ return flags &= (int)~flag; }
      internal static int ResetLongFlag( ref int flags, int flag ){ return flags &= ~flag; }
      /// <summary>
      /// Takes flags by value, so the caller's variable is unchanged. Only the returned value has
      /// the bits cleared.
      /// </summary>
      internal static int ResetFlag( int flags, int flag ){ return flags &= ~flag; }
      
      /// <summary>
      /// x becomes the high byte and y the low byte. For example, MakeWord(0x12, 0x34) is 0x1234.
      /// </summary>
      internal ushort MakeWord( byte x, byte y ){ return ((ushort) ((x << 8) | y)); }
      internal bool IsLcChar( char x )
      {
         // 'a' == 97  or  U+0061  LATIN SMALL LETTER A
         // 'z' == 122 or  U+007A  LATIN SMALL LETTER Z
         return ( x >= 'a' && x <= 'z' );
      }

      /// <summary>
      /// C-style truth tests: an int is true when non-zero, a bool is itself, an IntPtr is true
      /// when it is not IntPtr.Zero, and every reference-type overload is true when the argument is
      /// non-null.
      /// </summary>
      internal bool True(int             x ) { return ( x != 0 );   }
      internal bool False(int            x ) { return ( x == 0 );   }
      internal bool True(bool            x ) { return ( x  );       }
      internal bool False(bool           x ) { return ( !x );       }
      internal bool True(string          x ) { return ( x != null );}
      internal bool False(string         x ) { return ( x == null );}
      internal bool True(ClsFrame        x ) { return ( x != null );}
      internal bool False(ClsFrame       x ) { return ( x == null );}
      internal bool True(Graphics        x ) { return ( x != null );}
      internal bool False(Graphics       x ) { return ( x == null );}
      internal bool True(Bitmap          x ) { return ( x != null );}
      internal bool False(Bitmap         x ) { return ( x == null );}
      internal bool True(Pen             x ) { return ( x != null );}
      internal bool False(Pen            x ) { return ( x == null );}
      internal bool True(Brush           x ) { return ( x != null );}
      internal bool False(Brush          x ) { return ( x == null );}
      internal bool True(Cursor          x ) { return ( x != null );}
      internal bool False(Cursor         x ) { return ( x == null );}
      internal bool True(Control         x ) { return ( x != null );}
      internal bool False(Control        x ) { return ( x == null );}
      internal bool True(Region          x ) { return ( x != null );}
      internal bool False(Region         x ) { return ( x == null );}
      internal bool True(Font            x ) { return ( x != null );}
      internal bool False(Font           x ) { return ( x == null );}
      internal bool True(InputLanguage   x ) { return ( x != null );}
      internal bool False(InputLanguage  x ) { return ( x == null );}
      internal bool True(char[]          x ) { return ( x != null );}
      internal bool False(char[]         x ) { return ( x == null );}
      internal bool True(byte[]          x ) { return ( x != null );}
      internal bool False(byte[]         x ) { return ( x == null );}
      internal bool True(int[]           x ) { return ( x != null );}
      internal bool False(int[]          x ) { return ( x == null );}
      internal bool True(ushort[]        x ) { return ( x != null );}
      internal bool False(ushort[]       x ) { return ( x == null );}
      internal bool True(IntPtr          x ) { return ( x != IntPtr.Zero );   }
      internal bool False(IntPtr         x ) { return ( x == IntPtr.Zero );   }
      internal bool True(ClsCaption      x ) { return ( x != null );}
      internal bool False(ClsCaption     x ) { return ( x == null );}

      /// <summary>
      /// Scales number by numerator / denominator and rounds to the nearest integer for the
      /// non-negative inputs the conversion methods pass. Every screen and unit conversion above
      /// depends on it.
      /// </summary>
      internal int MulDiv(int number, int numerator, int denominator )
      {
         int remainder, result, intermediate;

         // The full product is formed before dividing, so precision is not lost to an early
         // division.
         intermediate = number * numerator;
         result = intermediate / denominator;
         remainder = intermediate % denominator;
         // denominator >> 1 is half the denominator in integer arithmetic. For example, with a
         // denominator of 72 the result rounds up when the remainder is 36 or more, so 36/72 = 0.5
         // rounds up.
         if ( remainder >= ( denominator >> 1 ) ) result++;
         return result;
      }
      
      internal int RoundInt( int val, int step )
      {
         // Rounds a value upwards or downwards to the nearest multiple step, 
         // according to its proximity to that multiple. Values that are exactly 
         // half the way between two different multiples of step are rounded away from zero.
         int v;
         bool IsNeg = false;
         // Works on the magnitude and restores the sign at the end, so negative values round
         // symmetrically with positive ones.
         if (val < 0)
         {
            val = -val;
            IsNeg = true;
         }
         // Adding half a step before the integer division picks the nearest multiple. With step 5:
         // 7 gives (7 + 2) / 5 = 1, which is 5, and 8 gives (8 + 2) / 5 = 2, which is 10. With
         // step 10, 15 gives 20 and -15 gives -20.
         v = step * ((val + step / 2) / step);  // step = 5 or 10 or 20, etc.
         if (IsNeg) return -v;
         return v;
      }

      /// <summary>
      /// Scans up to the first NUL or the end of the array. Characters after a NUL are ignored, and
      /// a search for NUL itself returns false.
      /// </summary>
      internal bool ContainsChar( char[] InStr, char chr )
      {     //check if chr is a char in InStr
         for ( int i = 0; i < InStr.Length && InStr[i] != 0; ++i )
            if ( InStr[i] == chr ) return true;
         return false;
      }

      /// <summary>
      /// Exchanges the two variables through a temporary and always returns true.
      /// </summary>
      internal bool SwapInts( ref int pVal1, ref int pVal2 )
      {
         int temp = pVal1;
         pVal1 = pVal2;
         pVal2 = temp;
         return true;
      }

      /// <summary>
      /// Converts position and size into edge coordinates. For example, Rectangle(10, 20, 30, 40)
      /// gives left 10, top 20, right 40 and bottom 60.
      /// </summary>
      internal HtmlImportOp.RECT ToRect( Rectangle rect )
      {
         HtmlImportOp.RECT OurRect = new HtmlImportOp.RECT();
         OurRect.left = rect.X;
         OurRect.top = rect.Y;
         OurRect.right = rect.X + rect.Width;
         OurRect.bottom = rect.Y + rect.Height;
         return OurRect;
      }

      /// <summary>
      /// Inverse of ToRect: the width and height become right - left and bottom - top. ToRectangle
      /// below does the same thing.
      /// </summary>
      internal Rectangle FromRect( HtmlImportOp.RECT OurRect )
      {
         return Rectangle.FromLTRB( OurRect.left, OurRect.top, OurRect.right, OurRect.bottom );
      }

      internal Rectangle ToRectangle( HtmlImportOp.RECT OurRect )
      {
         return Rectangle.FromLTRB( OurRect.left, OurRect.top, OurRect.right, OurRect.bottom );
      }

      /// <summary>
      /// An out parameter, so all four edges are assigned here and the caller's value need not be
      /// initialized.
      /// </summary>
      internal void SetRect(out HtmlImportOp.RECT OurRect, int x, int y, int right, int bottom )
      {
         OurRect.left = x;
         OurRect.top = y;
         OurRect.right = right;
         OurRect.bottom = bottom;
      }

      /// <summary>
      /// Returns the number of chars before the first NUL, or the array length if it has no NUL. A
      /// null array gives 0.
      /// </summary>
      internal int lstrlen( char[] str )
      {
         int i, length;
         if ( False(str)) return 0;
         length = str.Length;
         for ( i = 0; i < length && str[i] != 0; ++i );
         return i;
      }
      /// <summary>
      /// Copies str2 up to its terminator and then writes a NUL after it, so str1 needs room for
      /// length + 1 chars. If str2 is null or empty, only str1[0] is set to NUL.
      /// </summary>
      internal void lstrcpy( char[] str1, char[] str2 )
      {
         int i, length;
         length = lstrlen( str2 );
         if ( length > 0 )
         {
            for ( i = 0; i < length; ++i )
               str1[i] = str2[i];
            str1[i] = (char) 0;
         }
         else str1[0] = (char) 0;
      }

      /// <summary>
      /// Appends at str1's current terminator. For example, "ab" followed by NUL plus "cd" gives
      /// "abcd" and a NUL, which needs 5 slots in str1. If str2 is empty, str1 is left untouched.
      /// </summary>
      internal void lstrcat( char[] str1, char[] str2 )
      { 
         int i, length, start;
         length = lstrlen( str2 );
         if ( length > 0 )
         {
            start = lstrlen( str1 );
            for ( i = 0; i < length; ++i )
               str1[start + i] = str2[i];
            str1[start + i] = (char) 0;
         }
      }

      /// <summary>
      /// Builds a one-character string from a char code. The cast keeps only the low 16 bits of
      /// val.
      /// </summary>
      internal string ToStr( int val )
      {
         return new string( (char) val, 1 );
      }

      /// <summary>
      /// Copies forward from index 0. For overlapping ranges within one array, use the FarMoveOl
      /// overloads instead.
      /// </summary>
      internal void FarMove( int[] src, int[] dest, int count )
      {     //Moves a block of memory from one location to another.
         // Used to cut or insert text into a string
         int i;
         for ( i = 0; i < count; ++i ) dest[i] = src[i];
      }

      internal void FarMove( char[] src, char[] dest, int count )
      {      //Moves a block of memory from one location to another.
         // Used to cut or insert text into a string
         int i;
         for ( i = 0; i < count; ++i ) dest[i] = src[i];
      }

      /// <summary>
      /// Copies count elements from src[SrcIdx] onward to dest[DestIdx] onward, front to back.
      /// </summary>
      internal void FarMove( char[] src, int SrcIdx, char[] dest, int DestIdx, int count )
      {     //Moves a block of memory from one location to another.
         // Used to cut or insert text into a string
         int i;
         for ( i = 0; i < count; ++i ) dest[DestIdx + i] = src[SrcIdx + i];
      }

      internal void FarMove( ushort[] src, int SrcIdx, ushort[] dest, int DestIdx, int count )
      {     //Moves a block of memory from one location to another.
         // Used to cut or insert text into a string
         int i;
         for ( i = 0; i < count; ++i ) dest[DestIdx + i] = src[SrcIdx + i];
      }

      /// <summary>
      /// Picks the copy direction so that an overlapping move within one array does not overwrite
      /// source chars before they are read. For example, moving 3 chars of "abcde" from index 0 to
      /// index 2 copies back to front and gives "ababc".
      /// </summary>
      internal void FarMoveOl( char[] ele, int SrcIdx, int DestIdx, int count )
      {
         int i;
         if ( DestIdx > SrcIdx )      //shift right
         {
            for ( i = count - 1; i >= 0; --i )
               ele[DestIdx + i] = ele[SrcIdx + i];
         }
         else                    //shift left
         {
            for ( i = 0; i < count; ++i )
               ele[DestIdx + i] = ele[SrcIdx + i];
         }
      }

      internal void FarMoveOl( ushort[] ele, int SrcIdx, int DestIdx, int count )
      {
         int i;
         if ( DestIdx > SrcIdx )      //shift right
         {
            for ( i = count - 1; i >= 0; --i )
               ele[DestIdx + i] = ele[SrcIdx + i];
         }
         else                    //shift left
         {
            for ( i = 0; i < count; ++i )
               ele[DestIdx + i] = ele[SrcIdx + i];
         }
      }

      /// <summary>
      /// Copies through a temporary array, so src and dest may be the same array with overlapping
      /// ranges, at the cost of one allocation per call.
      /// </summary>
      internal void FarMoveOl( char[] src, int SrcIdx, char[] dest, int DestIdx, int count )
      {
         char[] temp = new char[count];
         int i;
         for ( i = 0; i < count; ++i )
            temp[i] = src[SrcIdx + i];
         for ( i = 0; i < count; ++i )
            dest[DestIdx + i] = temp[i];
      }

      internal void FarMoveOl( ushort[] src, int SrcIdx, ushort[] dest, int DestIdx, int count )
      {
         ushort[] temp = new ushort[count];
         int i;
         for ( i = 0; i < count; ++i )
            temp[i] = src[SrcIdx + i];
         for ( i = 0; i < count; ++i )
            dest[DestIdx + i] = temp[i];
      }

      /// <summary>
      /// Sets the elements from start to start + len - 1. A len of 0 or less changes nothing.
      /// </summary>
      internal void FarMemSet( ushort[] obj, ushort val, int start, int len )
      {                             //Fills len elements of a buffer with the specified value
         for ( int i = start; i < start + len; ++i )
            obj[i] = val;
      }

      /// <summary>
      /// Returns a new array of count elements and copies the first min(count, old length)
      /// elements, so shrinking truncates and growing leaves zeros in the new tail. The old array
      /// is not modified, so callers must use the returned array.
      /// </summary>
      internal byte[] ReAlloc(byte[] OldObj, int count) //Changes the size of an existing memory object.
      {
         byte[] NewObj = new byte[count];
         for (int i = 0; i < count && i < OldObj.Length; i++)
            NewObj[i] = OldObj[i];
         return NewObj;
      }
      internal ushort[] ReAlloc(ushort[] OldObj, int count) //Changes the size of an existing memory object.
      {
         ushort[] NewObj = new ushort[count];
         for (int i = 0; i < count && i < OldObj.Length; i++)
            NewObj[i] = OldObj[i];
         return NewObj;
      }

      internal int[] ReAlloc(int[] OldObj, int count) //Changes the size of an existing memory object.
      {
         int[] NewObj = new int[count];
         for (int i = 0; i < count && i < OldObj.Length; i++)
            NewObj[i] = OldObj[i];
         return NewObj;
      }

      internal char[] ReAlloc( char[] OldObj, int count ) //Changes the size of an existing memory object.
      {
         char[] NewObj = new char[count];
         for ( int i = 0; i < count && i < OldObj.Length; i++ ) NewObj[i] = OldObj[i];
         return NewObj;
      }

      /// <summary>
      /// Entries up to the old length keep their references, including any nulls. Every slot beyond
      /// the old length receives a new object, so a grown array has no nulls in its tail.
      /// </summary>
      internal ClsSelectItem[] ReAlloc( ClsSelectItem[] OldObj, int count )
      {
         ClsSelectItem[] NewObj = new ClsSelectItem[count];
         int i;
         for ( i = 0; i < count && i < OldObj.Length; i++ ) NewObj[i] = OldObj[i];
         // Starts at the old length, so when count is smaller (a shrink) this loop does not run.
         for ( i = OldObj.Length; i < count; ++i ) NewObj[i] = new ClsSelectItem();
         return NewObj;
      }

      internal ClsField[] ReAlloc( ClsField[] OldObj, int count )
      {
         ClsField[] NewObj = new ClsField[count];
         int i;
         for ( i = 0; i < count && i < OldObj.Length; i++ ) NewObj[i] = OldObj[i];
         for ( i = OldObj.Length; i < count; ++i ) NewObj[i] = new ClsField();
         return NewObj;
      }

      internal ClsForm[] ReAlloc( ClsForm[] OldObj, int count )
      {
         ClsForm[] NewObj = new ClsForm[count];
         int i;
         for ( i = 0; i < count && i < OldObj.Length; i++ ) NewObj[i] = OldObj[i];
         for ( i = OldObj.Length; i < count; ++i ) NewObj[i] = new ClsForm();
         return NewObj;
      }

      internal ClsFrame[] ReAlloc( ClsFrame[] OldObj, int count )
      {
         ClsFrame[] NewObj = new ClsFrame[count];
         int i;
         for ( i = 0; i < count && i < OldObj.Length; i++ ) NewObj[i] = OldObj[i];
         for ( i = OldObj.Length; i < count; ++i ) NewObj[i] = new ClsFrame();
         return NewObj;
      }
      internal ClsTag[] ReAlloc( ClsTag[] OldObj, int count )
      {
         ClsTag[] NewObj = new ClsTag[count];
         int i;
         for ( i = 0; i < count && i < OldObj.Length; i++ ) NewObj[i] = OldObj[i];
         for ( i = OldObj.Length; i < count; ++i ) NewObj[i] = new ClsTag();
         return NewObj;
      }

      /// <summary>
      /// Returns the tail from idx to the end. An idx equal to the array length gives an empty
      /// array.
      /// </summary>
      internal ushort[] CopyArray(ushort[] ar, int idx)
      {
         int i;
         int numEle = ar.Length;
         ushort[] New = new ushort[numEle - idx];
         for (i = idx; i < numEle; ++i) New[i - idx] = ar[i];
         return New;
      }

      /// <summary>
      /// Returns len elements starting at ar[idx].
      /// </summary>
      internal ushort[] CopyArray(ushort[] ar, int idx, int len)
      {
         int i;
         ushort[] New = new ushort[len];
         for (i = 0; i < len; ++i) New[i] = ar[i + idx];
         return New;
      }

      internal char[] CopyArray(char[] ar, int idx)
      {
         int i;
         int numEle = ar.Length;
         char[] New = new char[numEle - idx];
         for (i = idx; i < numEle; ++i) New[i - idx] = ar[i];
         return New;
      }

      internal char[] CopyArray(char[] ar, int idx, int len)
      {
         int i;
         char[] New = new char[len];
         for (i = 0; i < len; ++i) New[i] = ar[i + idx];
         return New;
      }

      /// <summary>
      /// Grows dest by len through ReAlloc and copies src[idx .. idx + len - 1] into the new tail.
      /// For example, a 3-element dest with len 2 becomes 5 elements, where positions 3 and 4 come
      /// from src. The returned array replaces dest.
      /// </summary>
      internal char[] AppendArray(char[] src, int idx, int len, char[] dest)
      {
         int i;
         int ori = dest.Length;
         char[] New = ReAlloc(dest, ori + len);
         for (i = 0; i < len; ++i) New[ori + i] = src[i + idx];
         return New;
      }

      /// <summary>
      /// Prints the current call chain through misc, so SetRef must have run first.
      /// </summary>
      internal void TraceStack()
      {
         StackTrace st = new StackTrace();
         int i, NumFrames = st.FrameCount;
         StackFrame sf;
         MethodBase mb;
         misc.OurPrintf( "***************************" );
         misc.OurPrintf( "Frame Count:", NumFrames - 1 );
         // Starts at frame 1 to skip TraceStack's own frame, which is why the printed count is
         // NumFrames - 1.
         for (i = 1; i < NumFrames; ++i)
         {
            sf = st.GetFrame(i);
            mb = sf.GetMethod();
            misc.OurPrintf( "  Method:", mb.Name );
         }
      }

   }
}
