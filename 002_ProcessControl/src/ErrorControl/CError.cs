namespace ErrorControl
{
    /// <summary>
    /// Application error codes queued in CErrorList; zero means success. Also the owner of the
    /// error texts that CErrorList reads.
    /// </summary>
    public class CError
    {
        public const int NoError = 0;
        public const int CreateSocket = 1;
        public const int DataBaseConnection = 2;
        public const int CannotCreateDataBase = 3;
        public const int CannotConnectToDataBase = 4;
        public const int SqlInsert = 5;
        public const int SqlExecute = 6;
        public const int SqlDelete = 7;
        public const int SqlUpdate = 8;
        public const int RecordProtected = 9;
    }
}
