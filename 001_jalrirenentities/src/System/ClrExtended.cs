namespace System
{
  using System;
  using System.Collections.Generic;
  using System.Runtime.CompilerServices;

  #region Grammar

  /// <summary>
  /// Declaring these extensions in namespace System makes them visible in any file that already
  /// imports System, with no extra using directive.
  /// </summary>
  public static class Grammar
  {
    /// <summary>
    /// NoInlining keeps each call as its own stack frame, so it shows up in stack traces and the
    /// JIT never folds its body into callers.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string AddPeriod(this string self)
    {
      return default(string);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string AddPeriod(this string self, char period)
    {
      return default(string);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToEllipsis(this string self, int length)
    {
      return default(string);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToTitleCase(this string self, string culturename)
    {
      return default(string);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToTitleCase(this string self)
    {
      return default(string);
    }
  }

  #endregion Grammar

  #region DictionaryHelperExtensionMethods

  public static class DictionaryHelperExtensionMethods
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> self, TKey key)
    {
      return default(TValue);

    }
  }

  #endregion DictionaryHelperExtensionMethods

  #region AlreadyExistsException

  /// <summary>
  /// Deriving from ApplicationException lets callers catch application-defined errors apart from
  /// runtime exceptions.
  /// </summary>
  public class AlreadyExistsException : ApplicationException
  {
  }

#endregion AlreadyExistsException

  #region BusinessException

  public class BusinessException : ApplicationException
  {
  }

#endregion BusinessException

  #region DataAccessLayerException

  public class DataAccessLayerException : ApplicationException
  {
  }

#endregion DataAccessLayerException

  #region LicenseException

  public class LicenseException : ApplicationException
  {
  }

#endregion LicenseException

  #region LicenseWarningException

  /// <summary>
  /// Kept separate from LicenseException so a warning can be caught without also catching hard
  /// licence failures.
  /// </summary>
  public class LicenseWarningException : ApplicationException
  {
  }

#endregion LicenseWarningException

}
