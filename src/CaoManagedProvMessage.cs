using System;
using ORiN2.ManagedCaoProvBase;
using ORiN2_NG;
using ORiN2.CAO.Provider.Utility;
using System.Runtime.InteropServices;
using CAOPROVLib;


namespace CaoProv.Redmine.Issues
{
	/// <summary>
	/// Message 用パーツ
	/// </summary>
	[Serializable]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("ec9d89fa-f3cb-47ab-92a1-1c484bf503e9")]
	[ComVisible(true)]
	public class CaoManagedProvMessage : CaoManagedProvMessageBase
	{
		/// <summary>
		/// メッセージ番号
		/// </summary>
		private int _number;

		/// <summary>
		/// メッセージ伝文
		/// </summary>
		private object _value;

		/// <summary>
		/// 生成日時
		/// </summary>
		private DateTime _datetime;

		/// <summary>
		/// 説明
		/// </summary>
		private string _description;

		/// <summary>
		/// 発行元
		/// </summary>
		private string _source;

		/// <summary>
		/// 送信先
		/// </summary>
		private string _destination;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="number">メッセージ番号</param>
		/// <param name="value">メッセージ伝文</param>
		public CaoManagedProvMessage(int number, object value)
			: this(number, value, System.DateTime.Now, string.Empty, string.Empty, string.Empty) { }
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="number">メッセージ番号</param>
		/// <param name="value">メッセージ伝文</param>
		/// <param name="datetime">生成日時</param>
		public CaoManagedProvMessage(int number, object value, DateTime datetime)
			: this(number, value, datetime, string.Empty, string.Empty, string.Empty) { }
		
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="number">メッセージ番号</param>
		/// <param name="value">メッセージ伝文</param>
		/// <param name="datetime">生成日時</param>
		/// <param name="description">説明</param>
		public CaoManagedProvMessage(int number, object value, DateTime datetime, string description)
			: this(number, value, datetime, description, string.Empty, string.Empty) { }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="number">メッセージ番号</param>
		/// <param name="value">メッセージ伝文</param>
		/// <param name="datetime">生成日時</param>
		/// <param name="description">説明</param>
		/// <param name="source">発行元</param>
		public CaoManagedProvMessage(int number, object value, DateTime datetime, string description, string source)
			: this(number, value, datetime, description, source, string.Empty) { }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="number">メッセージ番号</param>
		/// <param name="value">メッセージ伝文</param>
		/// <param name="datetime">生成日時</param>
		/// <param name="description">説明</param>
		/// <param name="source">発行元</param>
		/// <param name="destination">送信先</param>
		public CaoManagedProvMessage(int number, object value, DateTime datetime, string description, string source, string destination)
		{
			// All six fields are set once here and never changed, so each property below returns
			// exactly what was passed to the constructor.
			this._number = number;
			this._value = value;
			this._datetime = datetime;
			// Description, source and destination default to empty strings in the shorter
			// constructors, never null, unless a caller passes null explicitly.
			this._description = description;
			this._source = source;
			this._destination = destination;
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

		/// <summary>
		/// Messageオブジェクトをクリアする。
		/// (CAOバージョン2のオブジェクトでは機能しない)
		/// </summary>
		public override void Clear( )
		{
			//無視
		}

		#region メソッド

		/// <summary>
		/// Messageオブジェクトへ返信を行う。
		/// CAOバージョン2のオブジェクトでは機能しない。
		/// </summary>
		/// <param name="vntData">データ</param>
		public override void Reply(object vntData)
		{
			// Replying always throws, while Clear above silently does nothing.
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		#endregion

		#region プロパティ

		/// <summary>
		/// メッセージ生成日時
		/// </summary>
		public override object DateTime
		{
			// Returned boxed as object because the base property is declared that way.
			get { return this._datetime; }
		}

		/// <summary>
		/// メッセージの説明を取得する。
		/// </summary>
		public override string Description
		{
			get { return this._description; }
		}

		/// <summary>
		/// メッセージの送信先を取得する。
		/// </summary>
		public override string Destination
		{
			get { return this._destination; }
		}

		/// <summary>
		/// メッセージ番号
		/// </summary>
		public override int Number
		{
			get { return this._number; }
		}

		/// <summary>
		/// メッセージの発行元を取得する。
		/// </summary>
		public override string Source
		{
			get { return this._source; }
		}

		/// <summary>
		/// メッセージ伝文
		/// </summary>
		public override object Value
		{
			get { return this._value; }
		}

		#endregion
	}
}
