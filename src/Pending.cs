// Declaration of CMnu with the signatures their callers use, until their own files land.
global using MenuOperations = CalvoTia.HT.CMnu;
using System.Windows.Forms;

namespace CalvoTia.HT
{
	internal class CMnu : HtmlImportOp
	{
		internal CMnu(HtmlWindow Htn) : base(Htn) { }
		public MainMenu BuildMenu() { return null; }
		public bool HtsCommand(int CmdId) { return false; }
		public bool HtsMenuEnable(int MenuId) { return false; }
		public bool HtsMenuSelect(int MenuId) { return false; }
	}
}
