using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace CalvaFenCommon
{
    public static class StatUtils
    {
        // Converte as sequências \uXXXX de um texto JSON nos respectivos caracteres
        public static string ReplaceUnicodeChars(string texto)
        {
            // Null gives an empty string instead of an exception.
            if (texto == null) return "";
            return Regex.Replace(texto, @"\\u([0-9a-fA-F]{4})", m => ((char)int.Parse(m.Groups[1].Value, NumberStyles.HexNumber)).ToString());
        }
    }
}
