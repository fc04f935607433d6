using Newtonsoft.Json;
using System;

namespace TelleBex
{
  /// <summary>
  /// Extension helpers for moving between objects, JSON text and ints.
  /// </summary>
  static class JsonUtil
  {
    /// <summary>
    /// Json string to Class
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    internal static T ToObject<T>(this string str)
    {
      // Null or empty text gives default(T), which is null for classes and 0 for int, instead of a
      // parse error.
      if (string.IsNullOrEmpty(str))
        return default(T);
      return JsonConvert.DeserializeObject<T>(str);
    }

    /// <summary>
    /// Object to Class
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    internal static T ToObject<T>(this object obj)
    {
      // Converts by serializing and re-reading, so only JSON-visible members carry over.
      return JsonConvert.DeserializeObject<T>(obj.ToJson());
    }

    /// <summary>
    /// Object to Json
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    internal static string ToJson(this object obj)
    {
      // Null yields "" rather than the JSON text "null".
      if (obj == null)
        return "";
      return JsonConvert.SerializeObject(obj);
    }

    internal static int ToInt32(this object obj, int defValue = 0)
    {
      if (obj == null)
        return defValue;
      int returnValue;
      // Parses the ToString text: 12 or "12" give 12; 3.5 or "abc" give defValue.
      if (int.TryParse(obj.ToString(), out returnValue))
        return returnValue;
      return defValue;
    }
  }
}
