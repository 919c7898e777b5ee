using System.Windows.Controls;

namespace Alririo.CareCenter.ACCUIElements
{
    /// <summary>
    /// A page of a plug-in, shown by the category (or tab controller) that holds it, which becomes
    /// its _pPrevious.
    /// </summary>
    public class PageControl : UserControl
    {
        protected internal CategoryControl _pPrevious;

        /// <summary>Puts the page into its category's area; false when it has none.</summary>
        public virtual bool ShowPage()
        {
            Panel area = _pPrevious == null ? null : _pPrevious.GetUIComponent() as Panel;
            if (area == null)
            {
                return false;
            }
            area.Children.Clear();
            area.Children.Add(this);
            return true;
        }
    }
}
