namespace FenroRa
{
    /// <summary>
    /// One line of a unit's self-upgrade log; index keeps the device's order.
    /// </summary>
    public class firmwareUpgradeLogLine
    {
        public uint index { get; private set; }
        public string Message { get; private set; }
        public firmwareUpgradeLogLine(uint index, string Message)
        {
            this.index = index;
            this.Message = Message;
        }
        public override string ToString()
        {
            return Message;
        }
    }
}
