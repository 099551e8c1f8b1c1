using System;
using System.Text.RegularExpressions;

namespace pRoof
{
    public class IsNumber
    {
        /// <summary>
        /// 判断数字是否在0.7～2.0之间
        /// </summary>
        /// <param name="strNumber"></param>
        /// <returns></returns>
        public static bool IsNumSpeed(string strNumber)
        {
            // Accepts ".7", "0.8", "1", "1.5" and "2.0"; nothing above 2.0, nor an empty string.
            string pattern = @"^(([0]*\.[7-9])|(1\.[0-9])|(2\.0)|([1-2]))$";
            Regex re = new Regex(pattern);
            return re.IsMatch(strNumber);
        }

        public static bool IsNumSetp(string strNumber)
        {
            // Matches "12", "3." and "3.25" but no sign, nor an empty string.
            string pattern =  @"^(\d+(\.)?\d*)$";
            Regex re = new Regex(pattern);
            return re.IsMatch(strNumber);
        }
        /// <summary>
        /// 判断时间标记
        /// </summary>
        /// <param name="strNumber"></param>
        /// <returns></returns>
        public static bool IsTimeMark(string strNumber)
        {
            // Only full-width brackets and colons match, as in "（1：02：03）"; ASCII "(1:02:03)"
            // fails.
            string pattern = @"^((（\d+：\d+：\d+）))$";
            Regex re = new Regex(pattern);
            return re.IsMatch(strNumber);
        }
        /// <summary>
        /// 判斷是否為全型刮弧 "（";
        /// </summary>
        /// <param name="strNumber"></param>
        /// <returns></returns>
        public static bool IsLeftParentheses(string strNumber)
        {
            string pattern = @"^((（))$";
            Regex re = new Regex(pattern);
            return re.IsMatch(strNumber);
        }

        /// <summary>
        /// 判斷是否為全型右刮弧 "）";
        /// </summary>
        /// <param name="strNumber"></param>
        /// <returns></returns>
        public static bool IsRightParentheses(string strNumber)
        {
            string pattern = @"^((）))$";
            Regex re = new Regex(pattern);
            return re.IsMatch(strNumber);
        }

        /// <summary>
        /// 判斷時間，可接受28：46英方言音 或 01：100：48英
        /// 前兩位警員編號可以省略，其餘時間格式皆是必須
        /// </summary>
        /// <param name="strNumber"></param>
        /// <returns></returns>
        public static bool IsTime(string strNumber)
        {
            // The middle field takes two or three digits and the last exactly two; the three
            // suffixes may each be left out but must keep this order.
            string pattern = @"^((\d\d)?(：)?(\d\d\d?)(：)(\d\d)(英)?(方言)?(音)?)$";
            Regex re = new Regex(pattern);
            return re.IsMatch(strNumber);
        }
        /// <summary>
        /// 判斷特徵字眼
        /// </summary>
        /// <param name="strNumber"></param>
        /// <returns></returns>
        public static bool IsPattern(string strNumber)
        {
            // Unanchored, so "a[x]b" matches; "[]" fails because at least one character is needed
            // inside.
            string pattern = @"\[.+?\]";
            Regex re = new Regex(pattern);
            return re.IsMatch(strNumber);
        }
        public static bool IsNum(string strNumber)
        {
            // At least one digit must be nonzero, so "0" and "000" fail while "007" passes.
            string pattern = @"^[0-9]*[1-9][0-9]*$";
            Regex re = new Regex(pattern);
            // Line breaks are stripped first so "12\r\n" pasted from a document still passes; null
            // input throws here.
            strNumber=strNumber.Replace("\r", "").Replace("\n", "");
            return re.IsMatch(strNumber);
        }

    }
}
