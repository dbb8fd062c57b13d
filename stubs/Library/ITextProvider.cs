// A small replacement for the maker's utility library, which can't be had:
// only what the plug-ins use of it.

namespace Library
{
    /// <summary>
    /// Gives the user-facing text for a resource id such as "IDS_T6_First_prompt".
    /// </summary>
    public interface ITextProvider
    {
        /// <summary>The text for <paramref name="id"/>.</summary>
        string get(string id);
    }
}
