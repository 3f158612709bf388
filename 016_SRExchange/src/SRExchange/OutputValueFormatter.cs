using System;
using System.Linq;

namespace SRExchange
{
	/// <summary>
	/// Provide support for the value formatting rules from the standard data (ie $FMT_GM_LBOZ$)
	/// </summary>
	public class OutputValueFormatter
	{
		internal OutputValueFormatter()
		{
		}

		internal string Format(string format, double? _inputValue)
		{
			// Null, NaN and infinite inputs give an empty string instead of throwing.
			if (_inputValue == null || Double.IsNaN(_inputValue.Value) || Double.IsInfinity(_inputValue.Value))
				return string.Empty;
			double? firstComponent = null;
			double? secondComponent = null;

			double remainingValue = _inputValue.Value;
			switch (format)
			{
				case "$FMT_GM_LBOZ$":
				case "$FMT_KG_LBOZ$":
					// Grams are scaled to kilograms first so both formats share one conversion.
					if (format == "$FMT_GM_LBOZ$")
						remainingValue /= 1000;
					//Convert to pounds and ounces

					double BIG_VALUE_LB = remainingValue * ZTable.SrCalc.KG_TO_LB_FACTOR * 16;
					// Rounding to whole ounces before splitting avoids an "N lbs 16 oz" result; 1
					// kg is about 35.27 oz, which gives 2 lbs 3 oz.
					BIG_VALUE_LB = Math.Round(BIG_VALUE_LB);
					firstComponent = (int)BIG_VALUE_LB / 16;
					secondComponent = (int)BIG_VALUE_LB %16;
					return string.Format("{0} lbs {1} oz", (int)firstComponent, (int)secondComponent);
				default:
					//Unknown format
					break;
			}
			// Unrecognized format codes yield an empty string.
			return string.Empty;
		}
	}//End of class OutputValueFormatter
}//End of namespace SRExchange
