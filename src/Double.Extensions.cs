/*
 * Formats doubles Fortran-style, with an escaped literal 0 before the point and up to the given
 * number of mantissa digits, default four.
 */
using UnityEngine;

public static class DoubleExtensions 
{
    public static string ToFortranDouble(this double value)
    {
      return value.ToFortranDouble(4);
    }
    
    public static string ToFortranDouble(this double value, int precision)
    {
        return string.Format(value.ToString( string.Format ( "\\0.{0}E0" , new string('#', precision) ) ), 
            new object[0]);
    }
}
