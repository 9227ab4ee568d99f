/*
 * These tests drive the module's dialogs through the stub window table. The static constructor
 * initializes the module once and creates the view. Each test opens dialogs through Module1, then
 * types command lines through standard input into the stub message loop. It checks the outcome in
 * the stub rows and in integers read at fixed offsets inside the window objects. All tests share
 * one window table and one module state, so windows opened by one test stay in the table for the
 * others.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using c;
using Xunit;

public unsafe class ViewerTests
{
	/// <summary>
	/// Runs once, before the first test of the class, so every test starts with an initialized
	/// module and an existing view.
	/// </summary>
	static ViewerTests()
	{
		Start();
		Module1.CreateView();
	}

	static void Start()
	{
		LanguageSupport languageSupport;
		Module1.ConstructLanguageSupport(&languageSupport);
		// The language support is destroyed in the finally block even when initialization throws;
		// the failed-start case depends on this.
		try { Module1.InitializeModule(&languageSupport); }
		finally { Module1.DestructLanguageSupport(&languageSupport); }
	}

	// Types the lines and runs the message loop to the end of input.
	static void Run(params string[] lines)
	{
		// The lines are joined without a trailing newline, so ReadLine returns the last line and
		// then null. GetMessage turns that null into WM_QUIT, and MessageLoop(0) returns because
		// there is no modal window to wait for.
		Console.SetIn(new StringReader(string.Join("\n", lines)));
		Module1.MessageLoop(0);
	}

	static int Open(string name, int parent = 0) => Module1.CreateDialog(Module1.NewDialog(name, parent));
	static int Item(int hDlg, int id) => Module1.GetDlgItem(hDlg, id);
	static Module1.Row Row(int hWnd) => Module1.Wnds[hWnd];
	/// <summary>
	/// Reads the 32-bit integer at an address; the tests hold object addresses as int.
	/// </summary>
	static int At(int address) => *(int*)address;

	[Fact]
	public void StartUnloadLockAndFailedStart()
	{
		Assert.True(Module1.ia == 1 && Module1.hv && Module1.io == 1);
		Assert.All(new[] { Module1.id, Module1.hy, Module1.ih, Module1.ht }, s => Assert.Equal(Progress.State.Completed, s));
		Assert.Equal(1, (long*)Module1._decode_pointer(Module1.iy) - (long*)Module1._decode_pointer(Module1.ix));
		long* panel = (long*)Module1.vtbl[Module1.ClassIndex("CtrlPanel1")];
		Assert.True(panel[1] != 0 && panel[3] != 0 && panel[6] == 0);

		// A second unload must leave the count at 0.
		Module1.OnDomainUnload(null, null);
		Assert.True(Module1.g_SysSettings == null && Module1.io == 0 && Module1.ja == 0 && Module1.bir() == null);
		Assert.Equal(__enative_startup_state.__uninitialized, Module1.__native_startup_state);
		Module1.OnDomainUnload(null, null);
		Assert.Equal(0, Module1.io);

		// The lock object lives while the reference count is above zero. After two adds and one
		// release it is still the same object, and the last release clears it.
		Module1.AddLockRef();
		object lockObject = Module1.bir();
		Module1.AddLockRef();
		Module1.ReleaseLockRef();
		Assert.Same(lockObject, Module1.bir());
		Module1.ReleaseLockRef();
		Assert.Null(Module1.bir());

		Start();
		// Forcing the state back to initializing makes Start throw, and the count must stay at 1.
		// The state and flag are restored afterwards so the later tests see an initialized module.
		Module1.__native_startup_state = __enative_startup_state.__initializing;
		Module1.ij = false;
		var e = Assert.Throws<ModuleLoadException>(() => Start());
		Assert.Contains("native initialization", e.Message);
		Assert.Equal(1, Module1.io);
		Module1.__native_startup_state = __enative_startup_state.__initialized;
		Module1.ij = true;
	}

	[Fact]
	public void DevInfoNameIsCheckedOnEnter()
	{
		int dlg = Open("DlgDevInfo"), obj = Row(dlg).Obj, edit = Item(dlg, 215);
		// The dialog sets a 20-character limit. On Enter, a 21-character name keeps the dialog
		// open, while a 20-character name closes it and is stored at offset 208.
		Assert.Equal(20, Row(edit).Limit);
		Run($"text {edit} {new string('n', 21)}", $"key {edit} 13");
		Assert.False(Row(dlg).Dead);
		Run($"text {edit} {new string('n', 20)}", $"key {edit} 13");
		Assert.True(Row(dlg).Dead);
		Assert.Equal(new string('n', 20), new string((char*)At(obj + 208)));
	}

	[Fact]
	public void DialogsCloseOnCancelEscapeAndClose()
	{
		int about = Open("AboutDlg"), wifi = Open("DevManageWifi"), password = Open("DevModifyPasswd");
		Assert.Equal(new[] { 160, 120, 480, 360 }, Row(password).Rect);
		// Three routes to closing: the button with id 2 (IDCANCEL), Escape (27) on a child, and
		// WM_CLOSE sent to the dialog.
		Run($"click {Item(about, 2)}", $"key {Item(wifi, 32104)} 27", $"close {password}");
		Assert.True(Row(about).Dead && Row(wifi).Dead && Row(password).Dead);
	}

	[Fact]
	public void HelperRules()
	{
		int* array = stackalloc int[5];
		array[1] = 0x1000;
		array[2] = 2;
		// The data pointer is 0x1000 and the count is 2, so element 1 is at 0x1000 + 4 × 1 =
		// 0x1004. Index 2 equals the count and throws, as does -1.
		Assert.Equal(0x1004, (int)Module1.StringArrayElementAt((CStringArray*)array, 1));
		Assert.Throws<ArgumentException>(() => Module1.StringArrayElementAt((CStringArray*)array, 2));
		Assert.Throws<ArgumentException>(() => Module1.PtrArrayElementAt((CPtrArray*)array, -1));
		// E_OUTOFMEMORY becomes OutOfMemoryException; any other code becomes a COMException that
		// carries that code.
		Assert.Throws<OutOfMemoryException>(() => Module1.ThrowOleException(unchecked((int)0x8007000E)));
		Assert.Equal(5, Assert.Throws<COMException>(() => Module1.ThrowOleException(5)).ErrorCode);
		int* flags = stackalloc int[10];
		flags[9] = 6;
		Assert.Equal(1, Module1.SysSettingsGetFlag2((CSysSettings*)flags));
		flags[9] = 3;
		Assert.Equal(0, Module1.SysSettingsGetFlag2((CSysSettings*)flags));
		int* rect = stackalloc int[] { 110, 0, 10, 0 };
		// Width is right minus left, 10 − 110 = −100; a negative result is not clamped.
		Assert.Equal(-100, Module1.RectWidth((CRect*)rect));
		int* a = stackalloc int[1], b = stackalloc int[1];
		fixed (char* x = "abc") Module1.cyo((ATL.be*)a, x);
		fixed (char* y = "abd") Module1.cyo((ATL.be*)b, y);
		Assert.True(Module1.StringsDiffer((ATL.be*)a, (ATL.be*)b));
		Assert.False(Module1.StringsDiffer((ATL.be*)a, (ATL.be*)a));
	}

	/// <summary>
	/// Reads the 16 cell handles stored at offset 104 of the view, 4 bytes apart, and counts the
	/// rows that are shown.
	/// </summary>
	static int VisibleCells() => Enumerable.Range(0, 16).Count(i => Row(At((int)Module1.g_P2PCamLiveForPCView + 104 + 4 * i)).Shown);

	[Fact]
	public void SplitButtonsLayOutTheView()
	{
		int panel = Open("CtrlPanel1"), obj = Row(panel).Obj;
		Run($"click {Item(panel, 198)}");
		// After button 198, only the second of the four button states is 1. Six cells are shown,
		// and the first cell is 213 × 240 at the origin.
		Assert.Equal(new[] { 0, 1, 0, 0 }, new[] { 8600, 10720, 12840, 14960 }.Select(b => At(obj + b + 420)));
		Assert.Equal(6, VisibleCells());
		Assert.Equal(new[] { 0, 0, 213, 240 }, Row(At((int)Module1.g_P2PCamLiveForPCView + 104)).Rect);
		// A second click on the same button leaves its state and the layout unchanged.
		Run($"click {Item(panel, 198)}");
		Assert.Equal(1, At(obj + 10720 + 420));
		Assert.Equal(6, VisibleCells());
		foreach (var (id, cells) in new[] { (199, 9), (130, 16), (196, 4) })
		{
			Run($"click {Item(panel, id)}");
			Assert.Equal(cells, VisibleCells());
			// Each layout also stores its cell count at offset 21428.
			Assert.Equal(cells, At(obj + 21428));
		}
	}

	[Fact]
	public void TabsSwitchPages()
	{
		int panel = Open("CtrlPanel1"), obj = Row(panel).Obj;
		// The select command sends TCM_SETCURSEL and then the TCN_SELCHANGE notification (−551),
		// which swaps the two pages.
		Run($"select {Item(panel, 32116)} 1");
		Assert.True(!Row(At(obj + 21432)).Shown && Row(At(obj + 21436)).Shown);
		Run($"select {Item(panel, 32116)} 0");
		Assert.True(Row(At(obj + 21432)).Shown && !Row(At(obj + 21436)).Shown);
	}

	[Fact]
	public void PageMessageRepaintsAndForwards()
	{
		int panel = Open("CtrlPanel1"), page = At(Row(panel).Obj + 21432);
		// With only a message number typed, the send command pads the arguments with " 0 0", so
		// wParam and lParam are 0.
		Run($"send {panel} 1234");
		Assert.True(Row(page).Paints == 1 && Row(page).LastMsg == 1234);
	}

	[Fact]
	public void EnterAndEscapeLeaveThePanelOpen()
	{
		int panel = Open("CtrlPanel1");
		// Neither Enter on the panel nor Escape on its child 118 may close the panel.
		Run($"key {panel} 13", $"key {Item(panel, 118)} 27");
		Assert.False(Row(panel).Dead);
	}

	[Fact]
	public void SplashClosesAfterThreeTicks()
	{
		int splash = Open("DlgFlash");
		// Key-downs dispatched directly still go through PreTranslate, and they must not close the
		// splash.
		Module1.DispatchMessage(splash, 256u, 13u, 0);
		Module1.DispatchMessage(splash, 256u, 27u, 0);
		Assert.False(Row(splash).Dead);
		DateTime start = DateTime.Now;
		// While any timer exists, GetMessage serves timers and never reads input. Run therefore
		// returns only after the splash destroys itself and its timer is removed, about three
		// ticks later.
		Run();
		Assert.True(Row(splash).Dead);
		Assert.InRange((DateTime.Now - start).TotalSeconds, 2.5, 4);
	}

	/// <summary>
	/// Local time minus the span, in the sortable "s" format the event command is given.
	/// </summary>
	static string Ago(TimeSpan span) => (DateTime.Now - span).ToString("s");

	[Fact]
	public void EventListByPeriodAndType()
	{
		// The three events are 2 hours, 5 minutes and 20 days old. Period 1 lists two of them,
		// type 1 narrows the list to the motion event, and period 3 with type 0 lists all three.
		Run($"event {Ago(TimeSpan.FromHours(2))} motion 30", $"event {Ago(TimeSpan.FromMinutes(5))} alarm 12", $"event {Ago(TimeSpan.FromDays(20))} motion 40");
		int dlg = Open("DlgListEvent"), list = Item(dlg, 32126), period = Item(dlg, 1143), type = Item(dlg, 1144);
		Run($"select {period} 1");
		Assert.Equal(2, Row(list).Items.Count);
		Run($"select {type} 1");
		Assert.EndsWith("motion 30s", Row(list).Items.Single().Text);
		Run($"select {type} 0", $"select {period} 3");
		Assert.Equal(3, Row(list).Items.Count);
	}

	[Fact]
	public void EventListByRange()
	{
		Run("event 2020-01-02T10:00:00 alarm 5", "event 2020-01-03T10:00:00 alarm 6");
		int dlg = Open("DlgListEvent"), list = Item(dlg, 32126);
		// A range that starts and ends on 2020-01-02, applied with button 1145, keeps only that
		// day's event.
		Run($"text {Item(dlg, 1102)} 2020-01-02", $"text {Item(dlg, 1104)} 2020-01-02", $"click {Item(dlg, 1145)}");
		Assert.Equal("2020-01-02 10:00:00 alarm 5s", Row(list).Items.Single().Text);
	}

	// Opens a playback of a 30 s event from a list that holds one.
	static int OpenPlayback()
	{
		Run($"event {Ago(TimeSpan.FromMinutes(1))} motion 30");
		int dlg = Open("DlgListEvent"), list = Item(dlg, 32126);
		// The dblclk command sets the selection and sends NM_DBLCLK (−3) for the entry whose data
		// is 30, which opens the playback.
		Run($"dblclk {list} {Row(list).Items.FindIndex(i => i.Data == 30)}");
		// The playback is taken as the newest dialog-class window created under the list dialog.
		return Module1.Wnds.FindLastIndex(r => r.Parent == dlg && r.Class == "#32770");
	}

	/// <summary>
	/// The playback object stores its session index at offset 748.
	/// </summary>
	static Module1.Session Session(int play) => Module1.sessions[At(Row(play).Obj + 748)];

	[Fact]
	public void PlaybackOpensAndCloses()
	{
		int play = OpenPlayback(), obj = Row(play).Obj;
		Assert.Equal(new[] { 300, 10, 600, 310 }, Row(At(At(At(obj + 744) + 8) + 32)).Rect);
		Assert.Equal(30, Row(Item(play, 1143)).Max);
		*(int*)(obj + 1336) = 1;
		Run("status 2");
		Assert.False(Session(play).Video);
		*(int*)(obj + 1336) = 0;
		Module1.Session session = Session(play);
		Run($"close {play}");
		Assert.True(Row(play).Dead && !session.Open);
	}

	[Fact]
	public void StatusCodesStartAndStopTheSession()
	{
		int play = OpenPlayback();
		Run("status 2");
		Assert.True(Session(play).Video && Session(play).Audio);
		// Status −20010 leaves the session open and the video running, while −22 closes the
		// session and stops video and audio.
		Run("status -20010");
		Assert.True(Session(play).Open && Session(play).Video);
		Run("status -22");
		Assert.False(Session(play).Open || Session(play).Video || Session(play).Audio);
	}

	[Fact]
	public void FramesMoveTheProgress()
	{
		int play = OpenPlayback(), video = At(Row(play).Obj + 744), slider = Item(play, 1143);
		// Two type-78 frames give a count of 2 and an elapsed label of 00:02 out of the 30 s
		// event.
		Run("status 2", "frame 78 1000 4096", "frame 78 3000 4096");
		Assert.Equal("2 frames", Row(At(At(video + 8) + 32)).Text);
		Assert.Equal("00:02 / 00:30", Row(Item(play, 1120)).Text);
		Run("frame 140 6000 640");
		Assert.True(At(video + 124) == 3 && Row(slider).Sel == 2);
		// Later frames with smaller times move the slider back to 0.
		Run("frame 78 500 100", "frame 78 800 100");
		Assert.Equal(0, Row(slider).Sel);
		// The scroll command sets the slider position and then sends WM_HSCROLL with
		// SB_THUMBPOSITION (4) and position 7, which updates the time label.
		Run($"scroll {slider} 7");
		Assert.Equal("00:07 / 00:30", Row(Item(play, 1120)).Text);
	}
}
