/*
 * A dialog with a checked list of key items in which some keys are locked on. Locked items are
 * added already checked, and the ItemCheck handler turns any attempt to clear one back to Checked,
 * so CheckedValues always includes them. Keys are compared as ints, converted from each item's
 * Key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Utils.Dialog
{
    /// <summary>
    /// Asks which items to check; locked items start checked and cannot be unchecked.
    /// </summary>
    public class AskCheckList : DialogBase
    {
        private readonly CheckedListBox list_ = new CheckedListBox();
        private readonly CMN.KeyItem[] items_;
        /// <summary>
        /// Holds keys, not list positions; a locked key that matches no item has no effect.
        /// </summary>
        private readonly HashSet<int> locked_ = new HashSet<int>();

        public AskCheckList(CMN.KeyItem[] items, int[] locked) : base("Check items", new Size(300, 240))
        {
            items_ = items;
            // HashSet.UnionWith throws ArgumentNullException when locked is null.
            locked_.UnionWith(locked);
            list_.CheckOnClick = true;
            list_.Dock = DockStyle.Fill;
            foreach (CMN.KeyItem item in items_)
            {
                list_.Items.Add(item, locked_.Contains(KeyOf(item)));
            }
            list_.ItemCheck += list_ItemCheck;
            Body.Controls.Add(list_);
            ActiveControl = list_;
        }

        private static int KeyOf(CMN.KeyItem item)
        {
            // Convert.ToInt32 throws when a Key cannot become an int, such as a non-numeric
            // string.
            return Convert.ToInt32(item.Key);
        }

        void list_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // Only unchecking a locked item is undone. e.Index can index items_ because the list
            // holds the same items in the same order.
            if (locked_.Contains(KeyOf(items_[e.Index])) && e.NewValue != CheckState.Checked)
                e.NewValue = CheckState.Checked;
        }

        /// <summary>
        /// Keys of the checked items, in list order.
        /// </summary>
        public int[] CheckedValues
        {
            get
            {
                List<int> keys = new List<int>();
                for (int i = 0; i < items_.Length; i++)
                {
                    // Position i matches items_[i] because the items were added in array order and
                    // the list is not sorted.
                    if (list_.GetItemChecked(i)) keys.Add(KeyOf(items_[i]));
                }
                return keys.ToArray();
            }
        }
    }
}
