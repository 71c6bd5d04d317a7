namespace Tortabex.Views
{
    /// <summary>
    /// Where a web page goes back to.
    /// </summary>
    public enum RouterBack
    {
        Close,
        HistoryList,
        NsipsList,
    }
}
