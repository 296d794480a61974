/*
 * Keeps a group of ComboBoxes from holding the same choice. Add subscribes each box to
 * box_SelectionChanged_1. When a box picks an entry other than the first and another box has the
 * same item or index, that handler warns and puts the box back on entry 0.
 * ComboBox_SelectionChanged moves items so that each box's choice is removed from the other boxes'
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows;

namespace ControlPro
{
    public class ComboBoxBinder
    {
        public ComboBoxBinder()
        {
            this._radioButtons = new List<Object>();
            this.oldRadioFunction = new Object();
        }

        ~ComboBoxBinder()
        {
            _radioButtons = null;
            oldRadioFunction = null;
        }


        List<ComboBox> _comboBoxList = new List<ComboBox>();
        Dictionary<ComboBox, object> _oldItems = new Dictionary<ComboBox, object>();
        List<Object> _radioButtons;
        Object oldRadioFunction;

        /// <summary>
        /// Adding the same box twice makes two list entries and two subscriptions.
        /// </summary>
        public void Add(params ComboBox[] comboBoxes)
        {
            _comboBoxList.AddRange(comboBoxes);

            comboBoxes.ToList().ForEach(box => box.SelectionChanged += box_SelectionChanged_1);

        }

        public void RemoveEvents(params ComboBox[] comboBoxes)
        {

        }

        protected void box_DropDownOpened(object sender, EventArgs e) 
        {
            ComboBox trigger = (ComboBox)sender;
            // Remembers the choice held when the dropdown opens.
            if (trigger.SelectedItem != null)
            {
                oldRadioFunction = trigger.SelectedItem;

            }

        }

        protected void box_SelectionChanged_1(object sender, EventArgs e)
        {
            ComboBox trigger = (ComboBox)sender;
            var item = trigger.SelectedItem;
            var index = trigger.SelectedIndex;
            // Index 0 and no selection are exempt, so any number of boxes can rest on the first
            // entry.
            if (trigger.SelectedIndex == 0 | trigger.SelectedIndex == -1)
                    return;
            _comboBoxList.ForEach(box =>
            {
                if (box != trigger)
                {
                    if (item == box.SelectedItem | index == box.SelectedIndex)
                    {
                        MessageBox.Show("The radio function has already been selected.");

                        // Resetting raises SelectionChanged again, which returns at the index-0
                        // check.
                        trigger.SelectedIndex = 0;

                    }

                }
            }
              );
        }

        /// <summary>
        /// Takes the new choice out of every other box and gives back this box's previous choice,
        /// stored in _oldItems. Picking B after A adds A back to the others and removes B.
        /// </summary>
        protected void ComboBox_SelectionChanged(object sender, EventArgs e)
        {
            ComboBox trigger = (ComboBox)sender;
            var item = trigger.SelectedItem;
            Object olditem = null;
            if (_oldItems.ContainsKey(trigger))
                olditem = _oldItems[trigger];
            _comboBoxList.ForEach(box =>
            {
                if (box != trigger)
                {
                    if (olditem != null)
                    {
                        box.Items.Add(olditem);
                    }
                    box.Items.Remove(item);
                }
            }
            );
            _oldItems[trigger] = item;
        }
    }
}
