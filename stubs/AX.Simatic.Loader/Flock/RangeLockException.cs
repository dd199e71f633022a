// Stand-in for the maker's Flock library, which no registry serves: see the README.
namespace Flock
{
    using System;

    /// <summary>
    /// Thrown when a range lock is held by another client.
    /// </summary>
    public class RangeLockException : Exception
    {
        public RangeLockException(int errorCode, string message, Exception innerException)
            : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// The system error code of the failed lock.
        /// </summary>
        public int ErrorCode { get; }
    }
}
