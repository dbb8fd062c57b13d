namespace CydaRia.Base.Model
{
    /// <summary>
    /// Gives the state a sign is drawn in.
    /// </summary>
    public interface IStateProvider
    {
        /// <summary>The state, or null when none was chosen.</summary>
        State GetState();
    }
}
