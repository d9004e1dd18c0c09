namespace CCCWrap
{
    /// <summary>A return code of the USBXpress driver; 0x0D is the read time-out.</summary>
    record ReturnCode(int Code)
    {
        public static readonly ReturnCode ReadTimedOut = new ReturnCode(0x0D);

        public static ReturnCode ValueOf(int code)
        {
            return new ReturnCode(code);
        }
    }

    /// <summary>A receive-queue state of the USBXpress driver: 0 empty, 1 overrun, 2 ready.</summary>
    record RXQueueStatus(int Code)
    {
        public static RXQueueStatus ValueOf(int code)
        {
            return new RXQueueStatus(code);
        }
    }
}
