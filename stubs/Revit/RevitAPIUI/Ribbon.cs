// Stand-in for the Revit API (host program, not rebuilt): the start-up application and its ribbon.
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.UI
{
    /// <summary> What an external application gets at start-up: the ribbon's tabs and panels. </summary>
    public class UIControlledApplication
    {
        private readonly Dictionary<string, List<RibbonPanel>> _tabs = new Dictionary<string, List<RibbonPanel>>();

        /// <summary> Host: the start-up view of an application. </summary>
        public UIControlledApplication(Application application)
        {
            ControlledApplication = new ControlledApplication(application);
        }

        public ControlledApplication ControlledApplication { get; }

        public void CreateRibbonTab(string tabName)
        {
            if (string.IsNullOrEmpty(tabName) || _tabs.ContainsKey(tabName))
                throw new Exceptions.ArgumentException($"The tab \"{tabName}\" is empty or already exists.");
            _tabs[tabName] = new List<RibbonPanel>();
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) => Tab(tabName).ToList();

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            var panels = Tab(tabName);
            if (string.IsNullOrEmpty(panelName) || panels.Any(p => p.Name == panelName))
                throw new Exceptions.ArgumentException($"The panel \"{panelName}\" is empty or already exists.");
            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }

        private List<RibbonPanel> Tab(string tabName) =>
            _tabs.TryGetValue(tabName, out var panels) ? panels : throw new Exceptions.ArgumentException($"The tab \"{tabName}\" does not exist.");
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new List<RibbonItem>();

        internal RibbonPanel(string name) { Name = name; }

        public string Name { get; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            // Only push buttons are handled here: any other RibbonItemData fails this cast, unlike
            // Revit, whose AddItem also takes pulldown, split, combo box and other item data.
            var data = (PushButtonData)itemData;
            var button = new PushButton(data.Text, data.AssemblyName, data.ClassName);
            _items.Add(button);
            return button;
        }

        /// <summary> Host: the panel's items, e.g. to run a button's command. </summary>
        public IList<RibbonItem> GetItems() => _items.ToList();
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public class PushButtonData : RibbonItemData
    {
        /// <summary>
        /// The name argument is dropped and LargeImage never reaches the button, unlike Revit,
        /// where the name becomes the item's Name and the image is shown on the button.
        /// </summary>
        public PushButtonData(string name, string text, string assemblyName, string className) : base(text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
        public ImageSource LargeImage { get; set; }
    }

    public abstract class RibbonItem
    {
        protected RibbonItem(string itemText)
        {
            ItemText = itemText;
        }

        public string ItemText { get; }
    }

    /// <summary> A button that runs the external command ClassName from AssemblyName. </summary>
    public class PushButton : RibbonItem
    {
        internal PushButton(string itemText, string assemblyName, string className) : base(itemText)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string AssemblyName { get; }
        public string ClassName { get; }
    }
}
