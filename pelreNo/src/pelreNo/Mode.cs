namespace pelreNo
{
    /// <summary>
    /// The launcher's two apps, which are also the two kinds of app that connect to its socket.
    /// </summary>
    public enum Mode
    {
        JalnoDex,
        Builder
    }
}
