namespace HiProMonitor.SharedUtilities
{
    /// <summary>
    /// Commands sent over the monitor pipe, each as its number string.
    /// </summary>
    public enum PipeCommands
    {
        GET_CONFIG,
        ENABLE_DEVICE,
        DISABLE_DEVICE,
        ERROR
    }

    /// <summary>
    /// Error codes sent after an ERROR command, or raised by the client itself.
    /// </summary>
    public enum PipeErrorCodes
    {
        NO_DEVICE_PRESENT,
        ONLY_ONE_CLIENT,
        PIPE_SERVER_NOT_STARTED,
        PIPE_SERVER_STOPPED
    }
}
