using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CalvoTia.HT;
using CalvoTia.TE;
using Xunit;

// Windows Forms under Mono wants one thread at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestUtil
{
	static TestUtil()
	{
		// Mono's file dialogs start in the Desktop folder and refuse every file while it is missing.
		Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
	}

	/// <summary>A standalone window over a new editor control, as a host makes it.</summary>
	public static HyperTextWindow NewWindow()
	{
		return new HyperTextWindow(HyperTextWindow.HtnTern());
	}

	/// <summary>
	/// Runs action while a timer answers every modal box that opens (the trial notice, an error
	/// message, a dialog), as a user would: answer gets the box and fills or closes it; with no
	/// answer the box is closed with OK. Returns the boxes' titles in the order they opened.
	/// </summary>
	public static List<string> Answering(Action action, Action<Form> answer = null)
	{
		List<string> seen = new List<string>();
		Exception failure = null;
		HashSet<Form> before = new HashSet<Form>(Application.OpenForms.Cast<Form>());
		Timer timer = new Timer();
		timer.Interval = 50;
		timer.Tick += (s, ev) =>
		{
			Form box = Application.OpenForms.Cast<Form>().LastOrDefault(f => !before.Contains(f) && f.Modal && f.Visible);
			if (box == null) return;
			before.Add(box);
			seen.Add(box.Text);
			// answered from the box's own message loop, so that a box the answer opens in turn is
			// answered by a later tick
			box.BeginInvoke((Action)(() =>
			{
				try
				{
					if (answer != null) answer(box);
					else box.DialogResult = DialogResult.OK;
				}
				catch (Exception ex)
				{
					// a box the answer could not fill is cancelled, and the test fails below
					failure = failure ?? ex;
					box.DialogResult = DialogResult.Cancel;
				}
			}));
		};
		timer.Start();
		try { action(); }
		finally { timer.Stop(); timer.Dispose(); }
		if (failure != null) throw new Exception("answering " + string.Join(", ", seen), failure);
		return seen;
	}

	/// <summary>A new window holding the page read from the HTML.</summary>
	public static HyperTextWindow Doc(string html)
	{
		HyperTextWindow htw = NewWindow();
		Assert.True(Read(htw, html));
		return htw;
	}

	/// <summary>Reads HTML from a buffer, closing the trial notice if this read shows it.</summary>
	public static bool Read(HyperTextWindow htw, string html, string dest = null)
	{
		bool rc = false;
		Answering(() => rc = htw.HtsRead(HtmlEngine.HTML_BUF, null, html, dest), TrialOnly);
		return rc;
	}

	/// <summary>Closes only the trial notice; any other box fails the test.</summary>
	public static void TrialOnly(Form box)
	{
		bool trial = box.Text.StartsWith("Evaluation");
		box.DialogResult = DialogResult.OK;
		Assert.True(trial, "unexpected box: " + box.Text);
	}

	/// <summary>The document's text, line by line as the editor holds it.</summary>
	public static string Text(HyperTextWindow htw)
	{
		Tern tern = htw.tern;
		TextControl.StrTerField fields;
		tern.GetTerFields(out fields);
		string all = "";
		for (int line = 0; line < fields.TotalLines; line++)
		{
			string text;
			int[] fonts;
			tern.TerGetLine(line, out text, out fonts);
			all += text;
		}
		return all;
	}

	/// <summary>The HTML the window writes to a buffer.</summary>
	public static string Save(HyperTextWindow htw)
	{
		string html = null;
		Assert.True(htw.HtsSave(HtmlEngine.HTML_BUF, null, out html));
		return html;
	}

	public static string TempFile(string name, string content)
	{
		string dir = Path.Combine(Path.GetTempPath(), "hts-tests");
		Directory.CreateDirectory(dir);
		string path = Path.Combine(dir, name);
		File.WriteAllText(path, content);
		return path;
	}

	/// <summary>Presses the button of the open box that has this text.</summary>
	public static void Press(Form box, string button)
	{
		box.Controls.OfType<Button>().First(b => b.Text == button).PerformClick();
	}

	/// <summary>A control of the open box, found by its Name.</summary>
	public static T Find<T>(Form box, string name) where T : Control
	{
		return (T)box.Controls.Find(name, true).Single();
	}
}
