/*
 * Connects managed code to native code for USB device work. It declares native entry points for
 * device and endpoint access, CRT file and string calls, and Windows setup, UI and locking calls,
 * and it holds the flags that govern module start-up and teardown. Start-up runs through
 * LanguageSupportInitialize, which counts the module in dh. If start-up fails, Cleanup undoes that
 * count, and the failure is rethrown with the message last stored in the GCHandle held by the
 * LanguageSupport block. Teardown runs through DomainUnload, which acts once and calls fp when the
 * count reaches zero. HexPairToByte, PageChecksum and FindDevice are standalone helpers for hex
 * text, 512-byte page checksums and finding a device by vendor and product ID.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1
{
	/// <summary>
	/// FixedAddressValueType keeps each of these statics at one address for the lifetime of the app
	/// domain, which lets their addresses be handed to native code. This field is set to 1 by the
	/// first DomainUnload that gets through, and Interlocked.Exchange on it makes every later call
	/// skip teardown.
	/// </summary>
	[FixedAddressValueType]
	internal static int uninitialized;

	[FixedAddressValueType]
	internal static Progress.State initializedVtables;

	[FixedAddressValueType]
	internal static bool isDefaultDomain;

	[FixedAddressValueType]
	internal static Progress.State initializedNative;

	/// <summary>
	/// DomainUnload does nothing while this is 0. ResetInitialized sets it back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int initialized;

	[FixedAddressValueType]
	internal static Progress.State initializedPerProcess;

	[FixedAddressValueType]
	internal static Progress.State initializedPerAppDomain;

	/// <summary>
	/// _initatexit_app_domain sets this to 32 together with the two list pointers below.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	[FixedAddressValueType]
	internal static p handleSlot;

	/// <summary>
	/// _initatexit_app_domain points begin and end at the same new 128-byte block, so the list
	/// starts out empty.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;

	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// A declaration marked MethodImplOptions.Unmanaged with no DllImport, like this one, has its
	/// body in native code. PreserveSig hands back the native return value as it is.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void* _getFiberPtrId();

	/// <summary>
	/// SetLastError = true makes the runtime save the native error code after each call, which
	/// Marshal.GetLastWin32Error then reads. Cdecl or StdCall must match how each native function
	/// cleans up its stack.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _amsg_exit(int p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void __security_init_cookie();

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void Sleep(uint p0);

	/// <summary>
	/// The two overloads take the message with or without an inner exception.
	/// LanguageSupportInitialize uses this form and passes null when the caught object is not an
	/// Exception.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	public static extern void ThrowModuleLoadException(string p0, Exception p1);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ThrowModuleLoadException(string p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void ThrowModuleLoadFailure();

	/// <summary>
	/// Cleanup passes the original start-up failure first, and the failure raised during cleanup,
	/// or null, second.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public static extern void ThrowNestedModuleLoadException(Exception p0, Exception p1);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void RegisterModuleUninitializer(EventHandler p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _cexit();

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern byte DeviceConfigValue(CCyUSBDevice* p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int isalnum(int p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public static extern uint GetTickCount();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	public unsafe static extern void* @new(uint p0);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	public unsafe static extern void delete(void* p0);

	/// <summary>
	/// Marshalled as a one-byte bool: 0 becomes false and any nonzero byte becomes true.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static extern bool EndPointXferData(CCyUSBEndPoint* p0, byte* p1, int* p2, CCyIsoPktInfo* p3);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint EndPointGetXferSize(CCyUSBEndPoint* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void EndPointSetXferSize(CCyUSBEndPoint* p0, uint p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static extern bool EndPointReset(CCyUSBEndPoint* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static extern bool EndPointAbort(CCyUSBEndPoint* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern CCyUSBEndPoint* DeviceEndPointAt(CCyUSBDevice* p0, byte p1);

	/// <summary>
	/// FindDevice treats this count as the exclusive upper bound of the indexes it passes to
	/// DeviceOpen. The byte return type caps it at 255.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern byte DeviceCount(CCyUSBDevice* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static extern bool DeviceOpen(CCyUSBDevice* p0, byte p1);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void DeviceClose(CCyUSBDevice* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static extern bool DeviceIsOpen(CCyUSBDevice* p0);

	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int fclose(_iobuf* p0);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int SetupDiSetClassInstallParamsW(void* p0, _SP_DEVINFO_DATA* p1, _SP_CLASSINSTALL_HEADER* p2, uint p3);

	/// <summary>
	/// Follows the CRT rule that p1 is the destination buffer size in characters, with room for the
	/// terminator included.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int wcscat_s(char* p0, uint p1, char* p2);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void* SetupDiGetClassDevsW(_GUID* p0, char* p1, HWND__* p2, uint p3);

	/// <summary>
	/// Returns the number of whole items read, which is less than p2 at end of file or on error.
	/// </summary>
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern uint fread(void* p0, uint p1, uint p2, _iobuf* p3);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int SetupDiEnumDeviceInfo(void* p0, uint p1, _SP_DEVINFO_DATA* p2);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int SetupDiDestroyDeviceInfoList(void* p0);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int SetupDiCallClassInstaller(uint p0, void* p1, _SP_DEVINFO_DATA* p2);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int MessageBoxW(HWND__* p0, char* p1, char* p2, uint p3);

	/// <summary>
	/// Writes the opened stream into *p0 and returns 0 on success or an error code otherwise.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int _wfopen_s(_iobuf** p0, char* p1, char* p2);

	[SuppressUnmanagedCodeSecurity]
	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int SI_GetDLLVersion(uint* p0, uint* p1);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int SI_DeviceIOControl(void* p0, uint p1, void* p2, uint p3, void* p4, uint p5, uint* p6);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern void EnterCriticalSection(_RTL_CRITICAL_SECTION* p0);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int SI_FlushBuffers(void* p0, byte p1, byte p2);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern void LeaveCriticalSection(_RTL_CRITICAL_SECTION* p0);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true)]
	public unsafe static extern int InitializeCriticalSectionAndSpinCount(_RTL_CRITICAL_SECTION* p0, uint p1);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int SI_Open(uint p0, void** p1);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int SI_GetNumDevices(uint* p0);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int SI_CheckRXQueue(void* p0, uint* p1, uint* p2);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int SI_Close(void* p0);

	[SuppressUnmanagedCodeSecurity]
	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int SI_GetDriverVersion(uint* p0, uint* p1);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int SI_GetTimeouts(uint* p0, uint* p1);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int SI_SetTimeouts(uint p0, uint p1);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public unsafe static extern int SI_Read(void* p0, void* p1, uint p2, uint* p3, _OVERLAPPED* p4);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true)]
	public unsafe static extern int SI_Write(void* p0, void* p1, uint p2, uint* p3, _OVERLAPPED* p4);

	[DllImport("", CallingConvention = CallingConvention.StdCall, EntryPoint = "", SetLastError = true)]
	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	public unsafe static extern int SI_GetProductString(uint p0, void* p1, uint p2);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static extern bool ControlRead(CCyControlEndPoint* p0, byte* p1, int* p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[return: MarshalAs(UnmanagedType.U1)]
	public unsafe static extern bool ControlWrite(CCyControlEndPoint* p0, byte* p1, int* p2);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern CCyUSBDevice* DeviceConstruct(CCyUSBDevice* p0, void* p1, _GUID p2, int p3);

	[SuppressUnmanagedCodeSecurity]
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	public unsafe static extern void DeviceDestruct(CCyUSBDevice* p0);

	/// <summary>
	/// Returns true when __native_dllmain_reason is uint.MaxValue, or when __native_vcclrit_reason
	/// is anything but uint.MaxValue. Otherwise it returns true only if __native_dllmain_reason is
	/// neither 0 nor 1. Example: dllmain reason 1 with vcclrit reason uint.MaxValue gives false,
	/// while dllmain reason 2 gives true.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsSafeForManagedCode()
	{
		int value;
		// The byte casts of 0 and 1 change nothing, so each test below is a plain equality check
		// on the reason field.
		if (__native_dllmain_reason == uint.MaxValue)
		{
			value = 0;
		}
		else
		{
			value = 1;
		}
		if ((byte)value == 0)
		{
			return true;
		}
		int value2;
		if (__native_vcclrit_reason == uint.MaxValue)
		{
			value2 = 0;
		}
		else
		{
			value2 = 1;
		}
		if ((byte)value2 != 0)
		{
			return true;
		}
		int value3;
		// value3 is 1 only when neither comparison matched.
		if ((byte)((__native_dllmain_reason == 1u) ? 1u : 0u) == 0 && (byte)((__native_dllmain_reason == 0u) ? 1u : 0u) == 0)
		{
			value3 = 1;
		}
		else
		{
			value3 = 0;
		}
		return (byte)value3 != 0;
	}

	/// <summary>
	/// Ignores cookie and returns 0. GC.KeepAlive on a boxed constant has no visible effect. The
	/// method has the same void*-to-int shape as UninitializeDefaultDomainCallback.
	/// </summary>
	unsafe internal static int DoNothing(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// &amp;&amp; binds tighter than ||. The result is true when ev() holds and de is false, or
	/// when ew() holds, dg is false and __native_startup_state is 0. Either group alone is enough.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsInitializationNeeded()
	{
		int value;
		if (ev() && !de || ew() && !dg && (int)__native_startup_state == 0)
		{
			value = 1;
		}
		else
		{
			value = 0;
		}
		return (byte)value != 0;
	}

	/// <summary>
	/// Each Reset method returns one flag to 0, false or Progress.State.Uninitialized and touches
	/// no other state.
	/// </summary>
	internal static void ResetInitialized()
	{
		initialized = 0;
	}

	internal static void ResetUninitialized()
	{
		uninitialized = 0;
	}

	internal static void ResetIsDefaultDomain()
	{
		isDefaultDomain = false;
	}

	internal static void ResetPerProcess()
	{
		initializedPerProcess = Progress.State.Uninitialized;
	}

	internal static void ResetNative()
	{
		initializedNative = Progress.State.Uninitialized;
	}

	internal static void ResetPerAppDomain()
	{
		initializedPerAppDomain = Progress.State.Uninitialized;
	}

	internal static void ResetVtables()
	{
		initializedVtables = Progress.State.Uninitialized;
	}

	/// <summary>
	/// Stores the failure text in the handle held by b before calling ey. When
	/// LanguageSupportInitialize reports a failure, it reads whichever message was stored last for
	/// b.
	/// </summary>
	unsafe internal static void InitializeDefaultAppDomain(LanguageSupport* b)
	{
		GCHandleHolderSetTarget((f*)b, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		ey();
	}

	/// <summary>
	/// The unload-registration message is set first, so a failure inside
	/// RegisterModuleUninitializer is reported with it.
	/// </summary>
	[DebuggerStepThrough]
	unsafe internal static void InitializeUninitializer(LanguageSupport* b)
	{
		GCHandleHolderSetTarget((f*)b, "The C++ module failed to load during registration for the unload events.\n");
		RegisterModuleUninitializer(DomainUnload);
	}

	internal static void UninitializeAppDomain()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Runs _exit_callback before clearing de and dg, so the callback still sees them set. _cexit
	/// runs and __native_startup_state returns to uninitialized only while dk is true. dk is then
	/// cleared, so a second call skips that step. Returns 0 in every case.
	/// </summary>
	unsafe internal static int UninitializeDefaultDomainCallback(void* cookie)
	{
		_exit_callback();
		de = false;
		if (dk)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.uninitialized;
			dk = false;
		}
		dg = false;
		return 0;
	}

	/// <summary>
	/// Runs teardown at most once. It needs initialized to be nonzero, and Interlocked.Exchange
	/// lets only the caller that changes uninitialized from 0 to 1 go on, even across threads.
	/// Whether the decrement of dh reached zero is captured before _app_exit_callback runs.
	/// Example: dh 2 becomes 1 and fp is skipped; dh 1 becomes 0 and fp runs.
	/// </summary>
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[PrePrepareMethod]
	internal static void DomainUnload(object source, EventArgs arguments)
	{
		if (initialized != 0 && Interlocked.Exchange(ref uninitialized, 1) == 0)
		{
			bool flag = Interlocked.Decrement(ref dh) == 0;
			_app_exit_callback();
			if (flag)
			{
				fp();
			}
		}
	}

	/// <summary>
	/// Undoes the dh increment made in LanguageSupportInitialize and calls fp when the count
	/// reaches zero, the same way DomainUnload does but through UninitializeAppDomain. A failure
	/// during cleanup does not replace the original: both go to ThrowNestedModuleLoadException,
	/// with null passed when the thrown object is not an Exception.
	/// </summary>
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	unsafe internal static void Cleanup(LanguageSupport* b, Exception innerException)
	{
		try
		{
			bool flag = Interlocked.Decrement(ref dh) == 0;
			UninitializeAppDomain();
			if (flag)
			{
				fp();
			}
		}
		catch (Exception value)
		{
			ThrowNestedModuleLoadException(innerException, value);
		}
		catch
		{
			ThrowNestedModuleLoadException(innerException, null);
		}
	}

	/// <summary>
	/// Stores a general failure message, counts the module in dh, then runs fm. flag records
	/// whether the increment happened, so Cleanup's decrement runs only to balance a real
	/// increment; an exception thrown before the increment skips Cleanup. Either way the failure is
	/// reported with the message last stored for b.
	/// </summary>
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	unsafe internal static void LanguageSupportInitialize(LanguageSupport* b)
	{
		bool flag = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			GCHandleHolderSetTarget((f*)b, "The C++ module failed to load.\n");
			// The increment and flag = true sit in the finally of an empty try inside a
			// constrained region. A thread abort therefore cannot land between them and leave dh
			// counted while flag is still false.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref dh);
				flag = true;
			}
			fm(b);
		}
		catch (Exception innerException)
		{
			if (flag)
			{
				Cleanup(b, innerException);
			}
			ThrowModuleLoadException(GCHandleHolderGetTarget((f*)b), innerException);
		}
		catch
		{
			if (flag)
			{
				Cleanup(b, null);
			}
			ThrowModuleLoadException(GCHandleHolderGetTarget((f*)b), null);
		}
	}

	/// <summary>
	/// Sets up the handle slot at the start of b. This must run before any GCHandleHolderSetTarget
	/// or GetTarget call on the same block; LanguageSupportDestruct frees the slot.
	/// </summary>
	unsafe internal static LanguageSupport* LanguageSupportConstruct(LanguageSupport* b)
	{
		GCHandleHolderConstruct((f*)b);
		return b;
	}

	unsafe internal static void LanguageSupportDestruct(LanguageSupport* b)
	{
		GCHandleHolderDestruct((f*)b);
	}

	/// <summary>
	/// Allocates a normal GCHandle with a null target and writes its value as a 32-bit int into the
	/// first four bytes of b. The other GCHandleHolder methods read the handle back from that same
	/// place.
	/// </summary>
	[DebuggerStepThrough]
	unsafe internal static f* GCHandleHolderConstruct(f* b)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)b = (int)intPtr.ToPointer();
		return b;
	}

	/// <summary>
	/// Frees the handle, then writes 0 into the slot.
	/// </summary>
	[DebuggerStepThrough]
	unsafe internal static void GCHandleHolderDestruct(f* b)
	{
		IntPtr intPtr = new IntPtr(*(int*)b);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Free();
		*(int*)b = 0;
	}

	/// <summary>
	/// Replaces the handle's target with t and returns b unchanged. The string stays reachable
	/// through the handle until the next set or until the handle is freed.
	/// </summary>
	[DebuggerStepThrough]
	unsafe internal static f* GCHandleHolderSetTarget(f* b, string t)
	{
		IntPtr intPtr = new IntPtr(*(int*)b);
		GCHandle gCHandle = (GCHandle)intPtr;
		gCHandle.Target = t;
		return b;
	}

	/// <summary>
	/// Returns null when nothing was set since GCHandleHolderConstruct, because the handle starts
	/// with a null target.
	/// </summary>
	unsafe internal static string GCHandleHolderGetTarget(f* b)
	{
		IntPtr intPtr = new IntPtr(*(int*)b);
		GCHandle gCHandle = (GCHandle)intPtr;
		return (string)gCHandle.Target;
	}

	/// <summary>
	/// Passes the address of gc, not its value.
	/// </summary>
	unsafe internal static void RegisterAppDomainCleanup()
	{
		_atexit_m_appdomain(&gc);
	}

	/// <summary>
	/// Calls fz only when ga() reports false, then asks ga() again. The result therefore reflects
	/// the state after the attempt, and it is false if fz did not change it.
	/// </summary>
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool EnsureInitialized()
	{
		if (!ga())
		{
			fz();
		}
		return ga();
	}

	/// <summary>
	/// Sets up the list and returns 1 only when EnsureInitialized succeeds. Otherwise it returns 0
	/// and leaves dt, ds and dr untouched.
	/// </summary>
	[DebuggerStepThrough]
	unsafe internal static int _initatexit_m()
	{
		bool flag = true;
		int result = 0;
		if (EnsureInitialized() == flag)
		{
			// dt and ds both point to the start of the new 128-byte block. dr is 32, the number of
			// entries that fit when each function pointer takes four bytes.
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			dt = (delegate*<void>*)intPtr.ToPointer();
			ds = dt;
			dr = 32u;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Same setup as _initatexit_m but for the app-domain list. It returns 1 whether or not
	/// EnsureInitialized succeeded; on failure the three fields keep their previous values.
	/// </summary>
	[DebuggerStepThrough]
	unsafe internal static int _initatexit_app_domain()
	{
		if (EnsureInitialized() == true)
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			__onexitbegin_app_domain = (delegate*<void>*)intPtr.ToPointer();
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		return 1;
	}

	/// <summary>
	/// Reads the first four bytes of b as a handle value. A value of 0 gives null; any other value
	/// is turned back into a GCHandle and returned boxed.
	/// </summary>
	[DebuggerStepThrough]
	unsafe internal static ValueType HandleToValue(p* b)
	{
		int num = *(int*)b;
		uint num2 = (uint)num;
		if (num2 != 0)
		{
			IntPtr intPtr = new IntPtr(num2);
			return (ValueType)GCHandle.FromIntPtr(intPtr);
		}
		return null;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// The pointer passed in is never called. Its value is cast to int and treated as a method
	/// metadata token of this module, resolved to a RuntimeMethodHandle, and that method's native
	/// entry point is returned.
	/// </summary>
	[DebuggerStepThrough]
	unsafe internal static delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
	{
		ModuleHandle moduleHandle = GetThisModuleHandle();
		RuntimeMethodHandle methodHandle = moduleHandle.ResolveMethodHandle((int)(void*)methodToken);
		IntPtr functionPointer = methodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}

	/// <summary>
	/// Turns two ASCII hex digits packed in w into one byte. The character in the high byte becomes
	/// the low nibble, and the character in the low byte becomes the high nibble. Only '0' to '9'
	/// and uppercase 'A' to 'F' count; anything else, lowercase letters included, adds 0 for that
	/// nibble. Example: w = 0x4133 holds 'A' high and '3' low, giving 10 | 48 = 0x3A.
	/// </summary>
	internal static byte HexPairToByte(ushort w)
	{
		byte b = 0;
		// Subtracting 48 maps '0' to '9' onto 0 to 9 and 'A' to 'F' onto 17 to 22. Cases 10 to 16
		// are the characters between '9' and 'A'.
		switch ((w >>> 8) - 48)
		{
		case 0:
			break;
		case 1:
			b = 1;
			break;
		case 2:
			b = 2;
			break;
		case 3:
			b = 3;
			break;
		case 4:
			b = 4;
			break;
		case 5:
			b = 5;
			break;
		case 6:
			b = 6;
			break;
		case 7:
			b = 7;
			break;
		case 8:
			b = 8;
			break;
		case 9:
			b = 9;
			break;
		case 10:
		case 11:
		case 12:
		case 13:
		case 14:
		case 15:
		case 16:
			break;
		case 17:
			b = 10;
			break;
		case 18:
			b = 11;
			break;
		case 19:
			b = 12;
			break;
		case 20:
			b = 13;
			break;
		case 21:
			b = 14;
			break;
		case 22:
			b = 15;
			break;
		}
		// Same mapping for the low byte, with each value shifted left four bits: '1' adds 16 and
		// 'F' adds 240.
		switch ((w & 0xFF) - 48)
		{
		case 0:
			break;
		case 1:
			b |= 16;
			break;
		case 2:
			b |= 32;
			break;
		case 3:
			b |= 48;
			break;
		case 4:
			b |= 64;
			break;
		case 5:
			b |= 80;
			break;
		case 6:
			b |= 96;
			break;
		case 7:
			b |= 112;
			break;
		case 8:
			b |= 128;
			break;
		case 9:
			b |= 144;
			break;
		case 10:
		case 11:
		case 12:
		case 13:
		case 14:
		case 15:
		case 16:
			break;
		case 17:
			b |= 160;
			break;
		case 18:
			b |= 176;
			break;
		case 19:
			b |= 192;
			break;
		case 20:
			b |= 208;
			break;
		case 21:
			b |= 224;
			break;
		case 22:
			b |= 240;
			break;
		}
		return b;
	}

	/// <summary>
	/// Checksums the 512 bytes of one page read from memory starting at b. Page n covers bytes
	/// n*512 through n*512+511, so page 255 reaches offset 131071. Each byte is XORed into the
	/// running value, which is then shifted right eight times, with 0x10810 XORed in before a shift
	/// whenever the low bit is 1. The value starts at 0 and stays below 0x10000.
	/// </summary>
	unsafe internal static uint PageChecksum(SiUSBXp_HexLoader* b, byte page)
	{
		uint b2 = 0u;
		uint num = 0u;
		do
		{
			// Example: a first byte of 0x01 makes the value 1. Its low bit is set, so the first
			// round gives (0x00001 ^ 0x10810) >> 1 = 0x10811 >> 1 = 0x8408.
			num = *((byte*)b + (int)((uint)page * 512u + b2)) ^ num;
			byte b3 = 0;
			do
			{
				num = (((num & 1) != 0) ? ((num ^ 0x10810) >> 1) : (num >> 1));
				b3 = (byte)(b3 + 1);
			}
			while (b3 < 8u);
			b2++;
		}
		while (b2 < 512u);
		return num;
	}

	/// <summary>
	/// Scans device indexes and stops at the first one that DeviceOpen accepts and whose 16-bit
	/// values at byte offsets 2358 and 2360 of b equal vendorID and productID. Returns true with
	/// that device open, or false when there are no devices or the indexes run out. Because the
	/// stored values are 16-bit, a vendorID or productID above 65535 never matches.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	unsafe internal static bool FindDevice(CUSBCore* b, uint vendorID, uint productID, int lastDeviceID)
	{
		int num = DeviceCount((CCyUSBDevice*)b);
		if (num == 0)
		{
			return false;
		}
		// Example: with 3 devices, lastDeviceID -1 starts the scan at 0, while lastDeviceID 2
		// starts at 3, which returns false at once.
		int num2 = ((lastDeviceID < 0) ? 0 : (lastDeviceID + 1));
		if (num2 >= num)
		{
			return false;
		}
		// DeviceOpen is tried first, and the ID fields are compared only for an index that opened.
		while (!DeviceOpen((CCyUSBDevice*)b, (byte)num2) || *(ushort*)((byte*)b + 2358) != vendorID || *(ushort*)((byte*)b + 2360) != productID)
		{
			num2++;
			if (num2 >= num)
			{
				return false;
			}
		}
		return true;
	}
}
