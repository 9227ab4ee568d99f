/*
 * Declares the native types as opaque blocks of fixed size, used only as pointer targets that the
 * module reads at byte offsets. Their sizes matter where code measures them: NewDialog allocates
 * Marshal.SizeOf of the struct named C plus the class prefix. Each dialog's size must therefore
 * cover its highest offset, as CDlgEventPlay's 1340 bytes cover +1336.
 */
using System;
using System.Runtime.InteropServices;

// The native types the module reads at fixed x86 offsets, as sized opaque blocks.
namespace ATL
{
	[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct bq { }
	/// <summary>
	/// be and bq hold a CString whose four bytes are the buffer pointer, 0 when empty.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct be { }
}

namespace c
{
	[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct h { }
	[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct LanguageSupport { }
	/// <summary>
	/// RunStep sets Started before a step and Completed after it, so a step that throws stays
	/// Started.
	/// </summary>
	internal class Progress { internal enum State { NotStarted, Started, Completed } }
	internal class ThisModule { }

	internal class ModuleLoadException : Exception
	{
		/// <summary>
		/// Holds the exception from a cleanup that also failed, alongside the load's own exception.
		/// </summary>
		internal readonly Exception Nested;
		internal ModuleLoadException(string message, Exception inner, Exception nested = null) : base(message, inner) { Nested = nested; }
	}
}

internal enum __enative_startup_state { __uninitialized, __initializing, __initialized }

/// <summary>
/// Each of these window types is 84 bytes, with the window handle at +32.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 84)] internal struct CWnd { }
[StructLayout(LayoutKind.Sequential, Size = 84)] internal struct CButton { }
[StructLayout(LayoutKind.Sequential, Size = 84)] internal struct CComboBox { }
[StructLayout(LayoutKind.Sequential, Size = 84)] internal struct CListCtrl { }
[StructLayout(LayoutKind.Sequential, Size = 84)] internal struct CScrollBar { }
/// <summary>
/// These dialogs add no fields of their own: +84 is the class index and +88 the parent window, both
/// set by NewDialog.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 116)] internal struct CDialog { }
[StructLayout(LayoutKind.Sequential, Size = 116)] internal struct CAboutDlg { }
[StructLayout(LayoutKind.Sequential, Size = 116)] internal struct CCtrlPanel2 { }
[StructLayout(LayoutKind.Sequential, Size = 116)] internal struct CDevModifyPasswd { }
[StructLayout(LayoutKind.Sequential, Size = 116)] internal struct CDlgDevSchRec { }
[StructLayout(LayoutKind.Sequential, Size = 21444)] internal struct CCtrlPanel1 { }
[StructLayout(LayoutKind.Sequential, Size = 208)] internal struct CDevManageWifi { }
[StructLayout(LayoutKind.Sequential, Size = 212)] internal struct CDlgDevInfo { }
[StructLayout(LayoutKind.Sequential, Size = 216)] internal struct CDlgEmailSetting { }
[StructLayout(LayoutKind.Sequential, Size = 200)] internal struct CDlgLanSearch { }
[StructLayout(LayoutKind.Sequential, Size = 792)] internal struct CDlgListEvent { }
[StructLayout(LayoutKind.Sequential, Size = 168)] internal struct CDlgFlash { }
[StructLayout(LayoutKind.Sequential, Size = 1340)] internal struct CDlgEventPlay { }
[StructLayout(LayoutKind.Sequential, Size = 188)] internal struct CEventVideo { }
[StructLayout(LayoutKind.Sequential, Size = 168)] internal struct CP2PCamLiveForPCView { }
/// <summary>
/// The 72 bytes hold the mode at +0, the view at +4 and sixteen cell handles from +8. The mode is
/// stored as its value, 0 to 3.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 72)] internal struct CVideoWndMgr { internal enum ENUM_MODE { MODE_2x2, MODE_3x2, MODE_3x3, MODE_4x4 } }
[StructLayout(LayoutKind.Sequential, Size = 1756)] internal struct CDevInfo { }
[StructLayout(LayoutKind.Sequential, Size = 40)] internal struct CSysSettings { }
/// <summary>
/// Holds four ints: the save flag, the dialog object and the last control id set by DDX_Control or
/// DDX_Text.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CDataExchange { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct CRuntimeClass { }
/// <summary>
/// Each map entry is 32 bytes of four 8-byte fields: message, code, id and handler.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct AFX_MSGMAP { }
[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct CStringArray { }
[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct CPtrArray { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CGdiObject { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CBrush { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CTime { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CRect { }
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct tagRECT { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CSize { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CPoint { }
/// <summary>
/// Holds seven ints, which PreTranslate fills with window, message, wParam and lParam.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)] internal struct tagMSG { }
/// <summary>
/// Holds three ints: WindowProc reads the id at [1] and the code at [2].
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct tagNMHDR { }
