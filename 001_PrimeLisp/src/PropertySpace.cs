/*
 * Maps symbol names to per-symbol property tables. A symbol's table is created on its first
 * SetProperty, so reads and removals work on any name and return the caller's default or null when
 * the symbol or property is absent.
 */
using System.Collections.Generic;

namespace PrimeLisp
{
    public class PropertySpace : Dictionary<string,SymbolProperties>
    {
        public void SetProperty(string symbol_name, string property, object v)
        {
            SymbolProperties sprp;
            if (this.ContainsKey(symbol_name))
            {
                sprp = this[symbol_name];
                // The existing table is updated in place, so setting a property again overwrites
                // its earlier value.
                sprp[property] = v;
                return;
            }
            else
            {
                sprp = new SymbolProperties();
                sprp[property] = v;
                this[symbol_name] = sprp;
            }
        }

        public object GetProperty(string symbol_name, string property, object default_value)
        {
            SymbolProperties sprp = null;
            object o=null;
            bool found = TryGetValue(symbol_name, out sprp);
            if (!found)
                return default_value;

            found = sprp.TryGetValue(property, out o);
            if (!found)
                return default_value;
            return o;
        }
        /// <summary>
        /// A stored null and a missing property both return null, and the symbol's table is kept
        /// even once it is empty.
        /// </summary>
        public object RemoveProperty(string symbol_name, string property)
        {
            SymbolProperties sprp = null;
            object o = null;
            bool found = this.TryGetValue(symbol_name, out sprp);
            if (!found)
                return null;
            found = sprp.TryGetValue(property, out o);
            if (!found)
                return null;

            sprp.Remove(property);
            return o;
        }
    }
}
