using System;

namespace QUALANIX.FileImportProcess
{
    /// <summary>
    /// Derives from FileImportException, so any catch of FileImportException also catches this; a
    /// handler that must tell internal errors apart has to catch this type first. The Serializable
    /// attribute is not inherited, so this class needs its own, together with the protected
    /// serialization constructor, to cross process boundaries.
    /// </summary>
    [Serializable]
    public class InternalWinQIImportException : FileImportException
    {
        /// <summary>
        /// Creates a new instance of the <see cref="InternalWinQIImportException"/> class.
        /// </summary>
        public InternalWinQIImportException()
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="InternalWinQIImportException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public InternalWinQIImportException(string message) : base(message)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="InternalWinQIImportException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public InternalWinQIImportException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Supports sending the exception to an external process.
        /// </summary>
        /// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo"/> that holds the 
        /// serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="System.Runtime.Serialization.StreamingContext"/> that contains contextual
        /// information about the source or destination.</param>
        protected InternalWinQIImportException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }
    }
}
