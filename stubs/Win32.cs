// Stand-in for user32/gdi32: a table of windows, sent and posted messages, timers, and the typed
// commands that play the mouse and keyboard on standard input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

internal partial class Module1
{
	/// <summary>
	/// A message sent to a dead row or to handle 0 returns 0 without reaching any window procedure.
	/// </summary>
	internal sealed class Row
	{
		internal string Class, Text = "";
		internal int Id, Parent, Sel = -1, Check, Limit, Style, Max, Paints, LastMsg, Obj;
		internal bool Shown = true, Dead;
		internal int[] Rect;
		internal List<(string Text, int Data)> Items = new List<(string, int)>();
	}

	// A handle is the row's index; 0 is no window.
	internal static readonly List<Row> Wnds = new List<Row> { null };
	static readonly Queue<(int h, uint msg, uint w, int l)> posted = new Queue<(int, uint, uint, int)>();
	static readonly List<(int h, uint id, int ms, DateTime due)> timers = new List<(int, uint, int, DateTime)>();
	// The message being handled, for CWnd::Default.
	static (int h, uint msg, uint w, int l) current;
	static int gdiObjects;

	internal static int CreateWindow(string cls, int id, int parent, int left, int top, int right, int bottom)
	{
		Wnds.Add(new Row { Class = cls, Id = id, Parent = parent, Rect = new[] { left, top, right, bottom } });
		return Wnds.Count - 1;
	}

	// Children first; each window gets WM_DESTROY, then loses its timers and its object.
	internal static void DestroyWindow(int hWnd)
	{
		for (int child = 1; child < Wnds.Count; child++)
		{
			if (Wnds[child].Parent == hWnd && !Wnds[child].Dead) DestroyWindow(child);
		}
		SendMessageW(hWnd, 2u, 0u, 0);
		timers.RemoveAll(t => t.h == hWnd);
		Wnds[hWnd].Dead = true;
		Wnds[hWnd].Shown = false;
		Wnds[hWnd].Obj = 0;
	}

	internal static int GetDlgItem(int hDlg, int id) => Math.Max(0, Wnds.FindIndex(1, r => r.Parent == hDlg && r.Id == id && !r.Dead));

	internal static string GetWindowText(int hWnd) => Wnds[hWnd].Text;

	internal static void SetWindowText(int hWnd, string text) => Wnds[hWnd].Text = text;

	// ShowWindow
	internal static int cyz(uint hWnd, int nCmdShow)
	{
		bool was = Wnds[(int)hWnd].Shown;
		Wnds[(int)hWnd].Shown = nCmdShow != 0;
		return was ? 1 : 0;
	}

	// UpdateWindow
	internal static int cew(uint hWnd) => ++Wnds[(int)hWnd].Paints;

	// Sends a message with zero parameters.
	internal static int cfw(int hWnd, uint msg) => SendMessageW(hWnd, msg, 0u, 0);

	internal static int InvalidateRect(int hWnd, int lpRect, int bErase) => ++Wnds[hWnd].Paints;

	internal static unsafe int GetWindowRect(int hWnd, tagRECT* lpRect)
	{
		Marshal.Copy(Wnds[hWnd].Rect, 0, (IntPtr)lpRect, 4);
		return 1;
	}

	internal static unsafe int SetRect(tagRECT* lprc, int left, int top, int right, int bottom)
	{
		Marshal.Copy(new[] { left, top, right, bottom }, 0, (IntPtr)lprc, 4);
		return 1;
	}

	/// <summary>
	/// Unlike Win32, this stub always applies x, y, cx and cy, even when the flags would keep the
	/// old position or size.
	/// </summary>
	internal static void SetWindowPos(int hWnd, int x, int y, int cx, int cy, uint flags)
	{
		Wnds[hWnd].Rect = new[] { x, y, x + cx, y + cy };
		if ((flags & 0x40) != 0) Wnds[hWnd].Shown = true;
	}

	/// <summary>
	/// Unlike gdi32, this stub ignores the color and returns the next number from a counter.
	/// </summary>
	internal static int CreateSolidBrush(uint crColor) => ++gdiObjects;

	/// <summary>
	/// Unlike Win32, this stub adds a second timer when the window already has one with the same
	/// id, instead of replacing it.
	/// </summary>
	internal static void SetTimer(int hWnd, uint id, int ms) => timers.Add((hWnd, id, ms, DateTime.Now.AddMilliseconds(ms)));

	internal static int PostMessageW(int hWnd, uint msg, uint wParam, int lParam)
	{
		posted.Enqueue((hWnd, msg, wParam, lParam));
		return 1;
	}

	/// <summary>
	/// Unlike Win32, this overload stores the text on the row and never reaches the window
	/// procedure.
	/// </summary>
	internal static unsafe int SendMessageW(int hWnd, uint msg, uint wParam, char* lParam)
	{
		// CB_ADDSTRING adds an entry and returns its index; anything else is WM_SETTEXT.
		Row r = Wnds[hWnd];
		if (msg != 323u)
		{
			r.Text = new string(lParam);
			return 1;
		}
		r.Items.Add((new string(lParam), 0));
		return r.Items.Count - 1;
	}

	internal static int SendMessageW(int hWnd, uint msg, uint wParam, int lParam)
	{
		Row r = Wnds[hWnd];
		if (r == null || r.Dead) return 0;
		r.LastMsg = (int)msg;
		var outer = current;
		current = (hWnd, msg, wParam, lParam);
		try
		{
			int result = 0;
			if (r.Obj != 0 && WindowProc(r.Obj, msg, wParam, lParam, ref result)) return result;
			return DefWindowProc(hWnd, msg, wParam, lParam);
		}
		finally
		{
			current = outer;
		}
	}

	// What a window does with a message its object does not handle.
	internal static int DefWindowProc(int hWnd, uint msg, uint wParam, int lParam)
	{
		Row r = Wnds[hWnd];
		int old;
		switch (msg)
		{
			case 240u: return r.Check;
			case 197u: r.Limit = (int)wParam; return 0;
			case 327u: case 4875u: case 1024u: return r.Sel;
			case 334u: case 4876u: old = r.Sel; r.Sel = (int)wParam; return msg == 334u ? r.Sel : old;
			case 1029u: r.Sel = lParam; return 0;
			case 1030u: r.Max = lParam >> 16; return 0;
			case 4150u: old = r.Style; r.Style = lParam; return old;
			case 514u when r.Class == "Button" || r.Class == "CheckBox":
				if (r.Class == "CheckBox") r.Check ^= 1;
				return SendMessageW(r.Parent, 273u, (uint)r.Id, hWnd);
		}
		return DialogDefault(hWnd, msg, wParam, lParam);
	}

	// Next message: posted ones first, then a due timer, then one typed line; end of input is WM_QUIT.
	static bool GetMessage(out (int h, uint msg, uint w, int l) m)
	{
		while (posted.Count == 0)
		{
			if (timers.Count > 0)
			{
				var t = timers.OrderBy(x => x.due).First();
				TimeSpan wait = t.due - DateTime.Now;
				if (wait > TimeSpan.Zero) Thread.Sleep(wait);
				timers[timers.IndexOf(t)] = (t.h, t.id, t.ms, DateTime.Now.AddMilliseconds(t.ms));
				PostMessageW(t.h, 275u, t.id, 0);
				continue;
			}
			string line = Console.In.ReadLine();
			if (line == null)
			{
				m = (0, 18u, 0u, 0);
				return false;
			}
			RunCommand(line.Split(' '));
		}
		m = posted.Dequeue();
		return true;
	}

	// Runs messages until end of input, or until the modal window is gone.
	internal static void MessageLoop(int hModal)
	{
		while (hModal == 0 || !Wnds[hModal].Dead)
		{
			if (!GetMessage(out var m)) return;
			DispatchMessage(m.h, m.msg, m.w, m.l);
		}
	}

	internal static unsafe void DispatchMessage(int hWnd, uint msg, uint wParam, int lParam)
	{
		if (msg == 256u && PreTranslate(hWnd, msg, wParam, lParam)) return;
		SendMessageW(hWnd, msg, wParam, lParam);
	}

	static unsafe void Notify(int hWnd, int code, int item)
	{
		int* nm = (int*)@new(16);
		nm[0] = hWnd;
		nm[1] = Wnds[hWnd].Id;
		nm[2] = code;
		nm[3] = item;
		SendMessageW(Wnds[hWnd].Parent, 78u, (uint)nm[1], (int)nm);
		delete(nm);
	}

	internal static void RunCommand(string[] a)
	{
		int h = a.Length > 1 && int.TryParse(a[1], out int n) && n > 0 && n < Wnds.Count ? n : 0;
		string arg = a.Length > 2 ? string.Join(" ", a, 2, a.Length - 2) : "0";
		if (a[0] == "windows") PrintWindows();
		switch (h == 0 ? "" : a[0])
		{
			case "click": PostMessageW(h, 513u, 1u, 0); PostMessageW(h, 514u, 0u, 0); return;
			case "key": PostMessageW(h, 256u, uint.Parse(arg), 0); return;
			case "text": SetWindowText(h, arg); Wnds[h].LastMsg = 12; return;
			case "close": SendMessageW(h, 16u, 0u, 0); return;
			case "select":
				bool tab = Wnds[h].Class == "SysTabControl32";
				SendMessageW(h, tab ? 4876u : 334u, uint.Parse(arg), 0);
				if (tab) Notify(h, -551, 0);
				else SendMessageW(Wnds[h].Parent, 273u, 1u << 16 | (uint)Wnds[h].Id, h);
				return;
			case "dblclk": Wnds[h].Sel = int.Parse(arg); Notify(h, -3, Wnds[h].Sel); return;
			case "scroll": SendMessageW(h, 1029u, 1u, int.Parse(arg)); SendMessageW(Wnds[h].Parent, 276u, (uint)int.Parse(arg) << 16 | 4u, h); return;
			case "send":
				string[] p = (arg + " 0 0").Split(' ');
				Console.WriteLine(SendMessageW(h, uint.Parse(p[0]), uint.Parse(p[1]), int.Parse(p[2])));
				return;
		}
		if (a[0] != "windows" && !CameraCommand(a)) Console.WriteLine("unknown command or window: " + string.Join(" ", a));
	}

	internal static void PrintWindows()
	{
		for (int h = 1; h < Wnds.Count; h++)
		{
			Row r = Wnds[h];
			if (r.Dead) continue;
			Console.WriteLine($"{h} {r.Class} id={r.Id} parent={r.Parent} {(r.Shown ? "shown" : "hidden")} rect={string.Join(",", r.Rect)} sel={r.Sel} check={r.Check} paints={r.Paints} last={r.LastMsg} \"{r.Text}\"{ClassName(r.Obj)}");
			for (int i = 0; i < r.Items.Count; i++) Console.WriteLine($"  [{i}] {r.Items[i].Text}");
		}
	}
}
