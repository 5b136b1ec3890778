/*
 * An Entry that undoes any edit leaving characters other than the digits 0 to 9, by putting back
 * the previous text from its own TextChanged handler.
 */
using System.Linq;
using Xamarin.Forms;

namespace PrinoVia.Core.CustomRenderers
{
	public class NumericEntry : Entry
	{
        public NumericEntry()
        {
            this.TextChanged += NumericEntry_TextChanged;
        }

        private bool IsNumDigit(char input)
        {
            char[] numDigits = { '1', '2', '3', '4', '5', '6', '7', '8', '9', '0' };
            for (int i = 0; i < numDigits.Length; i++)
            {
                if (input == numDigits[i])
                    return true;
            }
            return false;
        }

        private void NumericEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
                return;
            // Empty text is allowed, but a single non-digit such as in "12a" restores
            // OldTextValue, so signs and decimal points are refused too; the restore raises
            // TextChanged again with digit-only text.
            if (!e.NewTextValue.All(IsNumDigit))
            {
                Text = e.OldTextValue;
                return;
            }
        }
    
	}
}
