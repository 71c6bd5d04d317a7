namespace Tortabex.ViewModels
{
    /// <summary>
    /// Read filter of the list request ("status").
    /// </summary>
    public enum StatusType
    {
        NotRead = 0,
        HasRead = 1,
    }
}
