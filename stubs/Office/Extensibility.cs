// Stand-in for the Extensibility PIA (extensibility.dll, namespace Extensibility) that declares the
// interface every Office COM add-in implements. No package registry serves it, so it is declared
// here with its own GUID, DispIds and enum values.
using System;
using System.Runtime.InteropServices;

namespace Extensibility {

	/// <summary>
	/// How the host loaded the add-in.
	/// </summary>
	public enum ext_ConnectMode {
		ext_cm_AfterStartup = 0,
		ext_cm_Startup = 1,
		ext_cm_External = 2,
		ext_cm_CommandLine = 3,
		ext_cm_Solution = 4,
		ext_cm_UISetup = 5,
	}

	/// <summary>
	/// Why the host unloads the add-in.
	/// </summary>
	public enum ext_DisconnectMode {
		ext_dm_HostShutdown = 0,
		ext_dm_UserClosed = 1,
		ext_dm_UISetupComplete = 2,
		ext_dm_SolutionClosed = 3,
	}

	/// <summary>
	/// The life cycle calls a host makes on a COM add-in, in this order: OnConnection,
	/// OnStartupComplete (only when loaded at start-up), OnAddInsUpdate on changes to the add-in
	/// list, then OnBeginShutdown and OnDisconnection.
	/// </summary>
	[ComImport]
	[Guid("B65AD801-ABAF-11D0-BB8B-00A0C90F2744")]
	[TypeLibType(4160)]
	public interface IDTExtensibility2 {

		[DispId(1)]
		void OnConnection([In, MarshalAs(UnmanagedType.IDispatch)] object Application, [In] ext_ConnectMode ConnectMode, [In, MarshalAs(UnmanagedType.IDispatch)] object AddInInst, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] ref Array custom);

		[DispId(2)]
		void OnDisconnection([In] ext_DisconnectMode RemoveMode, [In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] ref Array custom);

		[DispId(3)]
		void OnAddInsUpdate([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] ref Array custom);

		[DispId(4)]
		void OnStartupComplete([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] ref Array custom);

		[DispId(5)]
		void OnBeginShutdown([In, MarshalAs(UnmanagedType.SafeArray, SafeArraySubType = VarEnum.VT_VARIANT)] ref Array custom);
	}
}
