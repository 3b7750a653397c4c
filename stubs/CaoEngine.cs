// Plain stand-in for the CAO engine: the part that finds a provider by its ProgId, loads it and
// connects its controller, and the record that installing a provider leaves for it (a key under
// HKEY_CURRENT_USER\Software\Classes in Mono's registry, in place of COM's class registration).
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using ORiN2.CAO.Provider;
using ORiN2.ManagedCaoProvBase;

namespace CAOPROVLib
{
	/// <summary>
	/// The controller's event interface; nothing raises events, so it has no members.
	/// </summary>
	public interface _ICaoProvControllerEvents
	{
	}
}

namespace ORiN2.CAO.Provider
{
	public static class ProviderRegistry
	{
		private const string ClassesKey = @"Software\Classes\";

		public static void Register(Type type, string progId, string description)
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ClassesKey + progId))
			{
				key.SetValue("", description);
				key.SetValue("Assembly", new Uri(type.Assembly.CodeBase).LocalPath);
				key.SetValue("Class", type.FullName);
			}
		}

		public static void Unregister(Type type)
		{
			Registry.CurrentUser.DeleteSubKeyTree(ClassesKey + Marshal.GenerateProgIdForType(type), false);
		}

		/// <summary>
		/// Loads the class recorded under the ProgId; a ProgId with no record is refused.
		/// </summary>
		public static object CreateInstance(string progId)
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(ClassesKey + progId))
			{
				if (key == null)
				{
					throw new COMException("Class not registered: " + progId, unchecked((int)0x80040154));
				}
				Assembly assembly = Assembly.LoadFrom((string)key.GetValue("Assembly"));
				return Activator.CreateInstance(assembly.GetType((string)key.GetValue("Class"), true));
			}
		}
	}
}

namespace ORiN2_NG
{
	public static class CaoEngine
	{
		/// <summary>
		/// Adds a controller as a robot or cell program does: by the provider's ProgId, with the
		/// controller's name and option string.
		/// </summary>
		public static CaoManagedProvControllerBase AddController(string progId, string name, string option)
		{
			var controller = (CaoManagedProvControllerBase)ProviderRegistry.CreateInstance(progId);
			controller.Connect(name, option);
			return controller;
		}
	}
}
