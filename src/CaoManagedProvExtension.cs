/*
 * Holds one issue as two copies: the last state fetched from the server, and a set of pending
 * edits. Every write goes to the pending copy, and most reads prefer it over the fetched values.
 * FinalInitialize has to run first, since it binds the parent controller that sends every request,
 * loads an existing issue or starts a blank one from the option string, and registers the command
 * names. Apply turns queued attachments into upload tokens, then POSTs a new issue or PUTs the
 * pending edits and reloads. Afterwards the pending copy starts empty again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ORiN2.CAO.Provider.Utility;
using System.Runtime.InteropServices;
using ORiN2.ManagedCaoProvBase;

namespace CaoProv.Redmine.Issues
{
    [ComVisible(false)]
    [Serializable]
    public class CaoManagedProvExtension : CaoManagedProvExtensionBase
    {
        /// <summary>
        /// Both are replaced by LoadIssueData or ResetData during FinalInitialize. _getData mirrors
        /// the server copy, and _updateData holds only the fields changed since then.
        /// </summary>
        GetData _getData = new GetData { Issue = new GetIssueData() };
        UploadData _updateData = new UploadData { Issue = new UploadIssueData() };
        /// <summary>
        /// True while the issue has no server copy yet; it makes Apply choose POST instead of PUT.
        /// </summary>
        bool _isNew = true;

        /// <summary>
        /// Controller that performs every HTTP request, upload and category lookup for this object.
        /// </summary>
        CaoManagedProvController _parent;

        /// <summary>
        /// Set by each successful write or attachment registration and cleared by a completed
        /// Apply. It lets Apply skip an existing issue that has no changes.
        /// </summary>
        bool _updated;

        /// <summary>
        /// Custom field ids currently registered; a second registration of the same id is rejected.
        /// </summary>
        HashSet<int> _usingCustomFieldId = new HashSet<int>();

        protected override void FinalInitialize(string bstrName, string bstrOption, CaoManagedProvBase parent)
        {
            // Any parent other than the controller type fails here, because every request goes
            // through it.
            _parent = parent as CaoManagedProvController;
            if (_parent == null)
                throw new NotImplementedException();

            // IssueID takes precedence: if both keys are given, the existing issue is loaded and
            // the project key is ignored. With neither key, ArgumentException is thrown.
            var opt = new OptionStringParser(bstrOption);
            if (opt.ContainsKey("IssueID"))
            {
                LoadIssueData(Convert.ToInt32(opt["IssueID"]));
            }
            else if (opt.ContainsKey("ProjectID"))
            {
                ResetData(Convert.ToInt32(opt["ProjectId"]));
            }
            else
                throw new ArgumentException();

            // Each command name maps to a handler below, and each handler receives the command
            // string and the raw parameter.
            RegistExecuteFunction("Apply", ExecuteApply);
            RegistExecuteFunction("Reload", ExecuteLoad);
            RegistExecuteFunction("CreateNew", ExecuteCreateNew);
            RegistExecuteFunction("GetCustomFields", ExecuteGetCustomFields);
            RegistExecuteFunction("RegistAttachmentFile", ExecuteRegistAttachmentFile);
        }

        void LoadIssueData(int issueId)
        {
            // The GET runs before the pending copy is cleared, so a failed request leaves both
            // copies as they were.
            _getData = _parent.ExecuteRequest<GetData>("GET", string.Format("issues/{0}.json", issueId), null, null);

            // Any unsaved edits are dropped here, so after a load every read shows pure server
            // values.
            _updateData = new UploadData
            {
                Issue = new UploadIssueData
                {
                }
            };

            _isNew = false;
        }

        void ResetData(int projectId)
        {
            // The category lookup for the project runs before any state changes, so a failure
            // leaves the current issue intact.
            _parent.ExecuteGetCategories(null, projectId, null);

            // The fetched copy becomes an empty issue, so ID, dates and names read back as null
            // until the first Apply.
            _getData = new GetData
            {
                Issue = new GetIssueData
                {
                }
            };

            // Only the project is seeded in the pending copy, so the first POST carries it.
            _updateData = new UploadData
            {
                Issue = new UploadIssueData
                {
                    ProjectId = projectId,
                }
            };

            _isNew = true;
        }

        /// <summary>
        /// Chooses between the pending id and the fetched id. An untouched pending value (no value,
        /// not reset) falls back to the fetched field's ID, a pending value wins, and a pending
        /// value reset to nothing yields null. Example: with fetched tracker 2, a pending 5 returns
        /// 5, while a cleared pending value returns null rather than 2.
        /// </summary>
        object GetId<T>(ResetableValue<T> id, FieldData data) where T: struct
        {
            if (id == null || !id.HasValue && !id.IsReset)
            {
                if (data != null)
                    return data.ID;

                return null;
            }

            if (id.HasValue)
                return id.Value;

            return null;
        }

        /// <summary>
        /// Returns the fetched name only while the pending id is untouched. Once an id has been
        /// put, even the same number, no name is known.
        /// </summary>
        object GetName<T>(ResetableValue<T> id, FieldData data) where T: struct
        {
            if (id == null || !id.HasValue && !id.IsReset)
            {
                if (data != null)
                    return data.Name;

                return null;
            }

            // IDをリセットした場合は必ず名前は取れないので、いつでもnull
            return null;
        }

        /// <summary>
        /// Follows the same rule as GetId, but the fallback is a nullable fetched field such as a
        /// date or a ratio.
        /// </summary>
        object GetValue<T>(ResetableValue<T> value, T? data) where T : struct
        {
            if (value == null || !value.HasValue && !value.IsReset)
            {
                return data;
            }

            if (value.HasValue)
                return value.Value;

            return null;
        }
        internal object GetVariableValue(string varName)
        {
            object result = null;

            // ID, author, creation time and update time come only from the fetched copy, since no
            // pending field exists for them; the author passes null as its pending value. Subject
            // and description use ??, so a pending empty string overrides the fetched text, but a
            // null pending value falls back to it.
            if (varName == VariableNames.ISSUE_ID.ToUpper())
                result = _getData.Issue.ID;
            else if (varName == VariableNames.PROJECT_NAME.ToUpper())
                result = GetName(_updateData.Issue.ProjectId, _getData.Issue.Project);
            else if (varName == VariableNames.PROJECT_ID.ToUpper())
                result = GetId(_updateData.Issue.ProjectId, _getData.Issue.Project);
            else if (varName == VariableNames.TRACKER_ID.ToUpper())
                result = GetId(_updateData.Issue.TrackerId, _getData.Issue.Tracker);
            else if (varName == VariableNames.TRACKER_NAME.ToUpper())
                result = GetName(_updateData.Issue.TrackerId, _getData.Issue.Tracker);
            else if (varName == VariableNames.STATUS_ID.ToUpper())
                result = GetId(_updateData.Issue.StatusId, _getData.Issue.Status);
            else if (varName == VariableNames.STATUS_NAME.ToUpper())
                result = GetName(_updateData.Issue.StatusId, _getData.Issue.Status);
            else if (varName == VariableNames.PRIORITY_ID.ToUpper())
                result = GetId(_updateData.Issue.PriorityId, _getData.Issue.Priority);
            else if (varName == VariableNames.PRIORITY_NAME.ToUpper())
                result = GetName(_updateData.Issue.PriorityId, _getData.Issue.Priority);
            else if (varName == VariableNames.AUTHOR_NAME.ToUpper())
                result = GetName<int>(null, _getData.Issue.Author);
            else if (varName == VariableNames.AUTHOR_ID.ToUpper())
                result = GetId<int>(null, _getData.Issue.Author);
            else if (varName == VariableNames.ASSIGNED_TO_ID.ToUpper())
                result = GetId(_updateData.Issue.AssignedToId, _getData.Issue.AssignedTo);
            else if (varName == VariableNames.ASSIGNED_TO_NAME.ToUpper())
                result = GetName(_updateData.Issue.AssignedToId, _getData.Issue.AssignedTo);
            else if (varName == VariableNames.CATEGORY_ID.ToUpper())
                result = GetId(_updateData.Issue.CategoryId, _getData.Issue.Category);
            else if (varName == VariableNames.CATEGORY_NAME.ToUpper())
                result = GetName(_updateData.Issue.CategoryId, _getData.Issue.Category);
            else if (varName == VariableNames.PARENT_ISSUE_ID.ToUpper())
                result = GetId(_updateData.Issue.ParentId, _getData.Issue.Parent);
            else if (varName == VariableNames.SUBJECT.ToUpper())
                result = _updateData.Issue.Subject ?? _getData.Issue.Subject;
            else if (varName == VariableNames.DESCRIPTION.ToUpper())
                result = _updateData.Issue.Description ?? _getData.Issue.Description;
            else if (varName == VariableNames.START_DATE.ToUpper())
                result = GetValue(_updateData.Issue.StartDate, _getData.Issue.StartDate);
            else if (varName == VariableNames.DUE_DATE.ToUpper())
                result = GetValue(_updateData.Issue.DueDate, _getData.Issue.DueDate);
            else if (varName == VariableNames.DONE_RATIO.ToUpper())
            {
                // As with the other scalar fields, a pending ratio reset to null reads as null
                // rather than as the fetched ratio.
                result = GetValue(_updateData.Issue.DoneRatio, _getData.Issue.DoneRatio);
            }
            else if (varName == VariableNames.ESTIMATED_HOURS.ToUpper())
                result = GetValue(_updateData.Issue.EstimatedHours, _getData.Issue.EstimatedHours);
            else if (varName == VariableNames.CREATED_ON.ToUpper())
                result = _getData.Issue.CreatedOn;
            else if (varName == VariableNames.UPDATED_ON.ToUpper())
                result = _getData.Issue.UpdatedOn;
            else if (varName == VariableNames.IS_NEW_ISSUE.ToUpper())
                result = _isNew;
            else
                throw new NotImplementedException();

            return result;
        }

        /// <summary>
        /// Marks the value as touched in every successful case, so GetId and GetValue stop falling
        /// back. Null clears the value; anything else is converted to T, for example the string "7"
        /// to int 7. A failed conversion throws before IsReset is set, which leaves the value as it
        /// was.
        /// </summary>
        void SetResetableValue<T>(ResetableValue<T> obj, Object value) where T: struct
        {
            if (value == null)
                obj.RawValue = null;
            else
                obj.Value = (T)Convert.ChangeType(value, typeof(T));

            obj.IsReset = true;
        }

        /// <summary>
        /// Writes only to the pending copy and contacts the server only for the project's
        /// categories. Read-only names, such as the name fields, author, ID and timestamps, reach
        /// the final branch and throw.
        /// </summary>
        internal void PutVariableValue(string varName, object val)
        {
            if (varName == VariableNames.PROJECT_ID.ToUpper())
            {
                // Categories for the new project are fetched before the id is stored, so a failed
                // lookup leaves the project unchanged.
                _parent.ExecuteGetCategories(null, val, null);
                SetResetableValue(_updateData.Issue.ProjectId, val);
            }
            else if (varName == VariableNames.TRACKER_ID.ToUpper())
                SetResetableValue(_updateData.Issue.TrackerId, val);
            else if (varName == VariableNames.STATUS_ID.ToUpper())
                SetResetableValue(_updateData.Issue.StatusId, val);
            else if (varName == VariableNames.PRIORITY_ID.ToUpper())
            {
                // Priority cannot be cleared: a null value is refused, unlike the other id fields.
                if (val == null)
                    throw new ArgumentException();
                SetResetableValue(_updateData.Issue.PriorityId, val);
            }
            else if (varName == VariableNames.ASSIGNED_TO_ID.ToUpper())
                SetResetableValue(_updateData.Issue.AssignedToId, val);
            else if (varName == VariableNames.CATEGORY_ID.ToUpper())
                SetResetableValue(_updateData.Issue.CategoryId, val);
            else if (varName == VariableNames.PARENT_ISSUE_ID.ToUpper())
                SetResetableValue(_updateData.Issue.ParentId, val);
            else if (varName == VariableNames.SUBJECT.ToUpper())
                _updateData.Issue.Subject = Convert.ToString(val);
            else if (varName == VariableNames.DESCRIPTION.ToUpper())
                _updateData.Issue.Description = Convert.ToString(val);
            else if (varName == VariableNames.START_DATE.ToUpper())
                SetResetableValue(_updateData.Issue.StartDate, val);
            else if (varName == VariableNames.DUE_DATE.ToUpper())
                SetResetableValue(_updateData.Issue.DueDate, val);
            else if (varName == VariableNames.DONE_RATIO.ToUpper())
            {
                SetResetableValue(_updateData.Issue.DoneRatio, val);
            }
            else if (varName == VariableNames.ESTIMATED_HOURS.ToUpper())
                SetResetableValue(_updateData.Issue.EstimatedHours, val);
            else
                throw new NotImplementedException();

            // Reached only after a recognised name was stored; an exception above leaves the flag
            // as it was.
            _updated = true;
        }

        /// <summary>
        /// Keeps one pending entry per field id. The list is created on first use, and a repeated
        /// put overwrites that entry's value, stored in its string form.
        /// </summary>
        internal void PutCustomFieldData(int fieldId, object val)
        {
            if (_updateData.Issue.CustomFields == null)
                _updateData.Issue.CustomFields = new List<CustomFieldData>();
            var cf = _updateData.Issue.CustomFields.Find(x => x.ID == fieldId);
            if (cf == null)
            {
                cf = new CustomFieldData { ID = fieldId };
                _updateData.Issue.CustomFields.Add(cf);
            }
            cf.Value = Convert.ToString(val);
            _updated = true;
        }

        /// <summary>
        /// Returns the pending value first, then the fetched value, then null. Example: field 4
        /// fetched as "a" and put as "b" returns "b", while a field never fetched nor put returns
        /// null.
        /// </summary>
        internal object GetCustomFieldData(int fieldId)
        {
            CustomFieldData cf = null;
            if (_updateData.Issue.CustomFields == null)
            {
                if (_getData.Issue.CustomFields != null)
                    cf = _getData.Issue.CustomFields.Find(x => x.ID == fieldId);

            }
            else
            {
                cf = _updateData.Issue.CustomFields.Find(x => x.ID == fieldId);
                if (cf == null && _getData.Issue.CustomFields != null)
                    cf = _getData.Issue.CustomFields.Find(x => x.ID == fieldId);
            }
            if (cf != null)
                return cf.Value;
            return null;
        }

        /// <summary>
        /// Registering an id that is already in use throws ArgumentException, while unregistering
        /// an unknown id does nothing.
        /// </summary>
        internal void RegistCustomField(int fieldId)
        {
            if (_usingCustomFieldId.Contains(fieldId))
                throw new ArgumentException();
            _usingCustomFieldId.Add(fieldId);
        }

        internal void UnregistCustomField(int fieldId)
        {
            _usingCustomFieldId.Remove(fieldId);
        }

        object ExecuteApply(string command, object param)
        {
            // An existing issue with no edits and no note text is left alone, with no request
            // sent. A new issue is always POSTed. A non-empty param forces a PUT even when nothing
            // else changed.
            if (!_isNew && !_updated && string.IsNullOrEmpty(Convert.ToString(param)))
                return null;

            // Each queued file is uploaded first to obtain a token. The tokens travel with the
            // issue in the same request. A file leaves the queue once its token is kept, so an
            // Apply that failed uploads only the rest and sends each token once when called again.
            if (_updateData.Issue.UploadInfoList != null)
            {
                // Iterating over a copy lets each file be removed from the real list inside the
                // loop.
                foreach(var uploadInfo in _updateData.Issue.UploadInfoList.ToList())
                {
                    string token = _parent.ExecuteUploadFile(uploadInfo.Data);
                    if (_updateData.Issue.Uploads == null)
                        _updateData.Issue.Uploads = new List<UploadFileData>();
                    _updateData.Issue.Uploads.Add(new UploadFileData
                    {
                        Token = token,
                        Filename = uploadInfo.Filename,
                        Description = uploadInfo.Description,
                        ContentType = uploadInfo.ContentType,
                    });
                    _updateData.Issue.UploadInfoList.Remove(uploadInfo);
                }
            }

            // For a new issue, the POST response becomes the fetched copy and supplies the ID that
            // later PUTs use. The param is not sent as a note here.
            if (_isNew)
            {
                _getData = _parent.ExecuteRequest<GetData>("POST", "issues.json", string.Empty, _updateData);

                _updateData = new UploadData
                {
                    Issue = new UploadIssueData
                    {
                    }
                };
                _isNew = false;
            }
            else
            {
                // A null param sends no note; any other value is sent in its string form.
                if (param != null)
                    _updateData.Issue.Notes = Convert.ToString(param);
                _parent.ExecuteSend("PUT", string.Format("issues/{0}.json", _getData.Issue.ID), string.Empty, _updateData);

                // Reloading replaces the fetched copy with the server's state and clears the
                // pending edits, including the note and upload tokens just sent.
                LoadIssueData(_getData.Issue.ID.Value);
            }
            // Reached only after the request succeeded; if a request throws, _updated and the
            // pending edits stay for another try.
            _updated = false;

            return null;
        }

        object ExecuteLoad(string command, object param)
        {
            // Discards pending edits; the parameter must convert to an issue id.
            LoadIssueData(Convert.ToInt32(param));

            return null;
        }

        object ExecuteCreateNew(string command, object param)
        {
            // Starts a blank issue in the project given by the parameter, dropping the current
            // issue and its edits.
            ResetData(Convert.ToInt32(param));

            return null;
        }

        /// <summary>
        /// Lists only the fetched custom fields, so values put since the last load are absent. Each
        /// entry is an array of ID, name and value, and the result is empty when there are no
        /// fields.
        /// </summary>
        object ExecuteGetCustomFields(string command, object param)
        {
            var fields = new List<object>();
            if (_getData.Issue.CustomFields != null)
            {
                foreach (var f in _getData.Issue.CustomFields)
                {
                    fields.Add(new object[] { f.ID, f.Name, f.Value} );
                }
            }
            return fields.ToArray();
        }

        /// <summary>
        /// Queues a file for the next Apply. The parameter array holds 2 to 4 items: the data
        /// bytes, the file name, an optional description and an optional content type.
        /// </summary>
        object ExecuteRegistAttachmentFile(string command, object param)
        {
            var array = param as Array;
            if (array == null)
                throw new ArgumentException();
            if (array.Length < 2 || array.Length > 4)
                throw new ArgumentException();
            var data = array.GetValue(0) as byte[];
            if (data == null)
                throw new ArgumentException();
            var filename = array.GetValue(1) as string;
            if (filename == null)
                throw new ArgumentException();

            string desc = null;
            if (array.Length > 2)
            {
                desc = array.GetValue(2) as string;
                // A missing, empty or non-string description is stored as null.
                if (string.IsNullOrEmpty(desc))
                    desc = null;
            }
            else
                desc = null;

            string type = null;
            // A given content type must be a string; without one, the type is derived from the
            // file name.
            if (array.Length > 3)
            {
                type = array.GetValue(3) as string;
                if (type == null)
                    throw new ArgumentException();
            }
            else
                type = Utilities.GetContentType(filename);

            if (_updateData.Issue.UploadInfoList == null)
                _updateData.Issue.UploadInfoList = new List<UploadInfo>();

            _updateData.Issue.UploadInfoList.Add
                (new UploadInfo
                 {
                     Data = data,
                     Filename = filename,
                     Description = desc,
                     ContentType = type,
                 }
                );

            // Queuing counts as an edit, so Apply on an existing issue sends a request even with
            // no other changes.
            _updated = true;
            return null;
        }

        protected override void DisposeManagedObjects()
        {
        }

        protected override void DisposeUnmanagedObjects()
        {
        }

        #region CaoManagedProvExtensionBase abstract members
        /// <summary>
        /// Attributeプロパティの呼び出し時に呼び出されます。
        /// プロパティはシステム変数のための情報を返します。
        /// システム変数はCAOプロバイダが動作の為に使用することが出来る変数です。
        /// </summary>
        /// <remarks>プロパティはシステム変数ID(Attribute)を返します。
        /// システム変数IDに関する詳細については、ORiN2 CAO Providerユーザーズガイド(Utility Toolの部分)
        /// を参照してください。
        /// </remarks>
        public override int Attribute
        {
            get
            { throw new NotImplementedException("The method or operation is not implemented."); }
        }

        /// <summary>
        /// FinalExecuteメソッドの呼び出し時に呼び出されます。
        /// 他のクラスで実装しているメソッドに関しては、記載を省略しています。
        /// </summary>
        /// <param name="bstrCommand">CAOのSendRecvメソッドに渡された文字列</param>
        /// <param name="vntParam">CAOのSendRecvメソッドに渡されたコマンド引数</param>
        /// <returns>コマンドの実行結果</returns>
        /// <remarks>コマンドを示す文字列はCAOのSendRecvメソッドに指定された文字列そのままです。ExecuteメソッドではOption情報を
        /// コマンド名から取り除くため、コマンドの解析に関してはExecuteメソッドを呼ぶのではなく、FinalExecuteメソッドの
        /// 呼び出し処理を行います。</remarks>
        protected override object FinalExecute(string bstrCommand, object vntParam)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        /// <summary>
        /// Helpプロパティの呼び出し時に呼び出されます。
        /// プロパティはヘルプ情報を返します。
        /// </summary>
        /// <remarks>ヘルプ情報には、拡張CAOオブジェクトに提供するヘルプ情報(当クラスにおける実装)、
        /// 各拡張CAOオブジェクトが持つ変数に関するヘルプ情報、Executeメソッドからコールすることのできる
        /// コマンドに関するヘルプ情報があります。</remarks>
        public override string Help
        {
            get
            {
                throw new NotImplementedException("The method or operation is not implemented.");
            }
        }

        /// <summary>
        /// IDプロパティの呼び出し時に呼び出されます。
        /// プロパティ設定時は、システム変数ID(Attribute)以外の方法で
        /// CAOオブジェクトのID番号が渡されます。
        /// プロパティ取得時は、CAOオブジェクトのID番号を
        /// 指定された型(IDのゲッターに定義されています)で返します。
        /// </summary>
        /// <remarks>Attribute属性の方と合わせて読んでください。</remarks>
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
        /// VariableNamesプロパティの呼び出し時に呼び出されます
        /// プロパティは、拡張CAOオブジェクトが持つ、変数名の情報を返します。
        /// 変数についての詳細は、ORiN2 CAO Providerユーザーズガイド(CAO変数の仕様)
        /// を参照してください。
        /// </summary>
        /// <param name="bstrOption">変数の情報を取得するために必要なオプション文字列</param>
        /// <returns>変数名の配列</returns>
        /// <remarks>変数名の定義では、ツリー構造によって名前空間を区別することが出来ます。
        /// 複雑な構造を持つCAOプロバイダを提供する場合は、ツリー構造を明確に定義しておくのが良いでしょう。
        /// 1つのRobot型CAOオブジェクトに対して、複数の変数名が定義されサポートされます。
        /// </remarks>
        public override object get_VariableNames(string bstrOption)
        {
            // Lists only the names whose entry in the controller's shared map is owned by the
            // extension; the option string is not consulted.
            var varNames = new List<string>();
            foreach (var n in CaoManagedProvController.systemVariableMap)
            {
                if (n.Key.ParentObject != ParentObjectType.Extension)
                    continue;

                varNames.Add(n.Key.Name);
            }
            return varNames.ToArray();
        }

        /// <summary>
        /// IDが指定されたCAO変数のオブジェクトを作成し返します。
        /// CAOフレームワークから呼び出されます。
        /// </summary>
        /// <returns>IDが指定されたCAO変数のオブジェクト</returns>
        protected override  CaoManagedProvVariableBase CreateVariable(string name, string option)
        {
            // Returns the same variable type for every name and option; no name check happens when
            // a variable is created.
            return new CaoManagedProvVariable();
        }

        #endregion
    }
}
