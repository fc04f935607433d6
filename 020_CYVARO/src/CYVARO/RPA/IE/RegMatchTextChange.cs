/*
 * Turns free text into a pattern for regular expression matching, and trims window titles.
 * ChangeText and ChangeStringBuildText apply the same steps. First, each listed punctuation
 * character becomes a space. Then each '*' and each '.' becomes the regex class \S, except where
 * the two form ".*". The string method rewrites its ref argument. The builder method edits the
 * passed builder during the first step and then points the ref at a new builder. The two title
 * methods cut a title before the first of two fixed suffixes, split the same way into a string and
 * a builder version.
 */
using System;
using System.Text;

namespace CYVARO.RPA.IE
{
    /// <summary>
    /// 正则表达式匹配替换文本类
    /// </summary>
    public class RegMatchTextChange
    {
        /// <summary>
        /// 替换文本
        /// </summary>
        /// <param name="str1"></param>
        public static void ChangeText( ref string str1 )
        {
            // These are blanked before any \S is inserted, so only '*' and '.' stay special
            // afterwards; a backslash already in the input is kept as it is.
            string strBadChar = "\t\"+$()?[]^`|~,'";

            char[] chackStr = strBadChar.ToCharArray();

            for ( int index = 0; index < chackStr.Length; ++index )
            {
                str1 = str1.Replace( chackStr[index], ' ' );
            }

            int startIndex = 0;
            int num = -1;

            while ( true )
            {
                // A '*' preceded by '.' is left alone so ".*" survives; any other '*' becomes \S.
                // A '*' at index 0 has no preceding character and is handled in the else branch.
                // Example: "a*b" gives "a\Sb".
                num = str1.IndexOf( '*', startIndex );

                if ( num > 0 )
                {
                    if ( str1[ num - 1 ] != '.' )
                    {
                        str1 = str1.Remove( num, 1 );
                        str1 = str1.Insert( num, @"\S" );
                    }
                }
                else
                {
                    if ( num != 0 )
                    {
                        break;
                    }

                    str1 = str1.Remove( num, 1 );
                    str1 = str1.Insert( num, @"\S" );
                }

                // After a replacement, num+1 points at the inserted 'S', so the search resumes
                // past the new text and cannot find the same star again.
                startIndex = num + 1;
            }

            startIndex = 0;
            num = -1;

            while ( true )
            {
                // A '.' followed by '*' is kept; every other '.', including one at the very end,
                // becomes \S. Example: "x.y.*" gives "x\Sy.*" and "ab." gives "ab\S".
                num = str1.IndexOf( '.', startIndex );

                if ( ( num >= 0 ) && ( num != ( str1.Length - 1 ) ) )
                {
                    if ( str1[ num + 1 ] != '*' )
                    {
                        str1 = str1.Remove( num, 1 );
                        str1 = str1.Insert( num, @"\S" );
                    }
                }
                else
                {
                    // Here num is either negative or the last index, so the loop ends only when no
                    // '.' remains; a trailing '.' is replaced and the next search then finds
                    // nothing.
                    if ( ( num < 0 ) || ( num != ( str1.Length - 1 ) ) )
                    {
                        break;
                    }

                    str1 = str1.Remove( num, 1 );
                    str1 = str1.Insert( num, @"\S" );
                }
                startIndex = num + 1;
            }
        }

        /// <summary>
        /// 替换文本Builder
        /// </summary>
        /// <param name="str1"></param>
        public static void ChangeStringBuildText( ref StringBuilder str1 )
        {
            string strBadChar = "\t\"+$()?[]^`|~,'";

            char[] chackStr = strBadChar.ToCharArray();

            for ( int index = 0; index < chackStr.Length; ++index )
            {
                // StringBuilder.Replace changes the caller's builder itself, so the blanked
                // characters also show in the original instance after the ref is reassigned below.
                str1 = str1.Replace( chackStr[index], ' ' );
            }

            string str2 = str1.ToString();

            int startIndex = 0;
            int num = -1;

            while ( true )
            {
                num = str2.IndexOf( '*', startIndex );

                if ( num > 0 )
                {
                    if ( str2[ num - 1 ] != '.' )
                    {
                        str2 = str2.Remove( num, 1 );
                        str2 = str2.Insert( num, @"\S" );
                    }
                }
                else
                {
                    if ( num != 0 )
                    {
                        break;
                    }

                    str2 = str2.Remove( num, 1 );
                    str2 = str2.Insert( num, @"\S" );
                }

                startIndex = num + 1;
            }

            str1 = new StringBuilder( str2 );

            str2 = str1.ToString();
            startIndex = 0;
            num = -1;

            while ( true )
            {
                num = str2.IndexOf( '.', startIndex );

                if ( ( num >= 0 ) && ( num != ( str2.Length - 1 ) ) )
                {
                    if ( str2[ num + 1 ] != '*' )
                    {
                        str2 = str2.Remove( num, 1 );
                        str2 = str2.Insert( num, @"\S" );
                    }
                }
                else
                {
                    if ( ( num < 0 ) || ( num != ( str2.Length - 1 ) ) )
                    {
                        break;
                    }
                    str2 = str2.Remove( num, 1 );
                    str2 = str2.Insert( num, @"\S" );
                }

                startIndex = num + 1;
            }

            // The caller's variable now refers to this new builder, which holds the full result.
            str1 = new StringBuilder( str2 );

        }

        /// <summary>
        /// 匹配标题文本
        /// </summary>
        /// <param name="strTitle"></param>
        public static void DoChangeTitleIE( ref string strTitle )
        {
            // The second suffix is searched only when the first is absent, and only text before
            // the match is kept. For example, "Home" followed by either suffix becomes "Home". A
            // title with neither suffix is left unchanged.
            int num = strTitle.IndexOf( " - Microsoft Internet Explorer" );

            if ( num >= 0 )
            {
                string text = strTitle.Substring( 0, num );

                strTitle = text;
            }
            else
            {
                int num2 = strTitle.IndexOf( " - Windows Internet Explorer" );

                if ( num2 >= 0 )
                {
                    string text = strTitle.Substring( 0, num2 );

                    strTitle = text;
                }
            }
        }

        /// <summary>
        /// 匹配标题文本
        /// </summary>
        /// <param name="strTitle"></param>
        public static void DoChangeBuildStringTitleIE( ref StringBuilder strTitle )
        {
            // Same truncation as DoChangeTitleIE. On a match the ref gets a new builder and the
            // passed one is not modified; otherwise the original builder is kept.
            int num = strTitle.ToString().IndexOf( " - Microsoft Internet Explorer" );

            if ( num >= 0 )
            {
                string text = strTitle.ToString().Substring( 0, num );

                strTitle = new StringBuilder( text );
            }
            else
            {
                int num2 = strTitle.ToString().IndexOf( " - Windows Internet Explorer" );

                if ( num2 >= 0 )
                {
                    string text = strTitle.ToString().Substring( 0, num2 );

                    strTitle = new StringBuilder( text );
                }
            }
        }
    }
}
