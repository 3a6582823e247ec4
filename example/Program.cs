// The host's part, as a program that uses the add-on does it: a Form holding the editor control,
// a HyperTextWindow over it, the add-on's menu, and the HTML file named on the command line.
using System;
using System.IO;
using System.Windows.Forms;
using CalvoTia.HT;
using CalvoTia.TE;

namespace HtmlExample
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Form form = new Form();
			form.Text = "HTML Add-on Example";
			form.Width = 800;
			form.Height = 600;
			Tern tern = HyperTextWindow.HtnTern();
			tern.Dock = DockStyle.Fill;
			form.Controls.Add(tern);
			HyperTextWindow htw = new HyperTextWindow(tern);
			form.Menu = htw.BuildMenu();
			htw.FileTitle += (sender, title) => form.Text = title;
			// A link clicked in view mode is read into its target frame, as a host answers it: a
			// relative file is taken from the current page's folder, and the frame is emptied first.
			htw.Link += (sender, url) =>
			{
				HyperTextWindow w = (HyperTextWindow)sender;
				string path = url;
				if (!w.HtsIsHttpFile(url) && !Path.IsPathRooted(url) && w.HtsGetFileName().Length > 0)
					path = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(w.HtsGetFileName())), url);
				if (w.HtsIsHttpFile(path) || File.Exists(path))
				{
					w.HtsClearWindow();
					w.HtsRead(HtmlEngine.HTML_FILE, path, null, null);
				}
			};
			if (args.Length > 0)
				htw.HtsRead(HtmlEngine.HTML_FILE, args[0], null, null);
			Application.Run(form);
		}
	}
}
