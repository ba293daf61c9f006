/*
 * Text box that accepts only Backspace and numeric-keypad digits from a hardware keyboard, and
 * asks the on-screen keyboard for its telephone-number layout.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CloudTaobao.CustomControl
{
    public class NumericTextBox : TextBox
    {
        private readonly Key[] numeric = { Key.Back, Key.NumPad0, Key.NumPad1, Key.NumPad2, Key.NumPad3, Key.NumPad4, Key.NumPad5, Key.NumPad6, Key.NumPad7, Key.NumPad8, Key.NumPad9 };
        public NumericTextBox()
        {
            InputScope = new InputScope();
            InputScope.Names.Add(new InputScopeName { NameValue = InputScopeNameValue.TelephoneNumber });
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Keys outside the list, including the top-row digit keys, are marked handled before
            // the base class sees them.
            if (Array.IndexOf(numeric, e.Key) == -1)
                e.Handled = true;
            base.OnKeyDown(e);
        }
    }
}
