/*
 * Each control's current value is written into a page's State dictionary under the control's Name,
 * and the matching RestoreState overload reads that key back through GetValueOrDefault, using the
 * caller's default when the key is absent. Preserve and restore must be paired by control type and
 * name, because restore casts whatever preserve stored: a string for text and pivots, a nullable
 * DateTime for dates. Focus is kept separately under one fixed key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;

namespace BillReminder.Classes
{
    /// <summary>
    /// Keeps a page's controls in its State when the app is deactivated, and puts them back in a new page
    /// instance after the phone tombstones the app. Each control is kept under its own name.
    /// </summary>
    public static class StateUtils
    {
        #region preserve

        public static void PreserveState(IDictionary<string, object> state, TextBlock textBlock)
        {
            state[textBlock.Name] = textBlock.Text;
        }

        public static void PreserveState(IDictionary<string, object> state, TextBox textBox)
        {
            state[textBox.Name] = textBox.Text;
        }

        public static void PreserveState(IDictionary<string, object> state, ListPicker listPicker)
        {
            state[listPicker.Name] = listPicker.SelectedItem;
        }

        public static void PreserveState(IDictionary<string, object> state, DatePicker datePicker)
        {
            state[datePicker.Name] = datePicker.Value;
        }

        // the pivot is kept by its selected item's name
        public static void PreserveState(IDictionary<string, object> state, Pivot pivot)
        {
            // Every pivot item must be a PivotItem for this cast. Storing the item's name rather
            // than the item lets restore find the matching item in a newly built page.
            state[pivot.Name] = ((PivotItem)pivot.SelectedItem).Name;
        }

        // the name of the focused element, when it is one of the parent's
        public static void PreserveFocusState(IDictionary<string, object> state, FrameworkElement parent)
        {
            FrameworkElement focusedElement = FocusManager.GetFocusedElement() as FrameworkElement;

            // FindName returning this same element confirms the focused element belongs to the
            // parent, not just that something with that name exists.
            if (focusedElement != null && parent.FindName(focusedElement.Name) == focusedElement)
            {
                state["FocusedElementName"] = focusedElement.Name;
            }
            else
            {
                // Removing the key keeps an older focus name from a previous deactivation from
                // being restored.
                state.Remove("FocusedElementName");
            }
        }

        #endregion

        #region restore

        public static void RestoreState(IDictionary<string, object> state, TextBlock textBlock, string defaultValue)
        {
            textBlock.Text = (string)GetValueOrDefault(state, textBlock.Name, defaultValue);
        }

        public static void RestoreState(IDictionary<string, object> state, TextBox textBox, string defaultValue)
        {
            textBox.Text = (string)GetValueOrDefault(state, textBox.Name, defaultValue);
        }

        public static void RestoreState(IDictionary<string, object> state, ListPicker listPicker, string defaultValue)
        {
            listPicker.SelectedItem = GetValueOrDefault(state, listPicker.Name, defaultValue);
        }

        public static void RestoreState(IDictionary<string, object> state, DatePicker datePicker, DateTime defaultValue)
        {
            // A boxed DateTime default and a stored null both unbox to DateTime?.
            datePicker.Value = (DateTime?)GetValueOrDefault(state, datePicker.Name, defaultValue);
        }

        public static void RestoreState(IDictionary<string, object> state, Pivot pivot, string defaultValue)
        {
            string pivotItemName = (string)GetValueOrDefault(state, pivot.Name, defaultValue);
            // Single throws unless exactly one pivot item has the stored or default name, so the
            // default must match one of the pivot's item names exactly.
            pivot.SelectedItem = pivot.Items.Cast<PivotItem>().Single(i => i.Name == pivotItemName);
        }

        // a missing key restores the default
        private static object GetValueOrDefault(IDictionary<string, object> state, string key, object defaultValue)
        {
            object value;
            // A key stored with a null value returns null, not the default.
            return state.TryGetValue(key, out value) ? value : defaultValue;
        }

        #endregion
    }
}
