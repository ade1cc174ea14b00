/*
 * String helpers that end a sentence with punctuation, shorten text to a fixed length with a
 * trailing "...", and title-case text under a named or current culture. A dictionary lookup
 * returns the value type's default instead of throwing when the key is missing. Five
 * ApplicationException subclasses only pass the standard message and inner-exception constructor
 * arguments to their base. The one-argument overloads of AddPeriod and ToTitleCase delegate to the
 * fuller overloads, and nothing else links the pieces.
 */
namespace System
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Runtime.CompilerServices;

  #region Grammar

  public static class Grammar
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string AddPeriod(this string self)
    {
      return self.AddPeriod('.');
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string AddPeriod(this string self, char period)
    {
      // Null, empty or whitespace-only input is returned unchanged, which also keeps the index
      // below from running on an empty trimmed string.
      if (string.IsNullOrWhiteSpace(self))
        return self;
      var text = self.TrimEnd();
      var last = text[text.Length - 1];
      // Trailing whitespace is dropped in both cases, so "Done! " gives "Done!" and "Done" with
      // ';' gives "Done;".
      return last == period || last == '.' || last == '!' || last == '?' ? text : text + period;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToEllipsis(this string self, int length)
    {
      if (self == null || self.Length <= length)
        return self;
      // With three or fewer characters there is no room for the ellipsis, so the text is cut hard;
      // a negative length yields an empty string.
      if (length <= 3)
        return self.Substring(0, Math.Max(length, 0));
      // The result never exceeds length: "Hello world" with 8 keeps "Hello" and returns
      // "Hello...".
      return self.Substring(0, length - 3).TrimEnd() + "...";
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToTitleCase(this string self, string culturename)
    {
      if (self == null)
        return null;
      var culture = CultureInfo.GetCultureInfo(culturename);
      // TextInfo.ToTitleCase leaves all-uppercase words as they are, so lowering first lets "NEW
      // YORK" become "New York".
      return culture.TextInfo.ToTitleCase(self.ToLower(culture));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToTitleCase(this string self)
    {
      return self.ToTitleCase(CultureInfo.CurrentCulture.Name);
    }
  }

  #endregion Grammar

  #region DictionaryHelperExtensionMethods

  public static class DictionaryHelperExtensionMethods
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> self, TKey key)
    {
      TValue value;
      // A missing key gives default(TValue), which is null or zero, so a stored default can't be
      // told apart from an absent key.
      return self.TryGetValue(key, out value) ? value : default(TValue);
    }
  }

  #endregion DictionaryHelperExtensionMethods

  #region AlreadyExistsException

  /// <summary>
  /// This class and the four below add no members, so callers can tell these failures apart only by
  /// type.
  /// </summary>
  public class AlreadyExistsException : ApplicationException
  {
    public AlreadyExistsException()
    {
    }

    public AlreadyExistsException(string message)
      : base(message)
    {
    }

    public AlreadyExistsException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
  }

#endregion AlreadyExistsException

  #region BusinessException

  public class BusinessException : ApplicationException
  {
    public BusinessException()
    {
    }

    public BusinessException(string message)
      : base(message)
    {
    }

    public BusinessException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
  }

#endregion BusinessException

  #region DataAccessLayerException

  public class DataAccessLayerException : ApplicationException
  {
    public DataAccessLayerException()
    {
    }

    public DataAccessLayerException(string message)
      : base(message)
    {
    }

    public DataAccessLayerException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
  }

#endregion DataAccessLayerException

  #region LicenseException

  public class LicenseException : ApplicationException
  {
    public LicenseException()
    {
    }

    public LicenseException(string message)
      : base(message)
    {
    }

    public LicenseException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
  }

#endregion LicenseException

  #region LicenseWarningException

  public class LicenseWarningException : ApplicationException
  {
    public LicenseWarningException()
    {
    }

    public LicenseWarningException(string message)
      : base(message)
    {
    }

    public LicenseWarningException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
  }

#endregion LicenseWarningException

}
