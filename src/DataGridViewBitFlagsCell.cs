/*
 * Shows a bool array as a string of 1 and 0 digits with the last element first, so {true, false,
 * false} reads 001; the converter delegate is created on first use and shared by every cell.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;


namespace ZaldeRix
{ 
    public class DataGridViewBitFlagsCell : DataGridViewTextBoxCell
    {
        private static Converter<bool, string> bitConverter;

        protected override object GetFormattedValue(Object value, int rowIndex, ref DataGridViewCellStyle cellStyle, TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
        {
            
            bool[] flags = value as bool[];
            if (bitConverter == null) { bitConverter = new Converter<bool, string>(BitToString); }
            string[] results = Array.ConvertAll<bool, string>(flags, bitConverter);
            // Reversing puts element 0 at the right end, where the lowest bit of a binary number
            // is written.
            Array.Reverse(results);

            return base.GetFormattedValue(string.Join(null, results), rowIndex, ref cellStyle, null, null, context);
        }

        private static string BitToString(bool value) { return value ? "1" : "0"; }
		
        public DataGridViewBitFlagsCell(){}
    }
}
