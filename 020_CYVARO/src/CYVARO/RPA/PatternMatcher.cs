/*
 * Matches a name against a mask by trying the mask first as a case-insensitive .NET regular
 * expression, and using a wildcard matcher when that throws. The wildcard matcher moves a set of
 * pattern states forward one name character at a time. It succeeds if the end-of-pattern state is
 * reached.
 */
using System;
using System.Text.RegularExpressions;

namespace CYVARO.RPA
{
  public static class PatternMatcher
  {
    /// <summary>
    /// The regex is unanchored, so "txt" matches "a.txt.bak"; an invalid regex such as "*.txt", or
    /// a null argument, throws and the wildcard matcher decides instead.
    /// </summary>
    public static bool RegexMatch(string name, string mask)
    {
      bool result = false;
      try
      {
        result = Regex.IsMatch(name, mask, RegexOptions.IgnoreCase);
      }
      catch
      {
        result = StrictMatchPattern(name, mask);
      }

      return result;
    }

    /// <summary>
    /// Like RegexMatch, but an identical name and mask, or two nulls, match at once without any
    /// regex work.
    /// </summary>
    public static bool FitsMask(String name, String mask)
    {
      if (mask == name)
        return true;

      bool ret = false;
      try
      {
        ret = Regex.IsMatch(name, mask, RegexOptions.IgnoreCase);
      }
      catch
      {
        ret = StrictMatchPattern(name, mask);
      }

      return ret;
    }

    // Pattern matching like in DOS - it's not strict, e.g "name.*" fits both "name" and "name.ext"

    public static bool StrictMatchPattern(string name, string expression)
    {
      // Null or empty input never matches, even against "*".
      if (name == null || name.Length == 0 || expression == null || expression.Length == 0)
        return false;

      // "*.*" also accepts names that contain no dot.
      if (expression.Equals("*") || expression.Equals("*.*"))
        return true;

      // A lone leading star is a suffix test: "*.txt" against "A.TXT" compares ".txt" with the
      // last four characters, ignoring case; a miss still falls through to the full matcher.
      if (expression[0] == '*' && expression.IndexOf('*', 1) == -1)
      {
        int l = expression.Length - 1;
        if (name.Length >= l && String.Compare(expression, 1, name, name.Length - l, l, StringComparison.OrdinalIgnoreCase) == 0)
          return true;
      }

      int[] currentPositions, newPositions;

      currentPositions = new int[16];
      newPositions = new int[16];

      // State p resumes at pattern index (p+1)/2, and expLen means the whole pattern is consumed;
      // matching starts from state 0.
      int currentPositionsLength = 1;
      int nameIndex = 0;
      int expLen = expression.Length * 2;
      currentPositions[0] = 0;

      char thisChar = '\0', expressionChar = '\0';

      int newPositionsLength;
      int doubleExpIndex = 0;
      int step;

      bool eos = false;
      while (!eos)
      {
        // After the last character, one more pass lets trailing stars reach expLen, unless the
        // last state already equals it, which ends the loop as a match.
        if (nameIndex < name.Length)
        {
          thisChar = name[nameIndex];
          nameIndex++;
        }
        else
        {
          eos = true;
          if (currentPositions[currentPositionsLength - 1] == expLen)
            break;
        }

        int i = 0;
        newPositionsLength = 0;
        int lastInsertedPosition = 0;
        while (i < currentPositionsLength)
        {
          int expIndex = (currentPositions[i++] + 1) / 2;
          step = 0;
          bool skipCharCheck = false;
          // Walks over pattern characters that can match nothing, such as '*', and records a state
          // for each; step is zero at first, so the current pattern character is examined before
          // moving on.
          do
          {
            if (expIndex == expression.Length) // we've reached the end of the pattern
            {
              skipCharCheck = true;
              break;
            }

            expIndex += step;

            doubleExpIndex = expIndex * 2;

            // Recording expLen lets a trailing '*' match; that state gets no successors, so one
            // more name character drops it.
            if (expIndex == expression.Length) // we've reached the end of the pattern
            {
              newPositions[newPositionsLength++] = expLen;
              skipCharCheck = true;
              break;
            }

            expressionChar = expression[expIndex];
            step = 1;

            // A single step can add two entries, so both buffers grow together and stay the same
            // size for the swap below.
            if (newPositionsLength >= newPositions.Length - 2)
            {
              int size = newPositions.Length * 2;
              int[] newValues = new int[size];

              Array.Copy(newPositions, newValues, newPositions.Length);
              newPositions = newValues;

              newValues = new int[size];
              Array.Copy(currentPositions, newValues, currentPositions.Length);
              currentPositions = newValues;
            }

            // 2e stays on the star after consuming this character, and 2e+1 moves past it.
            if (expressionChar == '*')
            {
              newPositions[newPositionsLength++] = doubleExpIndex;
              newPositions[newPositionsLength++] = doubleExpIndex + 1;
            }
            else if (expressionChar == '>')
            {
              bool dotAhead = false;
              if (!eos && thisChar == '.')
              {
                for (int j = nameIndex; j < name.Length; j++)
                {
                  char aheadChar = name[j];
                  if (aheadChar == '.')
                  {
                    dotAhead = true;
                    break;
                  }
                }
              }
              // '>' acts like '*' except when the current character is the name's last dot, where
              // only the state past '>' is kept.
              if (eos || (thisChar != '.') || dotAhead)
              {
                newPositions[newPositionsLength++] = doubleExpIndex;
                newPositions[newPositionsLength++] = doubleExpIndex + 1;
              }
              else
              {
                newPositions[newPositionsLength++] = doubleExpIndex + 1; // no increase in name caret
              }
            }
            else
            {
              doubleExpIndex += step * 2;

              if (expressionChar == '<')
              {
                if (eos || thisChar == '.')
                {
                  continue;
                }

                newPositions[newPositionsLength++] = doubleExpIndex;
                skipCharCheck = true;
                break;
              }
              else if (expressionChar == '"')
              {
                if (eos)
                {
                  continue;
                }
                if (thisChar == '.')
                {
                  newPositions[newPositionsLength++] = doubleExpIndex;
                  skipCharCheck = true;
                  break;
                }
              }

              // All checks passed and we are not stuck with '*'-like matching - stop compare
              break;
            }
          }
          while (true);

          // Literal and '?' states advance only by consuming a matching character, compared
          // case-sensitively: "a?c" against "abc" moves through states 0, 2, 4, 6, and 6 equals
          // expLen.
          if (!skipCharCheck && !eos)
          {
            if (expressionChar == '?')
            {
              newPositions[newPositionsLength++] = doubleExpIndex;
            }
            else if (expressionChar == thisChar)
            {
              newPositions[newPositionsLength++] = doubleExpIndex;
            }
          }

          // Skips current states below the ones just recorded, so states already covered are not
          // expanded again.
          if (i < currentPositionsLength && lastInsertedPosition < newPositionsLength)
          {
            while (lastInsertedPosition < newPositionsLength)
            {
              int insertCandidate = newPositions[lastInsertedPosition];
              lastInsertedPosition++;
              for (int length = currentPositions.Length; i < length; i++)
              {
                if (currentPositions[i] >= insertCandidate)
                  break;
              }
            }
          }
        }

        // With no live state left, no later character can bring the match back.
        if (newPositionsLength == 0)
          return false;

        int[] tmp = currentPositions; // Swap caches
        currentPositions = newPositions;
        newPositions = tmp;

        currentPositionsLength = newPositionsLength;
      }

      // The last state decides the result: it must equal expLen, meaning some path consumed the
      // whole pattern.
      int res = currentPositions[currentPositionsLength - 1];

      return res == expLen;
    }
  }
}
