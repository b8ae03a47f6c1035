namespace ZalriRex
{
    /// <summary>
    /// A range of two values, Start and End, as NDGDoubleSliderColumn edits it on a 0 to 100 track.
    /// </summary>
    public class DoubleRange
    {
        public DoubleRange()
        {
        }

        public DoubleRange(DoubleRange other)
        {
            Start = other.Start;
            End = other.End;
        }

        public double Start { get; set; }

        public double End { get; set; }
    }
}
