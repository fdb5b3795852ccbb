using System;

namespace libemnema
{
    /// <summary>
    /// Something to do stuff via delegates.
    /// Used to allow easy Dispatching of delegates.
    /// </summary>
    public interface IInvoker
    {
        /// <summary>
        /// Invokes something.
        /// </summary>
        /// <param name="d">Delegate to invoke.</param>
        /// <returns>return value</returns>
        object Invoke(Delegate d);
        /// <summary>
        /// Wether this Invoker requires a new thread to invoke from,
        /// lest it freezes up.
        /// </summary>
        bool InvokeRequired { get; }
    }
}
