namespace ProcessManager
{
	/// <summary>
	/// Status codes raised through OnSetStatus, as bytes like CProcessLogCode.
	/// </summary>
	class GSProcessStatus
	{
        public const byte Started         = 1;
        public const byte Error           = 2;
        public const byte Check           = 3;
        public const byte Connected       = 4;
        public const byte ErrorConnection = 5;
        public const byte Disconnected    = 6;
        public const byte Reload          = 7;
    }
}
