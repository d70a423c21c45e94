using UnityEngine;
using System.Collections.Generic;
using System.Collections.Specialized;

public static class OrderedDictionaryExt
{
    public static int GetIndex(this OrderedDictionary dictionary, string key)
    {
        // Linear scan over keys in insertion order; returns -1 when the key is absent. Non-string
        // keys never match a non-null key.
        int result = 0;

        foreach (var i in dictionary.Keys)
        {
            if (i as string == key)
            {
                return result;
            }

            result++;
        }

        return -1;
    }
}
