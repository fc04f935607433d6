/*
 * Turns text into a form where the listed regex metacharacters, line breaks and any '*' or '.'
 * outside a ".*" pair become spaces, and cuts an Internet Explorer suffix off window titles; each
 * operation has a string version and a StringBuilder version that give the same text. Every
 * replacement swaps one character for one space, so the length and all indexes stay the same from
 * start to finish. Results go back through ref parameters. The StringBuilder versions can leave
 * the ref pointing at a new builder instead of the one the caller passed in.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CYVARO.RPA.IE
{
    /// <summary>
    /// 文本process
    /// </summary>
    public class RegMatchTextChange
    {
        /// <summary>
        /// 特殊符號去除，string
        /// </summary>
        public static void ChangeText(ref String str1)
        {
            //去除文字中的斜线、反斜线、“+”、“?”、“()”、“[]”、“{}”、“^”、“|”、“$”
            //首先直接去除斜线、反斜线等规则就可去除和星号组合的非法字符
            char[] chReg = { '\r', '\n', '+', '?', '[', ']', '(', ')', '{', '}', '^', '|', '$', '\\' };
            // Each listed character, CR and LF included, becomes a space; e.g. "a+(b)" becomes "a
            // b ".
            for (int i = 0; i < chReg.Length; i++)
            {
                String strTemp = str1.Replace(chReg[i], ' ');
                str1 = strTemp;
            }
            //去匹配任意多个前的除换行符以外(\r三,\n)的任意字符和开始的半角星号，如果前面是英文句点则不用替换，否则用1个空格替换
            //星号在双引号中是否是影响表达式合理性的字符
            int index_1 = 0;
            // index_1 is where the next search starts; index_2 is the position found, with -1
            // meaning none.
            int index_2 = -1;

            while (true)
            {
                index_2 = str1.IndexOf('*', index_1);
                //非起始位置的星号
                if (index_2 > 0)
                {
                    // A '*' is kept only when it follows '.', so ".*" survives while "y*" becomes
                    // "y "; e.g. "x.*y*" becomes "x.*y ".
                    if (str1[index_2 - 1] != '.')
                    {
                        str1 = str1.Remove(index_2, 1);
                        str1 = str1.Insert(index_2, " ");
                    }
                }
                //起始位置的星号
                else if (index_2 == 0)
                {
                    // A '*' at position 0 has no character before it and is always replaced.
                    str1 = str1.Remove(index_2, 1);
                    str1 = str1.Insert(index_2, " ");
                }
                else
                {
                    // IndexOf found no further '*' at or after index_1.
                    break;
                }
                // The replacement keeps the length, so resuming one past the star is still a valid
                // index.
                index_1 = index_2 + 1;
            }
            //去匹配任意多个后的除换行符以外的任意字符和结尾的英文句点，如果后面是半角星号则不用替换，否则用1个空格替换
            //英文点号在双引号中是否是影响表达式合理性的字符
            index_1 = 0;
            index_2 = -1;

            while (true)
            {
                // This pass runs on the output of the star pass; any '*' still present follows a
                // '.', so ".*" pairs reach here whole and their dots are kept; e.g. "a.b.*"
                // becomes "a b.*".
                index_2 = str1.IndexOf('.', index_1);
                //非结尾的英文句点
                if (index_2 >= 0 && index_2 != str1.Length - 1)
                {
                    if (str1[index_2 + 1] != '*')
                    {
                        str1 = str1.Remove(index_2, 1);
                        str1 = str1.Insert(index_2, " ");
                    }
                    // The search resumes only in this branch; the final-character branch ends the
                    // loop.
                    index_1 = index_2 + 1;
                }
                //结尾的英文句点
                else if (index_2 >= 0 && index_2 == (str1.Length - 1))
                {
                    // A final '.' has nothing after it, so it can't be part of ".*" and is always
                    // replaced; e.g. "end." becomes "end ".
                    str1 = str1.Remove(index_2, 1);
                    str1 = str1.Insert(index_2, " ");
                    break;
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// 特殊符號去除，StringBuilder
        /// </summary>
        public static void ChangeStringBuildText(ref StringBuilder str1)
        {
            //去除文字中的斜线、反斜线、“+”、“?”、“()”、“[]”、“{}”、“^”、“|”、“$”
            //首先直接去除斜线、反斜线等规则就可去除和星号组合的非法字符
            char[] chReg = { '\r', '\n', '+', '?', '[', ']', '(', ')', '{', '}', '^', '|', '$', '\\' };
            // StringBuilder.Replace changes the builder in place and returns that same instance,
            // so these replacements also show in the builder the caller passed in.
            for (int i = 0; i < chReg.Length; i++)
            {
                StringBuilder strTemp = str1.Replace(chReg[i], ' ');
                str1 = strTemp;
            }

            //去匹配任意多个前的除换行符以外(\r三,\n)的任意字符和开始的半角星号，如果前面是英文句点则不用替换，否则用1个空格替换
            //星号在双引号中是否是影响表达式合理性的字符
            String tempStr = str1.ToString();
            int index_1 = 0;
            int index_2 = -1;

            while (true)
            {
                // Same star rule as ChangeText, run on a string copy of the builder.
                index_2 = tempStr.IndexOf('*', index_1);
                //非起始位置的星号
                if (index_2 > 0)
                {
                    if (tempStr[index_2 - 1] != '.')
                    {
                        tempStr = tempStr.Remove(index_2, 1);
                        tempStr = tempStr.Insert(index_2, " ");
                    }
                }
                //起始位置的星号
                else if (index_2 == 0)
                {
                    tempStr = tempStr.Remove(index_2, 1);
                    tempStr = tempStr.Insert(index_2, " ");
                }
                else
                {
                    break;
                }
                index_1 = index_2 + 1;
            }

            // From here str1 refers to a new builder; the caller's original object keeps only the
            // first-stage replacements.
            str1 = new StringBuilder(tempStr);

            //去匹配任意多个后的除换行符以外的任意字符和结尾的英文句点，如果后面是半角星号则不用替换，否则用1个空格替换
            //英文点号在双引号中是否是影响表达式合理性的字符
            tempStr = str1.ToString();
            index_1 = 0;
            index_2 = -1;

            while (true)
            {
                // Same dot rule as ChangeText.
                index_2 = tempStr.IndexOf('.', index_1);
                //非结尾的英文句点
                if (index_2 >= 0 && index_2 != tempStr.Length - 1)
                {
                    if (tempStr[index_2 + 1] != '*')
                    {
                        tempStr = tempStr.Remove(index_2, 1);
                        tempStr = tempStr.Insert(index_2, " ");
                    }
                    index_1 = index_2 + 1;
                }
                //结尾的英文句点
                else if (index_2 >= 0 && index_2 == (str1.Length - 1))
                {
                    // Every replacement is one character for one, so str1.Length equals
                    // tempStr.Length, and this branch is the final-character case.
                    tempStr = tempStr.Remove(index_2, 1);
                    tempStr = tempStr.Insert(index_2, " ");
                    break;
                }
                else
                {
                    break;
                }
            }

            str1 = new StringBuilder(tempStr);
        }


        /// <summary>
        /// 处理ie title 去掉 internet资瓷的名称
        /// </summary>
        public static void DoChangeTitleIE(ref String strTitle)
        {
            // Cuts at the first " - Internet Explorer", dropping it and everything after it; e.g.
            // "Home - Internet Explorer" becomes "Home". A title with neither suffix is left as it
            // is.
            int pos = strTitle.IndexOf(" - Internet Explorer");
            if (pos >= 0)
            {
                String strTemp = strTitle.Substring(0, pos);
                strTitle = strTemp;
            }
            else
            {
                // " - Windows Internet Explorer" does not contain " - Internet Explorer", so the
                // first search can't catch it and this second search is needed.
                pos = strTitle.IndexOf(" - Windows Internet Explorer");
                if (pos >= 0)
                {
                    String strTemp = strTitle.Substring(0, pos);
                    strTitle = strTemp;
                }
            }
        }

        /// <summary>
        /// 处理ie title 去掉 internet资瓷的名称
        /// </summary>
        public static void DoChangeBuildStringTitleIE(ref StringBuilder strTitle)
        {
            // Same cut as DoChangeTitleIE. When a suffix is found, the ref gets a new builder;
            // otherwise the caller's builder is left untouched.
            int pos = strTitle.ToString().IndexOf(" - Internet Explorer");
            if (pos >= 0)
            {
                String strTemp = strTitle.ToString().Substring(0, pos);
                strTitle = new StringBuilder(strTemp);
            }
            else
            {
                pos = strTitle.ToString().IndexOf(" - Windows Internet Explorer");
                if (pos >= 0)
                {
                    String strTemp = strTitle.ToString().Substring(0, pos);
                    strTitle = new StringBuilder(strTemp);
                }
            }
        }
    }
}
