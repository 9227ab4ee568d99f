// Stand-in for MFC: dialogs made from templates, message maps dispatched through the objects'
// class tables, DDX/DDV, CString, exceptions and message boxes.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using ATL;

internal partial class Module1
{
	static int runtimeClass, emptyString;

	// Slot k of the object's class table, or 0.
	static unsafe long Slot(int obj, int k) => *(int*)obj == 0 ? 0 : ((long*)*(int*)obj)[k];

	internal static int ClassIndex(string name) => Array.FindIndex(Classes, c => c.Split(' ')[0] == name);

	// A dialog object of class C<name>: +84 its class index, +88 its parent window.
	internal static unsafe int NewDialog(string name, int hWndParent)
	{
		int obj = (int)OperatorNew((uint)Marshal.SizeOf(typeof(Module1).Assembly.GetType("C" + name)));
		*(int*)obj = vtbl[ClassIndex(name)];
		*(int*)(obj + 84) = ClassIndex(name);
		*(int*)(obj + 88) = hWndParent;
		return obj;
	}

	// Creates the dialog's window and the controls its template lists, then sends WM_INITDIALOG.
	internal static unsafe int CreateDialog(int obj)
	{
		// This stub makes every dialog 320x240 and builds its controls from the Classes string at
		// zero size. Windows instead sizes a dialog and its controls from the resource template.
		int hWnd = CreateWindow("#32770", 0, *(int*)(obj + 88), 0, 0, 320, 240);
		*(int*)(obj + 32) = hWnd;
		Wnds[hWnd].Obj = obj;
		foreach (string[] control in Classes[*(int*)(obj + 84)].Split(' ').Skip(1).Select(t => t.Split(':')))
		{
			CreateWindow(control[0], int.Parse(control[1]), hWnd, 0, 0, 0, 0);
		}
		SendMessageW(hWnd, 272u, 0u, 0);
		return hWnd;
	}

	/// <summary>
	/// Returns no result, unlike MFC's DoModal, which returns the code passed to EndDialog.
	/// </summary>
	internal static void DoModal(int obj) => MessageLoop(CreateDialog(obj));

	// Destroys the dialog's windows, then the object.
	internal static unsafe void EndDialog(int obj)
	{
		// Here ending a dialog also destroys the object and frees it; in MFC, EndDialog only ends
		// the dialog and the object outlives it.
		DestroyWindow(*(int*)(obj + 32));
		long destruct = Slot(obj, 6);
		if (destruct != 0) ((delegate*<void*, void>)destruct)((void*)obj);
		else czo((CDialog*)obj);
		OperatorDelete((void*)obj);
	}

	internal static unsafe bool UpdateData(int obj, int save)
	{
		int* dx = stackalloc int[4];
		dx[0] = save;
		dx[1] = obj;
		long exchange = Slot(obj, 2);
		try
		{
			if (exchange != 0) ((delegate*<void*, CDataExchange*, void>)exchange)((void*)obj, (CDataExchange*)dx);
			return true;
		}
		catch (OperationCanceledException)
		{
			return false;
		}
	}

	// Looks the message up in the object's map and calls the handler in the shape its message takes.
	static unsafe bool WindowProc(int obj, uint msg, uint w, int l, ref int result)
	{
		long getMap = Slot(obj, 1);
		if (getMap == 0) return false;
		uint code = msg == 273u ? w >> 16 : msg == 78u ? (uint)((int*)l)[2] : 0;
		uint id = msg == 273u ? w & 0xffff : msg == 78u ? (uint)((int*)l)[1] : 0;
		for (long* e = (long*)((delegate*<void*, AFX_MSGMAP*>)getMap)((void*)obj); e[0] != 0; e += 4)
		{
			if (e[0] != msg || (uint)e[1] != code || e[2] != id) continue;
			void* f = (void*)e[3], p = (void*)obj;
			int r = 0;
			switch (msg)
			{
				case 273u: case 2u: ((delegate*<void*, void>)f)(p); break;
				case 78u: ((delegate*<void*, tagNMHDR*, int*, void>)f)(p, (tagNMHDR*)l, &r); break;
				case 275u: ((delegate*<void*, uint, void>)f)(p, w); break;
				case 276u: ((delegate*<void*, uint, uint, CScrollBar*, void>)f)(p, w & 0xffff, w >> 16, (CScrollBar*)Wnds[l].Obj); break;
				case 514u:
					CPoint point;
					*(int*)&point = l & 0xffff;
					((int*)&point)[1] = l >> 16;
					((delegate*<void*, uint, CPoint, void>)f)(p, w, point);
					break;
				default: r = ((delegate*<void*, uint, int, int>)f)(p, w, l); break;
			}
			result = r;
			return true;
		}
		return false;
	}

	// What a dialog does by default: OnInitDialog, OnOK, OnCancel, WM_CLOSE as Cancel.
	static unsafe int DialogDefault(int hWnd, uint msg, uint w, int l)
	{
		int obj = Wnds[hWnd].Obj;
		if (obj == 0 || Wnds[hWnd].Class != "#32770") return 0;
		long f;
		switch (msg)
		{
			case 272u:
				f = Slot(obj, 3);
				return f != 0 ? ((delegate*<void*, int>)f)((void*)obj) : czf((CDialog*)obj);
			case 16u:
				return SendMessageW(hWnd, 273u, 2u, 0);
			case 273u when w == 1u:
				if (UpdateData(obj, 1)) EndDialog(obj);
				return 0;
			case 273u when w == 2u:
				f = Slot(obj, 5);
				if (f != 0) ((delegate*<void*, void>)f)((void*)obj);
				else cxp((CDialog*)obj);
				return 0;
		}
		return 0;
	}

	// Asks the window and each parent in turn; nonzero consumes the key.
	static unsafe bool PreTranslate(int hWnd, uint msg, uint w, int l)
	{
		int* m = stackalloc int[7];
		m[0] = hWnd;
		m[1] = (int)msg;
		m[2] = (int)w;
		m[3] = l;
		for (int h = hWnd; h != 0; h = Wnds[h].Parent)
		{
			int obj = Wnds[h].Obj;
			if (obj == 0) continue;
			long f = Slot(obj, 4);
			if ((f != 0 ? ((delegate*<void*, tagMSG*, int>)f)((void*)obj, (tagMSG*)m) : Wnds[h].Class == "#32770" ? cyl((CDialog*)obj, (tagMSG*)m) : 0) != 0) return true;
		}
		return false;
	}

	// A message map, built once: entries (message, code, id, handler), ended by a zero entry.
	static unsafe AFX_MSGMAP* Map(ref int map, params (uint msg, int code, int id, string handler)[] entries)
	{
		if (map == 0)
		{
			long* e = (long*)@new((uint)(entries.Length + 1) * 32);
			map = (int)e;
			foreach (var x in entries)
			{
				e[0] = x.msg;
				e[1] = x.code;
				e[2] = x.id;
				e[3] = (long)Resolve(x.handler);
				e += 4;
			}
		}
		return (AFX_MSGMAP*)map;
	}

	static unsafe string ClassName(int obj)
	{
		if (obj == 0) return "";
		long f = Slot(obj, 0);
		CRuntimeClass* rc = f != 0 ? ((delegate*<CRuntimeClass*>)f)() : czq();
		return " " + Marshal.PtrToStringAnsi((IntPtr)(*(int*)rc));
	}

	internal static unsafe void DDX_Control(CDataExchange* pDX, int nIDC, CWnd* rControl)
	{
		int* dx = (int*)pDX;
		dx[2] = nIDC;
		if (*(int*)((nint)rControl + 32) != 0) return;
		int hWnd = GetDlgItem(*(int*)(dx[1] + 32), nIDC);
		*(int*)((nint)rControl + 32) = hWnd;
		Wnds[hWnd].Obj = (int)rControl;
	}

	internal static unsafe void DDX_Text(CDataExchange* pDX, int nIDC, be* value)
	{
		int* dx = (int*)pDX;
		dx[2] = nIDC;
		int hWnd = GetDlgItem(*(int*)(dx[1] + 32), nIDC);
		if (dx[0] == 0) SetWindowText(hWnd, CStr(value));
		else fixed (char* text = GetWindowText(hWnd)) cyo(value, text);
	}

	// Load: limits the edit. Save: a longer text shows a message and fails the exchange.
	internal static unsafe void DDV_MaxChars(CDataExchange* pDX, be* value, int nChars)
	{
		int* dx = (int*)pDX;
		if (dx[0] == 0) SendMessageW(GetDlgItem(*(int*)(dx[1] + 32), dx[2]), 197u, (uint)nChars, 0);
		else if (CStr(value).Length > nChars)
		{
			fixed (char* text = $"Enter no more than {nChars} characters.") cya(null, text, null, 0u);
			throw new OperationCanceledException();
		}
	}

	static unsafe string CStr(be* s) => *(int*)s == 0 ? "" : new string((char*)*(int*)s);

	// CString assignment
	internal static unsafe void cyo(be* s, char* text)
	{
		delete((void*)*(int*)s);
		int n = text == null ? 0 : new string(text).Length;
		char* buffer = n == 0 ? null : (char*)@new((uint)(n + 1) * 2);
		for (int i = 0; i < n; i++) buffer[i] = text[i];
		*(int*)s = (int)buffer;
	}

	// CString's buffer
	internal static unsafe char* dcn(bq* s) => (char*)(*(int*)s != 0 ? *(int*)s : emptyString != 0 ? emptyString : (emptyString = (int)@new(2)));

	// CString::Compare
	internal static unsafe int ddi(be* s, char* text) => string.CompareOrdinal(CStr(s), new string(text));

	// CDialog's runtime class
	internal static unsafe CRuntimeClass* czq()
	{
		if (runtimeClass == 0)
		{
			byte* name = (byte*)@new(8);
			for (int i = 0; i < 7; i++) name[i] = (byte)"CDialog"[i];
			runtimeClass = (int)@new(24);
			*(int*)runtimeClass = (int)name;
			*(int*)(runtimeClass + 4) = 116;
		}
		return (CRuntimeClass*)runtimeClass;
	}

	// CDialog::OnInitDialog
	internal static unsafe int czf(CDialog* pThis) => UpdateData((int)pThis, 0) ? 1 : 0;

	// CDialog::OnCancel
	internal static unsafe void cxp(CDialog* pThis) => EndDialog((int)pThis);

	// CDialog's base PreTranslateMessage: Enter is OK, Escape is Cancel.
	internal static unsafe int cyl(CDialog* pThis, tagMSG* pMsg)
	{
		int* m = (int*)pMsg;
		// Handles only Enter and Escape; MFC's dialog goes through IsDialogMessage, which also
		// moves focus on Tab and arrow keys.
		if (m[1] != 256 || (m[2] != 13 && m[2] != 27)) return 0;
		SendMessageW(*(int*)((nint)pThis + 32), 273u, m[2] == 13 ? 1u : 2u, 0);
		return 1;
	}

	// CDialog's destructor: destroys a window still attached.
	internal static unsafe void czo(CDialog* pThis)
	{
		int hWnd = *(int*)((nint)pThis + 32);
		if (hWnd != 0 && !Wnds[hWnd].Dead) DestroyWindow(hWnd);
	}

	// CWnd::Default
	internal static unsafe int cyu(CWnd* pThis) => DefWindowProc(current.h, current.msg, current.w, current.l);

	// CWnd::OnDestroy
	internal static unsafe void cze(CWnd* pThis) => cyu(pThis);

	// CWnd::MessageBox: prints one line and answers IDOK.
	internal static unsafe int cya(CWnd* pThis, char* lpszText, char* lpszCaption, uint nType)
	{
		Console.WriteLine("[message] " + new string(lpszText));
		return 1;
	}

	// CWnd::SetWindowPos
	internal static unsafe int cys(int pWnd, int pWndInsertAfter, int x, int y, int cx, int cy, uint nFlags)
	{
		// This stub ignores the insert-after window and returns 1 whatever happens; MFC passes
		// that window on and returns the API's result.
		SetWindowPos(*(int*)(pWnd + 32), x, y, cx, cy, nFlags);
		return 1;
	}

	// CGdiObject::Attach
	internal static unsafe int dfc(CGdiObject* pThis, void* hObject)
	{
		*(int*)((nint)pThis + 4) = (int)hObject;
		return hObject != null ? 1 : 0;
	}

	internal static void AfxThrowInvalidArgException() => throw new ArgumentException();

	internal static void AfxThrowMemoryException() => throw new OutOfMemoryException();

	internal static void AfxThrowOleException(int sc) => throw new COMException(null, sc);

	internal static void ListDeleteAll(int hWnd) => Wnds[hWnd].Items.Clear();

	internal static void ListInsert(int hWnd, string text, int data) => Wnds[hWnd].Items.Add((text, data));

	internal static int ListItemData(int hWnd, int row) => Wnds[hWnd].Items[row].Data;

	internal static void TabInsert(int hWnd, string text) => Wnds[hWnd].Items.Add((text, 0));
}
