using System.Collections.Generic;
using System.Windows.Controls;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// A plug-in's category: it holds its pages and shows one at a time in the panel that
    /// GetUIComponent gives.
    /// </summary>
    public class CategoryControl : UserControl
    {
        private readonly List<PageControl> _pages = new List<PageControl>();

        /// <summary>Adds a page to show later with ShowNext; the category's own content stays.</summary>
        public void AddChild(PageControl page)
        {
            _pages.Add(page);
        }

        public virtual bool ShowPage()
        {
            return ShowNext(0);
        }

        public virtual bool ShowPrevious()
        {
            return false;
        }

        /// <summary>The panel the pages are shown in.</summary>
        public virtual object GetUIComponent()
        {
            return Content;
        }

        /// <summary>Shows the page at index; false when there is none.</summary>
        public bool ShowNext(int index)
        {
            if (index < 0 || index >= _pages.Count || _pages[index] == null)
            {
                return false;
            }
            _pages[index]._pPrevious = this;
            return _pages[index].ShowPage();
        }
    }
}
