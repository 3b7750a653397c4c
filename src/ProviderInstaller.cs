/*
 * Hooks COM registration of CaoManagedProvController into installer runs. Commit calls the base
 * method and then registers the controller. Rollback and Uninstall each call their base method and
 * then remove that registration, so every override lets the base installer act first.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
namespace CaoProv.Redmine.Issues
{
	/// <summary>
	/// CAO プロバイダのインストーラ
	/// </summary>
	[RunInstaller(true)]
	public class ProviderInstaller : Installer
	{
		#region Installer メンバー
		public override void Commit(IDictionary stateSaver)
		{
			base.Commit(stateSaver);
			//CaoManagedProvController クラスを呼び出し、インストールを実行
			CaoManagedProvController.RegisterFunction(typeof(CaoManagedProvController));
		}

		public override void Rollback(IDictionary savedState)
		{
			base.Rollback(savedState);
			//CaoManagedProvController クラスを呼び出し、コンポーネント登録を抹消
			CaoManagedProvController.UnregisterFunction(typeof(CaoManagedProvController));
		}

		public override void Uninstall(IDictionary savedState)
		{
			base.Uninstall(savedState);
			//CaoManagedProvController クラスを呼び出し、コンポーネント登録を抹消
			CaoManagedProvController.UnregisterFunction(typeof(CaoManagedProvController));
		}
		#endregion
	}
}
