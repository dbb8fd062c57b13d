namespace CydaRia.Base.Model
{
    /// <summary>
    /// The kind of sign. Its name can stand in a layer key, as in "Line.Type4".
    /// </summary>
    public enum SignKind
    {
        Type4,
    }
}
