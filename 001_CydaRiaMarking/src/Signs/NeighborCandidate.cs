namespace CydaRia.Marking.Signs
{
    /// <summary>A neighbour's end near the probe: its distance from it and the angle between its
    /// end tangent and the probe's direction.</summary>
    public class NeighborCandidate
    {
        public NeighborCandidate(NeighborEnd end, double distance, double angle)
        {
            End      = end;
            Distance = distance;
            Angle    = angle;
        }

        public NeighborEnd End      { get; }
        public double      Distance { get; }
        public double      Angle    { get; }
    }
}
