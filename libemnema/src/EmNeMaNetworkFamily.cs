namespace libemnema
{
    /// <summary>
    /// Network family.
    /// </summary>
    public enum EmNeMaNetworkFamily
    {
        /// <summary>
        /// Internetwork: UDP, TCP, etc.
        /// </summary>
        AF_INET = 2,
        /// <summary>
        /// IP version 6
        /// </summary>
        AF_INET6 = 10
    };
}
