using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SolroZo.Injection
{
	/// <summary>
	/// Finds the SolroZo assemblies in the add-in's folder and lets each register itself.
	/// </summary>
	public static class AssemblyLoader
	{
		private const string AssemblyPattern = "SolroZo*.dll";

		/// <summary>
		/// Loads every SolroZo*.dll in the folder of SolroZo.Common and runs every public
		/// <see cref="IAssembler"/> with a parameterless constructor found in them. SolroZo.Common's
		/// own registrations come first, the others follow by file name, so they may replace them.
		/// </summary>
		public static void AutoLoad(Container container)
		{
			if (container == null)
			{
				throw new ArgumentNullException(nameof(container));
			}

			Assembly commonAssembly = typeof(Container).Assembly;
			List<Assembly> assemblies = new List<Assembly> { commonAssembly };

			string folder = GetInstallFolder(commonAssembly);
			foreach (string file in System.IO.Directory.GetFiles(folder, AssemblyPattern).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
			{
				Assembly assembly = Load(file);
				if (assembly != null && !assemblies.Contains(assembly))
				{
					assemblies.Add(assembly);
				}
			}

			foreach (Assembly assembly in assemblies)
			{
				foreach (Type type in GetTypes(assembly).Where(IsAssembler).OrderBy(t => t.FullName, StringComparer.Ordinal))
				{
					IAssembler assembler = (IAssembler)Activator.CreateInstance(type);
					assembler.RegisterDependencies(container);
				}
			}
		}

		/// <summary>
		/// The folder the assembly was installed in, also when the host runs a shadow copy of it.
		/// </summary>
		private static string GetInstallFolder(Assembly assembly)
		{
			Uri codeBase;
			if (Uri.TryCreate(assembly.CodeBase, UriKind.Absolute, out codeBase) && codeBase.IsFile)
			{
				return Path.GetDirectoryName(codeBase.LocalPath);
			}
			return Path.GetDirectoryName(assembly.Location);
		}

		/// <summary>
		/// An assembly that is already loaded is reused, so its types stay the same types. Returns
		/// null for a file that is not a .NET assembly.
		/// </summary>
		private static Assembly Load(string file)
		{
			AssemblyName name;
			try
			{
				name = AssemblyName.GetAssemblyName(file);
			}
			catch (BadImageFormatException)
			{
				return null;
			}

			Assembly loaded = AppDomain.CurrentDomain.GetAssemblies()
				.FirstOrDefault(a => string.Equals(a.GetName().Name, name.Name, StringComparison.OrdinalIgnoreCase));
			if (loaded != null)
			{
				return loaded;
			}

			// By name first, so the assembly is the one the host's own references bind to; a host
			// whose folder is not the add-in's (Outlook) loads it from the file.
			try
			{
				return Assembly.Load(name);
			}
			catch (FileNotFoundException)
			{
				return Assembly.LoadFrom(file);
			}
		}

		private static IEnumerable<Type> GetTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException ex)
			{
				return ex.Types.Where(t => t != null);
			}
		}

		private static bool IsAssembler(Type type)
		{
			return type.IsClass
				&& type.IsPublic
				&& !type.IsAbstract
				&& typeof(IAssembler).IsAssignableFrom(type)
				&& type.GetConstructor(Type.EmptyTypes) != null;
		}
	}
}
