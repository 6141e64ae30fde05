/*
 * Applies several replacements in order, each on the result of the previous one: for "ab" with old
 * ["a","b"] and new ["x","y"], "ab" becomes "xb" then "xy".
 */
using System;
using System.Collections.Generic;

namespace Tortenix.Core.Extensions
{
    public static class StringExtensions
    {
        public static string Replace(this string input, List<string> oldChars, List<string> newChars)
        {
            string tempInput = "";
            try
            {
                // Lists of different lengths leave the input unchanged.
                if (oldChars.Count != newChars.Count)
                    return input;

                foreach (string oldChar in oldChars)
                {
                    int index = oldChars.IndexOf(oldChar);
                    if (index < newChars.Count)
                    {
                        string newChar = newChars[index];
                        tempInput = index == 0 ? input.Replace(oldChar, newChar) : tempInput.Replace(oldChar, newChar);
                    }
                }
            }
            catch (Exception)
            {
            };

            return tempInput;
        }
    }
}
