// Stand-in of the Revit API (host program Autodesk Revit): not the real library.
// The model-side types the Dock's code names: a document (its path), a view (its name), an element set.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>An open Revit document; the stand-in host opens one with UIControlledApplication.OpenDocument.</summary>
    public class Document
    {
        public Document(string pathName)
        {
            PathName = pathName;
        }

        public string PathName { get; }
    }

    public class View
    {
        public View(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>The elements handed to an external command.</summary>
    public class ElementSet : List<object>
    {
    }
}
