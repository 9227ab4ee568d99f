/*
 * Provides startup and teardown support for a module that mixes native and managed C++, plus MFC
 * dialog helpers that read and write raw object memory at fixed offsets. InitializeModule raises
 * the shared counter io inside a constrained region and then runs bib. If that fails,
 * CleanupAfterFailedInit lowers io again, runs the app exit callback, and calls bie only when io
 * reaches zero. OnDomainUnload performs the same teardown once per hp reset. Failure messages
 * travel in a GCHandle whose value sits in the first four bytes of the LanguageSupport block: each
 * step sets a message first, and reporting reads it back.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Threading;
using ATL;
using c;

#pragma warning disable

internal partial class Module1
{
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsSafeForManagedCode()
	{
		// True when the dllmain reason is all ones, when the vcclrit reason is not all ones, or
		// when the dllmain reason is neither 0 nor 1. For example, a dllmain reason of 1 with a
		// vcclrit reason of all ones gives false.
		return __native_dllmain_reason == uint.MaxValue || __native_vcclrit_reason != uint.MaxValue || (__native_dllmain_reason != 1u && __native_dllmain_reason != 0u);
	}

	/// <summary>
	/// The cookie is ignored and the result is 0 in every case; the KeepAlive call does not affect
	/// the return value.
	/// </summary>
	internal unsafe static int DoNothing(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NeedsInitialization()
	{
		// Two separate triggers: bhk() holds while ij is still false, or bhl() holds while im is
		// false and native startup is still uninitialized.
		return (bhk() && !ij) || (bhl() && !im && __native_startup_state == __enative_startup_state.__uninitialized);
	}

	internal unsafe static void ResetEnteredCount()
	{
		// While ia is 0, OnDomainUnload skips its whole body.
		ia = 0;
	}

	internal unsafe static void ResetUninitializedFlag()
	{
		// Clearing hp re-arms OnDomainUnload, whose Interlocked.Exchange lets only the first call
		// after a reset run the teardown.
		hp = 0;
	}

	internal unsafe static void ResetInitializedFlag()
	{
		hv = false;
	}

	internal unsafe static void ResetVtableProgressState()
	{
		id = Progress.State.NotStarted;
	}

	internal unsafe static void ResetNativeProgressState()
	{
		hy = Progress.State.NotStarted;
	}

	internal unsafe static void ResetProcessProgressState()
	{
		ih = Progress.State.NotStarted;
	}

	internal unsafe static void ResetAppDomainProgressState()
	{
		ht = Progress.State.NotStarted;
	}

	/// <summary>
	/// The message is stored before bhn runs, so a failure report that reads GetHandleTarget names
	/// this step.
	/// </summary>
	internal unsafe static void InitializeDefaultAppDomain(LanguageSupport* pThis)
	{
		SetHandleTarget((h*)pThis, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		bhn();
	}

	[DebuggerStepThrough]
	internal unsafe static void InitializeUninitializer(LanguageSupport* pThis)
	{
		SetHandleTarget((h*)pThis, "The C++ module failed to load during registration for the unload events.\n");
		// OnDomainUnload is passed to cxc wrapped in an EventHandler; the message stored just
		// before names this step for error reports.
		cxc(new EventHandler(OnDomainUnload));
	}

	internal unsafe static void RunAppExitCallback()
	{
		_app_exit_callback();
	}

	internal unsafe static int CleanupNative(void* cookie)
	{
		// The exit callback runs first. _cexit and the reset of native startup state run only
		// while ir is set, and ir is then cleared so a repeated call skips them. ij and im are
		// cleared in every case, which lets NeedsInitialization report true again.
		_exit_callback();
		ij = false;
		if (ir)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			ir = false;
		}
		im = false;
		return 0;
	}

	[PrePrepareMethod]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void OnDomainUnload(object source, EventArgs arguments)
	{
		// Runs only when ia is nonzero and hp was 0. Exchange sets hp to 1 atomically, so of
		// repeated or concurrent unload events only the first proceeds until
		// ResetUninitializedFlag runs.
		if (ia != 0 && Interlocked.Exchange(ref hp, 1) == 0)
		{
			// The decrement comes before the exit callback, so it is known in advance whether this
			// caller took io to zero. Only that caller runs bie; for example, io at 2 drops to 1
			// and bie is skipped.
			bool flag = Interlocked.Decrement(ref io) == 0;
			_app_exit_callback();
			if (flag)
			{
				bie();
			}
		}
	}

	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void CleanupAfterFailedInit(LanguageSupport* pThis, Exception innerException)
	{
		try
		{
			// Undoes the increment made in InitializeModule, using the same order as
			// OnDomainUnload. An exception thrown during this teardown goes to cxb along with the
			// original init exception; the catch for non-Exception throws passes null instead.
			bool isLast = Interlocked.Decrement(ref io) == 0;
			RunAppExitCallback();
			if (isLast)
			{
				bie();
			}
		}
		catch (Exception ex)
		{
			cxb(innerException, ex);
		}
		catch
		{
			cxb(innerException, null);
		}
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal unsafe static void InitializeModule(LanguageSupport* pThis)
	{
		bool flag = false;
		// Prepares the following try so its handlers are ready before the region is entered.
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			// Stored first, so the catch reports this message unless a later step replaced it.
			SetHandleTarget((h*)pThis, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				// The increment and the flag sit in the finally of an empty try, so a thread abort
				// cannot separate them. The flag tells the catch whether io must be lowered again.
				Interlocked.Increment(ref io);
				flag = true;
			}
			// The catch blocks below report whichever message the handle holds when bib fails.
			bib(pThis);
		}
		catch (Exception ex)
		{
			if (flag)
			{
				CleanupAfterFailedInit(pThis, ex);
			}
			// cwz receives the message current at the point of failure and the exception, or null
			// for non-Exception throws.
			cwz(GetHandleTarget((h*)pThis), ex);
		}
		catch
		{
			if (flag)
			{
				CleanupAfterFailedInit(pThis, null);
			}
			cwz(GetHandleTarget((h*)pThis), null);
		}
	}

	internal unsafe static LanguageSupport* ConstructLanguageSupport(LanguageSupport* pThis)
	{
		// The LanguageSupport block is treated as an h whose first four bytes hold the GCHandle;
		// DestructLanguageSupport frees that handle.
		ConstructHandle((h*)pThis);
		return pThis;
	}

	internal unsafe static void DestructLanguageSupport(LanguageSupport* pThis)
	{
		DestroyHandle((h*)pThis);
	}

	[DebuggerStepThrough]
	internal unsafe static h* ConstructHandle(h* pThis)
	{
		// Allocates a GCHandle with a null target and stores its pointer value as a 32-bit int at
		// pThis. SetHandleTarget and GetHandleTarget rebuild the handle from that slot.
		IntPtr handlePtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)pThis = (int)handlePtr.ToPointer();
		return pThis;
	}

	[DebuggerStepThrough]
	internal unsafe static void DestroyHandle(h* pThis)
	{
		// Rebuilds the handle from the slot, frees it, then zeroes the slot.
		IntPtr handlePtr = new IntPtr(*(int*)pThis);
		((GCHandle)handlePtr).Free();
		*(int*)pThis = 0;
	}

	[DebuggerStepThrough]
	internal unsafe static h* SetHandleTarget(h* pThis, string t)
	{
		IntPtr handlePtr = new IntPtr(*(int*)pThis);
		GCHandle handle = (GCHandle)handlePtr;
		handle.Target = t;
		return pThis;
	}

	internal unsafe static string GetHandleTarget(h* pThis)
	{
		IntPtr handlePtr = new IntPtr(*(int*)pThis);
		// Returns null until SetHandleTarget has run, because ConstructHandle allocates with a
		// null target.
		return (string)((GCHandle)handlePtr).Target;
	}

	[DebuggerStepThrough]
	internal unsafe static ValueType GetLockHandle()
	{
		// iz is a raw pointer. When it is null, null is returned; otherwise it is turned back into
		// a GCHandle and returned boxed.
		if (iz != null)
		{
			IntPtr handlePtr = new IntPtr(iz);
			return (ValueType)GCHandle.FromIntPtr(handlePtr);
		}
		return null;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasLock()
	{
		return bir() != null;
	}

	[DebuggerStepThrough]
	internal unsafe static void AddLockRef()
	{
		// The first call finds no lock, resets iz and ja, hands a new object to biq, and leaves ja
		// at 1. Each later call only adds one to ja.
		if (!HasLock())
		{
			object lockObject = new object();
			iz = null;
			biq(lockObject);
			ja = 0;
		}
		ja++;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EnterLock()
	{
		bool flag = false;
		if (HasLock())
		{
			// Enters the monitor only when a lock object exists; the result tells the caller
			// whether the monitor is now held.
			Monitor.Enter(bir());
			flag = true;
		}
		return flag;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool ExitLock()
	{
		bool flag = false;
		if (HasLock())
		{
			Monitor.Exit(bir());
			flag = true;
		}
		return flag;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool InitializeLock()
	{
		AddLockRef();
		return HasLock();
	}

	[DebuggerStepThrough]
	internal unsafe static void ReleaseLockRef()
	{
		// Each call undoes one AddLockRef; bis runs when the count returns to 0, for example after
		// two adds and two releases.
		ja--;
		if (ja == 0)
		{
			bis();
		}
	}

	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		if (InitializeLock())
		{
			// 128 bytes give 32 entries of four bytes each, matching iw = 32. Begin and end both
			// point at the encoded start, so the list starts empty.
			IntPtr buffer = Marshal.AllocHGlobal(128);
			ix = (delegate*<void>*)_encode_pointer(buffer.ToPointer());
			iy = ix;
			iw = 32u;
			result = 1;
		}
		// Returns 1 only when the lock exists; otherwise it returns 0 and leaves ix, iy and iw
		// untouched.
		return result;
	}

	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		if (InitializeLock())
		{
			IntPtr buffer = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(buffer.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		// Unlike _initatexit_m, this returns 1 even when the lock does not exist and no list was
		// allocated.
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		// The pointer's numeric value is used as a metadata method token, resolved in this module
		// and turned into its native entry point.
		IntPtr functionPtr = GetThisModuleHandle().ResolveMethodHandle((int)(IntPtr)methodToken).GetFunctionPointer();
		return (delegate*<void*>)functionPtr.ToPointer();
	}

	internal unsafe static CRuntimeClass* CtrlPanel1RuntimeClass()
	{
		return czq();
	}

	internal unsafe static void CtrlPanel1DoDataExchange(CCtrlPanel1* pThis, CDataExchange* pDX)
	{
		// Each call binds a control ID to a control member embedded at a fixed offset. The members
		// are 2120 bytes apart, from 120 to 21320, and IDs 1188 and 1189 map to 17080 and 19200,
		// ahead of 32116 at 21320.
		DDX_Control(pDX, 118, (CWnd*)((nint)pThis + 120));
		DDX_Control(pDX, 120, (CWnd*)((nint)pThis + 2240));
		DDX_Control(pDX, 182, (CWnd*)((nint)pThis + 4360));
		DDX_Control(pDX, 160, (CWnd*)((nint)pThis + 6480));
		DDX_Control(pDX, 196, (CWnd*)((nint)pThis + 8600));
		DDX_Control(pDX, 198, (CWnd*)((nint)pThis + 10720));
		DDX_Control(pDX, 199, (CWnd*)((nint)pThis + 12840));
		DDX_Control(pDX, 130, (CWnd*)((nint)pThis + 14960));
		DDX_Control(pDX, 32116, (CWnd*)((nint)pThis + 21320));
		DDX_Control(pDX, 1188, (CWnd*)((nint)pThis + 17080));
		DDX_Control(pDX, 1189, (CWnd*)((nint)pThis + 19200));
	}

	internal unsafe static AFX_MSGMAP* CtrlPanel1GetMessageMap(CCtrlPanel1* pThis)
	{
		return bjt();
	}

	internal unsafe static int CtrlPanel1OnInitDialog(CCtrlPanel1* pThis)
	{
		// czf runs on the dialog base first, then bjx, bjz and bjy in that order; the result is 1
		// whatever they do.
		czf((CDialog*)pThis);
		bjx(pThis);
		bjz(pThis);
		bjy(pThis);
		return 1;
	}

	/// <summary>
	/// Tabs 0 and 1 swap the values passed for the two pages. Other tabs return without change,
	/// and pages with a zero handle are skipped.
	/// </summary>
	internal unsafe static void CtrlPanel1ShowPage(CCtrlPanel1* pThis, int nTab)
	{
		if (nTab == 0)
		{
			uint firstPage;
			// The first page handle lives at +21432 and the second at +21436; both are read fresh
			// on each call.
			if ((firstPage = (uint)(*(int*)((nint)pThis + 21432))) != 0)
			{
				cyz(firstPage, 5);
			}
			uint secondPage;
			if ((secondPage = (uint)(*(int*)((nint)pThis + 21436))) != 0)
			{
				cyz(secondPage, 0);
			}
		}
		else
		{
			if (nTab != 1)
			{
				return;
			}
			uint firstPage;
			if ((firstPage = (uint)(*(int*)((nint)pThis + 21432))) != 0)
			{
				cyz(firstPage, 0);
			}
			uint secondPage;
			if ((secondPage = (uint)(*(int*)((nint)pThis + 21436))) != 0)
			{
				cyz(secondPage, 5);
			}
		}
	}

	internal unsafe static void AboutDlgDestruct(CAboutDlg* pThis)
	{
		czo((CDialog*)pThis);
	}

	/// <summary>
	/// Reads this button's own state (+420). When it is nonzero, the other three buttons' states are
	/// cleared and the layout switches to 2x2 with 4 cells. When it is zero, it is set back to 1 and
	/// nothing else changes.
	/// </summary>
	internal unsafe static void CtrlPanel1OnSplit4(CCtrlPanel1* pThis)
	{
		// The four split buttons are the controls at 8600, 10720, 12840 and 14960. Each keeps its
		// state at +420, a gating word at +132, and at +32 the window handle that is repainted
		// after a change.
		if (*(int*)((nint)pThis + 8600 + 420) != 0)
		{
			// Another button is cleared only when its +132 word is nonzero; otherwise its state
			// stays as it was.
			if (*(int*)((nint)pThis + 10720 + 132) != 0)
			{
				*(int*)((nint)pThis + 10720 + 420) = 0;
				InvalidateRect(*(int*)((nint)pThis + 10720 + 32), 0, 1);
			}
			if (*(int*)((nint)pThis + 12840 + 132) != 0)
			{
				*(int*)((nint)pThis + 12840 + 420) = 0;
				InvalidateRect(*(int*)((nint)pThis + 12840 + 32), 0, 1);
			}
			if (*(int*)((nint)pThis + 14960 + 132) != 0)
			{
				*(int*)((nint)pThis + 14960 + 420) = 0;
				InvalidateRect(*(int*)((nint)pThis + 14960 + 32), 0, 1);
			}
			// With no global view, the other buttons are still cleared, but the mode and the cell
			// count stay unchanged.
			CP2PCamLiveForPCView* view = g_P2PCamLiveForPCView;
			if (view != null)
			{
				// The window manager sits at +96 inside the view; bki then receives the cell
				// count, 4 here.
				ckd((CVideoWndMgr*)((nint)view + 96), CVideoWndMgr.ENUM_MODE.MODE_2x2);
				bki(pThis, 4);
			}
		}
		else if (*(int*)((nint)pThis + 8600 + 132) != 0)
		{
			*(int*)((nint)pThis + 8600 + 420) = 1;
			// Reached only when this button's +132 word is nonzero; if it is zero, the handler
			// changes nothing.
			InvalidateRect(*(int*)((nint)pThis + 8600 + 32), 0, 1);
		}
	}

	/// <summary>
	/// Same rule as the 4-split handler, and the mode is 3x2 with 6 cells.
	/// </summary>
	internal unsafe static void CtrlPanel1OnSplit6(CCtrlPanel1* pThis)
	{
		// Here the handler's own button is the one at 10720, and the buttons cleared are those at
		// 8600, 12840 and 14960.
		if (*(int*)((nint)pThis + 10720 + 420) != 0)
		{
			if (*(int*)((nint)pThis + 8600 + 132) != 0)
			{
				*(int*)((nint)pThis + 8600 + 420) = 0;
				InvalidateRect(*(int*)((nint)pThis + 8600 + 32), 0, 1);
			}
			if (*(int*)((nint)pThis + 12840 + 132) != 0)
			{
				*(int*)((nint)pThis + 12840 + 420) = 0;
				InvalidateRect(*(int*)((nint)pThis + 12840 + 32), 0, 1);
			}
			if (*(int*)((nint)pThis + 14960 + 132) != 0)
			{
				*(int*)((nint)pThis + 14960 + 420) = 0;
				InvalidateRect(*(int*)((nint)pThis + 14960 + 32), 0, 1);
			}
			CP2PCamLiveForPCView* view = g_P2PCamLiveForPCView;
			if (view != null)
			{
				ckd((CVideoWndMgr*)((nint)view + 96), CVideoWndMgr.ENUM_MODE.MODE_3x2);
				bki(pThis, 6);
			}
		}
		else if (*(int*)((nint)pThis + 10720 + 132) != 0)
		{
			*(int*)((nint)pThis + 10720 + 420) = 1;
			InvalidateRect(*(int*)((nint)pThis + 10720 + 32), 0, 1);
		}
	}

	/// <summary>
	/// Same rule, and the mode is 3x3 with 9 cells.
	/// </summary>
	internal unsafe static void CtrlPanel1OnSplit9(CCtrlPanel1* pThis)
	{
		// Here the handler's own button is the one at 12840, and the buttons cleared are those at
		// 8600, 10720 and 14960.
		if (*(int*)((nint)pThis + 12840 + 420) != 0)
		{
			if (*(int*)((nint)pThis + 8600 + 132) != 0)
			{
				*(int*)((nint)pThis + 8600 + 420) = 0;
				InvalidateRect(*(int*)((nint)pThis + 8600 + 32), 0, 1);
			}
			if (*(int*)((nint)pThis + 10720 + 132) != 0)
			{
				*(int*)((nint)pThis + 10720 + 420) = 0;
				InvalidateRect(*(int*)((nint)pThis + 10720 + 32), 0, 1);
			}
			if (*(int*)((nint)pThis + 14960 + 132) != 0)
			{
				*(int*)((nint)pThis + 14960 + 420) = 0;
				InvalidateRect(*(int*)((nint)pThis + 14960 + 32), 0, 1);
			}
			CP2PCamLiveForPCView* view = g_P2PCamLiveForPCView;
			if (view != null)
			{
				ckd((CVideoWndMgr*)((nint)view + 96), CVideoWndMgr.ENUM_MODE.MODE_3x3);
				bki(pThis, 9);
			}
		}
		else if (*(int*)((nint)pThis + 12840 + 132) != 0)
		{
			*(int*)((nint)pThis + 12840 + 420) = 1;
			InvalidateRect(*(int*)((nint)pThis + 12840 + 32), 0, 1);
		}
	}

	/// <summary>
	/// Same rule, and the mode is 4x4 with 16 cells.
	/// </summary>
	internal unsafe static void CtrlPanel1OnSplit16(CCtrlPanel1* pThis)
	{
		// Here the handler's own button is the one at 14960, and the buttons cleared are those at
		// 8600, 10720 and 12840.
		if (*(int*)((nint)pThis + 14960 + 420) != 0)
		{
			if (*(int*)((nint)pThis + 8600 + 132) != 0)
			{
				*(int*)((nint)pThis + 8600 + 420) = 0;
				InvalidateRect(*(int*)((nint)pThis + 8600 + 32), 0, 1);
			}
			if (*(int*)((nint)pThis + 10720 + 132) != 0)
			{
				*(int*)((nint)pThis + 10720 + 420) = 0;
				InvalidateRect(*(int*)((nint)pThis + 10720 + 32), 0, 1);
			}
			if (*(int*)((nint)pThis + 12840 + 132) != 0)
			{
				*(int*)((nint)pThis + 12840 + 420) = 0;
				InvalidateRect(*(int*)((nint)pThis + 12840 + 32), 0, 1);
			}
			CP2PCamLiveForPCView* view = g_P2PCamLiveForPCView;
			if (view != null)
			{
				ckd((CVideoWndMgr*)((nint)view + 96), CVideoWndMgr.ENUM_MODE.MODE_4x4);
				bki(pThis, 16);
			}
		}
		else if (*(int*)((nint)pThis + 14960 + 132) != 0)
		{
			*(int*)((nint)pThis + 14960 + 420) = 1;
			InvalidateRect(*(int*)((nint)pThis + 14960 + 32), 0, 1);
		}
	}

	internal unsafe static void CtrlPanel1OnTabSelChange(CCtrlPanel1* pThis, tagNMHDR* pNMHDR, int* pResult)
	{
		// The index returned by the control at +21352 is cached at +21440 before the pages are
		// switched, and the notification result is set to 0.
		int tab = SendMessageW(*(int*)((nint)pThis + 21352), 4875u, 0u, 0);
		*(int*)((nint)pThis + 21440) = tab;
		CtrlPanel1ShowPage(pThis, tab);
		*pResult = 0;
	}

	internal unsafe static int CtrlPanel1OnPageMessage(CCtrlPanel1* pThis, uint wParam, int lParam)
	{
		// Does nothing when the first page handle is zero; otherwise cew gets the handle, then cfw
		// gets it with 1234.
		uint page = (uint)(*(int*)((nint)pThis + 21432));
		if (page != 0)
		{
			cew(page);
			cfw(*(int*)((nint)pThis + 21432), 1234u);
		}
		return 0;
	}

	internal unsafe static int CtrlPanel1PreTranslateMessage(CCtrlPanel1* pThis, tagMSG* pMsg)
	{
		// The message code is read at +4 and its parameter at +8. Code 256 with parameter 13 or 27
		// returns 1, which stops further handling; everything else goes to cyl.
		if (*(int*)((nint)pMsg + 4) == 256)
		{
			uint key = (uint)(*(int*)((nint)pMsg + 8));
			switch (key)
			{
			case 13u:
			case 27u:
				return 1;
			}
		}
		return cyl((CDialog*)pThis, pMsg);
	}

	internal unsafe static int WndMessageBox(CWnd* pThis, char* lpszText, char* lpszCaption, uint nType)
	{
		return cya(pThis, lpszText, lpszCaption, nType);
	}

	internal unsafe static be* StringArrayElementAt(CStringArray* pThis, int nIndex)
	{
		// The valid range is [0, count), with count at +8. The address is the data pointer at +4
		// plus four bytes per index, so index 3 over data at 0x1000 gives 0x100C. Out-of-range
		// indices go to AfxThrowInvalidArgException, and null is returned only if that call
		// returns.
		if (nIndex >= 0 && nIndex < *(int*)((nint)pThis + 8))
		{
			return (be*)(nIndex * 4 + *(int*)((nint)pThis + 4));
		}
		AfxThrowInvalidArgException();
		return null;
	}

	internal unsafe static CTime* ConstructTime(CTime* pThis, long time)
	{
		*(long*)pThis = time;
		return pThis;
	}

	internal unsafe static tagRECT* RectToTagRect(CRect* pThis)
	{
		// The same memory is reused, because left, top, right and bottom are the first 16 bytes,
		// as ConstructRect writes them.
		return (tagRECT*)pThis;
	}

	internal unsafe static void WndGetWindowRect(CWnd* pThis, tagRECT* lpRect)
	{
		GetWindowRect(*(int*)((nint)pThis + 32), lpRect);
	}

	internal unsafe static void* OperatorNew(uint nSize)
	{
		return (void*)@new(nSize);
	}

	internal unsafe static CSize* ConstructSize(CSize* pThis, int initCX, int initCY)
	{
		*(int*)pThis = initCX;
		*(int*)((nint)pThis + 4) = initCY;
		return pThis;
	}

	internal unsafe static int RectWidth(CRect* pThis)
	{
		// Right minus left, which can be negative: left 10 and right 4 give -6.
		return *(int*)((nint)pThis + 8) - *(int*)pThis;
	}

	internal unsafe static int RectHeight(CRect* pThis)
	{
		// Bottom at +12 minus top at +4.
		return *(int*)((nint)pThis + 12) - *(int*)((nint)pThis + 4);
	}

	internal unsafe static void OperatorDelete(void* p)
	{
		delete(p);
	}

	internal unsafe static CRuntimeClass* CtrlPanel2RuntimeClass()
	{
		return czq();
	}

	internal unsafe static void CtrlPanel2DoDataExchange(CCtrlPanel2* pThis, CDataExchange* pDX)
	{
	}

	internal unsafe static void DevInfoSetTexts(CDevInfo* pThis, char* w0, char* w1, char* w2, char* w3, char* w4, char* w5, char* w6)
	{
		// The seven strings fill consecutive four-byte slots from +1724 to +1748, in argument
		// order.
		cyo((be*)((nint)pThis + 1724), w0);
		cyo((be*)((nint)pThis + 1728), w1);
		cyo((be*)((nint)pThis + 1732), w2);
		cyo((be*)((nint)pThis + 1736), w3);
		cyo((be*)((nint)pThis + 1740), w4);
		cyo((be*)((nint)pThis + 1744), w5);
		cyo((be*)((nint)pThis + 1748), w6);
	}

	internal static void ThrowOleException(int hr)
	{
		// One particular code goes to AfxThrowMemoryException first, and AfxThrowOleException runs
		// after it only if that call returns. Every other code goes straight to
		// AfxThrowOleException.
		if (hr != unchecked((int)2147942414u))
		{
			AfxThrowOleException(hr);
		}
		else
		{
			AfxThrowMemoryException();
			AfxThrowOleException(hr);
		}
	}

	internal unsafe static CRuntimeClass* DevManageWifiRuntimeClass()
	{
		return czq();
	}

	internal unsafe static void DevManageWifiDoDataExchange(CDevManageWifi* pThis, CDataExchange* pDX)
	{
		DDX_Control(pDX, 32104, (CWnd*)((nint)pThis + 124));
	}

	internal unsafe static AFX_MSGMAP* DevManageWifiGetMessageMap(CDevManageWifi* pThis)
	{
		return bmz();
	}

	internal unsafe static void DevManageWifiOnCancel(CDevManageWifi* pThis)
	{
		cxp((CDialog*)pThis);
	}

	internal unsafe static int ComboBoxSetCurSel(CComboBox* pThis, int nSelect)
	{
		// The index is passed as an unsigned wParam, so -1 reaches the control as 0xFFFFFFFF.
		return SendMessageW(*(int*)((nint)pThis + 32), 334u, (uint)nSelect, 0);
	}

	internal unsafe static int ComboBoxAddString(CComboBox* pThis, char* lpszString)
	{
		return SendMessageW(*(int*)((nint)pThis + 32), 323u, 0u, lpszString);
	}

	internal unsafe static CRuntimeClass* DevModifyPasswdRuntimeClass()
	{
		return czq();
	}

	internal unsafe static void DevModifyPasswdDoDataExchange(CDevModifyPasswd* pThis, CDataExchange* pDX)
	{
	}

	internal unsafe static AFX_MSGMAP* DevModifyPasswdGetMessageMap(CDevModifyPasswd* pThis)
	{
		return bnw();
	}

	internal unsafe static int DevModifyPasswdOnInitDialog(CDevModifyPasswd* pThis)
	{
		czf((CDialog*)pThis);
		boa(pThis);
		return 1;
	}

	internal unsafe static void DevModifyPasswdOnCancel(CDevModifyPasswd* pThis)
	{
		cxp((CDialog*)pThis);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool StringsDiffer(be* str1, be* str2)
	{
		// True when ddi, given str1 and dcn's result for str2, returns anything other than 0.
		return ddi(str1, dcn((bq*)str2)) != 0;
	}

	internal unsafe static CRuntimeClass* DlgDevInfoRuntimeClass()
	{
		return czq();
	}

	internal unsafe static void DlgDevInfoDoDataExchange(CDlgDevInfo* pThis, CDataExchange* pDX)
	{
		DDX_Control(pDX, 239, (CWnd*)((nint)pThis + 116));
		be* nameText = (be*)((nint)pThis + 208);
		// The text member at +208 is exchanged with control 215 and then limited to 20 characters,
		// so validation checks the value just exchanged.
		DDX_Text(pDX, 215, nameText);
		DDV_MaxChars(pDX, nameText, 20);
	}

	internal unsafe static AFX_MSGMAP* DlgDevInfoGetMessageMap(CDlgDevInfo* pThis)
	{
		return boj();
	}

	internal unsafe static void DlgDevInfoOnCancel(CDlgDevInfo* pThis)
	{
		cxp((CDialog*)pThis);
	}

	internal unsafe static uint ListCtrlSetExtendedStyle(CListCtrl* pThis, uint dwNewStyle)
	{
		// The style goes in lParam with wParam 0, and the int result is reinterpreted as uint.
		return (uint)SendMessageW(*(int*)((nint)pThis + 32), 4150u, 0u, (int)dwNewStyle);
	}

	internal unsafe static CRuntimeClass* DlgDevSchRecRuntimeClass()
	{
		return czq();
	}

	internal unsafe static void DlgDevSchRecDoDataExchange(CDlgDevSchRec* pThis, CDataExchange* pDX)
	{
	}

	internal unsafe static AFX_MSGMAP* DlgDevSchRecGetMessageMap(CDlgDevSchRec* pThis)
	{
		return bpe();
	}

	internal unsafe static void DlgDevSchRecOnCancel(CDlgDevSchRec* pThis)
	{
		cxp((CDialog*)pThis);
	}

	internal unsafe static int ButtonGetCheck(CButton* pThis)
	{
		return SendMessageW(*(int*)((nint)pThis + 32), 240u, 0u, 0);
	}

	internal unsafe static void WndOnMouseMessage(CWnd* pThis, uint nFlags, CPoint point)
	{
		// The flags and the point are ignored; only cyu is called.
		cyu(pThis);
	}

	internal unsafe static CRect* ConstructRect(CRect* rect, int left, int top, int right, int bottom)
	{
		*(int*)rect = left;
		*(int*)((nint)rect + 4) = top;
		*(int*)((nint)rect + 8) = right;
		*(int*)((nint)rect + 12) = bottom;
		return rect;
	}

	internal unsafe static CRuntimeClass* DlgEmailSettingRuntimeClass()
	{
		return czq();
	}

	internal unsafe static void DlgEmailSettingDoDataExchange(CDlgEmailSetting* pThis, CDataExchange* pDX)
	{
		DDX_Control(pDX, 1131, (CWnd*)((nint)pThis + 132));
	}

	internal unsafe static AFX_MSGMAP* DlgEmailSettingGetMessageMap(CDlgEmailSetting* pThis)
	{
		return bpw();
	}

	internal unsafe static void DlgEmailSettingOnCancel(CDlgEmailSetting* pThis)
	{
		cxp((CDialog*)pThis);
	}

	internal unsafe static int SysSettingsGetFlag2(CSysSettings* pThis)
	{
		// Extracts bit 2 of the word at +36: 0x0C gives (12 >> 2) & 1 = 1, while 0x0B gives 0.
		return *(int*)((nint)pThis + 36) >> 2 & 1;
	}

	internal unsafe static int DevInfoGetValue(CDevInfo* pThis)
	{
		return *(int*)((nint)pThis + 1752);
	}

	internal unsafe static void* DevInfoGetHandle(CDevInfo* pThis)
	{
		return (void*)(*(int*)((nint)pThis + 1656));
	}

	internal unsafe static void RegisterAtExit()
	{
		_atexit_m((delegate*<void>)&bqk);
	}

	internal unsafe static CRuntimeClass* DlgEventPlayRuntimeClass()
	{
		return czq();
	}

	internal unsafe static void DlgEventPlayDoDataExchange(CDlgEventPlay* pThis, CDataExchange* pDX)
	{
		DDX_Control(pDX, 1143, (CWnd*)((nint)pThis + 472));
		DDX_Control(pDX, 1120, (CWnd*)((nint)pThis + 560));
		DDX_Control(pDX, 1110, (CWnd*)((nint)pThis + 644));
	}

	internal unsafe static AFX_MSGMAP* DlgEventPlayGetMessageMap(CDlgEventPlay* pThis)
	{
		return bqs();
	}

	internal unsafe static void DlgEventPlayOnHScroll(CDlgEventPlay* pThis, uint SBCode, uint Pos, CScrollBar* SB)
	{
		// brl then brk run for every scroll event, whatever the code, position or bar.
		brl(pThis);
		brk(pThis);
	}

	internal unsafe static void DlgEventPlayOnNotify(CDlgEventPlay* pThis, tagNMHDR* pNMHDR, int* pResult)
	{
	}

	internal unsafe static void DlgEventPlayCreateVideo(CDlgEventPlay* pThis)
	{
		CEventVideo* video;
		// Allocates 188 bytes. If bro throws, constructed is still false, so the finally frees the
		// raw memory through OperatorDelete.
		if ((video = (CEventVideo*)@new(188u)) != null)
		{
			bool constructed = false;
			try
			{
				video = bro(video);
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					___CxxCallUnwindDelDtor((delegate*<void*, void>)&OperatorDelete, video);
				}
			}
		}
		else
		{
			video = null;
		}
		*(int*)((nint)pThis + 744) = (int)video;
		brr(video, 300, 10, 300, 300, (CWnd*)pThis);
	}

	internal unsafe static void EventPlayVideoDataCallback(sbyte* pData, int nSize, void* pFrmInfo, int nFrmInfoSize, uint nTag, void* param)
	{
		// Timing runs only with frame info and a nonzero word at +120. The base at +1304 is taken
		// from the frame's +12 value on the first frame, or when the elapsed value at +1300
		// exceeds the value at +1296. Elapsed is then current minus base: base 1000 and frame 1400
		// give 400.
		if (pFrmInfo != null && *(int*)((nint)param + 120) != 0)
		{
			if (*(int*)((nint)param + 1304) == 0 || (uint)(*(int*)((nint)param + 1300)) > (uint)(*(int*)((nint)param + 1296)))
			{
				*(int*)((nint)param + 1304) = *(int*)((nint)pFrmInfo + 12);
			}
			*(int*)((nint)param + 1300) = *(int*)((nint)pFrmInfo + 12) - *(int*)((nint)param + 1304);
			// The first 16 bits of the frame info pick the case; codes 76 to 79 post message 1034
			// to the window at +32.
			switch (*(ushort*)pFrmInfo)
			{
			case 78:
			case 79:
			case 76:
			case 77:
				PostMessageW(*(int*)((nint)param + 32), 1034u, 0u, 0);
				break;
			}
		}
		// The data reaches brs even when frame info is null or timing was skipped.
		brs(*(int*)((nint)param + 744), pData, nSize, pFrmInfo, nFrmInfoSize);
	}

	internal unsafe static void EventPlayStatusCallback(int nType, int nValue, void* pObj, uint nTag, void* param)
	{
		// When the word at +1336 is nonzero, the callback returns before anything else, including
		// apiGetUID.
		if (*(int*)((nint)param + 1336) != 0)
		{
			return;
		}
		apiGetUID(pObj);
		bool disconnect;
		// Values that disconnect are -13, -19, -22, -23, -42, -43, -20009, -20011, -20015 and
		// -20016. Among all other values, only 2 has an effect: it calls apiStartVideo and
		// apiStartAudio with the value at +748.
		if (nValue <= -22)
		{
			if (nValue >= -23)
			{
				disconnect = true;
			}
			else if (nValue <= -20009)
			{
				disconnect = nValue == -20009 || (nValue >= -20016 && (nValue <= -20015 || nValue == -20011));
			}
			else
			{
				disconnect = nValue >= -43 && nValue <= -42;
			}
		}
		else if (nValue == -19 || nValue == -13)
		{
			disconnect = true;
		}
		else
		{
			if (nValue == 2)
			{
				apiStartVideo(*(int*)((nint)param + 748));
				apiStartAudio(*(int*)((nint)param + 748));
			}
			disconnect = false;
		}
		if (disconnect)
		{
			// Video stops first, then audio, then the disconnect runs, each given the value at
			// +748.
			apiStopVideo(*(int*)((nint)param + 748));
			apiStopAudio(*(int*)((nint)param + 748));
			apiDisconnect2(*(int*)((nint)param + 748));
		}
	}

	internal unsafe static void EventVideoSetPosition(CEventVideo* pThis, int nX, int nY, int nW, int nH)
	{
		// The rectangle at +108 is stored with right = x + w and bottom = y + h, so (10, 20, 300,
		// 200) gives right 310 and bottom 220. The window moves only if the pointer at +8 is
		// non-null and its +32 handle is nonzero.
		SetRect((tagRECT*)((nint)pThis + 108), nX, nY, nX + nW, nY + nH);
		int videoWindow = *(int*)((nint)pThis + 8);
		CWnd* window = (CWnd*)videoWindow;
		if (window != null && *(int*)((nint)window + 32) != 0)
		{
			cys(videoWindow, 0, nX, nY, nW, nH, 68u);
		}
	}

	internal unsafe static int BrushCreateSolid(CBrush* pThis, uint crColor)
	{
		// The handle from CreateSolidBrush is handed to dfc along with the brush object, and dfc's
		// result is returned.
		return dfc((CGdiObject*)pThis, (void*)CreateSolidBrush(crColor));
	}

	internal unsafe static void** PtrArrayElementAt(CPtrArray* pThis, int nIndex)
	{
		// Same bounds check and address rule as StringArrayElementAt: four bytes per index over
		// the data at +4, with the count at +8.
		if (nIndex >= 0 && nIndex < *(int*)((nint)pThis + 8))
		{
			return (void**)(nIndex * 4 + *(int*)((nint)pThis + 4));
		}
		AfxThrowInvalidArgException();
		return null;
	}

	internal unsafe static void DlgFlashDoDataExchange(CDlgFlash* pThis, CDataExchange* pDX)
	{
	}

	internal unsafe static AFX_MSGMAP* DlgFlashGetMessageMap(CDlgFlash* pThis)
	{
		return bsq();
	}

	internal unsafe static void DlgFlashOnTimer(CDlgFlash* pThis, uint nIDEvent)
	{
		// Only timer 100 lowers the counter at +124, so a counter of 3 takes three ticks. Message
		// 16 is posted when the counter reaches 0 or the byte at +164 is nonzero. Every timer ID
		// then goes to cyu.
		if (nIDEvent == 100)
		{
			*(int*)((nint)pThis + 124) -= 1;
			if (*(int*)((nint)pThis + 124) == 0 || *(byte*)((nint)pThis + 164) != 0)
			{
				PostMessageW(*(int*)((nint)pThis + 32), 16u, 0u, 0);
			}
		}
		cyu((CWnd*)pThis);
	}

	internal unsafe static void DlgFlashOnDestroy(CDlgFlash* pThis)
	{
		cze((CWnd*)pThis);
	}

	internal unsafe static int DlgFlashPreTranslateMessage(CDlgFlash* pThis, tagMSG* pMsg)
	{
		// Same filter as the control panel's: code 256 with 27 or 13 is consumed.
		if (*(int*)((nint)pMsg + 4) == 256)
		{
			uint key = (uint)(*(int*)((nint)pMsg + 8));
			if (key == 27 || key == 13)
			{
				return 1;
			}
		}
		return cyl((CDialog*)pThis, pMsg);
	}

	internal unsafe static CRuntimeClass* DlgLanSearchRuntimeClass()
	{
		return czq();
	}

	internal unsafe static void DlgLanSearchDoDataExchange(CDlgLanSearch* pThis, CDataExchange* pDX)
	{
		DDX_Control(pDX, 32123, (CWnd*)((nint)pThis + 116));
	}

	internal unsafe static AFX_MSGMAP* DlgLanSearchGetMessageMap(CDlgLanSearch* pThis)
	{
		return btg();
	}

	internal unsafe static CRuntimeClass* DlgListEventRuntimeClass()
	{
		return czq();
	}

	internal unsafe static void DlgListEventDoDataExchange(CDlgListEvent* pThis, CDataExchange* pDX)
	{
		// Eight controls, 84 bytes apart, from +116 to +704.
		DDX_Control(pDX, 32126, (CWnd*)((nint)pThis + 116));
		DDX_Control(pDX, 1102, (CWnd*)((nint)pThis + 200));
		DDX_Control(pDX, 1103, (CWnd*)((nint)pThis + 284));
		DDX_Control(pDX, 1104, (CWnd*)((nint)pThis + 368));
		DDX_Control(pDX, 1105, (CWnd*)((nint)pThis + 452));
		DDX_Control(pDX, 1143, (CWnd*)((nint)pThis + 536));
		DDX_Control(pDX, 1144, (CWnd*)((nint)pThis + 620));
		DDX_Control(pDX, 1145, (CWnd*)((nint)pThis + 704));
	}

	internal unsafe static AFX_MSGMAP* DlgListEventGetMessageMap(CDlgListEvent* pThis)
	{
		return bts();
	}

	internal unsafe static void DlgListEventRefresh(CDlgListEvent* pThis)
	{
		// btw runs only when the value at +788 is exactly 1; 0 and every other value go to btx.
		if (*(int*)((nint)pThis + 788) == 1)
		{
			btw(pThis);
		}
		else
		{
			btx(pThis);
		}
	}

	internal unsafe static void DlgListEventResetTypeCombo(CDlgListEvent* pThis)
	{
		// +652 is the +32 field of the control bound at +620 (ID 1144); message 334 is sent to it
		// with index 0.
		SendMessageW(*(int*)((nint)pThis + 652), 334u, 0u, 0);
	}

	internal unsafe static void DlgListEventResetPeriodCombo(CDlgListEvent* pThis)
	{
		// +568 is the +32 field of the control bound at +536 (ID 1143); it receives the same
		// message with index 0.
		SendMessageW(*(int*)((nint)pThis + 568), 334u, 0u, 0);
	}
}
