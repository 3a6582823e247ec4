// Declarations of COut with the signatures its callers use, until its own file lands.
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
}
