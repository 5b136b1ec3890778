/*
 * Static helpers that pick a value per runtime platform, give Spanish month names, map subject
 * short names to colors and turn escaped line-break text into real newlines. GetMateBGColorByName
 * builds on GetMateColorByName, so both read from one name-to-color table.
 */
using System;
using Xamarin.Forms;

namespace PrinoVia.Core
{
    public class CommonFunctions
    {
        public static object OnPlatform(object android, object ios, object windows)
        {
            // Only the exact strings "iOS" and "Android" select their own arguments; every other
            // platform value returns the windows argument.
            switch (Device.RuntimePlatform)
            {
                case "iOS": return ios;
                case "Android": return android;
                default: return windows;
            }
        }

        public static string GetMonthNameEs(int monthNumber)
        {
            string[] monthNamesEs = { "Enero", "Febrero", "Marzo", "Abril", "Mayo", "Junio", "Julio", "Agosto", "Septiembre", "Octubre", "Noviembre", "Diciembre" };
            // monthNumber is 1-based: 3 gives index 2, "Marzo". Values outside 1 to 12 throw
            // IndexOutOfRangeException.
            return monthNamesEs[monthNumber - 1];
        }

        public static Color GetMateBGColorByName(string name)
        {
            var matColor = GetMateColorByName(name);
            // Names without an entry come back as White, which is replaced here so unknown
            // subjects get a transparent background.
            if (matColor == Color.White)
            {
                matColor = Color.Transparent;
            }
            return matColor;
        }

        public static Color GetMateColorByName(string name)
        {
            // Matching is exact and case-sensitive, including dots, spaces and the accent in "C.
            // BÁS.". "HIST." and "T HIST." share one color, as do "T. LEC." and "T. LEC. TP.".
            switch (name)
            {
                case "MAT.":
                    return Color.FromHex("#93ff87");
                case "LENG.":
                    return Color.FromHex("#f26a20");
                case "C. BÁS.":
                    return Color.FromHex("#fa031b");
                case "T. LEC.":
                    return Color.FromHex("#961ac2");
                case "T. GEO.":
                    return Color.FromHex("#ff0065");
                case "T. HAB.":
                    return Color.FromHex("#ff9af8");
                case "BIOL.":
                    return Color.FromHex("#86fec1");
                case "FIS.":
                    return Color.FromHex("#1f3f8c");
                case "HIST.":
                    return Color.FromHex("#f0d8b6");
                case "QUIM.":
                    return Color.FromHex("#a9140d");
                case "T HIST.":
                    return Color.FromHex("#f0d8b6");
                case "T. LEC. TP.":
                    return Color.FromHex("#961ac2");
                default:
                    return Color.White;
            }
        }

        public static string ReformatString(string input)
        {
            // Replaces the two-character text sequences backslash-r and backslash-n, not control
            // characters. Dropping backslash-r first turns a literal "\r\n" pair into a single
            // Environment.NewLine. A null input throws.
            return input.Replace("\\r", "").Replace("\\n", Environment.NewLine);
        }
    }
}
