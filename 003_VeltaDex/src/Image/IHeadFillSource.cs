namespace VeltaDex.Image
{
    /// <summary>
    /// Gives a head the line of its color for a nozzle row, and the mask line for that row
    /// (null when there is no mask).
    /// </summary>
    public interface IHeadFillSource
    {
        ColorLine GetColorLine(int index, string color);

        ColorLine GetMaskColorLine(int index, string color);
    }
}
