// Stand-in of the Revit API (host program Autodesk Revit): not the real library.
// The command attributes the Dock's commands carry; the stand-in does not act on them.
using System;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode
    {
        Manual,
        ReadOnly
    }

    public enum JournalingMode
    {
        NoCommandData
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode)
        {
            Mode = mode;
        }

        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class JournalingAttribute : Attribute
    {
        public JournalingAttribute(JournalingMode mode)
        {
            Mode = mode;
        }

        public JournalingMode Mode { get; }
    }
}
