// Stand-in for the Office PIA types (office.dll, namespace Microsoft.Office.Core) that the add-in
// implements or calls. No package registry serves the Office PIA, so only the members the add-in
// uses are declared here, with Office's own GUIDs and DispIds.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core {

	/// <summary>
	/// Implemented by the add-in. Office asks for the ribbon XML of each ribbon it shows.
	/// </summary>
	[ComImport]
	[Guid("000C0396-0000-0000-C000-000000000046")]
	[TypeLibType(4160)]
	public interface IRibbonExtensibility {

		[DispId(1)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetCustomUI([In, MarshalAs(UnmanagedType.BStr)] string RibbonID);
	}

	/// <summary>
	/// The control passed to every ribbon callback.
	/// </summary>
	[ComImport]
	[Guid("000C0395-0000-0000-C000-000000000046")]
	[TypeLibType(4160)]
	public interface IRibbonControl {

		string Id {
			[DispId(1)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// The window (Explorer or Inspector) the ribbon belongs to.
		/// </summary>
		object Context {
			[DispId(2)]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}

		string Tag {
			[DispId(3)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
	}

	/// <summary>
	/// Handed to the onLoad callback. Invalidate makes Office call every get* callback again.
	/// </summary>
	[ComImport]
	[Guid("000C03A7-0000-0000-C000-000000000046")]
	[TypeLibType(4160)]
	public interface IRibbonUI {

		[DispId(1)]
		void Invalidate();

		[DispId(2)]
		void InvalidateControl([In, MarshalAs(UnmanagedType.BStr)] string ControlID);
	}

	/// <summary>
	/// The COM add-ins registered with the host application.
	/// </summary>
	[ComImport]
	[Guid("000C0339-0000-0000-C000-000000000046")]
	[TypeLibType(4160)]
	public interface COMAddIns {

		/// <summary>
		/// Item is a method taking the index by reference: a 1-based number, a ProgId or a GUID.
		/// </summary>
		[DispId(0)]
		[return: MarshalAs(UnmanagedType.Interface)]
		COMAddIn Item([In, MarshalAs(UnmanagedType.Struct)] ref object Index);

		int Count {
			[DispId(1)]
			get;
		}
	}

	[ComImport]
	[Guid("000C033A-0000-0000-C000-000000000046")]
	[TypeLibType(4160)]
	public interface COMAddIn {

		string Description {
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[DispId(0)]
			[param: In, MarshalAs(UnmanagedType.BStr)]
			set;
		}

		string ProgId {
			[DispId(3)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		string Guid {
			[DispId(4)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		bool Connect {
			[DispId(6)]
			get;
			[DispId(6)]
			[param: In]
			set;
		}

		int Creator {
			[DispId(1610743809)]
			get;
		}
	}

	public enum RibbonControlSize {
		RibbonControlSizeRegular = 0,
		RibbonControlSizeLarge = 1,

		/// <summary>
		/// The short name the add-in's getSize callback uses; the same value as RibbonControlSizeLarge.
		/// </summary>
		rcsLarge = RibbonControlSizeLarge,
	}
}
