/*
 * Extension helpers for Dictionary that add or overwrite an entry, remove a key if it is present,
 * and remove every entry that holds a given value, plus a static class with a single settable
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NORROVIO.ScoreCenter.Common
{
    public static class InternalTaskManager
    {
        public static bool TaskIsOpen { get; set; }
    }

    public static class DictionaryExtensions
    {
        /// <summary>
        /// Returns true when an existing key had its value replaced and false when the key was new
        /// and has just been added.
        /// </summary>
        public static bool AddOrUpdate<T1, T2>(this Dictionary<T1, T2> dictionary, T1 key, T2 value)
        {
            if (dictionary.ContainsKey(key))
            {
                dictionary[key] = value;
                return true;
            }
            else
            {
                dictionary.Add(key, value);
                return false;
            }
        }

        public static bool TryRemoveByKey<T1, T2>(this Dictionary<T1, T2> dictionary, T1 key)
        {
            if (dictionary.ContainsKey(key))
            {
                dictionary.Remove(key);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each pass removes the first entry found with the value and counts it, until none is
        /// left. For {1:a, 2:a, 3:b} with value a, two passes run and 2 is returned.
        /// </summary>
        public static int TryRemoveByValue<T1, T2>(this Dictionary<T1, T2> dictionary, T2 value)
        {
            int recordsRemoved = 0;
            for (recordsRemoved = 0; dictionary.ContainsValue(value); recordsRemoved++)
            {
                dictionary.Remove(dictionary.First((x)=>x.Value.Equals(value)).Key);
            }
            return recordsRemoved;
        }
    }
}
