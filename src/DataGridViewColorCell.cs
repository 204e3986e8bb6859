/*
 * Shows a Color cell value as # plus three two-digit uppercase hex bytes for red, green and blue,
 * with alpha dropped; red 255, green 128, blue 0 gives #FF8000.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;


namespace ZaldeRix
{
    public class DataGridViewColorCell : DataGridViewTextBoxCell
    {
        protected override object GetFormattedValue(Object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context) {
            Color color = (Color)value;
            return base.GetFormattedValue("#" + color.R.ToString("X2") + color.G.ToString("X2") + color.B.ToString("X2"), rowIndex, ref cellStyle, null, null, context);
        }

        public DataGridViewColorCell(){}
    }
}
