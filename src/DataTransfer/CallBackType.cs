namespace DataTransfer
{
    /// <summary>
    /// コールバックの種類
    /// </summary>
    public enum CallBackType
    {
        Progress,
        Result,
    }
}
