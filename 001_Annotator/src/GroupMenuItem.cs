/*
 * Groups several menu items under one entry whose two icons mirror the currently selected child.
 * Each child gets this group as Parent, and selecting a child rewires a change listener so that
 * later icon updates on that child are copied up.
 */
using System;
using System.Windows.Media.Imaging;
using Common;

namespace Annotator
{
    public class GroupMenuItem : BaseMenuItem
    {
        public BaseMenuItem[] SubMenus { get; set; }
        BaseMenuItem _selectedItem;
        public BaseMenuItem SelectedItem {
            get { return _selectedItem; }
            // The old item is unsubscribed before the new one is subscribed, so reselecting the
            // same item adds no second handler; value must be non-null because it is subscribed
            // directly.
            set
            {
                if (_selectedItem != null)
                    _selectedItem.PropertyChanged -= SelectedItem_PropertyChanged;
                _selectedItem = value;
                _selectedItem.PropertyChanged += SelectedItem_PropertyChanged;
                Icon1 = _selectedItem.Icon1;
                Icon2 = _selectedItem.Icon2;
            }
        }
        public int SelectedIndex
        {
            get {
                if (_selectedItem == null)
                    return -1;
                return Array.IndexOf(SubMenus, _selectedItem);
            }
        }

        public GroupMenuItem(params BaseMenuItem[] subMenus)
        {
            SubMenus = subMenus;
            Array.ForEach(SubMenus, x => x.Parent = this);
            // Needs at least one submenu; an empty array throws on index 0.
            SelectedItem = SubMenus[0];
        }

        public GroupMenuItem(BitmapSource icon, BaseMenuItem[] subMenus)
        {
            Icon1 = Icon2 = icon;
            SubMenus = subMenus;
            Array.ForEach(SubMenus, x => x.Parent = this);
        }

        void SelectedItem_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            Icon1 = ((BaseMenuItem)sender).Icon1;
            Icon2 = ((BaseMenuItem)sender).Icon2;
        }

    }

}
