using System.Collections.Generic;
using System.Drawing;

namespace Valdanix.AppApi.Models.Menu
{
    /// <summary>
    /// Menu a tool shows in the Dock's product page: groups of commands.
    /// </summary>
    public class DocableMenu
    {
        public List<DocableMenuGroup> MenuGroups { get; set; } = new List<DocableMenuGroup>();
    }

    /// <summary>
    /// A titled group of menu items.
    /// </summary>
    public class DocableMenuGroup
    {
        public DocableMenuGroupDefinition Definition { get; set; } = new DocableMenuGroupDefinition();

        public List<DockableMenuItem> MenuItems { get; set; } = new List<DockableMenuItem>();
    }

    /// <summary>
    /// Name and caption of a menu group.
    /// </summary>
    public class DocableMenuGroupDefinition
    {
        public string Name;
        public string Text;
    }

    /// <summary>
    /// One command of a tool: the class in the assembly that runs it, its texts and images.
    /// </summary>
    public class DockableMenuItem
    {
        public string Name;
        public string Text;
        public string AssemblyPath;
        public string ClassName;
        public string ToolTip;
        public string LongDescription;
        public Bitmap SmallImage;
        public Bitmap LargeImage;
        public Bitmap ToolTipImage;
        public bool Enabled = true;
    }
}
