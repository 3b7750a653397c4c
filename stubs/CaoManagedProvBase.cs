// Plain stand-in for the CAO engine's provider SDK: the base classes that the provider in src/
// derives from, written from its callers there. It only does the bases' own work that src/ relies
// on: command dispatch, adding children, connect, disconnect and release.
using System;
using System.Collections.Generic;
using ORiN2.CAO.Provider;

namespace ORiN2.ManagedCaoProvBase
{
	/// <summary>
	/// What every CAO object shares: its name, its parent, its named commands and its release.
	/// </summary>
	[Serializable]
	public abstract class CaoManagedProvBase : IDisposable
	{
		private readonly Dictionary<string, Func<string, object, object>> _functions = new Dictionary<string, Func<string, object, object>>();

		public string Name { get; internal set; }

		public CaoManagedProvBase Parent { get; private set; }

		protected void RegistExecuteFunction(string command, Func<string, object, object> function)
		{
			_functions[command] = function;
		}

		/// <summary>
		/// Runs the handler registered under the command's name, else FinalExecute.
		/// </summary>
		public object Execute(string command, object param)
		{
			Func<string, object, object> function;
			if (_functions.TryGetValue(command, out function))
			{
				return function(command, param);
			}
			return FinalExecute(command, param);
		}

		protected virtual object FinalExecute(string bstrCommand, object vntParam)
		{
			throw new NotImplementedException();
		}

		protected virtual void FinalInitialize(string bstrName, string bstrOption, CaoManagedProvBase parent)
		{
		}

		protected abstract void DisposeManagedObjects();

		protected abstract void DisposeUnmanagedObjects();

		/// <summary>
		/// Releases the object as the engine does when its user lets go of it.
		/// </summary>
		public void Dispose()
		{
			DisposeManagedObjects();
			DisposeUnmanagedObjects();
		}

		internal T Attach<T>(T child, string name, string option) where T : CaoManagedProvBase
		{
			child.Name = name;
			child.Parent = this;
			child.FinalInitialize(name, option, this);
			return child;
		}
	}

	[Serializable]
	public abstract class CaoManagedProvControllerBase : CaoManagedProvBase
	{
		public abstract int Attribute { get; }
		public abstract string Help { get; }
		public abstract object get_CommandNames(string bstrOption);
		public abstract object get_ExtensionNames(string bstrOption);
		public abstract object get_FileNames(string bstrOption);
		public abstract object get_RobotNames(string bstrOption);
		public abstract object get_TaskNames(string bstrOption);
		public abstract object get_VariableNames(string bstrOption);
		protected abstract CaoManagedProvCommandBase CreateCommand(string name, string option);
		protected abstract CaoManagedProvExtensionBase CreateExtension(string name, string option);
		protected abstract CaoManagedProvFileBase CreateFile(string name, string option);
		protected abstract CaoManagedProvRobotBase CreateRobot(string name, string option);
		protected abstract CaoManagedProvTaskBase CreateTask(string name, string option);
		protected abstract CaoManagedProvVariableBase CreateVariable(string name, string option);
		protected abstract void FinalConnect(string bstrName, string bstrOption);
		protected abstract void FinalDisconnect();

		internal void Connect(string name, string option)
		{
			Name = name;
			FinalConnect(name, option);
		}

		public void Disconnect()
		{
			FinalDisconnect();
		}

		public CaoManagedProvCommandBase AddCommand(string name, string option)
		{
			return Attach(CreateCommand(name, option), name, option);
		}

		public CaoManagedProvExtensionBase AddExtension(string name, string option)
		{
			return Attach(CreateExtension(name, option), name, option);
		}

		public CaoManagedProvFileBase AddFile(string name, string option)
		{
			return Attach(CreateFile(name, option), name, option);
		}

		public CaoManagedProvRobotBase AddRobot(string name, string option)
		{
			return Attach(CreateRobot(name, option), name, option);
		}

		public CaoManagedProvTaskBase AddTask(string name, string option)
		{
			return Attach(CreateTask(name, option), name, option);
		}

		public CaoManagedProvVariableBase AddVariable(string name, string option)
		{
			return Attach(CreateVariable(name, option), name, option);
		}

		/// <summary>
		/// Records the provider under its ProgId, where the engine looks for it.
		/// </summary>
		protected static void RegasmRegisterLocalServer(Type type, string progId, string description)
		{
			ProviderRegistry.Register(type, progId, description);
		}

		protected static void RegasmUnregisterLocalServer(Type type)
		{
			ProviderRegistry.Unregister(type);
		}
	}

	[Serializable]
	public abstract class CaoManagedProvExtensionBase : CaoManagedProvBase
	{
		public abstract int Attribute { get; }
		public abstract string Help { get; }
		public abstract object ID { get; set; }
		public abstract object get_VariableNames(string bstrOption);
		protected abstract CaoManagedProvVariableBase CreateVariable(string name, string option);

		public CaoManagedProvVariableBase AddVariable(string name, string option)
		{
			return Attach(CreateVariable(name, option), name, option);
		}
	}

	[Serializable]
	public abstract class CaoManagedProvVariableBase : CaoManagedProvBase
	{
		public abstract int Attribute { get; }
		public abstract string Help { get; }
		public abstract int Microsecond { get; }
		public abstract object Value { get; set; }
	}

	[Serializable]
	public abstract class CaoManagedProvCommandBase : CaoManagedProvBase
	{
		public abstract int Attribute { get; }
		public abstract string Help { get; }
		public abstract object ID { get; set; }
		public abstract object Parameters { get; set; }
		public abstract int State { get; }
		public abstract int Timeout { get; set; }
		public abstract void Cancel();
		public abstract object Execute(int lOption);
	}

	[Serializable]
	public abstract class CaoManagedProvRobotBase : CaoManagedProvBase
	{
		public abstract int Attribute { get; }
		public abstract string Help { get; }
		public abstract object ID { get; set; }
		public abstract void Accelerate(int lAxis, float fAccel, float fDecel);
		public abstract void Change(string bstrName);
		public abstract void Chuck(string bstrOption);
		public abstract void Drive(int lNo, float fMov, string bstrOpt);
		public abstract void GoHome();
		public abstract void Halt(string bstrOption);
		public abstract void Hold(string bstrOption);
		public abstract void Move(int lComp, object vntPose, string bstrOpt);
		public abstract void Rotate(object vntRotSuf, float fDeg, object vntPivot, string bstrOpt);
		public abstract void Speed(int lAxis, float fSpeed);
		public abstract void Unchuck(string bstrOption);
		public abstract void Unhold(string bstrOption);
		public abstract object get_VariableNames(string bstrOption);
		protected abstract CaoManagedProvVariableBase CreateVariable(string name, string option);
	}

	[Serializable]
	public abstract class CaoManagedProvTaskBase : CaoManagedProvBase
	{
		public abstract int Attribute { get; }
		public abstract string Help { get; }
		public abstract object ID { get; set; }
		public abstract string FileName { get; }
		public abstract void Delete(string bstrOption);
		public abstract void Start(int lMode, string bstrOption);
		public abstract void Stop(int lMode, string bstrOption);
		public abstract object get_VariableNames(string bstrOption);
		protected abstract CaoManagedProvVariableBase CreateVariable(string name, string option);
	}

	[Serializable]
	public abstract class CaoManagedProvFileBase : CaoManagedProvBase
	{
		public abstract int Attribute { get; }
		public abstract string Help { get; }
		public abstract object ID { get; set; }
		public abstract object DateCreated { get; }
		public abstract object DateLastAccessed { get; }
		public abstract object DateLastModified { get; }
		public abstract string Path { get; }
		public abstract int Size { get; }
		public abstract string Type { get; }
		public abstract object Value { get; set; }
		public abstract void Copy(string bstrName, string bstrOption);
		public abstract void Delete(string bstrOption);
		public abstract void Move(string bstrName, string bstrOption);
		public abstract string Run(string bstrOption);
		public abstract object get_FileNames(string bstrOption);
		public abstract object get_VariableNames(string bstrOption);
		protected abstract CaoManagedProvFileBase CreateFile(string name, string option);
		protected abstract CaoManagedProvVariableBase CreateVariable(string name, string option);
	}

	[Serializable]
	public abstract class CaoManagedProvMessageBase : CaoManagedProvBase
	{
		public abstract object DateTime { get; }
		public abstract string Description { get; }
		public abstract string Destination { get; }
		public abstract int Number { get; }
		public abstract string Source { get; }
		public abstract object Value { get; }
		public abstract void Clear();
		public abstract void Reply(object vntData);
	}
}
