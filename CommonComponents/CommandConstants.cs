namespace VallaTor
{
    public class CommandConstants
    {
        /// <summary>
        /// Sleep time of 20 seconds.
        /// </summary>
        public const long SleepTime = 20000;          // ms
        /// <summary>
        /// Read timeout in milliseconds, 5 seconds.
        /// </summary>
        public const long SleepTimeRead = 5000;          // ms
    }
}
