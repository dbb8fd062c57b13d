/*
 * Holds a sign's measured length and area as settable values.
 */
namespace CydaRia.Marking.Signs
{
    public class SignMeasureResult
    {
        public double Length { get; set; }
        public double Area { get; set; }
    }
}
