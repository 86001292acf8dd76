/*
 * Checks whether text has the form of a MAC address.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace galdeRel
{
    public static class Helper
    {
        public static Boolean IsMAC(string MAC)
        {

            // Uppercase hex only; each separator is matched on its own, so colons and dashes may
            // be mixed.
            return Regex.IsMatch(MAC, "^([0-9A-F]{2}[:-]){5}([0-9A-F]{2})$");
        }
    }
}
