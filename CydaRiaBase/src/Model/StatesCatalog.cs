using System;
using System.Collections.Generic;
using CydaRia.Base.Configuration;

namespace CydaRia.Base.Model
{
    /// <summary>
    /// The states a sign can be drawn in, and the one offered first.
    /// </summary>
    public class StatesCatalog
    {
        /// <param name="states">The states, in the order they are offered.</param>
        /// <param name="defaultState">The default state; null takes the first state, or none
        /// when there are no states.</param>
        public StatesCatalog(IEnumerable<State> states, State defaultState = null)
        {
            States = new List<State>(states);
            Default = defaultState ?? (States.Count > 0 ? States[0] : null);
        }

        /// <summary>The states in file order.</summary>
        public IList<State> States { get; }

        public State Default { get; }

        /// <summary>
        /// The states of a States.ini: one section per state, named after it. "Default=T" marks
        /// the default state (the first so marked; with none marked, the first state), and
        /// "&lt;item&gt;=&lt;layer&gt;" or "&lt;item&gt;.&lt;kind&gt;=&lt;layer&gt;" give its
        /// layers.
        /// </summary>
        public static StatesCatalog FromIni(IniFile ini)
        {
            var states = new List<State>();
            State marked = null;
            foreach (IniSection section in ini.Sections)
            {
                var layers = new Dictionary<string, string>(section.Values, StringComparer.OrdinalIgnoreCase);
                layers.Remove("Default");
                var state = new State(section.Name, layers);
                states.Add(state);
                if (marked == null && IniValues.ParseBool(section.Get("Default", null), false))
                {
                    marked = state;
                }
            }
            return new StatesCatalog(states, marked);
        }
    }
}
