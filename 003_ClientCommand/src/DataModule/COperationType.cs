namespace DataModule
{
    /// <summary>
    /// The operation a data module is doing on its current record.
    /// </summary>
    public enum COperationType
    {
        None,
        New,
        Edit,
        Delete
    }

    /// <summary>
    /// Raised by CDataModule when a query fails; a listener that clears CErrorList asks for a retry.
    /// </summary>
    public delegate void OnSetErrorHandler(object sender, int ErrorCode, int NativeCode, string NativeMessage);
}
