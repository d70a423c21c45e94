/*
 * Finds a string key's position in an OrderedDictionary by walking its keys in order, returning -1
 * when no key matches.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.Specialized;

public static class OrderedDictionaryExt
{
    public static int GetIndex(this OrderedDictionary dictionary, string key)
    {
        int index = 0;

        foreach (var storedKey in dictionary.Keys)
        {
            if (storedKey as string == key)
            {
                return index;
            }

            index++;
        }

        return -1;
    }
}
