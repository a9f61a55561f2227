namespace VeltaDex.Head
{
    /// <summary>
    /// Orders for sorting a head's nozzles: by number, by load sequence, or by a load sequence
    /// set by hand or worked out from the nozzle positions.
    /// </summary>
    public enum SortOrder
    {
        NozzleNumber,
        LoadOrder,
        BySequenceManual,
        BySequenceAutomatic
    }
}
