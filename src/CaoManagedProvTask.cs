using System;
using System.Collections.Generic;
using System.Linq;
using ORiN2.ManagedCaoProvBase;
using ORiN2_NG;
using ORiN2.CAO.Provider.Utility;
using System.Runtime.InteropServices;

namespace CaoProv.Redmine.Issues
{
	/// <summary>
	/// Task 用パーツ
	/// </summary>
	[Serializable]
	[ComVisible(false)]
	public class CaoManagedProvTask : CaoManagedProvTaskBase
	{
		#region	 初期化/開放

		/// <summary>
		/// インスタンス生成後の追加初期化処理
		/// </summary>
		/// <param name="bstrName">
		/// Task名
		/// </param>
		/// <param name="bstrOption">
		/// オプション文字列
		/// 使用しない場合は"null"を渡すこと
		/// </param>
		/// <param name="parent">
		/// 親のオブジェクト
		/// 親の初期化完了前にTaskが初期化された場合parentはnullとなる。
		/// また、親となれないTaskオブジェクトもnullが渡される
		/// </param>
		protected override void FinalInitialize(string bstrName, string bstrOption, CaoManagedProvBase parent)
		{
			// Throws for every Task, so creating a Task through the controller fails during
			// initialization.
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// 開放処理
		/// (派生クラスでオーバーライドした場合は必ず基本クラスのメソッドを呼び出してください。)
		/// </summary>
		protected override void DisposeManagedObjects()
		{
		}

		/// <summary>
		/// 開放処理
		/// (派生クラスでオーバーライドした場合は必ず基本クラスのメソッドを呼び出してください。)
		/// </summary>
		protected override void DisposeUnmanagedObjects()
		{
		}

		#endregion

		#region プロパティ

		/// <summary>
		/// Task属性
		/// </summary>
		public override int Attribute
		{
			// Throws on any access, so callers cannot probe this object's capabilities through the
			// attribute.
			get { throw new NotImplementedException("The method or operation is not implemented."); }
		}

		#endregion

		#region メソッド

		/// <summary>
		/// このTaskオブジェクトを削除する。
		/// </summary>
		/// <param name="bstrOption">オプション文字列</param>
		public override void Delete(string bstrOption)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// オブジェクトを駆動する為の基本メソッド
		/// </summary>
		/// <param name="bstrCommand">コマンド文字列</param>
		/// <param name="vntParam">パラメータ</param>
		/// <returns>制御コマンドの実行結果</returns>
		protected override object FinalExecute(string bstrCommand, object vntParam)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// ファイルに結びついたTaskのファイル名を取得する。
		/// </summary>
		public override string FileName
		{
			get { throw new NotImplementedException("The method or operation is not implemented."); }
		}

		/// <summary>
		/// オブジェクトに関するヘルプのファイル名とファイルのサイズを取得する。
		/// </summary>
		public override string Help
		{
			get { throw new NotImplementedException("The method or operation is not implemented."); }
		}

		/// <summary>
		/// ファイルに結びついたTaskを制御するスレッドID (OLE task handle)
		/// </summary>
		public override object ID
		{
			get { throw new NotImplementedException("The method or operation is not implemented."); }
			set { throw new NotImplementedException("The method or operation is not implemented."); }
		}

		/// <summary>
		/// Taskオブジェクトの動作を開始する。
		/// </summary>
		/// <param name="lMode">オブジェクトで定義されている動作モード</param>
		/// <param name="bstrOption">オプション文字列</param>
		public override void Start(int lMode, string bstrOption)
		{
			// Start and Stop both throw whatever the mode or option is.
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// Taskオブジェクトの動作を停止する。
		/// </summary>
		/// <param name="lMode">オブジェクトで定義されている動作モード</param>
		/// <param name="bstrOption">オプション文字列</param>
		public override void Stop(int lMode, string bstrOption)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// Task内部で定義している変数オブジェクトの名称を文字列の配列で取得する。
		/// 属する変数オブジェクトが無い場合は空の配列を返す。
		/// </summary>
		/// <param name="bstrOption">オプション文字列</param>
		/// <returns>Task内に属する変数オブジェクトの名称の配列</returns>
		public override object get_VariableNames(string bstrOption)
		{
			// Only names registered under the Task parent type are listed; the controller
			// registers every name under Extension, so this returns an empty array.
			List<string> nameList = new List<string>();
			// Reads the static map the controller fills in its constructor, so it throws if no
			// controller has been constructed in this process yet.
			foreach (SystemVariableInfo s in CaoManagedProvController.systemVariableMap.Keys)
			{
				if (s.ParentObject == ParentObjectType.Task)
				{
					nameList.Add(s.Name);
				}
			}

			return nameList.ToArray();
		}

		/// <summary>
		/// 新しい変数オブジェクトを生成し、このファイルオブジェクトに結び付ける。
		/// </summary>
		/// <param name="name">変数オブジェクト名</param>
		/// <param name="option">オプション文字列</param>
		/// <returns>生成した変数オブジェクト</returns>
		protected override CaoManagedProvVariableBase CreateVariable(string name, string option)
		{
			// Every variable name, known or not, gets the same variable type; the name and option
			// are not checked here.
			return new CaoManagedProvVariable();
		}

		#endregion
	}
}
