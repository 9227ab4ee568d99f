/*
 * Sets up the camera client's windows. Main initializes the module, builds the live view with
 * sixteen video cells, runs the flash dialog in its own message loop, then creates the other
 * dialogs and enters the main loop. Behaviour is wired by name: each Classes prefix plus a Slots
 * name resolves into that class's table, and the short-named Map methods give each class a message
 * map that is built once. Handlers keep their state at fixed offsets in their objects, with +32
 * holding the window handle. The event list hands a row's seconds to a new playback dialog, which
 * keeps its length and elapsed time in milliseconds.
 */
using System;
using c;

internal partial class Module1
{
	/// <summary>
	/// Adds controls 1 and 2 to a template; DialogDefault treats a command with id 1 as OK and one
	/// with id 2 as Cancel.
	/// </summary>
	const string OkCancel = " Button:1 Button:2";

	// Each class: its prefix, then its dialog template as window class:control id.
	internal static readonly string[] Classes =
	{
		"CtrlPanel1 Button:118 Button:120 Button:182 Button:160 Button:196 Button:198 Button:199 Button:130 Button:1188 Button:1189 SysTabControl32:32116",
		"CtrlPanel2",
		"AboutDlg" + OkCancel,
		"DevManageWifi SysListView32:32104" + OkCancel,
		"DevModifyPasswd" + OkCancel,
		"DlgDevInfo SysListView32:239 Edit:215" + OkCancel,
		"DlgDevSchRec" + OkCancel,
		"DlgEmailSetting Edit:1131" + OkCancel,
		"DlgLanSearch SysListView32:32123" + OkCancel,
		"DlgListEvent SysListView32:32126 SysDateTimePick32:1102 SysDateTimePick32:1103 SysDateTimePick32:1104 SysDateTimePick32:1105 ComboBox:1143 ComboBox:1144 CheckBox:1145" + OkCancel,
		"DlgFlash",
		"DlgEventPlay msctls_trackbar32:1143 Static:1120 Button:1110" + OkCancel,
		"PanelButton",
	};
	/// <summary>
	/// The order fixes each slot's index, which Slot(obj, k) reads: 0 runtime class, 1 message map,
	/// 2 data exchange, 3 OnInitDialog, 4 PreTranslateMessage, 5 OnCancel, 6 Destruct.
	/// </summary>
	static readonly string[] Slots = { "RuntimeClass", "GetMessageMap", "DoDataExchange", "OnInitDialog", "PreTranslateMessage", "OnCancel", "Destruct" };
	/// <summary>
	/// Holds each class's table address at the same index as Classes; NewDialog copies it into an
	/// object's first field, so the tables must be built before any dialog is made.
	/// </summary>
	internal static readonly int[] vtbl = new int[Classes.Length];
	/// <summary>
	/// The index is what matters here: btx maps selection 0 to an hour, 1 to a day, 2 to a week and
	/// any other value to a month.
	/// </summary>
	static readonly string[] Periods = { "1 hour", "1 day", "1 week", "1 month" };
	static readonly string[] EventTypes = { "all", "motion", "alarm" };
	/// <summary>
	/// Each field holds a built map's address and stays 0 until the first call; the six entry-less
	/// maps share emptyMap.
	/// </summary>
	static int panelMap, panelButtonMap, emptyMap, flashMap, listEventMap, eventPlayMap;

	internal static unsafe CP2PCamLiveForPCView* g_P2PCamLiveForPCView;

	internal static unsafe int Main()
	{
		LanguageSupport languageSupport;
		ConstructLanguageSupport(&languageSupport);
		InitializeModule(&languageSupport);
		DestructLanguageSupport(&languageSupport);
		CreateView();
		DoModal(NewDialog("DlgFlash", 0));
		foreach (string name in new[] { "CtrlPanel1", "AboutDlg", "DevManageWifi", "DevModifyPasswd", "DlgDevInfo", "DlgDevSchRec", "DlgEmailSetting", "DlgLanSearch", "DlgListEvent" })
		{
			CreateDialog(NewDialog(name, 0));
		}
		PrintWindows();
		MessageLoop(0);
		return 0;
	}

	// The global view: a 640x480 window with sixteen video cells, laid out 2x2.
	internal static unsafe void CreateView()
	{
		// The 168 bytes lay out as follows: +32 is the view's window and +96 is the embedded cell
		// manager. The manager's +4 points back at the view, and from its +8 come the sixteen cell
		// handles, so 96 + 8 + 64 = 168.
		int view = (int)OperatorNew(168);
		int hWnd = CreateWindow("View", 0, 0, 0, 0, 640, 480);
		*(int*)(view + 32) = hWnd;
		*(int*)(view + 96 + 4) = view;
		for (int i = 0; i < 16; i++)
		{
			*(int*)(view + 96 + 8 + 4 * i) = CreateWindow("Static", 0, hWnd, 0, 0, 0, 0);
		}
		g_P2PCamLiveForPCView = (CP2PCamLiveForPCView*)view;
		ckd((CVideoWndMgr*)(view + 96), CVideoWndMgr.ENUM_MODE.MODE_2x2);
	}

	// Lays the first cols x rows cells over the view and hides the rest.
	internal static unsafe void ckd(CVideoWndMgr* pThis, CVideoWndMgr.ENUM_MODE mode)
	{
		*(int*)pThis = (int)mode;
		// 3x2 and 3x3 both give three columns, but only 3x2 has two rows. For MODE_3x2 on the
		// 640x480 view, each cell is 213x240 and cell 4 lands at (213, 240).
		int cols = mode == CVideoWndMgr.ENUM_MODE.MODE_2x2 ? 2 : mode == CVideoWndMgr.ENUM_MODE.MODE_4x4 ? 4 : 3;
		int rows = mode == CVideoWndMgr.ENUM_MODE.MODE_3x2 ? 2 : cols;
		CRect rect;
		// Integer division can leave a strip unused at the right or bottom.
		WndGetWindowRect((CWnd*)*(int*)((nint)pThis + 4), RectToTagRect(&rect));
		int width = RectWidth(&rect) / cols, height = RectHeight(&rect) / rows;
		for (int i = 0; i < 16; i++)
		{
			int cell = *(int*)((nint)pThis + 8 + 4 * i);
			// 0x40 is SWP_SHOWWINDOW, so each cell in use is shown as well as placed.
			if (i < cols * rows) SetWindowPos(cell, i % cols * width, i / cols * height, width, height, 0x40);
			else cyz((uint)cell, 0);
		}
	}

	/// <summary>
	/// 273 is WM_COMMAND with code 0, a button click, for 196, 198, 199 and 130. 78 is WM_NOTIFY
	/// with -551, TCN_SELCHANGE. 1234 matches on the message alone, because WindowProc sets code
	/// and id to 0 for other messages.
	/// </summary>
	internal static unsafe AFX_MSGMAP* bjt() => Map(ref panelMap,
		(273u, 0, 196, nameof(CtrlPanel1OnSplit4)), (273u, 0, 198, nameof(CtrlPanel1OnSplit6)),
		(273u, 0, 199, nameof(CtrlPanel1OnSplit9)), (273u, 0, 130, nameof(CtrlPanel1OnSplit16)),
		(78u, -551, 32116, nameof(CtrlPanel1OnTabSelChange)), (1234u, 0, 0, nameof(CtrlPanel1OnPageMessage)));

	// The split buttons toggle themselves and tell the panel; 4 starts on.
	internal static unsafe void bjx(CCtrlPanel1* pThis)
	{
		// Gives the four buttons, at 8600, 10720, 12840 and 14960, PanelButton's table so their
		// releases reach PanelButtonOnLButtonUp. Each button gets the panel's window handle at its
		// +132.
		for (int button = 8600; button <= 14960; button += 2120)
		{
			*(int*)((nint)pThis + button) = vtbl[ClassIndex("PanelButton")];
			*(int*)((nint)pThis + button + 132) = *(int*)((nint)pThis + 32);
		}
		*(int*)((nint)pThis + 8600 + 420) = 1;
	}

	internal static unsafe void bjz(CCtrlPanel1* pThis)
	{
		// +21352 is the tab control's window handle.
		TabInsert(*(int*)((nint)pThis + 21352), "Page 1");
		TabInsert(*(int*)((nint)pThis + 21352), "Page 2");
		// 4876 is TCM_SETCURSEL, which selects the first tab.
		SendMessageW(*(int*)((nint)pThis + 21352), 4876u, 0u, 0);
	}

	internal static unsafe void bjy(CCtrlPanel1* pThis)
	{
		// Makes two CtrlPanel2 dialogs as children of the panel window, with their handles at
		// +21432 and +21436. +21440 records page 0 before it is shown.
		for (int page = 0; page < 2; page++)
		{
			*(int*)((nint)pThis + 21432 + 4 * page) = CreateDialog(NewDialog("CtrlPanel2", *(int*)((nint)pThis + 32)));
		}
		*(int*)((nint)pThis + 21440) = 0;
		CtrlPanel1ShowPage(pThis, 0);
	}

	internal static unsafe void bki(CCtrlPanel1* pThis, int nSplit)
	{
		*(int*)((nint)pThis + 21428) = nSplit;
	}

	/// <summary>
	/// 514 is WM_LBUTTONUP.
	/// </summary>
	internal static unsafe AFX_MSGMAP* PanelButtonGetMessageMap(CButton* pThis) => Map(ref panelButtonMap, (514u, 0, 0, nameof(PanelButtonOnLButtonUp)));

	/// <summary>
	/// Flips the +420 flag between 0 and 1 on each release, before the usual mouse handling runs.
	/// </summary>
	internal static unsafe void PanelButtonOnLButtonUp(CButton* pThis, uint nFlags, CPoint point)
	{
		*(int*)((nint)pThis + 420) = *(int*)((nint)pThis + 420) == 0 ? 1 : 0;
		WndOnMouseMessage((CWnd*)pThis, nFlags, point);
	}

	/// <summary>
	/// With no entries, Map allocates one zeroed entry, the end marker, so WindowProc finds no
	/// handler.
	/// </summary>
	internal static unsafe AFX_MSGMAP* bmz() => Map(ref emptyMap);
	internal static unsafe AFX_MSGMAP* bnw() => Map(ref emptyMap);
	internal static unsafe AFX_MSGMAP* boj() => Map(ref emptyMap);
	internal static unsafe AFX_MSGMAP* bpe() => Map(ref emptyMap);
	internal static unsafe AFX_MSGMAP* bpw() => Map(ref emptyMap);
	internal static unsafe AFX_MSGMAP* btg() => Map(ref emptyMap);

	// Centres the password dialog on the 640x480 screen.
	internal static unsafe void boa(CDevModifyPasswd* pThis)
	{
		CRect rect;
		WndGetWindowRect((CWnd*)pThis, RectToTagRect(&rect));
		int width = RectWidth(&rect), height = RectHeight(&rect);
		// A 300x200 dialog lands at (170, 140); one wider than 640 gets a negative x.
		cys((int)pThis, 0, (640 - width) / 2, (480 - height) / 2, width, height, 0u);
	}

	/// <summary>
	/// Runs the base data exchange first, then sets the +124 counter to 3 and starts timer 100 at
	/// 1000 ms.
	/// </summary>
	internal static unsafe int DlgFlashOnInitDialog(CDlgFlash* pThis)
	{
		czf((CDialog*)pThis);
		*(int*)((nint)pThis + 124) = 3;
		SetTimer(*(int*)((nint)pThis + 32), 100u, 1000);
		return 1;
	}

	/// <summary>
	/// 275 is WM_TIMER and 2 is WM_DESTROY.
	/// </summary>
	internal static unsafe AFX_MSGMAP* bsq() => Map(ref flashMap, (275u, 0, 0, nameof(DlgFlashOnTimer)), (2u, 0, 0, nameof(DlgFlashOnDestroy)));

	internal static unsafe int DlgListEventOnInitDialog(CDlgListEvent* pThis)
	{
		czf((CDialog*)pThis);
		// 0x20 is LVS_EX_FULLROWSELECT. The list's handle is at +148, and the pickers' handles sit
		// 32 bytes into their objects.
		ListCtrlSetExtendedStyle((CListCtrl*)((nint)pThis + 116), 0x20u);
		foreach (string period in Periods) fixed (char* text = period) ComboBoxAddString((CComboBox*)((nint)pThis + 536), text);
		foreach (string type in EventTypes) fixed (char* text = type) ComboBoxAddString((CComboBox*)((nint)pThis + 620), text);
		DlgListEventResetPeriodCombo(pThis);
		DlgListEventResetTypeCombo(pThis);
		SetWindowText(*(int*)((nint)pThis + 232), DateTime.Today.ToString("yyyy-MM-dd"));
		SetWindowText(*(int*)((nint)pThis + 316), "00:00:00");
		SetWindowText(*(int*)((nint)pThis + 400), DateTime.Today.ToString("yyyy-MM-dd"));
		SetWindowText(*(int*)((nint)pThis + 484), "23:59:59");
		DlgListEventRefresh(pThis);
		return 1;
	}

	/// <summary>
	/// Code 1 from the combos is CBN_SELCHANGE and -3 from the list is NM_DBLCLK.
	/// </summary>
	internal static unsafe AFX_MSGMAP* bts() => Map(ref listEventMap,
		(273u, 0, 1145, nameof(DlgListEventOnModeClick)), (273u, 1, 1143, nameof(DlgListEventRefresh)),
		(273u, 1, 1144, nameof(DlgListEventRefresh)), (78u, -3, 32126, nameof(DlgListEventOnDblClk)));

	internal static unsafe void DlgListEventOnModeClick(CDlgListEvent* pThis)
	{
		*(int*)((nint)pThis + 788) = ButtonGetCheck((CButton*)((nint)pThis + 704));
		DlgListEventRefresh(pThis);
	}

	// Plays the double-clicked event: its length is the row's seconds.
	internal static unsafe void DlgListEventOnDblClk(CDlgListEvent* pThis, tagNMHDR* pNMHDR, int* pResult)
	{
		// After the 12-byte NMHDR comes the row, which is -1 when no row was hit. A 90 s row gives
		// a player length of 90000 ms.
		int list = *(int*)((nint)pThis + 148), row = *(int*)((nint)pNMHDR + 12);
		if (row >= 0 && row < Wnds[list].Items.Count)
		{
			int play = NewDialog("DlgEventPlay", *(int*)((nint)pThis + 32));
			*(int*)(play + 1296) = ListItemData(list, row) * 1000;
			CreateDialog(play);
		}
		*pResult = 0;
	}

	// Lists the events within the date and time fields' range.
	internal static unsafe void btw(CDlgListEvent* pThis)
	{
		// Reads yyyy-MM-dd plus HH:mm:ss; text that DateTime.Parse cannot read throws here.
		DateTime from = DateTime.Parse(GetWindowText(*(int*)((nint)pThis + 232)) + " " + GetWindowText(*(int*)((nint)pThis + 316)));
		DateTime to = DateTime.Parse(GetWindowText(*(int*)((nint)pThis + 400)) + " " + GetWindowText(*(int*)((nint)pThis + 484)));
		ListEvents(pThis, from, to);
	}

	// Lists the events of the last period chosen in combo 1143.
	internal static unsafe void btx(CDlgListEvent* pThis)
	{
		DateTime now = DateTime.Now;
		// 327 is CB_GETCURSEL; no selection gives -1, which, like 3, means a month.
		int period = SendMessageW(*(int*)((nint)pThis + 568), 327u, 0u, 0);
		ListEvents(pThis, period == 0 ? now.AddHours(-1) : period == 1 ? now.AddDays(-1) : period == 2 ? now.AddDays(-7) : now.AddMonths(-1), now);
	}

	static unsafe void ListEvents(CDlgListEvent* pThis, DateTime from, DateTime to)
	{
		ListDeleteAll(*(int*)((nint)pThis + 148));
		// pThis is passed through as the callback parameter so that ListEventCallback can find the
		// list at +148.
		apiListEvent(from, to, EventTypes[SendMessageW(*(int*)((nint)pThis + 652), 327u, 0u, 0)], &ListEventCallback, pThis);
	}

	static unsafe void ListEventCallback(DateTime time, string type, int seconds, void* param)
	{
		// The seconds become the item data that DlgListEventOnDblClk reads back.
		ListInsert(*(int*)((nint)param + 148), $"{time:yyyy-MM-dd HH:mm:ss} {type} {seconds}s", seconds);
	}

	internal static unsafe int DlgEventPlayOnInitDialog(CDlgEventPlay* pThis)
	{
		czf((CDialog*)pThis);
		DlgEventPlayCreateVideo(pThis);
		// 1030 is TBM_SETRANGE with redraw: minimum 0 in the low word and the length in seconds in
		// the high word.
		SendMessageW(*(int*)((nint)pThis + 504), 1030u, 1u, *(int*)((nint)pThis + 1296) / 1000 << 16);
		*(int*)((nint)pThis + 120) = 1;
		*(int*)((nint)pThis + 748) = apiConnect2(CameraUid, &EventPlayVideoDataCallback, &EventPlayStatusCallback, pThis);
		// The session is kept at +748 for DlgEventPlayOnDestroy, and the text then shows 00:00
		// against the length.
		brk(pThis);
		return 1;
	}

	/// <summary>
	/// 276 is WM_HSCROLL and -16 is NM_RELEASEDCAPTURE; 1034 matches on the message alone.
	/// </summary>
	internal static unsafe AFX_MSGMAP* bqs() => Map(ref eventPlayMap,
		(276u, 0, 0, nameof(DlgEventPlayOnHScroll)), (78u, -16, 1143, nameof(DlgEventPlayOnNotify)),
		(1034u, 0, 0, nameof(DlgEventPlayOnProgress)), (2u, 0, 0, nameof(DlgEventPlayOnDestroy)));

	internal static unsafe int DlgEventPlayOnProgress(CDlgEventPlay* pThis, uint wParam, int lParam)
	{
		// 1029 is TBM_SETPOS, which moves the slider to the elapsed seconds.
		SendMessageW(*(int*)((nint)pThis + 504), 1029u, 1u, *(int*)((nint)pThis + 1300) / 1000);
		brk(pThis);
		return 0;
	}

	internal static unsafe void DlgEventPlayOnDestroy(CDlgEventPlay* pThis)
	{
		*(int*)((nint)pThis + 1336) = 1;
		// +1336 is set before video and audio stop and the session disconnects.
		apiStopVideo(*(int*)((nint)pThis + 748));
		apiStopAudio(*(int*)((nint)pThis + 748));
		apiDisconnect2(*(int*)((nint)pThis + 748));
	}

	// Elapsed time from the slider.
	internal static unsafe void brl(CDlgEventPlay* pThis)
	{
		*(int*)((nint)pThis + 1300) = SendMessageW(*(int*)((nint)pThis + 504), 1024u, 0u, 0) * 1000;
	}

	// The time text: elapsed / length.
	internal static unsafe void brk(CDlgEventPlay* pThis)
	{
		// 75000 ms elapsed of a 3600 s length gives 01:15 / 60:00; minutes are never folded into
		// hours.
		int elapsed = *(int*)((nint)pThis + 1300) / 1000, length = *(int*)((nint)pThis + 1296) / 1000;
		SetWindowText(*(int*)((nint)pThis + 592), $"{elapsed / 60:00}:{elapsed % 60:00} / {length / 60:00}:{length % 60:00}");
	}

	internal static unsafe CEventVideo* bro(CEventVideo* pThis)
	{
		// Clears all 188 bytes of the object, four at a time.
		for (int i = 0; i < 188; i += 4) *(int*)((nint)pThis + i) = 0;
		return pThis;
	}

	internal static unsafe void brr(CEventVideo* pThis, int nX, int nY, int nW, int nH, CWnd* pParent)
	{
		// Creates an 84-byte window object whose +32 is a new Static child of the parent's window;
		// brs writes its count there.
		int window = (int)OperatorNew(84);
		*(int*)(window + 32) = CreateWindow("Static", 0, *(int*)((nint)pParent + 32), 0, 0, 0, 0);
		*(int*)((nint)pThis + 8) = window;
		EventVideoSetPosition(pThis, nX, nY, nW, nH);
	}

	// Counts the frame, keeps its size and shows the count on the video window.
	internal static unsafe void brs(int pThis, sbyte* pData, int nSize, void* pFrmInfo, int nFrmInfoSize)
	{
		*(int*)(pThis + 124) += 1;
		*(int*)(pThis + 128) = nSize;
		// The text is rewritten and repainted on every frame.
		int window = *(int*)(*(int*)(pThis + 8) + 32);
		SetWindowText(window, *(int*)(pThis + 124) + " frames");
		InvalidateRect(window, 0, 1);
	}
}
