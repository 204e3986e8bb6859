/*
 * Shows an array cell value as its elements' text joined by commas inside braces, so an int array
 * of 3, 7 and 12 reads {3,7,12}; the base text cell then formats that string.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;


namespace ZaldeRix 
{
    public class DataGridViewArrayCell : DataGridViewTextBoxCell {
        protected override object GetFormattedValue(Object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context) {
            // One slot per element, filled in enumeration order, so the output keeps the array's
            // element order.
            string[] results = new string[(value as Array).Length];
            IEnumerator enumerator = (value as Array).GetEnumerator();
            int index = 0;
            // A null element stays null and joins as empty text; the elements after it are shown.
            while (enumerator.MoveNext())
            {
                if (enumerator.Current != null)
                    results[index] = enumerator.Current.ToString();
                index++;
            }

            // No type converters are passed, because the value handed on is now a string rather
            // than the array type.
            return base.GetFormattedValue("{" + string.Join(",", results) + "}", rowIndex, ref cellStyle, null, null, context);
        }

        public DataGridViewArrayCell(){}
    }
}
