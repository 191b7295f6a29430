/*
 * A WPF validation rule that accepts text that parses as a float between Min and Max, bounds
 * included, and otherwise returns a message built from those bounds.
 */
using System.Windows.Controls;
using System.Globalization;

namespace ralletia
{
    public class InputRangeRuleF: ValidationRule
    {
        #region 属性
        public float Min { get => m_fMin; set => m_fMin = value; }
        public float Max { get => m_fMax; set => m_fMax = value; }

        private float m_fMin;
        private float m_fMax;
        #endregion

        public InputRangeRuleF()
        {
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            float fInput = 0;

            try
            {
                // A null or non-string value throws inside the try and is reported as incorrect
                // input. Empty text keeps 0 and is still range-checked, so with Min set to 1 it
                // fails.
                if (((string)value).Length > 0)
                {
                    fInput = float.Parse((string)value);
                }
			}
			catch (System.Exception e)
            {
                return new ValidationResult(false, "输入不正确" + e.Message);
            }

            if ((fInput < m_fMin) || (fInput > m_fMax))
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
