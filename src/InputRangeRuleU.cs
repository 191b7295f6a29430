/*
 * A WPF validation rule that accepts text that parses as a UInt16 between Min and Max, bounds
 * included.
 */
using System;
using System.Windows.Controls;
using System.Globalization;

namespace ralletia
{
    public class InputRangeRuleU : ValidationRule
    {
        #region 属性
        /// <summary>
        /// The float bound is cast to UInt16, which drops any fraction, so setting 2.7 stores and
        /// reports 2.
        /// </summary>
        public float Min { get => m_uMin; set => m_uMin = (UInt16)value; }
        public float Max { get => m_uMax; set => m_uMax = (UInt16)value; }

        private UInt16 m_uMin;
        private UInt16 m_uMax;
        #endregion

        public InputRangeRuleU()
        {
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            UInt16 uInput = 0;

            try
            {
                if (((string)value).Length > 0)
                {
                    // Negative text, a decimal point, or a value above 65535 throws here and is
                    // reported as incorrect input. Empty text keeps 0 for the range check.
                    uInput = UInt16.Parse((string)value);
                }
            }
            catch (System.Exception e)
            {
                return new ValidationResult(false, "输入不正确" + e.Message);
            }

            if ((uInput < m_uMin) || (uInput > m_uMax))
            {
                return new ValidationResult(false, "请输入 " + Min + " ~ " + Max + "之间的数值！");
            }
            else
            {
                return new ValidationResult(true, null);
            }
        }
    }
}
