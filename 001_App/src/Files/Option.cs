namespace App.Files
{
    /// <summary>
    /// Compress and Encrypt sit at 17 and 18, apart from the write modes 0 to 3.
    /// </summary>
    public enum Option : int
    {
        Default = 0, Overwrite = 1, Append = 2, Rename = 3,
        Compress = 17, Encrypt = 18,
        Unknown = 255
    }
}
