namespace CydaRia.Base.Model
{
    /// <summary>
    /// The parts a sign is drawn from, each on a layer of its own.
    /// </summary>
    public enum SignItem
    {
        Line,
        Description,
        Leader,
    }
}
