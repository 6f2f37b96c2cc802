/*
 * Provides fixed option strings for assembling an argument text, and an attribute that attaches
 * display text to enum values, which GetDescription reads back, falling back to the value's own
 * name.
 */
using System; 

namespace veldaTra.NSISProject
{
    public class PropertyStrings
    {
        /// <summary>
        /// Most of these constants end in a space so they can be appended back to back; sDefine and
        /// sExecute have none, so the next appended text joins them directly.
        /// </summary>
        public const string sNoCD = "/NOCD ";
        public const string sNoConfig = "/NOCONFIG ";
        public const string sDefine = "/D";
        public const string sExecute = "/X";
        public const string sRaw = "/RAW ";
        public const string sSpace = " ";
        public const string sYes = "Yes";
        public const string sNo = "No";
        public const string sPriority0 = "/P0 ";
        public const string sPriority1 = "/P1 ";
        public const string sPriority2 = "/P2 ";
        public const string sPriority3 = "/P3 ";
        public const string sPriority4 = "/P4 ";
        public const string sPriority5 = "/P5 ";
        public const string sWarningsX = "/WX ";
        public const string sPPO = "/PPO ";
        public const string sSafePPO = "/SAFEPPO ";
    }

    public class EnumTextDescriptionAttribute : Attribute
    {
        public string Text;

        public EnumTextDescriptionAttribute(string text)
        {
            this.Text = text;
        }
        public static string GetDescription(Enum en)
        {
            Type type = en.GetType();
            // A combined flags value such as "A, B" or an undefined number such as "5" matches no
            // member, so the name fallback is returned.
            var memInfo = type.GetMember(en.ToString());

            if (memInfo != null && memInfo.Length > 0)
            {
                // Only the first member found and its first attribute are used, and inherited
                // attributes are not searched.
                var attrs = memInfo[0].GetCustomAttributes(typeof(EnumTextDescriptionAttribute), false);

                if (attrs != null && attrs.Length > 0)
                    return ((EnumTextDescriptionAttribute)attrs[0]).Text;
            }

            return en.ToString();
        }
     }
}
