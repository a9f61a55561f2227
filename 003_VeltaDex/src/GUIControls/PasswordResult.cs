namespace VeltaDex.GUIControls
{
    /// <summary>
    /// Outcome of the password dialog.
    /// </summary>
    public enum PasswordResult
    {
        Canceled,
        Success,
        Failure
    }
}
