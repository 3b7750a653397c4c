using System;
using ORiN2.ManagedCaoProvBase;
using ORiN2_NG;
using ORiN2.CAO.Provider.Utility;
using System.Runtime.InteropServices;


namespace CaoProv.Redmine.Issues
{
	/// <summary>
	/// Command 用パーツ
	/// </summary>
	[Serializable]
	[ComVisible(false)]
	public class CaoManagedProvCommand : CaoManagedProvCommandBase
	{
		#region 初期化/開放

		/// <summary>
		/// インスタンス生成後の追加初期化処理
		/// </summary>
		/// <param name="bstrName">Command名</param>
		/// <param name="bstrOption">オプション文字列</param>
		/// <param name="parent">親のオブジェクト</param>
		protected override void FinalInitialize(string bstrName, string bstrOption, CaoManagedProvBase parent)
		{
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
		/// Command属性
		/// </summary>
		public override int Attribute
		{
			// Every member of this Command except initialization and disposal throws, so only
			// creating and releasing a Command works.
			get { throw new NotImplementedException("The method or operation is not implemented."); }
		}
		
		/// <summary>
		/// オブジェクトに関するヘルプのファイル名とファイルのサイズを取得する。
		/// </summary>
		public override string Help
		{
			get
			{
				throw new NotImplementedException("The method or operation is not implemented.");
			}
		}

		/// <summary>
		/// デバイス固有の識別子を取得または設定する
		/// 属性が 使用不可 の場合は E_FAIL をスロー
		/// </summary>
		public override object ID
		{
			get
			{
				throw new NotImplementedException("The method or operation is not implemented.");
			}
			set
			{
				throw new NotImplementedException("The method or operation is not implemented.");
			}
		}

		/// <summary>
		/// Commandに含まれる引数を取得、設定する。
		/// </summary>
		/// <value>引数</value>
		public override object Parameters
		{
			get
			{
				throw new NotImplementedException("The method or operation is not implemented.");
			}
			set
			{
				throw new NotImplementedException("The method or operation is not implemented.");
			}
		}

		/// <summary>
		/// Commandオブジェクトの動作状態を取得する
		/// </summary>
		/// <value>動作状態</value>
		/// <remarks>属性が 使用不可 の場合は E_FAIL をスロー</remarks>
		public override int State
		{
			get
			{
				throw new NotImplementedException("The method or operation is not implemented.");
			}
		}

		/// <summary>
		/// 呼び出したCommandの実行を中断する為の最大値を設定する。単位はmsec。
		/// </summary>
		public override int Timeout
		{
			get
			{
				throw new NotImplementedException("The method or operation is not implemented.");
			}
			set
			{
				throw new NotImplementedException("The method or operation is not implemented.");
			}
		}	

		#endregion

		#region メソッド

		/// <summary>
		/// このオブジェクトに対し実行要求を取り消すメソッド。
		/// 属性が 使用不可 の場合は E_FAIL をスロー
		/// </summary>
		public override void Cancel()
		{
			// Cancel throws even when nothing is running.
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// Commandオブジェクトの実行を行うメソッド。
		/// 属性が 使用不可 の場合は E_FAIL をスロー
		/// </summary>
		/// <param name="lOption">実行オプション 0:同期；他の実行を待つ 1:非同期；直ちに制御を戻す</param>
		/// <returns>パラメータ</returns>
		public override object Execute( int lOption )
		{
			// Throws for both the synchronous (0) and asynchronous (1) options.
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		#endregion
	}
}
