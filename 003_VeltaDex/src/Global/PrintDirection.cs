namespace VeltaDex.Global
{
    /// <summary>
    /// Direction of the print passes. Uni and Bi are the short names of the same two values;
    /// print-mode files store the long names.
    /// </summary>
    public enum PrintDirection
    {
        Unidirectional = 0,
        Bidirectional = 1,
        Uni = Unidirectional,
        Bi = Bidirectional
    }
}
