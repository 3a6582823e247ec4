global using ScriptOperations = CalvoTia.HT.CScr;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using CalvoTia.TE;
using Jint;
using Jint.Native;
using Jint.Native.Object;
using Jint.Runtime;
using Jint.Runtime.Descriptors;
using Jint.Runtime.Interop;

namespace CalvoTia.HT
{
	/// <summary>
	/// Page scripts: the text of a JavaScript or JScript &lt;script&gt; is collected while reading and
	/// run by a Jint engine, with window, document, navigator and forms objects taken from the window.
	/// </summary>
	internal class CScr : HtmlImportOp
	{
		// Engines by script object id. A frame is made with its parent's ScriptObject, so every
		// window of a frameset runs in its top window's engine.
		static Dictionary<int, Engine> Engines = new Dictionary<int, Engine>();
		static int LastEngineId;

		Engine eng;
		ObjectInstance Win;			// this window's object, placed at its WinPath
		ObjectInstance Doc;			// its document, new for each read
		JsArray Frames;				// window.frames, filled by the frames as they are made
		JsArray Forms;				// document.forms, filled at each </form>

		internal CScr(HtmlWindow Htn) : base(Htn)
		{
		}

		/// <summary>
		/// Creates an engine for a window that was given no script object and makes its id the
		/// window's ScriptObject (never 0).
		/// </summary>
		internal void LoadScriptEngine()
		{
			Engines[++LastEngineId] = new Engine();
			e.ScriptObject = LastEngineId;
		}

		/// <summary>
		/// Defines the window object at the window's WinPath ("top", "top.frames[N]" for a frame) in
		/// the engine of its ScriptObject, with its navigator and an empty document.
		/// </summary>
		internal void InitScript()
		{
			if (!Engines.TryGetValue(e.ScriptObject, out eng))
				return;
			Win = new JsObject(eng);
			ObjectInstance nav = new JsObject(eng);
			Define(nav, HtmlEngine.NavigatorProps, NavigatorValue);
			Win.Set("navigator", nav);
			Define(Win, HtmlEngine.WindowProps, WindowValue);
			BuildWinObject();
			Run(() => eng.Invoke(eng.Evaluate("(function (w) { " + e.WinPath + " = w; })"), Win));
		}

		/// <summary>
		/// Starts the window object anew for a read: a new document with no forms, no frames. A
		/// window made with THF_PS_DONT_INIT_SCRIPT set (as the default flags have it) gets its
		/// engine here once the host has cleared the flag, or once it has a ScriptObject (a frame).
		/// </summary>
		internal void BuildWinObject()
		{
			if (Win == null)
			{
				if (e.ScriptObject == 0 && (e.HtsFlags & TextControl.THF_PS_DONT_INIT_SCRIPT) == 0)
					LoadScriptEngine();
				if (e.ScriptObject != 0)
					InitScript();		// which builds the window object
				return;
			}
			Doc = new JsObject(eng);
			Define(Doc, HtmlEngine.DocProps, DocValue);
			Frames = new JsArray(eng);
			Forms = new JsArray(eng);
		}

		/// <summary>
		/// Adds a piece of script text to the window's pScript; with NewLine a line break follows it.
		/// </summary>
		internal void BuildScript(string text, bool NewLine)
		{
			e.pScript += NewLine ? text + "\n" : text;
			e.ScriptLen = e.pScript.Length;
		}

		/// <summary>
		/// Runs the script collected since &lt;script&gt; and empties pScript. Its window's properties
		/// and navigator are the globals the script sees (window, document, ...).
		/// </summary>
		internal void LoadScript()
		{
			string script = e.pScript;
			e.pScript = null;
			e.ScriptLen = 0;
			if (Win == null || script == null)
				return;
			Define(eng.Global, HtmlEngine.WindowProps, WindowValue);
			eng.Global.Set("navigator", Win.Get("navigator"));
			Run(() => eng.Execute(script));
		}

		/// <summary>
		/// Adds document.forms[FormNo] with the form's name, action and method and each of its
		/// fields, by name, with its value.
		/// </summary>
		internal void AddFormToScript(int FormNo)
		{
			if (Win == null)
				return;
			HtmlEngine.ClsForm form = e.form[FormNo];
			ObjectInstance fo = new JsObject(eng);
			fo.Set("name", form.name ?? "");
			fo.Set("action", form.action ?? "");
			fo.Set("method", form.method == METHOD_GET ? "GET" : "POST");
			string name, value;
			int IntData;
			for (int i = 0; edit.HtsGetFieldData(FormNo, i, out name, out IntData, out value) >= 0; i++)
			{
				if (name == null)
					continue;
				ObjectInstance fld = new JsObject(eng);
				fld.Set("name", name);
				fld.Set("value", value);
				fo.Set(name, fld);
			}
			Forms.Set(FormNo, fo);
		}

		// Runs script work; an error in it is reported as HERR_SCRIPT and the read goes on.
		void Run(Action act)
		{
			try
			{
				act();
			}
			catch (JintException ex)
			{
				PrintError(ex.Message, HtmlEngine.HERR_SCRIPT);
			}
		}

		// Defines each name of props on o as a read-only property whose value, taken from the window
		// when it is read, value gives.
		void Define(ObjectInstance o, string[] props, Func<string, JsValue> value)
		{
			foreach (string p in props)
				if (p.Length > 0)
					o.DefineOwnProperty(p, new GetSetPropertyDescriptor(new ClrFunction(eng, p, (t, a) => value(p)), JsValue.Undefined, true, true));
		}

		JsValue WindowValue(string p)
		{
			switch (p)
			{
				case "document": return Doc;
				case "frames": return Frames;
				case "length": return Frames.Length;
				case "location": return e.FileName;
				case "name": return e.FrameName;
				case "parent": return WinOf(e.FrmParentHtn);
				case "top": return WinOf(e.TopHtn);
				case "self": case "window": return Win;
				case "closed": case "offscreenBuffering": return false;
				case "defaultStatus": case "status": return "";
				case "history": return new JsArray(eng);
				case "ssFrameNames": return Names((int)Frames.Length, i => Frames.Get(i).Get("name"));
			}
			return JsValue.Null;		// opener: a window read here has none
		}

		JsValue DocValue(string p)
		{
			switch (p)
			{
				case "title": return e.DocTitle;
				case "URL": return e.FileName;
				case "form": case "forms": return Forms;
				case "bgColor": return HexColor(e.NewWinBkColor);
				case "fgColor": return HexColor(e.CurTextColor);
				case "linkColor": case "alinkColor": case "vlinkColor": return HexColor(e.LinkColor);
				case "domain": return Uri.TryCreate(e.FileName, UriKind.Absolute, out Uri uri) ? uri.Host : "";
				case "lastModified": return File.Exists(e.FileName) ? File.GetLastWriteTime(e.FileName).ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture) : "";
				case "cookie": case "referrer": return "";
				case "ssFormNames": return Names(e.TotalForms, i => e.form[i].name ?? "");
				case "ssFormCount": return e.TotalForms;
			}
			return new JsArray(eng);	// anchors, applets, images, links, ...: none is listed
		}

		JsValue NavigatorValue(string p)
		{
			AssemblyName app = typeof(CScr).Assembly.GetName();
			switch (p)
			{
				case "appCodeName": return "Mozilla";
				case "appName": return app.Name;
				case "appVersion": return app.Version.ToString();
				case "AppMinorVersion": return app.Version.Minor.ToString();
				case "userAgent": return "Mozilla/" + app.Version + " (compatible; " + app.Name + "; " + Environment.OSVersion + ")";
				case "platform": return Environment.OSVersion.Platform.ToString();
				case "cpuClass": return Environment.Is64BitProcess ? "x64" : "x86";
				case "browserLanguage": case "Language": case "userLanguage": return CultureInfo.CurrentUICulture.Name;
				case "systemLanguage": return CultureInfo.InstalledUICulture.Name;
				case "onLine": return NetworkInterface.GetIsNetworkAvailable();
				case "cookieEnabled": return false;
				case "mimeTypes": case "plugins": return new JsArray(eng);
			}
			return JsValue.Null;		// ConnectionSpeed, userProfile: not known here
		}

		JsValue WinOf(HtmlWindow htn)
		{
			return (htn == null ? Win : htn.scr.Win) ?? JsValue.Null;
		}

		JsArray Names(int count, Func<int, JsValue> name)
		{
			JsArray a = new JsArray(eng);
			for (int i = 0; i < count; i++)
				a.Push(name(i));
			return a;
		}

		static string HexColor(Color c)
		{
			return string.Format("#{0:x2}{1:x2}{2:x2}", c.R, c.G, c.B);
		}
	}
}
