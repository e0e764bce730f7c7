/*
 * Defines the library's base exception and its specific subclasses, each with a fixed or formatted
 * message. All constructors are internal, so only library code creates these exceptions.
 */
using System;
using System.ComponentModel;

namespace TORLAFEN.API
{
    public class TORLAFENException : Exception
    {
        internal TORLAFENException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// The message always goes through string.Format, even with no args, so literal braces in
        /// it must be doubled.
        /// </summary>
        internal TORLAFENException(string message, params object[] args) : base(string.Format(message, args))
        {
        }
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public sealed class UnknownServerResponseException : TORLAFENException
    {
        internal UnknownServerResponseException() : base("Unknown server response. Please update client software")
        {
        }

        /// <summary>
        /// This binds to the params base constructor with an empty array, so message is treated as
        /// a format string.
        /// </summary>
        internal UnknownServerResponseException(string message) : base(message)
        {
        }
    }

    public sealed class ProhibitedOrderCommentException : TORLAFENException
    {
        /// <summary>
        /// The comment is inserted into the message as its {0} argument.
        /// </summary>
        internal ProhibitedOrderCommentException(string comment) : base("Order comment is prohibited: {0}", comment)
        {
        }
    }

    public sealed class ProhibitedOrderLocationException : TORLAFENException
    {
        internal ProhibitedOrderLocationException() : base("Not allowed to set location")
        {
        }
    }

    public sealed class InvalidOrderPartsException : TORLAFENException
    {
        /// <summary>
        /// The parts value is formatted into the message through its ToString.
        /// </summary>
        internal InvalidOrderPartsException(OrderParts parts) : base("Invalid order parts: {0}", parts)
        {
        }
    }

    public sealed class SoftwareErrorException : TORLAFENException
    {
        internal SoftwareErrorException(Exception innerException) : base("Software error", innerException)
        {
        }
    }
}
