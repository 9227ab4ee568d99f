using System;
using System.Reflection;
using System.Runtime.InteropServices;
using c;

internal partial class Module1
{
	internal static uint __native_dllmain_reason = uint.MaxValue;
	internal static uint __native_vcclrit_reason = uint.MaxValue;
	// ij: per-process start done, im: native start done, ir: _cexit is owed, hv: module initialized.
	internal static bool ij, im, ir, hv;
	internal static __enative_startup_state __native_startup_state;
	// ia: entered, hp: unload guard, io: domains started, ja: lock references.
	internal static int ia, hp, io, ja;
	// Progress of the vtable, native, per-process and per-appdomain steps.
	internal static Progress.State id, hy, ih, ht;
	// The lock object's GCHandle.
	internal static unsafe void* iz;
	// Exit lists: encoded begin and end, and capacity.
	internal static unsafe void* ix, iy, __onexitbegin_app_domain, __onexitend_app_domain;
	internal static uint iw, __exit_list_size_app_domain;
	internal static unsafe CSysSettings* g_SysSettings;

	// The current domain is the default one.
	internal static bool bhk() => AppDomain.CurrentDomain.IsDefaultAppDomain();

	internal static bool bhl() => IsSafeForManagedCode();

	// Runs DoNothing in the default domain, the only one this runtime has.
	internal static unsafe void bhn() => DoNothing(null);

	// The start-up steps, each storing its failure text first.
	internal static unsafe void bib(LanguageSupport* pThis)
	{
		ResetEnteredCount();
		ResetUninitializedFlag();
		ResetInitializedFlag();
		ResetVtableProgressState();
		ResetNativeProgressState();
		ResetProcessProgressState();
		ResetAppDomainProgressState();
		RunStep(pThis, ref id, "during vtable initialization", &InitializeVtables);
		InitializeDefaultAppDomain(pThis);
		if (NeedsInitialization())
		{
			RunStep(pThis, ref hy, "during native initialization", &InitializeNative);
			RunStep(pThis, ref ih, "during process initialization", &InitializePerProcess);
		}
		RunStep(pThis, ref ht, "during appdomain initialization", &InitializePerAppDomain);
		ia = 1;
		hv = true;
		InitializeUninitializer(pThis);
	}

	static unsafe void RunStep(LanguageSupport* pThis, ref Progress.State progress, string when, delegate*<void> step)
	{
		SetHandleTarget((h*)pThis, "The C++ module failed to load " + when + ".\n");
		progress = Progress.State.Started;
		step();
		progress = Progress.State.Completed;
	}

	// Builds every class table: seven 8-byte slots, each the class's method of that slot's name or 0.
	static unsafe void InitializeVtables()
	{
		for (int i = 0; i < Classes.Length; i++)
		{
			long* table = (long*)@new(56);
			for (int k = 0; k < Slots.Length; k++)
			{
				table[k] = (long)Resolve(Classes[i].Split(' ')[0] + Slots[k]);
			}
			vtbl[i] = (int)table;
		}
	}

	internal static unsafe void* Resolve(string name)
	{
		MethodInfo method = typeof(Module1).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic);
		return method == null ? null : ResolveMethodPointer((delegate*<void*>)method.MetadataToken);
	}

	static void InitializeNative()
	{
		if (__native_startup_state == __enative_startup_state.__initializing)
		{
			throw new InvalidOperationException("Nested native start-up.");
		}
		__native_startup_state = __enative_startup_state.__initializing;
		_initatexit_m();
		__native_startup_state = __enative_startup_state.__initialized;
		ir = im = true;
	}

	static unsafe void InitializePerProcess()
	{
		g_SysSettings = (CSysSettings*)OperatorNew(40);
		RegisterAtExit();
		ij = true;
	}

	static void InitializePerAppDomain() => _initatexit_app_domain();

	// The last domain is gone: native clean-up.
	internal static unsafe void bie() => CleanupNative(null);

	// The lock object's handle: allocate, target, free.
	internal static unsafe void biq(object lockObject) => iz = (void*)GCHandle.ToIntPtr(GCHandle.Alloc(lockObject));

	internal static unsafe object bir() => iz == null ? null : GCHandle.FromIntPtr((IntPtr)iz).Target;

	internal static unsafe void bis()
	{
		GCHandle.FromIntPtr((IntPtr)iz).Free();
		iz = null;
	}

	// Registers the unload handler.
	internal static void cxc(EventHandler handler)
	{
		AppDomain.CurrentDomain.DomainUnload += handler;
		AppDomain.CurrentDomain.ProcessExit += handler;
	}

	internal static void cwz(string message, Exception inner) => throw new ModuleLoadException(message, inner);

	internal static void cxb(Exception inner, Exception nested) => throw new ModuleLoadException("The C++ module failed to clean up after a failed load.\n", inner, nested);

	// Appends f, encoded, to the process exit list; 0 on success.
	internal static unsafe int _atexit_m(delegate*<void> f)
	{
		bool locked = EnterLock();
		try
		{
			void** end = (void**)_decode_pointer(iy);
			if (ix == null || end - (void**)_decode_pointer(ix) >= iw) return -1;
			*end = _encode_pointer(f);
			iy = _encode_pointer(end + 1);
			return 0;
		}
		finally
		{
			if (locked) ExitLock();
		}
	}

	internal static unsafe void _exit_callback() => RunExitList(ref ix, ref iy, ref iw);

	internal static unsafe void _app_exit_callback() => RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain, ref __exit_list_size_app_domain);

	// Runs the list last-in first-out, frees it and drops its lock reference.
	static unsafe void RunExitList(ref void* begin, ref void* end, ref uint size)
	{
		if (begin == null) return;
		void** first = (void**)_decode_pointer(begin);
		for (void** p = (void**)_decode_pointer(end) - 1; p >= first; p--)
		{
			((delegate*<void>)_decode_pointer(*p))();
		}
		Marshal.FreeHGlobal((IntPtr)first);
		begin = end = null;
		size = 0;
		ReleaseLockRef();
	}

	// Destructor of g_SysSettings, run from the exit list.
	internal static unsafe void bqk()
	{
		OperatorDelete(g_SysSettings);
		g_SysSettings = null;
	}
}
