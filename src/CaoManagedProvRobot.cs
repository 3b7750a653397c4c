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
	/// Robot 用パーツ
	/// </summary>
	[Serializable]
	[ComVisible(false)]
	public class CaoManagedProvRobot : CaoManagedProvRobotBase
	{
		#region	 初期化/開放

		/// <summary>
		/// インスタンス生成後の追加初期化処理
		/// </summary>
		/// <param name="bstrName">Robot名</param>
		/// <param name="bstrOption">オプション文字列</param>
		/// <param name="parent">親のオブジェクト</param>
		protected override void FinalInitialize(string bstrName, string bstrOption, CaoManagedProvBase parent)
		{
			// Throws for every Robot, so creating one through the controller fails at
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
		/// Robot属性
		/// </summary>
		public override int Attribute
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
		/// デバイス固有の識別子を取得
		/// 属性が 使用不可 の場合は E_FAIL をスロー
		/// </summary>
		public override object ID
		{
			get { throw new NotImplementedException("The method or operation is not implemented."); }
			set { throw new NotImplementedException("The method or operation is not implemented."); }
		}

		#endregion

		#region メソッド

		/// <summary>
		/// ロボット軸毎に加減速度を設定します。
		/// </summary>
		/// <param name="lAxis">動作軸番号です。</param>
		/// <param name="fAccel">加速度です。</param>
		/// <param name="fDecel">減速度です。</param>
		public override void Accelerate(int lAxis, float fAccel, float fDecel)
		{
			// All the motion, tool and hold operations of this Robot throw, whatever their
			// arguments.
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// 動作を可能とするために必要なパラメータの再読込や、初期化、ロボットプログラムのコンパイルおよび現象の解除等の処理を行います。
		/// </summary>
		/// <param name="bstrName">
		/// 変更する項目
		/// "Project":プロジェクトのリビルド
		/// </param>
		public override void Change(string bstrName)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// Robotオブジェクトのツールのつかみ動作を行います。
		/// </summary>
		/// <param name="bstrOption">
		/// オプション文字列
		/// 規定値 - なし
		/// </param>
		public override void Chuck(string bstrOption)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// Robotオブジェクトの指定軸を指定量動作を行います。
		/// ホールド状態で使用した場合はホールドを解除する。
		/// 属性が 使用不可 の場合は E_FAIL をスロー
		/// </summary>
		/// <param name="lNo">移動する軸の指定</param>
		/// <param name="fMov">移動量</param>
		/// <param name="bstrOpt">オプション</param>
		public override void Drive(int lNo, float fMov, string bstrOpt)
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
		/// Robotオブジェクトに既定姿勢（ホーム位置(JOINT)）への移動を指示します。
		/// </summary>
		/// <remarks>
		///  動作を中断した場合は E_ABORT をスロー
		///  属性が 使用不可 の場合は E_FAIL をスロー
		/// </remarks>
		public override void GoHome()
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// Robotオブジェクトの動作の一時停止を行う
		/// 属性が 使用不可 の場合は E_FAIL をスロー
		/// </summary>
		/// <param name="bstrOption">オプション文字列</param>
		public override void Halt(string bstrOption)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// Robotオブジェクトの動作の一時停止状態を解除する
		/// 属性が 使用不可 の場合は E_FAIL をスロー
		/// </summary>
		/// <param name="bstrOption">オプション文字列</param>
		public override void Hold(string bstrOption)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// Robotオブジェクトに対して直線移動を行う
		/// </summary>
		/// <remarks>
		///  動作を中断した場合は E_ABORT をスローする
		///  属性が 使用不可 の場合は E_FAIL をスローする
		///  この関数を非同期で呼ぶには， Task.Start を使用すること，同期で呼ぶには Task.Execute を使用すること．
		///  オプションの詳細は，試作3版 コントローラ CAOインターフェース仕様書 を参照する．
		/// </remarks>
		/// <param name="lComp">データの数</param>
		/// <param name="vntPose">位置データ。double型配列またはCAOPose 型。</param>
		/// <param name="bstrOpt">オプション文字列 "示教位置制御"または"力覚示教制御”指定時は絶対値でないと正しく動作しない。</param>
		public override void Move(int lComp, object vntPose, string bstrOpt)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// Robotオブジェクトに対してRotationを行う
		/// </summary>
		/// <remarks>
		///  動作を中断した場合は E_ABORT をスローする
		///  属性が 使用不可 の場合は E_FAIL をスローする
		///  この関数を非同期で呼ぶには， Task.Start を使用すること，同期で呼ぶには Task.Execute を使用すること．
		///  オプションの詳細は，試作3版 コントローラ CAOインターフェース仕様書 を参照する．
		/// </remarks>
		/// <param name="vntRotSuf">位置データ。double型配列またはCAOPose 型。</param>
		/// <param name="fDeg">移動量</param>
		/// <param name="vntPivot">ピボットデータ。double型配列またはCAOPose 型。</param>
		/// <param name="bstrOpt">オプション文字列</param>
		public override void Rotate(object vntRotSuf, float fDeg, object vntPivot, string bstrOpt)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// ロボット軸毎に動作速度を設定する
		/// </summary>
		/// <remarks>
		///  属性が 使用不可 の場合は E_FAIL をスロー
		/// </remarks>
		/// <param name="lAxis">動作軸番号</param>
		/// <param name="fSpeed">動作速度</param>
		public override void Speed(int lAxis, float fSpeed)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// Robotオブジェクトのツールの放す動作を行う
		/// </summary>
		/// <param name="bstrOption">オプション文字列</param>
		public override void Unchuck(string bstrOption)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// Robotオブジェクトから現在動作中のプログラムを解除する
		/// </summary>
		/// <param name="bstrOption">オプション文字列</param>
		public override void Unhold(string bstrOption)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// Robot内部で定義している変数オブジェクトの名称を文字列の配列で取得する
		/// 属する変数オブジェクトが無い場合は空の配列を返す
		/// </summary>
		/// <param name="bstrOption">オプション文字列</param>
		/// <returns>Robot内に属する変数オブジェクトの名称配列</returns>
		public override object get_VariableNames(string bstrOption)
		{
			List<string> nameList = new List<string>();
			// Lists only names registered under the Robot parent type; none are registered, so
			// this returns an empty array.
			foreach (SystemVariableInfo s in CaoManagedProvController.systemVariableMap.Keys)
			{
				if (s.ParentObject == ParentObjectType.Robot)
				{
					nameList.Add(s.Name);
				}
			}
			return nameList.ToArray();
		}

		/// <summary>
		/// 新しい変数オブジェクトを生成し、このロボットオブジェクトに結び付ける
		/// </summary>
		/// <param name="name">変数オブジェクト名</param>
		/// <param name="option">オプション文字列</param>
		/// <returns>生成した変数オブジェクト</returns>
		protected override CaoManagedProvVariableBase CreateVariable(string name, string option)
		{
			// Returns the same variable type for any name; the name is not checked against the
			// system variable map.
			return new CaoManagedProvVariable();
		}

		#endregion
	}
}
