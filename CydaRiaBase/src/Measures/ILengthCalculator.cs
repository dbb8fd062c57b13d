namespace CydaRia.Base.Measures
{
    /// <summary>
    /// Works out the length of a marking from its measure.
    /// </summary>
    public interface ILengthCalculator
    {
        double Length(MarkingMeasure measure);
    }
}
