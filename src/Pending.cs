// Declarations of COut and CMnu with the signatures their callers use, until their own files land.
global using MenuOperations = CalvoTia.HT.CMnu;
using System.Windows.Forms;

namespace CalvoTia.HT
{
	internal class COut : HtmlImportOp
	{
		internal COut(HtmlWindow Htn) : base(Htn) { }
		public bool HtsSave(int output, string OutFile, out string HtmlText) { HtmlText = null; return false; }
		public bool HtsWrite(int output, string OutFile, out string HtmlText, bool WriteSelection) { HtmlText = null; return false; }
		public bool HtsClose(int output, string OutFile, out string phBuf) { phBuf = null; return false; }
		public bool HtsSaveFromTer(bool ToFile, string OutFile, out string buf, string key) { buf = null; return false; }
	}
	internal class CMnu : HtmlImportOp
	{
		internal CMnu(HtmlWindow Htn) : base(Htn) { }
		public MainMenu BuildMenu() { return null; }
		public bool HtsCommand(int CmdId) { return false; }
		public bool HtsMenuEnable(int MenuId) { return false; }
		public bool HtsMenuSelect(int MenuId) { return false; }
	}
}
