using System;
using System.Collections.Generic;
using System.Linq;
using CydaRia.Base.Configuration;

namespace CydaRia.Base.Model
{
    /// <summary>
    /// The layer of each item of a sign in each state: the drawing's own settings first, then the
    /// states' file.
    /// </summary>
    public class LayerStateMap
    {
        private readonly StatesCatalog _states;
        private readonly Dictionary<string, string> _drawing;

        private LayerStateMap(StatesCatalog states, Dictionary<string, string> drawing)
        {
            _states = states;
            _drawing = drawing;
        }

        /// <summary>
        /// The map of the states' file with the drawing's lines over it. A drawing line reads
        /// "&lt;state&gt;.&lt;item&gt;=&lt;layer&gt;" or
        /// "&lt;state&gt;.&lt;item&gt;.&lt;kind&gt;=&lt;layer&gt;", read as by
        /// <see cref="KeyValueFile.Parse"/>.
        /// </summary>
        public static LayerStateMap Create(StatesCatalog states, IEnumerable<string> xdataLines)
        {
            return new LayerStateMap(states, KeyValueFile.Parse(xdataLines));
        }

        /// <summary>
        /// The layer for an item of a kind in a state, null when neither the drawing nor the
        /// file gives one. States and keys are matched without regard to case. Any drawing line
        /// for the state and item, kind-specific first, wins over the file, so a drawing
        /// "Zone.Line" also replaces a file "Line.Type4".
        /// </summary>
        public string Get(string state, SignItem item, SignKind kind)
        {
            string layer = State.Lookup(_drawing, state + ".", item, kind);
            if (layer != null) return layer;

            State found = _states.States.FirstOrDefault(
                s => string.Equals(s.Name, state, StringComparison.OrdinalIgnoreCase));
            return found == null ? null : found.Layer(item, kind);
        }
    }
}
