/*
 * Represents a file object in the provider's CAO tree. Its one working query, get_VariableNames,
 * filters the controller's static systemVariableMap down to entries whose parent type is File and
 * returns their names. The two factory overrides hand back fresh CaoManagedProvFile and
 * CaoManagedProvVariable instances for child objects. The class declares no fields, so both
 * dispose overrides have nothing to release.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using ORiN2.CAO.Provider;
using ORiN2.ManagedCaoProvBase;

namespace CaoProv.Redmine.Issues
{
    /// <summary>
    /// ComVisible(false) keeps this managed type out of COM type exposure.
    /// </summary>
    [Serializable]
    [ComVisible(false)]
    public class CaoManagedProvFile : CaoManagedProvFileBase
    {
        protected override void FinalInitialize(string bstrName, string bstrOption, CaoManagedProvBase parent)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        /// <summary>
        /// Empty because the class declares no fields, so there is nothing managed to dispose.
        /// </summary>
        protected override void DisposeManagedObjects()
        {
        }

        protected override void DisposeUnmanagedObjects()
        {
        }

        public override int Attribute
        {
            get { throw new NotImplementedException("The method or operation is not implemented."); }
        }

        public override void Copy(string bstrName, string bstrOption)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        public override object DateCreated
        {
            get { throw new NotImplementedException("The method or operation is not implemented."); }
        }

        public override object DateLastAccessed
        {
            get { throw new NotImplementedException("The method or operation is not implemented."); }
        }

        public override object DateLastModified
        {
            get { throw new NotImplementedException("The method or operation is not implemented."); }
        }

        public override void Delete(string bstrOption)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        protected override object FinalExecute(string bstrCommand, object vntParam)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        public override string Help
        {
            get { throw new NotImplementedException("The method or operation is not implemented."); }
        }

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

        public override void Move(string bstrName, string bstrOption)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        public override string Path
        {
            get { throw new NotImplementedException("The method or operation is not implemented."); }
        }

        public override string Run(string bstrOption)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        public override int Size
        {
            get { throw new NotImplementedException("The method or operation is not implemented."); }
        }

        public override string Type
        {
            get { throw new NotImplementedException("The method or operation is not implemented."); }
        }

        public override object Value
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

        public override object get_FileNames(string bstrOption)
        {
            throw new NotImplementedException("The method or operation is not implemented.");
        }

        /// <summary>
        /// Builds the list fresh on every call from the shared static map, so it needs no
        /// per-instance state. If no entry matches, an empty string array is returned rather than
        /// null. The option argument is not consulted.
        /// </summary>
        public override object get_VariableNames(string bstrOption)
        {
            List<string> names = new List<string>();
            foreach (var v in CaoManagedProvController.systemVariableMap.Keys)
            {
                // Only keys whose ParentObject is File count; Controller, Task, Robot and
                // Extension entries are skipped even when they share a name.
                if (v.ParentObject == ParentObjectType.File)
                {
                    names.Add(v.Name);
                }
            }
            // Converted to an array and boxed as object to fit the override's return type.
            return names.ToArray();
        }

        /// <summary>
        /// Name and option are not used; a blank instance is returned and no initialization happens
        /// in this method.
        /// </summary>
        protected override CaoManagedProvFileBase CreateFile(string name, string option)
        {
            return new CaoManagedProvFile();
        }

        /// <summary>
        /// A blank CaoManagedProvVariable is returned. Its own FinalInitialize decides from its
        /// name and option whether it is a system variable or a custom-field variable.
        /// </summary>
        protected override CaoManagedProvVariableBase CreateVariable(string name, string option)
        {
            return new CaoManagedProvVariable();
        }
    }
}
