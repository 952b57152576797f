namespace EF.Version
{
    public enum ResUpdateStatus
    {
        None,
        CopyData,
        Download,
        Complete
    }
}
