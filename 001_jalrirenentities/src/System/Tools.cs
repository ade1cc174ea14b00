namespace System
{
  using System;
  using System.Reflection;
  using System.Runtime.CompilerServices;

  #region StringTools

  public static class StringTools
  {
    /// <summary>
    /// Substring que não estoura: o trecho é cortado nos limites do texto (nulo vira vazio).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string SafeSubstring(this string self, int startIndex, int length)
    {
      if (string.IsNullOrEmpty(self) || startIndex >= self.Length)
        return string.Empty;
      if (startIndex < 0)
        startIndex = 0;
      return self.Substring(startIndex, Math.Max(0, Math.Min(length, self.Length - startIndex)));
    }

    /// <summary>
    /// Os primeiros length caracteres (a largura de uma coluna do slip, como em
    /// SafeSubstring(0, length)).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string SafeSubstring(this string self, int length)
    {
      return self.SafeSubstring(0, length);
    }
  }

  #endregion StringTools

  #region ReflectionTools

  public static class ReflectionTools
  {
    /// <summary>
    /// Valor de uma propriedade pública pelo nome. Com path, o nome é um caminho
    /// ("Endereco.Cidade.Nome") e um objeto nulo no caminho dá nulo.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static object GetPropValue(object obj, string name, bool path = false)
    {
      var nomes = path ? name.Split('.') : new[] { name };
      var valor = obj;
      foreach (var nome in nomes)
      {
        if (valor == null)
          return null;
        PropertyInfo propriedade = valor.GetType().GetProperty(nome, BindingFlags.Instance | BindingFlags.Public);
        if (propriedade == null)
          return null;
        valor = propriedade.GetValue(valor, null);
      }
      return valor;
    }
  }

  #endregion ReflectionTools
}
