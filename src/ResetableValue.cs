/*
 * Declares a reset-tracking value contract and the object kinds that variable names are grouped
 * under by owner.
 */
using System.IO;

namespace CaoProv.Redmine.Issues
{
    interface IResetableValue
    {
        object ObjectValue { get; }
        bool IsReset { get; set; }
        bool HasValue { get; }
    }

    public enum ParentObjectType
    {
        Controller,
        Task,
        Robot,
        Extension,
        File,
    }
}
