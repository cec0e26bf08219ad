using System;

namespace BATS.Exceptions
{
    /// <summary>
    /// An operation that BATS can't carry out on the given data, with a message saying why.
    /// </summary>
    [Serializable]
    public class BATSInvalidOperationException : InvalidOperationException
    {
        public BATSInvalidOperationException(string message) : base(message) { }
    }
}
