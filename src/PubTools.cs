using System;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Cylalor
{
    /// <summary>
    /// Conversions and rounding shared by the classes. Null, DBNull, "" and text that is no
    /// number all read as 0.
    /// </summary>
    public static class PubTools
    {
        public static int Str2Int(object value)
        {
            return (int)Str2Double(value);
        }

        public static double Str2Double(object value)
        {
            double number;
            if (value == null || !double.TryParse(value.ToString(), out number))
                return 0;
            return number;
        }

        public static decimal Str2Decimal(object value)
        {
            decimal number;
            if (value == null || !decimal.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.CurrentCulture, out number))
                return 0;
            return number;
        }

        // A DateTime or a date text; DateTime.MinValue otherwise.
        public static DateTime Str2DateTime(object value)
        {
            DateTime date;
            if (value is DateTime)
                return (DateTime)value;
            if (value == null || !DateTime.TryParse(value.ToString(), out date))
                return DateTime.MinValue;
            return date;
        }

        // Rounds half away from zero. Through decimal, 2.675 is rounded as written, not as the
        // nearest double 2.67499...
        public static double ARound(double value, int digits)
        {
            if (double.IsNaN(value) || double.IsInfinity(value) || Math.Abs(value) > 1e27)
                return value;
            return (double)Math.Round((decimal)value, digits, MidpointRounding.AwayFromZero);
        }

        public static double ARound(object value, object digits)
        {
            return ARound(Str2Double(value), Str2Int(digits));
        }

        // A date text, such as an XML date, as yyyy/MM/dd; "" where it is no date.
        public static string ChgDateStr(string value)
        {
            // DateTimeOffset keeps the day as written where the text carries a UTC offset.
            DateTimeOffset date;
            if (!DateTimeOffset.TryParse(value, out date))
                return "";
            return date.Date.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
        }

        // The item's formula, such as [A35+A34]*0.05, with its bracketed part standing for amount,
        // the sum of the linked items; 0 where it can't be evaluated.
        public static double CalcFormula(string formula, double amount)
        {
            string expression = Regex.Replace(formula, @"\[[^\]]*\]", "(" + amount.ToString("R", CultureInfo.InvariantCulture) + ")");
            try
            {
                return Convert.ToDouble(new DataTable().Compute(expression, ""));
            }
            catch (Exception)
            {
                return 0;
            }
        }

        public static double CalcFormula3(string formula, double amount)
        {
            return CalcFormula(formula, amount);
        }
    }
}
