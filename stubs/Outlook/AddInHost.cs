// Stand-in for Outlook's add-in loading (part of the stand-in host, Outlook is not rebuilt): finds
// the add-in class by its ProgId as COM activation would, drives the IDTExtensibility2 life cycle,
// hands out one Ribbon per ribbon ID from GetCustomUI, and lets the add-in's own IOleWindow
// declaration reach the stand-in's windows (COM matches interfaces by GUID; Mono does not, so
// window classes implementing the add-in's copy are emitted at load time).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using Extensibility;
using Microsoft.Office.Core;

namespace OutlookStandIn {

	public class AddInHost {
		readonly Dictionary<string, Ribbon> _ribbons = new Dictionary<string, Ribbon>();
		Array _custom = new object[0];

		public AddInHost(Application application, string folder = null) {
			Application = application;
			Folder = folder ?? Path.GetDirectoryName(typeof(AddInHost).Assembly.Location);
		}

		public Application Application { get; }
		public string Folder { get; }
		/// <summary>The add-in object (the Connecter), null until Connect succeeded.</summary>
		public object AddIn { get; private set; }
		public COMAddIn Registration { get; private set; }
		/// <summary>Where the host reports what goes wrong in the add-in's calls (stderr by default).</summary>
		public Action<string> Report { get; set; } = message => Console.Error.WriteLine("OutlookStandIn: " + message);

		/// <summary>Loads the add-in assembly and creates the class with the configured ProgId (COM activation).</summary>
		public void Load() {
			string progId = Settings.AddInProgId;
			var assembly = Assembly.LoadFrom(Path.Combine(Folder, Settings.AddInAssembly));
			var type = assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ProgIdAttribute>()?.Value == progId)
				?? throw new InvalidOperationException("No class with ProgId " + progId + " in " + assembly.Location);
			BridgeOleWindow(assembly);
			AddIn = Activator.CreateInstance(type);
			Registration = new COMAddIn(progId, "{" + type.GUID.ToString().ToUpperInvariant() + "}",
				type.Assembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? progId) { Object = AddIn };
			((COMAddIns)Application.COMAddIns).Add(Registration);
		}

		/// <summary>Calls OnConnection (loading the add-in first if needed).</summary>
		public void Connect() {
			if (AddIn == null)
				Load();
			((IDTExtensibility2)AddIn).OnConnection(Application, ext_ConnectMode.ext_cm_Startup, Registration, ref _custom);
			Registration.Connect = true;
		}

		public void StartupComplete() => Extensibility?.OnStartupComplete(ref _custom);

		IDTExtensibility2 Extensibility => Registration != null && Registration.Connect ? (IDTExtensibility2)AddIn : null;

		/// <summary>The add-in's ribbon for a ribbon ID, asked once (with onLoad) as Office does; null when it adds none.</summary>
		public Ribbon GetRibbon(string ribbonId) {
			if (Extensibility == null || !(AddIn is IRibbonExtensibility extensibility))
				return null;
			if (!_ribbons.TryGetValue(ribbonId, out var ribbon)) {
				string xml = null;
				try {
					xml = extensibility.GetCustomUI(ribbonId);
				}
				catch (Exception ex) {
					Report("GetCustomUI(" + ribbonId + ") failed: " + ex);
				}
				ribbon = string.IsNullOrWhiteSpace(xml) ? null : new Ribbon(this, xml);
				_ribbons[ribbonId] = ribbon;
			}
			return ribbon;
		}

		/// <summary>Outlook's exit: Quit, then OnBeginShutdown and OnDisconnection.</summary>
		public void Shutdown() {
			Application.RaiseQuit();
			var extensibility = Extensibility;
			if (extensibility == null)
				return;
			extensibility.OnBeginShutdown(ref _custom);
			extensibility.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref _custom);
			Registration.Connect = false;
		}

		/// <summary>Calls a callback named in the ribbon XML on the add-in; ref arguments are written back.</summary>
		public object Call(string name, object[] args) {
			var method = AddIn?.GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance);
			if (method == null) {
				Report("the add-in has no public callback " + name);
				return null;
			}
			try {
				return method.Invoke(AddIn, args);
			}
			catch (TargetInvocationException ex) {
				Report("callback " + name + " failed: " + ex.InnerException);
				return null;
			}
		}

		void BridgeOleWindow(Assembly assembly) {
			var guid = typeof(IOleWindow).GUID;
			var addInOleWindow = assembly.GetTypes().FirstOrDefault(t => t.IsInterface && t != typeof(IOleWindow) && t.IsImport && t.GUID == guid);
			if (addInOleWindow == null)
				return;
			var module = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("OutlookStandIn.Windows"),
				AssemblyBuilderAccess.Run).DefineDynamicModule("OutlookStandIn.Windows");
			Application.ExplorerClass = Derive(module, typeof(Explorer), addInOleWindow);
			Application.InspectorClass = Derive(module, typeof(Inspector), addInOleWindow);
		}

		/// <summary>A public subclass that also declares the add-in's interface; the inherited public virtual methods implement it.</summary>
		static Type Derive(ModuleBuilder module, Type baseType, Type extraInterface) {
			var builder = module.DefineType(baseType.FullName + "Window", TypeAttributes.Public | TypeAttributes.Class, baseType);
			builder.AddInterfaceImplementation(extraInterface);
			foreach (var constructor in baseType.GetConstructors()) {
				var types = constructor.GetParameters().Select(p => p.ParameterType).ToArray();
				var il = builder.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, types).GetILGenerator();
				for (int i = 0; i <= types.Length; i++)
					il.Emit(OpCodes.Ldarg, i);
				il.Emit(OpCodes.Call, constructor);
				il.Emit(OpCodes.Ret);
			}
			return builder.CreateType();
		}
	}
}
