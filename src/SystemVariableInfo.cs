/*
 * Identifies a system variable by its parent object type and name, with the name compared without
 * regard to case. Equals, GetHashCode and CompareTo all use the upper-cased name, so "@ProjectId"
 * and "@PROJECTID" under the same parent act as one dictionary key.
 */
using System;
using System.Runtime.InteropServices;


namespace CaoProv.Redmine.Issues
{
	/// <summary>
	/// システム変数情報
	/// </summary>
	[ComVisible(false)]
	public class SystemVariableInfo : IComparable<SystemVariableInfo>
	{
		/// <summary>
		/// システム変数名
		/// </summary>
		private string _name;
		/// <summary>
		/// 親オブジェクトタイプ
		/// </summary>
		private ParentObjectType _parentObject;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="parent">親オブジェクトタイプ</param>
		/// <param name="name">変数名</param>
		public SystemVariableInfo(ParentObjectType parent, string name)
		{
			this._parentObject = parent;
			this._name = name;
		}

		/// <summary>
		/// 親オブジェクトのタイプ
		/// </summary>
		public ParentObjectType ParentObject
		{
			get { return this._parentObject; }
		}

		/// <summary>
		/// システム変数名を取得する
		/// </summary>
		public string Name
		{
			get { return this._name; }
		}

		/// <summary>
		/// 比較
		/// </summary>
		/// <param name="obj">比較対象オブジェクト</param>
		/// <returns>比較結果</returns>
		public override bool Equals(object obj)
		{
			SystemVariableInfo target = obj as SystemVariableInfo;
			if (target == null)
			{
				return false;
			}
			return this.ParentObject == target.ParentObject && this.Name.ToUpper() == target.Name.ToUpper();
		}

		/// <summary>
		/// HashCodeの作成
		/// </summary>
		/// <returns>HashCode</returns>
		public override int GetHashCode()
		{
			// The tab joins parent type and name into one string, and upper-casing the name here
			// matches Equals, so equal objects always hash alike.
			return string.Format("{0}\t{1}", this.ParentObject, this.Name.ToUpper()).GetHashCode();
		}

		#region IComparable<SystemVariableInfo>

		public int CompareTo(SystemVariableInfo other)
		{
			// Orders by parent type first and then by upper-cased name; other must not be null.
			int res = this.ParentObject.CompareTo(other.ParentObject);
			if (res == 0)
			{
				res = this.Name.ToUpper().CompareTo(other.Name.ToUpper());
			}
			return res;
		}

		#endregion
	}
}
