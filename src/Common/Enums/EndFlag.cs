namespace Tortabex.Common.Enums
{
    /// <summary>
    /// ConverterParameter of EndFlagConverter.
    /// </summary>
    public enum EndFlagText
    {
        Visibility = 0,
        Background = 1,
        RowBackground = 2,
    }

    /// <summary>
    /// endFlag of a result; the server sends 1 when it omits nothing to report.
    /// </summary>
    public enum EndFlagType
    {
        End = 1,
        NoEnd = 2,
    }
}
