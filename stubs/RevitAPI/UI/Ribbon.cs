// Stand-in of the Revit API (host program Autodesk Revit): not the real library.
// Ribbon panels and push buttons an add-in creates; each is mirrored into the AdWindows stand-in's
// ComponentManager.Ribbon, as Revit's ribbon is.
using System.Collections.Generic;
using System.Windows.Media;

namespace Autodesk.Revit.UI
{
    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class PushButtonData : RibbonItemData
    {
        // images kept as object so that the class loads where WPF is absent (Mono)
        internal object _image;
        internal object _largeImage;

        public PushButtonData(string name, string text, string assemblyName, string className)
            : base(name)
        {
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string Text { get; set; }

        /// <summary>Path of the assembly holding the command.</summary>
        public string AssemblyName { get; set; }

        /// <summary>Full name of the IExternalCommand class.</summary>
        public string ClassName { get; set; }

        public ImageSource Image
        {
            get { return (ImageSource)_image; }
            set { _image = value; }
        }

        public ImageSource LargeImage
        {
            get { return (ImageSource)_largeImage; }
            set { _largeImage = value; }
        }
    }

    public class RibbonItem
    {
        internal RibbonItem(string name, Autodesk.Windows.RibbonItem ribbonItem)
        {
            Name = name;
            AdWindowsItem = ribbonItem;
        }

        public string Name { get; }

        /// <summary>Host side: the item as it stands in ComponentManager.Ribbon.</summary>
        public Autodesk.Windows.RibbonItem AdWindowsItem { get; }

        public string ItemText
        {
            get { return AdWindowsItem.Text; }
            set { AdWindowsItem.Text = value; }
        }
    }

    public class RibbonButton : RibbonItem
    {
        // images kept as object so that the class loads where WPF is absent (Mono)
        private object _image;
        private object _largeImage;

        internal RibbonButton(string name, Autodesk.Windows.RibbonItem ribbonItem)
            : base(name, ribbonItem)
        {
        }

        public ImageSource Image
        {
            get { return (ImageSource)_image; }
            set { _image = value; }
        }

        public ImageSource LargeImage
        {
            get { return (ImageSource)_largeImage; }
            set { _largeImage = value; }
        }

        internal void SetImages(object image, object largeImage)
        {
            _image = image;
            _largeImage = largeImage;
        }
    }

    public class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data, Autodesk.Windows.RibbonItem ribbonItem)
            : base(data.Name, ribbonItem)
        {
            AssemblyName = data.AssemblyName;
            ClassName = data.ClassName;
            SetImages(data._image, data._largeImage);
        }

        public string AssemblyName { get; }

        public string ClassName { get; }
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new List<RibbonItem>();

        internal RibbonPanel(Autodesk.Windows.RibbonPanel ribbonPanel)
        {
            AdWindowsPanel = ribbonPanel;
        }

        /// <summary>Host side: the panel as it stands in ComponentManager.Ribbon.</summary>
        public Autodesk.Windows.RibbonPanel AdWindowsPanel { get; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            var pushButtonData = itemData as PushButtonData;
            var adItem = new Autodesk.Windows.RibbonButton
            {
                Id = AdWindowsPanel.Source.Id + "%" + itemData.Name,
                Name = itemData.Name,
                Text = pushButtonData?.Text
            };
            AdWindowsPanel.Source.Items.Add(adItem);

            RibbonItem item = pushButtonData != null
                ? new PushButton(pushButtonData, adItem)
                : new RibbonItem(itemData.Name, adItem);
            _items.Add(item);
            return item;
        }

        public IList<RibbonItem> GetItems()
        {
            return _items.AsReadOnly();
        }
    }
}
