namespace System
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Linq;
  using System.Reflection;
  using System.Runtime.CompilerServices;
  using System.Security.Cryptography;
  using System.Text;
  using Newtonsoft.Json;

  #region ConversionExtensionMethods

  /// <summary>
  /// Conversões usadas por todas as camadas: valores lidos do banco (object, DBNull), dos
  /// parâmetros (".T."/".F.", "1"/"0"), de XML e da tela (texto em pt-BR ou invariante), com um
  /// valor padrão quando o valor é nulo, vazio ou não se converte; e os literais que as camadas de
  /// dados colam no texto SQL (as aspas ficam por conta de quem monta o SQL).
  /// </summary>
  public static class ConversionExtensionMethods
  {
    private static readonly string[] FormatosData =
    {
      "yyyyMMddHHmmss", "yyyyMMdd", "yyyyMMdd HH:mm:ss", "yyyyMMdd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss.fff"
    };

    private static readonly string[] Verdadeiros = { "1", "TRUE", "T", ".T.", "S", "SIM", "Y", "YES", "V", "VERDADEIRO", "ON" };

    private static readonly string[] Falsos = { "0", "FALSE", "F", ".F.", "N", "NAO", "NÃO", "NO", "FALSO", "OFF" };

    #region Conversões

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static int ToInt32(this object self, int defaultValue = 0)
    {
      int valor;
      return TentarInt32(self, out valor) ? valor : defaultValue;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static int? ToInt32Nullable(this object self)
    {
      int valor;
      return TentarInt32(self, out valor) ? valor : (int?)null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static decimal ToDecimal(this object self, decimal defaultValue = 0m)
    {
      decimal valor;
      return TentarDecimal(self, out valor) ? valor : defaultValue;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static decimal? ToDecimalNullable(this object self)
    {
      decimal valor;
      return TentarDecimal(self, out valor) ? valor : (decimal?)null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static double ToDouble(this object self, double defaultValue = 0d)
    {
      double valor;
      return TentarDouble(self, out valor) ? valor : defaultValue;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static float ToSingle(this object self, float defaultValue = 0f)
    {
      double valor;
      return TentarDouble(self, out valor) ? (float)valor : defaultValue;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool ToBoolean(this object self, bool defaultValue = false)
    {
      bool valor;
      return TentarBoolean(self, out valor) ? valor : defaultValue;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool? ToBooleanNullable(this object self)
    {
      bool valor;
      return TentarBoolean(self, out valor) ? valor : (bool?)null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static DateTime ToDateTime(this object self, DateTime defaultValue = default(DateTime))
    {
      DateTime valor;
      return TentarDateTime(self, out valor) ? valor : defaultValue;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static DateTime? ToDateTimeNullable(this object self)
    {
      DateTime valor;
      return TentarDateTime(self, out valor) ? valor : (DateTime?)null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Guid ToGuid(this object self)
    {
      Guid valor;
      return TentarGuid(self, out valor) ? valor : Guid.Empty;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static Guid? ToGuidNullable(this object self)
    {
      Guid valor;
      return TentarGuid(self, out valor) ? valor : (Guid?)null;
    }

    /// <summary>
    /// Aceita o próprio enum, o número (int, decimal, texto "2") ou o nome ("Aberta", sem
    /// diferença de maiúsculas).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static T ToEnum<T>(this object self, T defaultValue = default(T)) where T : struct, Enum
    {
      T valor;
      return TentarEnum(self, out valor) ? valor : defaultValue;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static T? ToEnumNullable<T>(this object self) where T : struct, Enum
    {
      T valor;
      return TentarEnum(self, out valor) ? valor : (T?)null;
    }

    /// <summary>
    /// O próprio valor, ou defaultValue quando ele é nulo (texto: nulo ou em branco).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static T ToDefault<T>(this T self, T defaultValue)
    {
      if (self == null)
        return defaultValue;
      var texto = self as string;
      if (texto != null && string.IsNullOrWhiteSpace(texto))
        return defaultValue;
      return self;
    }

    private static bool Vazio(object valor)
    {
      if (valor == null || valor is DBNull)
        return true;
      var texto = valor as string;
      return texto != null && texto.Trim().Length == 0;
    }

    private static bool TentarInt32(object valor, out int resultado)
    {
      resultado = 0;
      if (Vazio(valor))
        return false;
      if (valor is int)
      {
        resultado = (int)valor;
        return true;
      }
      var texto = valor as string;
      if (texto != null)
      {
        if (int.TryParse(texto.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out resultado))
          return true;
        decimal numero;
        if (!TentarDecimalTexto(texto, out numero) || numero < int.MinValue || numero > int.MaxValue)
          return false;
        resultado = Convert.ToInt32(numero);
        return true;
      }
      try
      {
        resultado = Convert.ToInt32(valor, CultureInfo.InvariantCulture);
        return true;
      }
      catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
      {
        return false;
      }
    }

    private static bool TentarDecimal(object valor, out decimal resultado)
    {
      resultado = 0m;
      if (Vazio(valor))
        return false;
      if (valor is decimal)
      {
        resultado = (decimal)valor;
        return true;
      }
      var texto = valor as string;
      if (texto != null)
        return TentarDecimalTexto(texto, out resultado);
      try
      {
        resultado = Convert.ToDecimal(valor, CultureInfo.InvariantCulture);
        return true;
      }
      catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
      {
        return false;
      }
    }

    private static bool TentarDouble(object valor, out double resultado)
    {
      resultado = 0d;
      if (Vazio(valor))
        return false;
      if (valor is double)
      {
        resultado = (double)valor;
        return true;
      }
      var texto = valor as string;
      if (texto != null)
        return double.TryParse(NormalizarNumero(texto), NumberStyles.Float, CultureInfo.InvariantCulture, out resultado);
      try
      {
        resultado = Convert.ToDouble(valor, CultureInfo.InvariantCulture);
        return true;
      }
      catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException)
      {
        return false;
      }
    }

    private static bool TentarDecimalTexto(string texto, out decimal resultado)
    {
      return decimal.TryParse(NormalizarNumero(texto), NumberStyles.Float, CultureInfo.InvariantCulture, out resultado);
    }

    /// <summary>
    /// Texto numérico em pt-BR ("1.234,56", "12,5") ou invariante ("1234.56") para a forma
    /// invariante: com vírgula e ponto, o último dos dois separa as decimais; só vírgula (uma)
    /// separa as decimais; um ponto só separa as decimais, vários são de milhar.
    /// </summary>
    private static string NormalizarNumero(string texto)
    {
      texto = texto.Trim().Replace(" ", string.Empty);
      var virgula = texto.LastIndexOf(',');
      var ponto = texto.LastIndexOf('.');
      if (virgula >= 0 && ponto >= 0)
        return virgula > ponto ? texto.Replace(".", string.Empty).Replace(',', '.') : texto.Replace(",", string.Empty);
      if (virgula >= 0)
        return texto.IndexOf(',') == virgula ? texto.Replace(',', '.') : texto.Replace(",", string.Empty);
      if (ponto >= 0 && texto.IndexOf('.') != ponto)
        return texto.Replace(".", string.Empty);
      return texto;
    }

    private static bool TentarBoolean(object valor, out bool resultado)
    {
      resultado = false;
      if (Vazio(valor))
        return false;
      if (valor is bool)
      {
        resultado = (bool)valor;
        return true;
      }
      var texto = valor as string ?? (valor is char ? valor.ToString() : null);
      if (texto != null)
      {
        texto = texto.Trim().ToUpperInvariant();
        if (Verdadeiros.Contains(texto))
        {
          resultado = true;
          return true;
        }
        if (Falsos.Contains(texto))
          return true;
      }
      decimal numero;
      if (!TentarDecimal(valor, out numero))
        return false;
      resultado = numero != 0m;
      return true;
    }

    private static bool TentarDateTime(object valor, out DateTime resultado)
    {
      resultado = default(DateTime);
      if (Vazio(valor))
        return false;
      if (valor is DateTime)
      {
        resultado = (DateTime)valor;
        return true;
      }
      if (valor is DateTimeOffset)
      {
        resultado = ((DateTimeOffset)valor).DateTime;
        return true;
      }
      var texto = valor as string;
      if (texto == null)
        return false;
      texto = texto.Trim();
      return DateTime.TryParseExact(texto, FormatosData, CultureInfo.InvariantCulture, DateTimeStyles.None, out resultado)
        || DateTime.TryParse(texto, CultureInfo.CurrentCulture, DateTimeStyles.None, out resultado)
        || DateTime.TryParse(texto, CultureInfo.GetCultureInfo("pt-BR"), DateTimeStyles.None, out resultado)
        || DateTime.TryParse(texto, CultureInfo.InvariantCulture, DateTimeStyles.None, out resultado);
    }

    private static bool TentarGuid(object valor, out Guid resultado)
    {
      resultado = Guid.Empty;
      if (Vazio(valor))
        return false;
      if (valor is Guid)
      {
        resultado = (Guid)valor;
        return true;
      }
      var bytes = valor as byte[];
      if (bytes != null && bytes.Length == 16)
      {
        resultado = new Guid(bytes);
        return true;
      }
      return Guid.TryParse(valor.ToString().Trim(), out resultado);
    }

    private static bool TentarEnum<T>(object valor, out T resultado) where T : struct, Enum
    {
      resultado = default(T);
      if (Vazio(valor))
        return false;
      if (valor is T)
      {
        resultado = (T)valor;
        return true;
      }
      var texto = valor as string;
      if (texto != null && !texto.Trim().All(c => char.IsDigit(c) || c == '-'))
        return Enum.TryParse(texto.Trim(), true, out resultado);
      decimal numero;
      if (!TentarDecimal(valor is Enum ? Convert.ToInt64(valor) : valor, out numero))
        return false;
      resultado = (T)Enum.ToObject(typeof(T), decimal.ToInt64(numero));
      return true;
    }

    #endregion Conversões

    #region SQL

    /// <summary>
    /// Data no formato que a camada de dados cola entre aspas no SQL: yyyy-MM-dd HH:mm:ss.fff
    /// (as conexões usam SET LANGUAGE us_english; o texto também ordena como data).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToSqlString(this DateTime self)
    {
      return self.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Nulo vira texto vazio.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToSqlString(this DateTime? self)
    {
      return self.HasValue ? self.Value.ToSqlString() : string.Empty;
    }

    /// <summary>
    /// Número com ponto decimal (cultura invariante), com ou sem aspas em volta no SQL.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToSqlString(this decimal self)
    {
      return self.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Via decimal, para não sair em notação científica nem com resíduos de ponto flutuante.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToSqlString(this double self)
    {
      return Convert.ToDecimal(self).ToString(CultureInfo.InvariantCulture);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToSqlString(this int self)
    {
      return self.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Padrão de LIKE de uma busca por palavras: "ana silva" vira "%ana%silva%" (as palavras na
    /// ordem dada, em qualquer ponto do texto); aspas simples dobradas.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToSqlSearchKey(this string self)
    {
      var palavras = (self ?? string.Empty).Replace("'", "''").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
      return palavras.Length == 0 ? "%" : "%" + string.Join("%", palavras) + "%";
    }

    /// <summary>
    /// Valor para um LIKE que o chamador completa ('{0}%'): aspas simples dobradas e o curinga
    /// digitado pelo usuário (*) trocado pelo do SQL (%).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToSqlWildcard(this string self)
    {
      return (self ?? string.Empty).Trim().Replace("'", "''").Replace('*', '%');
    }

    /// <summary>
    /// Conteúdo de um IN do SQL: 'a','b','c' (aspas simples dobradas).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetStringAsInClause<T>(this IEnumerable<T> self)
    {
      return string.Join(",", self.Select(a => "'" + Convert.ToString(a, CultureInfo.InvariantCulture).Replace("'", "''") + "'"));
    }

    #endregion SQL

    #region Texto

    /// <summary>
    /// Tira os acentos ("Conceição" vira "Conceicao"), para impressoras e arquivos sem acentos.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string RemoveDiacritical(this string self)
    {
      if (string.IsNullOrEmpty(self))
        return self;
      var decomposto = self.Normalize(NormalizationForm.FormD);
      var sb = new StringBuilder(decomposto.Length);
      foreach (var c in decomposto)
      {
        if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
          sb.Append(c);
      }
      return sb.ToString().Normalize(NormalizationForm.FormC);
    }

    /// <summary>
    /// CPF/CNPJ sem a máscara: tira pontos, traços, barras e espaços.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string RemoveCaracteresCPFCNPJ(this string self)
    {
      if (self == null)
        return null;
      return self.Replace(".", string.Empty).Replace("-", string.Empty).Replace("/", string.Empty).Replace(" ", string.Empty).Trim();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string SomenteNumeros(this string self)
    {
      if (self == null)
        return null;
      return new string(self.Where(char.IsDigit).ToArray());
    }

    /// <summary>
    /// SHA-1 do texto em UTF-8, em hexadecimal minúsculo (como o GeraHashMD5 da NFeMigrate).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToSHA1(this string self)
    {
      using (var sha1 = SHA1.Create())
      {
        var hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(self ?? string.Empty));
        var sb = new StringBuilder(hash.Length * 2);
        foreach (var b in hash)
          sb.Append(b.ToString("x2"));
        return sb.ToString();
      }
    }

    /// <summary>
    /// Base64 do texto em UTF-8.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string toEncode(this string self)
    {
      return Convert.ToBase64String(Encoding.UTF8.GetBytes(self ?? string.Empty));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string ToJson(this object self)
    {
      return JsonConvert.SerializeObject(self);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static T ToJsonToObject<T>(this string self)
    {
      return JsonConvert.DeserializeObject<T>(self);
    }

    #endregion Texto

    #region Datas

    /// <summary>
    /// Só a data (meia-noite), mantendo o Kind.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static DateTime JustDate(this DateTime self)
    {
      return self.Date;
    }

    /// <summary>
    /// Primeiro instante do dia (00:00:00.000).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static DateTime AbsoluteStart(this DateTime self)
    {
      return self.Date;
    }

    /// <summary>
    /// Último instante do dia (23:59:59.9999999).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static DateTime AbsoluteEnd(this DateTime self)
    {
      return self.Date.AddDays(1).AddTicks(-1);
    }

    /// <summary>
    /// A mesma data e hora marcada como UTC (sem conversão de fuso).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static DateTime SetKindUtc(this DateTime self)
    {
      return DateTime.SpecifyKind(self, DateTimeKind.Utc);
    }

    #endregion Datas

    #region Clone

    private static readonly MethodInfo MemberwiseCloneMethod =
      typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

    /// <summary>
    /// Cópia profunda (objetos e listas ligados também são copiados, e um objeto visto duas vezes
    /// vira uma só cópia), para somar ou alterar a cópia sem mexer no original.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static T Clone<T>(this T self)
    {
      return (T)Copiar(self, new Dictionary<object, object>(new ComparadorReferencia()));
    }

    private static bool Imutavel(Type tipo)
    {
      return tipo.IsPrimitive || tipo.IsEnum || tipo.IsPointer || tipo == typeof(string) || tipo == typeof(decimal)
        || tipo == typeof(DateTime) || tipo == typeof(DateTimeOffset) || tipo == typeof(TimeSpan) || tipo == typeof(Guid)
        || typeof(Type).IsAssignableFrom(tipo) || typeof(Delegate).IsAssignableFrom(tipo) || typeof(MemberInfo).IsAssignableFrom(tipo);
    }

    private static object Copiar(object origem, Dictionary<object, object> copiados)
    {
      if (origem == null || Imutavel(origem.GetType()))
        return origem;

      object copia;
      if (copiados.TryGetValue(origem, out copia))
        return copia;

      var array = origem as Array;
      if (array != null)
      {
        var novo = (Array)array.Clone();
        copiados[origem] = novo;
        if (array.Rank == 1 && !Imutavel(array.GetType().GetElementType()))
        {
          for (var i = array.GetLowerBound(0); i <= array.GetUpperBound(0); i++)
            novo.SetValue(Copiar(array.GetValue(i), copiados), i);
        }
        return novo;
      }

      copia = MemberwiseCloneMethod.Invoke(origem, null);
      copiados[origem] = copia;
      for (var tipo = origem.GetType(); tipo != null; tipo = tipo.BaseType)
      {
        foreach (var campo in tipo.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        {
          if (Imutavel(campo.FieldType))
            continue;
          campo.SetValue(copia, Copiar(campo.GetValue(copia), copiados));
        }
      }
      return copia;
    }

    private sealed class ComparadorReferencia : IEqualityComparer<object>
    {
      public new bool Equals(object x, object y)
      {
        return ReferenceEquals(x, y);
      }

      public int GetHashCode(object obj)
      {
        return RuntimeHelpers.GetHashCode(obj);
      }
    }

    #endregion Clone
  }

  #endregion ConversionExtensionMethods
}
