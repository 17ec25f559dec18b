namespace CyteNor.Analytics.UploadLogs
{
    /// <summary>
    /// Code de sortie du programme.
    /// </summary>
    public enum ExitCode
    {
        Success = 0,
        FailToPostDocument = 1
    }
}
