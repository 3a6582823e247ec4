// TextControl: the constants, structures and enums of the editor control's interface, as the
// HTML add-on (src/) uses them. A plain stand-in for the editor control that cannot be had: it
// holds only the names the add-on calls, with values taken from how the add-on's code uses them
// (style bits 1 underline, 2 bold, 4 italic, 8 strike, 16 super, 32 sub; alignment 1 centre,
// 2 right, 1024 left, 2048 justify; COLORREF colours as 0xBBGGRR). It holds no behaviour: the
// document model is in Tern.cs. The Win32 values (WS_*, SM_*, LOGPIXELS*, charsets) are the
// documented Windows ones, for the managed Win32 replacement.
using System.Drawing;

namespace CalvoTia.TE
{
	public class TextControl
	{
		// colours
		public static readonly Color CLR_BLACK = Color.Black;
		public static readonly Color CLR_WHITE = Color.White;
		public static readonly Color CLR_AUTO = Color.FromArgb(255, 1, 1, 1);	// "no colour given"
		public static readonly Color CLR_WHITE_FORCE = Color.FromArgb(255, 255, 255, 254);	// white that is not the default
		public const int CLR_BLUE = 0xFF0000;			// COLORREF

		// character style bits
		public const int STYLE_UNDERLINE = 1;
		public const int STYLE_BOLD = 2;
		public const int STYLE_ITALIC = 4;

		// character sets
		public const int ANSI_CHARSET = 0;
		public const int GREEK_CHARSET = 161;
		public const int TURKISH_CHARSET = 162;
		public const int BALTIC_CHARSET = 186;
		public const int RUSSIAN_CHARSET = 204;
		public const int EE_CHARSET = 238;

		// Windows values
		public const int GWL_STYLE = -16;
		public const int WS_VSCROLL = 0x00200000;
		public const int WS_HSCROLL = 0x00100000;
		public const int SM_CXVSCROLL = 2;
		public const int SM_CYHSCROLL = 3;
		public const int LOGPIXELSX = 88;
		public const int LOGPIXELSY = 90;
		public const int SYSTEM_FIXED_FONT = 16;

		// TerGetParam
		public const int SPF_IS_RICH_TEXT = 1;

		// Command
		public const int TC_PS_HTML = 1;

		// TerSetFlags bits (the last two are tested against the add-on's HtsFlags)
		public const int THF_USE_BOX = 1;
		public const int THF_PARA_BORDER = 2;
		public const int THF_NO_USE_SCROLLBARS = 128;
		public const int THF_PS_DONT_INIT_SCRIPT = 1024;
		// TerSetFlags3, TerSetFlags5 bits
		public const int THF3_NO_DELETE_PARA_MARK = 1;
		public const int THF5_MIRROR_AA_HORZ = 1;

		// character style flags
		public enum FS
		{
			UNDERLINE = 1,
			BOLD = 2,
			ITALIC = 4,
			STRIKE = 8,
			SUPER = 16,
			SUB = 32
		}

		// paragraph justification flags
		public enum FJ
		{
			CENTER = 1,
			RIGHT = 2,
			LEFT = 1024,
			JUSTIFY = 2048,
			IGNRHYPH = 4096
		}

		public enum BS_CONST
		{
			BT_TABLES = 19		// deepest table nesting the editor builds
		}

		public enum DOCINFO_TYPE
		{
			DOCINFO_ENTITY = 1
		}

		public enum TXBKG_PICT_TYPE
		{
			TXBKG_PAG_USR = 2	// page background picture
		}

		// A hyperlink, as the Hypertext event hands it over.
		public struct StrHyperlink
		{
			public string code;		// the field code of the link text
		}

		// Cursor, selection, window and document state (GetTerFields / SetTerFields).
		public struct StrTerField
		{
			public int CurLine, CurCol;
			public int HilightType;		// 0 none, 2 character block
			public int HilightBegRow, HilightBegCol, HilightEndRow, HilightEndCol;
			public int TotalLines, TotalFonts;
			public int LineLen;			// length of the current line
			public int[] font;			// font ids of the current line, one more at the end for the cursor past it
			public int pfmt;			// paragraph id of the current line
			public int ParaCellId;		// cell id of the current line
			public int ParaSpaceBetween;	// line spacing of the current line's paragraph
			public Rectangle TerWinRect;
			public int MouseX, MouseY;
			public bool modified;
			public int LinkStyle;
			public Color LinkColor;
			public bool LinkDblClick;
			public Color TextBkColor;
			public bool ShowProtectCaret;
			public bool ModifyProtectColor;
			public bool ShowTableGridLines;
			public bool HtmlMode;
		}
	}
}
