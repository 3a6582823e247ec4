// Win32.cs --- stand-in for the few Windows API calls (user32, gdi32) that the HTML add-on makes.
// Those libraries do not exist here, so each call is answered from Windows Forms and
// System.Drawing: device contexts are Graphics objects kept by handle, the stock system fixed font
// is a monospace Font, window styles and system metrics come from the control and from
// SystemInformation, and windows are found among the open Forms by their Name (the class name).
// It does not paint, and handles are only numbers into the tables below.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CalvoTia.TE
{
	public class Win32
	{
		public const int GW_CHILD = 5;
		public const int EM_SETSEL = 0xB1;
		public const int EM_SCROLLCARET = 0xB7;
		public const int EM_REPLACESEL = 0xC2;

		class DC
		{
			internal Graphics g;
			internal IntPtr font;
		}

		static readonly Dictionary<IntPtr, object> objects = new Dictionary<IntPtr, object>();
		static int NextHandle = 1;

		static IntPtr AddObject(object obj)
		{
			IntPtr h = (IntPtr)NextHandle++;
			objects[h] = obj;
			return h;
		}

		public static IntPtr GetDC(IntPtr hWnd)
		{
			Control ctl = Control.FromHandle(hWnd);
			DC dc = new DC();
			dc.g = ctl != null ? ctl.CreateGraphics() : Graphics.FromImage(new Bitmap(1, 1));
			return AddObject(dc);
		}

		public static int ReleaseDC(IntPtr hWnd, IntPtr hDC)
		{
			DC dc = objects[hDC] as DC;
			if (dc == null) return 0;
			dc.g.Dispose();
			objects.Remove(hDC);
			return 1;
		}

		public static int GetDeviceCaps(IntPtr hDC, int index)
		{
			DC dc = (DC)objects[hDC];
			if (index == TextControl.LOGPIXELSX) return (int)dc.g.DpiX;
			if (index == TextControl.LOGPIXELSY) return (int)dc.g.DpiY;
			return 0;
		}

		public static IntPtr GetStockObject(int obj)
		{
			if (obj != TextControl.SYSTEM_FIXED_FONT) return IntPtr.Zero;
			return AddObject(new Font(FontFamily.GenericMonospace, 10));
		}

		public static IntPtr SelectObject(IntPtr hDC, IntPtr hObj)
		{
			DC dc = (DC)objects[hDC];
			IntPtr old = dc.font;
			dc.font = hObj;
			return old;
		}

		// Height and average character width, in pixels, of the font selected into the DC.
		public static bool GetTextMetrics(IntPtr hDC, out int height, out int AveCharWidth)
		{
			DC dc = (DC)objects[hDC];
			Font font;
			object obj;
			if (dc.font == IntPtr.Zero || !objects.TryGetValue(dc.font, out obj) || (font = obj as Font) == null)
				font = SystemFonts.DefaultFont;
			const string sample = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
			height = (int)Math.Ceiling(font.GetHeight(dc.g));
			AveCharWidth = (int)Math.Round(dc.g.MeasureString(sample, font, PointF.Empty, StringFormat.GenericTypographic).Width / sample.Length);
			return true;
		}

		public static int GetWindowLong(IntPtr hWnd, int index)
		{
			Tern ctl = Control.FromHandle(hWnd) as Tern;
			if (index != TextControl.GWL_STYLE || ctl == null) return 0;
			return ctl.VertScrollBar ? TextControl.WS_VSCROLL : 0;
		}

		public static int GetSystemMetrics(int index)
		{
			if (index == TextControl.SM_CXVSCROLL) return SystemInformation.VerticalScrollBarWidth;
			if (index == TextControl.SM_CYHSCROLL) return SystemInformation.HorizontalScrollBarHeight;
			return 0;
		}

		// The class name of a window is the Name of an open Form.
		public static IntPtr FindWindow(string ClassName, string WindowName)
		{
			foreach (Form form in Application.OpenForms)
				if (form.Name == ClassName && (WindowName == null || form.Text == WindowName))
					return form.Handle;
			return IntPtr.Zero;
		}

		public static IntPtr GetWindow(IntPtr hWnd, int cmd)
		{
			Control ctl = Control.FromHandle(hWnd);
			if (cmd != GW_CHILD || ctl == null || ctl.Controls.Count == 0) return IntPtr.Zero;
			return ctl.Controls[0].Handle;
		}

		public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
		{
			TextBoxBase box = Control.FromHandle(hWnd) as TextBoxBase;
			if (box == null) return IntPtr.Zero;
			if (msg == EM_SETSEL)
			{
				int start = Math.Min((int)wParam, box.TextLength);
				box.Select(start, Math.Min((int)lParam, box.TextLength) - start);
			}
			else if (msg == EM_SCROLLCARET)
				box.ScrollToCaret();
			return IntPtr.Zero;
		}

		public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, string lParam)
		{
			TextBoxBase box = Control.FromHandle(hWnd) as TextBoxBase;
			if (box != null && msg == EM_REPLACESEL) box.SelectedText = lParam;
			return IntPtr.Zero;
		}

		public static bool MessageBeep(int type)
		{
			System.Media.SystemSounds.Beep.Play();
			return true;
		}
	}
}
