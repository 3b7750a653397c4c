/*
 * Connects to a Redmine server over its REST JSON API and offers lookups of projects, trackers,
 * issue statuses and issue categories as named execute functions. FinalConnect reads the base URL
 * and credentials from the option string and then loads trackers and statuses at once, filling the
 * _trackerMap and _statusMap lookups. Each request goes through ExecuteSend, which builds the URL
 * from _url, the command path, the optional API key and any extra query text; ExecuteRequest then
 * parses the JSON reply into the requested type. An HTTP error reply whose body parses as
 * ErrorData becomes an ArgumentException that carries the server's messages. A static map shared
 * by all instances holds the system variable names.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ORiN2.ManagedCaoProvBase;
using ORiN2.CAO.Provider.Utility;
using ORiN2_NG;
using System.Runtime.Serialization.Json;
using System.IO;
using System.Net;
using System.Text;
using System.Security.Cryptography;

namespace CaoProv.Redmine.Issues
{
	/// <summary>
	/// RedmineIssuesのコントローラクラス
	/// </summary>
	[Serializable]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("01961e7b-5b26-44f7-8ebb-a3a05b6f1398")]
	[ProgId("CaoProv.Redmine.Issues")]
	[ComSourceInterfaces(typeof(CAOPROVLib._ICaoProvControllerEvents))]
	[ComVisible(true)]
	public class CaoManagedProvController : CaoManagedProvControllerBase
	{
		#region デバイスのベンダごとに独自に実装するメソッド

		//コンストラクタ
		//必要に応じメンバ変数も導入してください
		public CaoManagedProvController()
		{
			// The map is static, so only the first controller built fills it, and later instances
			// reuse the same entries.
			if (systemVariableMap == null)
			{
				systemVariableMap = new Dictionary<SystemVariableInfo, SystemVariableInfo>();
				this.InitializeSystemVariableMap();
			}

			// Each name is passed to the base's RegistExecuteFunction together with the private
			// method that serves it; every handler takes the command name and a parameter object
			// and returns an object.
			this.RegistExecuteFunction("GetProjects", ExecuteGetProjects);
			this.RegistExecuteFunction("GetTrackers", ExecuteGetTrackers);
			this.RegistExecuteFunction("GetStatuses", ExecuteGetStatuses);
			this.RegistExecuteFunction("GetCategories", ExecuteGetCategories);
		}

		#region システム変数関連

		/// <summary>
		/// システム変数の情報
		/// </summary>
		public static Dictionary<SystemVariableInfo, SystemVariableInfo> systemVariableMap;
		
		private void AddSystemVariable(ParentObjectType type, string name)
		{
			SystemVariableInfo info = new SystemVariableInfo(type, name);
			// Key and value are the same instance. Because the indexer assignment is used, a name
			// already present under the same parent type, compared without regard to case,
			// replaces the old entry instead of throwing.
			systemVariableMap[info] = info;
		}

		private void InitializeSystemVariableMap()
		{
			// Every entry here is registered under ParentObjectType.Extension, so the Controller,
			// Robot and Task name lists, each of which filters on its own type, find none of
			// these.
			AddSystemVariable(ParentObjectType.Extension, "@ID");
			AddSystemVariable(ParentObjectType.Extension, "@ProjectName");
			AddSystemVariable(ParentObjectType.Extension, "@ProjectId");
			AddSystemVariable(ParentObjectType.Extension, "@TrackerName");
			AddSystemVariable(ParentObjectType.Extension, "@TrackerId");
			AddSystemVariable(ParentObjectType.Extension, "@StatusId");
			AddSystemVariable(ParentObjectType.Extension, "@StatusName");
			AddSystemVariable(ParentObjectType.Extension, "@PriorityName");
			AddSystemVariable(ParentObjectType.Extension, "@PriorityId");
			AddSystemVariable(ParentObjectType.Extension, "@AuthorName");
			AddSystemVariable(ParentObjectType.Extension, "@AuthorID");
			AddSystemVariable(ParentObjectType.Extension, "@CategoryName");
			AddSystemVariable(ParentObjectType.Extension, "@CategoryId");
			AddSystemVariable(ParentObjectType.Extension, "@Subject");
			AddSystemVariable(ParentObjectType.Extension, "@Description");
			AddSystemVariable(ParentObjectType.Extension, "@StartDate");
			AddSystemVariable(ParentObjectType.Extension, "@DueDate");
			AddSystemVariable(ParentObjectType.Extension, "@DoneRatio");
			AddSystemVariable(ParentObjectType.Extension, "@EstimatedHours");
			AddSystemVariable(ParentObjectType.Extension, "@CreatedOn");
			AddSystemVariable(ParentObjectType.Extension, "@UpdatedOn");
			AddSystemVariable(ParentObjectType.Extension, "@IsNewIssue");
			AddSystemVariable(ParentObjectType.Extension, "@AssignedToName");
			AddSystemVariable(ParentObjectType.Extension, "@AssignedToId");
			AddSystemVariable(ParentObjectType.Extension, "@ParentIssueId");
		}

		#endregion

		#region COM登録時に呼び出される関数

		/// <summary>
		/// COM登録時に呼び出される関数
		/// </summary>
		/// <param name="type">登録するクラスのタイプ</param>
		[ComRegisterFunction]
		internal static void RegisterFunction(Type type)
		{
			// Registers this type as a local COM server under the given ProgId and description;
			// ProviderInstaller also calls this from Commit.
			CaoManagedProvControllerBase.RegasmRegisterLocalServer(type, "CaoProv.Redmine.Issues", "Redmine Issues CAO Provider");
		}
		/// <summary>
		/// COM登録解除時に呼び出される関数
		/// </summary>
		/// <param name="type">登録を解除するクラスのタイプ</param>
		[ComUnregisterFunction]
		internal static void UnregisterFunction(Type type)
		{
			// Removes the registration added by RegisterFunction; ProviderInstaller calls this on
			// rollback and on uninstall.
			CaoManagedProvControllerBase.RegasmUnregisterLocalServer(type);
		}

		#endregion

		#region 追加初期化処理
		/// <summary>
		/// Set from USERID in FinalConnect; when it is non-empty, each request sends it with
		/// _password as network credentials.
		/// </summary>
		private string _userId;
		private string _password;
		/// <summary>
		/// Set from APPKEY; when it is not null, it is added to every request URL as the first
		/// query parameter, and it takes precedence over USERID and PASSWORD.
		/// </summary>
		private string _appKey;
		/// <summary>
		/// Base address of the server, which ends in "/" once FinalConnect has run, so command
		/// paths can be appended directly.
		/// </summary>
		private string _url = String.Empty;

		/// <summary>
		/// Tracker and status ID-to-name lookups, refilled each time ExecuteGetTrackers or
		/// ExecuteGetStatuses runs, including the one run during FinalConnect.
		/// </summary>
		private Dictionary<int, string> _trackerMap = new Dictionary<int, string>();
		private Dictionary<int, string> _statusMap = new Dictionary<int, string>();

		/// <summary>
		/// 追加初期化処理
		/// </summary>
		/// <param name="bstrName">接続先名称</param>
		/// <param name="bstrOption">オプション文字列</param>
		protected override void FinalConnect(string bstrName, string bstrOption)
		{
			// URL is required and APPKEY is optional; USERID with PASSWORD is used only when
			// APPKEY is absent and both keys are present. If none of these are given, requests
			// carry no authentication.
			OptionStringParser optionStringParser = new OptionStringParser(bstrOption);

			// オプション文字列の checker
			if (!optionStringParser.ContainsKey("URL"))
			{
				//名前がない場合はE_FAILで抜ける
				throw new ArgumentException();
			}

			//接続先IPと識別番号。
			this._url = optionStringParser["URL"];
			// Appending the slash lets command paths join cleanly: a base ending in /redmine
			// becomes /redmine/, and the command projects.json then yields /redmine/projects.json.
			if (!this._url.EndsWith("/"))
			{
				this._url += "/";
			}
			if (optionStringParser.ContainsKey("APPKEY"))
			{
				// Redmineの個人設定の「APIアクセスキーを表示する」で取得できる値
				this._appKey = optionStringParser["APPKEY"];
			}
			else if (optionStringParser.ContainsKey("USERID") && optionStringParser.ContainsKey("PASSWORD"))
			{
				// Reached only when APPKEY is missing; if either USERID or PASSWORD is also
				// missing, neither field is set.
				this._userId = optionStringParser["USERID"];
				this._password = optionStringParser["PASSWORD"];
			}
			// Retrieve trackers and status names
			this.ExecuteGetTrackers(null, null);
			// Loading trackers and statuses here fills both lookup maps at connect time; a failed
			// request throws out of FinalConnect, so the connection fails along with it.
			this.ExecuteGetStatuses(null, null);
		}

		internal string ExecuteUploadFile(byte[] data)
		{
			// POST /uploads.json ファイルをサーバにアップロード
			// http://www.redmine.org/attachments/download/2063/redmine2.0_rest_api.pdf P.11 Page11
			UploadFileResultData resultData = this.ExecuteRequest<UploadFileResultData>("POST", @"uploads.json", null, data, "application/octet-stream");
			// The raw bytes are sent as application/octet-stream with no JSON wrapping, and the
			// token the server returns for the upload is handed back to the caller.
			return resultData.UploadResult.Token;
		}

		internal HttpWebResponse ExecuteSend(string method, string command, string options, JsonData postData)
		{
			// With null postData, no body is written and only the URL is sent; otherwise the
			// object's Serialize output is sent as UTF-8 JSON.
			byte[] data = null;
			if (postData != null)
			{
				string serializedData = postData.Serialize();
				data = System.Text.Encoding.UTF8.GetBytes(serializedData);
			}
			
			return ExecuteSend(method, command, options, data, "application/json");
		}

		internal T ExecuteRequest<T>(string method, string command, string options, JsonData postData)
		{
			// Handles the body the same way as the ExecuteSend overload above, but the reply is
			// parsed into T.
			byte[] data = null;
			if (postData != null)
			{
				string serializedData = postData.Serialize();
				data = System.Text.Encoding.UTF8.GetBytes(serializedData);
			}
			return ExecuteRequest<T>(method, command, options, data, "application/json");
		}

		internal HttpWebResponse ExecuteSend(string method, string command, string options, byte[] data, string contentType)
		{
			HttpWebRequest req;
			try
			{
				// The command is a path relative to _url, such as trackers.json or uploads.json.
				StringBuilder builder = new StringBuilder(this._url);
				builder.Append(command);

				// GetパラメータにAPIキーを付与して認証する場合
				char optionSign = '?';
				// The query is built as ?key=... followed by &options, or as ?options alone when
				// there is no key; for example, key k with options limit=25&offset=0 on
				// projects.json gives projects.json?key=k&limit=25&offset=0.
				if (this._appKey != null)
				{
					builder.Append(optionSign);
					builder.Append("key=");
					builder.Append(this._appKey);
					optionSign = '&';
				}
				// 他のオプションを末尾に接続する
				if (!string.IsNullOrEmpty(options))
				{
					builder.Append(optionSign);
					builder.Append(options);
				}
				req = WebRequest.Create(builder.ToString()) as HttpWebRequest;
				// Credentials are attached only when USERID was given; when an API key is used
				// instead, they are left unset.
				if (!string.IsNullOrEmpty(this._userId))
				{
					req.Credentials = new NetworkCredential(this._userId, this._password);
				}
				req.Method = method;
				// Content type and length are set before GetRequestStream, because HttpWebRequest
				// needs them before the body is written. GET requests pass null data and send no
				// body.
				if (data != null)
				{
					req.ContentType = contentType;
					req.ContentLength = data.Length;
					using (Stream stream = req.GetRequestStream())
					{
						stream.Write(data, 0, data.Length);
						stream.Flush();
					}
				}
				// GetResponse throws WebException for HTTP error status codes, which the handler
				// below turns into an error message when it can.
				return req.GetResponse() as HttpWebResponse;
			}
			catch(WebException ex)
			{
				// ProtocolError means the server answered with an error status, and its body is
				// read as an error list. If that parses, the messages are joined with commas into
				// one ArgumentException, so errors A and B give "A,B"; otherwise the original
				// exception is rethrown.
				if (ex.Status == WebExceptionStatus.ProtocolError)
				{
					ErrorData error = ReadError(ex);
					if (error == null)
					{
						throw;
					}
					throw new ArgumentException(String.Join(",", error.Errors));
				}
				// Connection failures, timeouts and other errors that are not HTTP errors pass
				// through unchanged.
				throw;
			}
		}

		/// <summary>
		/// Returns null when the error body is missing or is not valid ErrorData JSON, because
		/// every exception during parsing is swallowed; callers then rethrow the original
		/// WebException.
		/// </summary>
		private static ErrorData ReadError(WebException ex)
		{
			ErrorData error = null;
			DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(ErrorData));
			try
			{
				using (Stream stream = ex.Response.GetResponseStream())
				{
					error = (ErrorData)serializer.ReadObject(stream);
				}
			}
			catch { }
			return error;
		}

		internal T ExecuteRequest<T>(string method, string command, string options, byte[] data, string contentType)
		{
			HttpWebResponse response;
			try
			{
				// WebExceptions that ExecuteSend rethrew unchanged, and any raised while reading
				// the body, get the same protocol-error handling here.
				response = ExecuteSend(method, command, options, data, contentType);
				using (Stream stream = response.GetResponseStream())
				{
					// The data-contract serializer parses the reply body into T, so the DataMember
					// names in T must match the server's JSON keys.
					DataContractJsonSerializer resultSerializer = new DataContractJsonSerializer(typeof(T));
					return (T)resultSerializer.ReadObject(stream);
				}
			}
			catch(WebException ex)
			{
				if (ex.Status == WebExceptionStatus.ProtocolError)
				{
					ErrorData error = ReadError(ex);
					if (error == null)
					{
						throw;
					}
					throw new ArgumentException(String.Join(",", error.Errors));
				}
				throw;
			}
		}
		#endregion

		#region 終了処理

		/// <summary>
		/// 終了処理
		/// </summary>
		protected override void FinalDisconnect()
		{
		}

		#endregion

		#region 開放処理系
		/// <summary>
		/// マネージドオブジェクトの開放処理
		/// </summary>
		protected override void DisposeManagedObjects()
		{
		}
		/// <summary>
		/// 非マネージドオブジェクトの開放処理
		/// </summary>
		protected override void DisposeUnmanagedObjects()
		{
		}
		#endregion

		#endregion

		#region CAOコアが参照するプロパティ、メソッド
		/// <summary>
		/// このオブジェクトの属性
		/// 属性の詳細はManagedCaoProvEnums.csにあるATTRIB_～enumのビット指定要素を参照してください
		/// </summary>
		public override int Attribute
		{
			get
			{
				// No attribute bits are set.
				return 0;
			}
		}

		/// <summary>
		/// 任意のコマンド実行を行う
		/// </summary>
		/// <param name="command">コマンド名</param>
		/// <param name="data">コマンドに与える引数</param>
		/// <returns>コマンドの戻り値。返す値がないときはnullを返すこと</returns>
		protected override object FinalExecute(string command, object data)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// ヘルプファイル名とヘルプファイルサイズを指定された形式で返す
		/// </summary>
		public override string Help
		{
			get
			{
				// An empty string means there is no help file.
				return "";
			}
		}

		/// <summary>
		/// このCAOオブジェクトに属するすべてのCommandオブジェクトの名称を文字列の配列で取得する
		/// </summary>
		/// <param name="bstrOption">オプション文字列</param>
		/// <returns>Commandオブジェクト名称の配列</returns>
		public override object get_CommandNames(string bstrOption)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// このCAOオブジェクトに属するすべてのExtensionオブジェクトの名称を文字列の配列で取得する
		/// 属する拡張オブジェクトが無い場合は空の配列を返す
		/// </summary>
		/// <param name="bstrOption">オプション文字列</param>
		/// <returns>Extensionオブジェクト名称の配列</returns>
		public override object get_ExtensionNames(string bstrOption)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// このCAOオブジェクトに属するすべてのFileオブジェクトの名称を文字列の配列で取得する
		/// </summary>
		/// <param name="bstrOption">オプション文字列</param>
		/// <returns>Fileオブジェクト名称の配列</returns>
		public override object get_FileNames(string bstrOption)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// このCAOオブジェクトに属するすべてのRobotオブジェクトの名称を文字列の配列で取得する
		/// 属するロボットオブジェクトが無い場合は空の配列を返す
		/// </summary>
		/// <param name="bstrOption">オプション文字列</param>
		/// <returns>Commandオブジェクト名称の配列</returns>
		public override object get_RobotNames(string bstrOption)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// このCAOオブジェクトに属するすべてのTaskオブジェクトの名称を文字列の配列で取得する
		/// 属するタスクオブジェクトが無い場合は空の配列を返す
		/// </summary>
		/// <param name="bstrOption">オプション文字列</param>
		/// <returns>Taskオブジェクト名称の配列</returns>
		public override object get_TaskNames(string bstrOption)
		{
			throw new NotImplementedException("The method or operation is not implemented.");
		}

		/// <summary>
		/// このCAOオブジェクトに属するすべてのVariableオブジェクトの名称を文字列の配列で取得する
		/// 属する拡張オブジェクトが無い場合は空の配列を返す
		/// </summary>
		/// <param name="bstrOption">オプション文字列</param>
		/// <returns>Variableオブジェクト名称の配列</returns>
		public override object get_VariableNames(string bstrOption)
		{
			// Only names registered for ParentObjectType.Controller are returned; with the entries
			// added in InitializeSystemVariableMap, the array is empty.
			List<string> nameList = new List<string>();
			foreach (SystemVariableInfo s in systemVariableMap.Keys)
			{
				if (s.ParentObject == ParentObjectType.Controller)
				{
					nameList.Add(s.Name);
				}
			}
			return nameList.ToArray();
		}

		/// <summary>
		/// 新しいCommandオブジェクトを生成し，このCaoオブジェクトに結び付ける
		/// </summary>
		/// <param name="name">Command名</param>
		/// <param name="option">オプション</param>
		/// <returns>生成したCommandオブジェクト</returns>
		protected override CaoManagedProvCommandBase CreateCommand(string name, string option)
		{
			// Each Create method ignores the name and the option and returns a new child object of
			// the matching type.
			return new CaoManagedProvCommand();
		}

		/// <summary>
		/// 新しいExtensionオブジェクトを生成し、このControllerオブジェクトに結び付ける
		/// </summary>
		/// <param name="name">Extension名</param>
		/// <param name="option">オプション</param>
		/// <returns>生成したExtensionオブジェクト</returns>
		protected override CaoManagedProvExtensionBase CreateExtension(string name, string option)
		{
			return new CaoManagedProvExtension();
		}

		/// <summary>
		/// 新しいFileオブジェクトを生成し、このControllerオブジェクトに結び付ける
		/// </summary>
		/// <param name="name">File名</param>
		/// <param name="option">オプション</param>
		/// <returns>生成したFileオブジェクト</returns>
		protected override CaoManagedProvFileBase CreateFile(string name, string option)
		{
			return new CaoManagedProvFile();
		}

		/// <summary>
		/// 新しいRobotオブジェクトを生成し、このContorollerオブジェクトに結び付ける
		/// </summary>
		/// <param name="name">Robot名</param>
		/// <param name="option">オプション</param>
		/// <returns>生成したRobotオブジェクト</returns>
		protected override CaoManagedProvRobotBase CreateRobot(string name, string option)
		{
			return new CaoManagedProvRobot();
		}

		/// <summary>
		/// 新しいTaskオブジェクトを生成し、このContorollerオブジェクトに結び付ける
		/// </summary>
		/// <param name="name">Task名</param>
		/// <param name="option">オプション</param>
		/// <returns>生成したTaskオブジェクト</returns>
		protected override CaoManagedProvTaskBase CreateTask(string name, string option)
		{
			return new CaoManagedProvTask();
		}

		/// <summary>
		/// 新しいVariableオブジェクトを生成し，このCommandオブジェクトに結び付ける
		/// </summary>
		/// <param name="name">Variable名</param>
		/// <param name="option">オプション</param>
		/// <returns>生成したVariableオブジェクト</returns>
		protected override CaoManagedProvVariableBase CreateVariable(string name, string option)
		{
			return new CaoManagedProvVariable();
		}

		#endregion

		private object ExecuteGetProjects(string command, object param)
		{
			List<GetProjectData> projectList = new List<GetProjectData>();

			GetProjectListData getProjectListResult;
			// Projects are fetched in pages of 25, and the offset advances until it reaches the
			// server's TotalCount. For example, a TotalCount of 60 gives requests at offsets 0, 25
			// and 50, and then an offset of 75 ends the loop.
			int offset = 0;
			do
			{
				// GET /projects.json プロジェクトの一覧を取得する
				// リクエストパラメータ
				// http://www.redmine.org/projects/redmine/wiki/Rest_api Resource Projects [#Listing-projects]
				getProjectListResult = this.ExecuteRequest<GetProjectListData>("GET", "projects.json", String.Format("limit={0}&offset={1}", 25, offset), null);
				// A page without a Projects list adds nothing but does not stop the loop; only a
				// null result or an offset that reaches TotalCount ends it.
				if (getProjectListResult != null && getProjectListResult.Projects != null)
				{
					projectList.AddRange(getProjectListResult.Projects);
				}
				offset += 25;
			}
			while (getProjectListResult != null && offset < getProjectListResult.TotalCount);

			List<object> objList = new List<object>();
			foreach (GetProjectData projectData in projectList)
			{
				// Each project becomes a two-element object array of ID then Name, the same shape
				// ToFieldListResultData gives trackers, statuses and categories.
				objList.Add(new object[] { projectData.ID, projectData.Name });
			}

			return objList.ToArray();
		}

		private object ToFieldListResultData(List<FieldData> fieldList)
		{
			List<object> objList = new List<object>();
			foreach (FieldData fieldData in fieldList)
			{
				// For example, a field with ID 1 and name Bug becomes the array {1, "Bug"}.
				objList.Add(new object[] { fieldData.ID, fieldData.Name });
			}
			return objList.ToArray();
		}

		private void CreateObjectMap(List<FieldData> fieldList, Dictionary<int, string> map)
		{
			// Clearing first drops entries the server no longer returns; if two items share an ID,
			// the later one's name wins.
			map.Clear();
			foreach (FieldData fieldData in fieldList)
			{
				map[fieldData.ID] = fieldData.Name;
			}
		}

		private object ExecuteGetTrackers(string command, object param)
		{
			TrackerListData trackerListObj = this.ExecuteRequest<TrackerListData>("GET", "trackers.json", null, null);
			// Both the command form and the call made at connect time refresh _trackerMap as a
			// side effect, and ExecuteGetStatuses does the same for _statusMap.
			CreateObjectMap(trackerListObj.Trackers, this._trackerMap);
			return ToFieldListResultData(trackerListObj.Trackers);
		}

		private object ExecuteGetStatuses(string command, object param)
		{
			StatusListData statusListObj = this.ExecuteRequest<StatusListData>("GET", "issue_statuses.json", null, null);
			CreateObjectMap(statusListObj.Statuses, this._statusMap);
			return ToFieldListResultData(statusListObj.Statuses);
		}

		private object ExecuteGetCategories(string command, object param)
		{
			// The command form passes no map, so only the result array is built.
			return ExecuteGetCategories( command, param, null );
		}
		internal object ExecuteGetCategories(string command, object param, Dictionary<int, string> categoryMap)
		{
			// param is formatted into the path, so project 3 gives
			// projects/3/issue_categories.json and a null param leaves that segment empty; a
			// non-null categoryMap is also refilled with the results.
			CategoryListData listObj = this.ExecuteRequest<CategoryListData>("GET", String.Format("projects/{0}/issue_categories.json", param), null, null);
			if (categoryMap != null)
			{
				CreateObjectMap(listObj.Categories, categoryMap);
			}
			return ToFieldListResultData(listObj.Categories);
		}
	}
}
