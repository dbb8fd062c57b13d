using System;
using System.Collections.Generic;

namespace CydaRia.Base.Model
{
    /// <summary>
    /// A state a sign can be in (existing, designed, to remove...), with the layer it gives each
    /// item of a sign.
    /// </summary>
    public class State
    {
        private readonly Dictionary<string, string> _layers;

        /// <param name="name">The state's name.</param>
        /// <param name="layers">Layer names by key: "&lt;item&gt;" or
        /// "&lt;item&gt;.&lt;kind&gt;", such as "Line" or "Line.Type4".</param>
        public State(string name, IDictionary<string, string> layers)
        {
            Name = name;
            _layers = new Dictionary<string, string>(layers, StringComparer.OrdinalIgnoreCase);
        }

        public string Name { get; }

        /// <summary>The layer for an item of a kind, null when the state gives none.</summary>
        public string Layer(SignItem item, SignKind kind)
        {
            return Lookup(_layers, string.Empty, item, kind);
        }

        /// <summary>
        /// The value of "prefix&lt;item&gt;.&lt;kind&gt;", else of "prefix&lt;item&gt;", else
        /// null.
        /// </summary>
        internal static string Lookup(IDictionary<string, string> values, string prefix, SignItem item, SignKind kind)
        {
            string layer;
            if (values.TryGetValue(prefix + item + "." + kind, out layer)) return layer;
            return values.TryGetValue(prefix + item, out layer) ? layer : null;
        }
    }
}
