/*
 * Holds a cell format as strings, with int views over the style and colour fields. Each int
 * property reads and writes one of the str-prefixed string properties, so the two forms share
 * state. An empty string means unset and the literal "DEFAULT" marks a default. Any other value
 * must be a decimal integer, or Convert.ToInt32 throws FormatException on read. Styles reserve the
 * low ints for unset and default and shift stored numbers up, while colours read both unset and
 * default as 0.
 */
using System;

namespace EVVOTIA.V5.Core.UI.ControlPanel.Model.Classes {
    public class FormatStructure {
        public string FormatName { get; set; }
        public string AlignHorizontal { get; set; }
        public string AlignVertical { get; set; }
        public string AlignWordWrap { get; set; }
        public string AlignTxtOrient { get; set; }
        public string NumberFormat { get; set; }

        /// <summary>
        /// Null or empty reads as 0, "DEFAULT" as 1, and a stored number n as n+1, so "3" reads as
        /// 4; the setter reverses this, so 4 stores "3" and 0 stores an empty string.
        /// </summary>
        public int PatternStyle { 
            get {
                if (!string.IsNullOrEmpty(strPatternStyle) ) {
                    if (strPatternStyle == "DEFAULT")  {
                        return 1;
                    }
                    else {
                        return Convert.ToInt32(strPatternStyle) + 1;
                    }
                }
                return 0;
            }

            set { 
                if (value == 0)  {
                    strPatternStyle = string.Empty;
                }
                else if (value == 1) {
                    strPatternStyle = "DEFAULT";
                }
                else  {
                    strPatternStyle = (value - 1).ToString();
                }
            }
        }

        public int PatternForeColour {
            get {
                // Null, empty and "DEFAULT" all read as 0, and the setter always writes a numeral,
                // so a read followed by a write turns any of them into "0".
                if (string.IsNullOrEmpty(strPatternForeColour) || strPatternForeColour == "DEFAULT") {
                    return 0;
                }
                else {
                    return Convert.ToInt32(strPatternForeColour);
                }
            }

            set {
                strPatternForeColour = value.ToString();
            }
        }

        public int PatternBackColour {
            get {
                if (string.IsNullOrEmpty(strPatternBackColour) || strPatternBackColour == "DEFAULT") {
                    return 0;
                }
                else {
                    return Convert.ToInt32(strPatternBackColour);
                }
            }

            set {
                strPatternBackColour = value.ToString();
            }
        }

        public string FontName { get; set; }
        public string FontSize { get; set; }
        public string FontBold { get; set; }
        public string FontItalic { get; set; }

        public int FontColour {
            get {
                if ( string.IsNullOrEmpty(strFontColour) || strFontColour == "DEFAULT") {
                    return 0;
                }
                else {
                    return Convert.ToInt32(strFontColour);
                }
            }

            set {
                strFontColour = value.ToString();
            }
        }

        /// <summary>
        /// Same scheme as PatternStyle but with an offset of 2 instead of 1: "0" reads as 2 and
        /// setting 2 stores "0"; a stored "-1" would read as 1, which the setter writes back as
        /// "DEFAULT".
        /// </summary>
        public int BorderStyle { 
            get {
                if (!string.IsNullOrEmpty(strBorderStyle)) {
                    if (strBorderStyle == "DEFAULT") {
                        return 1;
                    }
                    else { 
                        return Convert.ToInt32(strBorderStyle) + 2;
                    }
                }
                return 0;
            }

            set { 
                if (value == 0 )  {
                    strBorderStyle = string.Empty;
                }
                else if (value == 1)  {
                    strBorderStyle = "DEFAULT";
                }
                else {
                    strBorderStyle = (value - 2).ToString();
                }
            }
        }

        public int BorderColour {
            get {
                // Reads like the other colours: unset and default both give 0.
                if ( string.IsNullOrEmpty(strBorderColour) || strBorderColour == "DEFAULT" ) {
                    return 0;
                }
                else {
                    return Convert.ToInt32(strBorderColour);
                }
            }

            set {
                strBorderColour = value.ToString();
            }
        }

        /// <summary>
        /// Backing strings for the int properties above; setting these directly is the only way to
        /// keep "DEFAULT" or an empty value for a colour.
        /// </summary>
        public string strBorderStyle { get; set; }
        public string strBorderColour { get; set; }
        public string strFontColour { get; set; }
        public string strPatternStyle { get; set; }
        public string strPatternBackColour { get; set; }
        public string strPatternForeColour { get; set; }
    }
}
