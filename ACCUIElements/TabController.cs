using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Alririo.CareCenter.ACCUtilities;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>A tab of a TabController: its header, its page and the analytics names of its view.</summary>
    public struct TabPageStructure
    {
        public string Header;
        public PageControl Page;
        public GADefine.ActionName ActionName;
        public GADefine.ActionValue ActionValue;

        public TabPageStructure(string header, PageControl page, GADefine.ActionName actionName, GADefine.ActionValue actionValue)
        {
            Header = header;
            Page = page;
            ActionName = actionName;
            ActionValue = actionValue;
        }
    }

    public delegate void PageLoadedCallBack(GADefine.ActionName actionName, GADefine.ActionValue actionValue);

    /// <summary>
    /// A plug-in page made of tabs: a row of tab headers over the area where the selected tab's
    /// page is shown. Selecting a tab shows its page and calls _pageLoadedCallBack with its names.
    /// </summary>
    public class TabController : CategoryControl
    {
        private readonly List<TabPageStructure> _tabs = new List<TabPageStructure>();
        private readonly StackPanel _headers = new StackPanel { Orientation = Orientation.Horizontal };
        private readonly Grid _pageArea = new Grid();

        public PageLoadedCallBack _pageLoadedCallBack;

        public TabController()
        {
            DockPanel root = new DockPanel();
            DockPanel.SetDock(_headers, Dock.Top);
            root.Children.Add(_headers);
            root.Children.Add(_pageArea);
            Content = root;
        }

        public void AddTabPage(ref TabPageStructure tab)
        {
            _tabs.Add(tab);
            AddChild(tab.Page);
        }

        /// <summary>Builds the headers of the tabs added so far and selects the first.</summary>
        public void CreateTab()
        {
            _headers.Children.Clear();
            for (int i = 0; i < _tabs.Count; i++)
            {
                int index = i;
                ToggleButton header = new ToggleButton { Content = _tabs[i].Header, Margin = new Thickness(0, 0, 8, 8), Padding = new Thickness(12, 4, 12, 4) };
                header.Click += (s, e) => SelectTab(index);
                _headers.Children.Add(header);
            }
            SelectTab(0);
        }

        public override object GetUIComponent()
        {
            return _pageArea;
        }

        private void SelectTab(int index)
        {
            for (int i = 0; i < _headers.Children.Count; i++)
            {
                ((ToggleButton)_headers.Children[i]).IsChecked = i == index;
            }
            if (ShowNext(index))
            {
                _pageLoadedCallBack?.Invoke(_tabs[index].ActionName, _tabs[index].ActionValue);
            }
        }
    }
}
