/*
 * Implements a variable that is either a registered system variable or, under an Extension parent,
 * a user variable bound to a custom field ID. FinalInitialize decides which one it is. A name
 * found in the controller's static systemVariableMap for this parent type stays a system variable;
 * otherwise the CustomFieldID option is read, registered with the extension and stored in
 * _fieldId. Value then routes on a leading "@" in the name: system reads and writes go to the
 * extension's GetVariableValue/PutVariableValue, and user ones go to
 * GetCustomFieldData/PutCustomFieldData. Disposal unregisters the custom field that initialization
 * registered.
 */
using System;
using System.Runtime.InteropServices;

using ORiN2.CAO.Provider;
using ORiN2.CAO.Provider.Utility;
using ORiN2.ManagedCaoProvBase;

namespace CaoProv.Redmine.Issues
{
    [Serializable]
    [ComVisible(false)]
    public class CaoManagedProvVariable : CaoManagedProvVariableBase
    {
        /// <summary>
        /// Set only for custom-field variables; null marks a system variable and tells
        /// DisposeUnmanagedObjects there is nothing to unregister.
        /// </summary>
        private int? _fieldId = null;

        protected override void FinalInitialize(string bstrName, string bstrOption, CaoManagedProvBase parent)
        {
            // The key combines parent type and name, so the same name can be a system variable
            // under one parent and not under another. GetObjectType throws
            // InvalidOperationException for an unknown parent before any lookup.
            var si = new SystemVariableInfo(GetObjectType(), Name);
            if (CaoManagedProvController.systemVariableMap.ContainsKey(si))
            {
                return;
            }

            // Only an Extension parent can host user variables; any other parent with an
            // unregistered name gets NotImplementedException.
            if (parent is CaoManagedProvExtension)
            {
                var ops = new OptionStringParser(bstrOption);
                //ユーザー魂はCustomFieldIDにするしかないだろう。
                if (!ops.ContainsKey("CustomFieldID"))
                {
                    // A missing CustomFieldID fails initialization before anything is registered.
                    throw new ArgumentException();
                }
                // Convert.ToInt32 throws on text that is not an integer or is outside Int32 range;
                // a value of "12" yields 12. Registration happens before _fieldId is stored, so if
                // RegistCustomField throws, disposal will not try to unregister.
                var id = Convert.ToInt32(ops["CustomFieldID"]);
                ((CaoManagedProvExtension)parent).RegistCustomField(id);
                _fieldId = id;
            }
            else
            {
                throw new NotImplementedException("The method or operation is not implemented.");
            }
        }

        protected override void DisposeManagedObjects()
        {
        }

        protected override void DisposeUnmanagedObjects()
        {
            // Undoes RegistCustomField from FinalInitialize. The cast holds because _fieldId is
            // only set when the parent was an Extension.
            if (_fieldId != null)
            {
                ((CaoManagedProvExtension)Parent).UnregistCustomField((int)_fieldId);
            }
        }

        public override int Attribute
        {
            get
            {
                return 0;
            }
        }

        public override string Help
        {
            get
            {
                return "";
            }
        }

        public override int Microsecond
        {
            get { throw new NotImplementedException("The method or operation is not implemented."); }
        }

        public override object Value
        {
            get
            {
                object obj = null;
                // The "@" prefix alone picks the path; the map lookup in GetSystemVariableInfo
                // then confirms that the system variable exists.
                if (Name.StartsWith("@"))
                {
                    obj = GetSystemVariableValue();
                }
                else
                {
                    obj = GetUserVariableValue();
                }

                // The conversion applies to both paths; the setter passes values through
                // unchanged.
                return ManagedCaoProvUtility.ConvertDecimalToCy(obj);
            }
            set
            {
                if (Name.StartsWith("@"))
                {
                    PutSystemVariableValue(value);
                }
                else
                {
                    PutUserVariableValue(value);
                }
            }
        }

        
        /// <summary>
        /// Maps the runtime type of Parent to the enum used in SystemVariableInfo keys; the checks
        /// run in order and the first match wins.
        /// </summary>
        private ParentObjectType GetObjectType()
        {
            if (Parent is CaoManagedProvController)
            {
                return ParentObjectType.Controller;
            }
            if (Parent is CaoManagedProvTask)
            {
                return ParentObjectType.Task;
            }
            if (Parent is CaoManagedProvRobot)
            {
                return ParentObjectType.Robot;
            }
            if (Parent is CaoManagedProvExtension)
            {
                return ParentObjectType.Extension;
            }
            if (Parent is CaoManagedProvFile)
            {
                return ParentObjectType.File;
            }
            throw new InvalidOperationException();
        }

        private SystemVariableInfo GetSystemVariableInfo()
        {
            var si = new SystemVariableInfo(GetObjectType(), Name);
            // A name not registered for this parent type throws here, so only map entries reach
            // the callers' switch statements.
            if (!CaoManagedProvController.systemVariableMap.ContainsKey(si))
            {
                throw new NotImplementedException();
            }

            return si;
        }

        private object GetSystemVariableValue()
        {
            var si = GetSystemVariableInfo();
            // Names are upper-cased before being passed on, so "@abc" reaches the extension as
            // "@ABC".
            var name = si.Name.ToUpper();

            bool hasNotExec = false;
            object obj = null;

            // Only an Extension parent is served; every other parent type sets hasNotExec and ends
            // in NotImplementedException after the switch.
            switch (si.ParentObject)
            {
                case ParentObjectType.Controller:
                    {
                        hasNotExec = true;
                        break;
                    }
                case ParentObjectType.Extension:
                    {
                        obj = ((CaoManagedProvExtension)Parent).GetVariableValue(name);
                        break;
                    }
                case ParentObjectType.File:
                    {
                        hasNotExec = true;
                        break;
                    }
                case ParentObjectType.Robot:
                    {
                        hasNotExec = true;
                        break;
                    }
                case ParentObjectType.Task:
                    {
                        hasNotExec = true;
                        break;
                    }
                default:
                    {
                        hasNotExec = true;
                        break;
                    }
            }
            if (hasNotExec)
            {
                throw new NotImplementedException();
            }

            return obj;
        }

        private object GetUserVariableValue()
        {
            // Casting _fieldId to int throws InvalidOperationException when it is null, so this
            // path needs a variable that was initialized with a CustomFieldID.
            return ((CaoManagedProvExtension)Parent).GetCustomFieldData((int)_fieldId);
        }

        private void PutSystemVariableValue(object value)
        {
            var si = GetSystemVariableInfo();
            // Upper-cased the same way as in GetSystemVariableValue, so reads and writes address
            // the same extension key.
            var name = si.Name.ToUpper();

            bool hasNotExec = false;
            switch (si.ParentObject)
            {
                case ParentObjectType.Controller:
                    {
                        hasNotExec = true;
                        break;
                    }
                case ParentObjectType.Extension:
                    {
                        ((CaoManagedProvExtension)Parent).PutVariableValue(name, value);
                        break;
                    }
                case ParentObjectType.File:
                    {
                        hasNotExec = true;
                        break;
                    }
                case ParentObjectType.Robot:
                    {
                        hasNotExec = true;
                        break;
                    }
                case ParentObjectType.Task:
                    {
                        hasNotExec = true;
                        break;
                    }
                default:
                    {
                        hasNotExec = true;
                        break;
                    }
            }
            if (hasNotExec)
            {
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Writes to the custom field registered in FinalInitialize; the value is passed as given,
        /// with no counterpart to the getter's decimal conversion.
        /// </summary>
        private void PutUserVariableValue(object value)
        {
            ((CaoManagedProvExtension)Parent).PutCustomFieldData((int)_fieldId, value);
        }
    }
}
