namespace Client.Core.Helpers
{
    /// <summary>
    /// Padding on the four sides of a box, in the same units as its position.
    /// </summary>
    public class ThicknessF
    {
        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }
    }
}
