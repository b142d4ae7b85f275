/*
 * Extension methods that store and fetch values by key in a page's State dictionary.
 */
using Microsoft.Phone.Controls;
using System.Collections.Generic;
using System.IO.IsolatedStorage;

namespace CascadeSkier
{
    public static class StateManager
    {
        public static void SaveState(this PhoneApplicationPage phoneApplicationPage, string key, object value)
        {
            // Removing the key first lets a save replace an earlier value, since Add throws on a
            // key that is already present.
            if (phoneApplicationPage.State.ContainsKey(key))
            {
                phoneApplicationPage.State.Remove(key);
            }
            phoneApplicationPage.State.Add(key, value);
        }

        public static T LoadState<T>(this PhoneApplicationPage phoneApplicationPage, string key) where T : class
        {
            if (phoneApplicationPage.State.ContainsKey(key))
            {
                // Returns null for a missing key. A stored value of another type makes this cast
                // throw.
                return (T)phoneApplicationPage.State[key];
            }
            else
                return null;
        }
    }

}
