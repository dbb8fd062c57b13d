using System.Linq;
using ZwSoft.ZwCAD.EditorInput;
using CydaRia.Base.Model;

namespace CydaRia.Marking.UI
{
    /// <summary>
    /// Asks the operator which zone's state applies, as a keyword prompt made
    /// of the states in the catalog.
    ///
    /// With nothing to choose between it does not ask at all and returns the
    /// default state.
    /// </summary>
    public class KeywordStateProvider : IStateProvider
    {
        private readonly Editor _ed;
        private readonly StatesCatalog _states;
        private readonly string _message;
        private readonly State _default;

        public KeywordStateProvider(Editor ed, StatesCatalog states, string message, State defaultState = null)
        {
            _ed = ed;
            _states = states;
            _message = message;
            // A null default falls back to the catalog's default.
            _default = defaultState ?? states.Default;
        }

        public State GetState()
        {
            // With zero or one state there is nothing to ask, so no prompt appears.
            if (_states.States.Count <= 1) return _default;

            // Pressing Enter takes the default state.
            var options = new PromptKeywordOptions(_message) { AllowNone = true };
            var i = 0;
            foreach (var s in _states.States)
            {
                // The value is what is returned; the display is what is shown.
                // They have to be separate - a state's name may well contain
                // spaces, and a keyword value may not.
                var value = "S" + i++;
                // Only letters and digits are kept, so "Zone A" shows as "ZoneA". A name with none
                // of them shows as its value, such as "S2".
                var display = new string(s.Name.Where(char.IsLetterOrDigit).ToArray());
                if (string.IsNullOrEmpty(display)) display = value;
                options.Keywords.Add(value, display, s.Name);
            }
            // The default is found by equality. A default not in the catalog gives the prompt no
            // default keyword.
            var current = _default == null ? -1 : _states.States.ToList().IndexOf(_default);
            if (current >= 0) options.Keywords.Default = "S" + current;

            var result = _ed.GetKeywords(options);
            if (result.Status == PromptStatus.None) return _default;
            // Cancel returns null, which keeps it distinct from Enter, which returns the default.
            if (result.Status != PromptStatus.OK) return null;

            // "S3" maps to index 3. Anything that does not parse, or is out of range, gives the
            // default.
            if (result.StringResult != null && result.StringResult.StartsWith("S")
                && int.TryParse(result.StringResult.Substring(1), out var idx)
                && idx >= 0 && idx < _states.States.Count)
            {
                return _states.States[idx];
            }
            return _default;
        }
    }
}
