using System;

namespace QUALANIX.FileImportProcess
{
    /// <summary>
    /// Base type for import failures, so one catch covers this and its subclasses. It adds no
    /// fields, so the base Exception serialization carries all its state. Any field added later
    /// must be written in an overridden GetObjectData and read back in the protected constructor,
    /// or it is lost across processes.
    /// </summary>
    [Serializable]
    public class FileImportException : Exception
    {
        /// <summary>
        /// Creates a new instance of the <see cref="FileImportException"/> class.
        /// </summary>
        public FileImportException()
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="FileImportException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public FileImportException(string message) : base(message)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="FileImportException"/> class.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="inner">The exception that is the cause of the current exception.</param>
        public FileImportException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Supports sending the exception to an external process.
        /// </summary>
        /// <param name="info">The <see cref="System.Runtime.Serialization.SerializationInfo"/> that holds the 
        /// serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="System.Runtime.Serialization.StreamingContext"/> that contains
        /// contextual information about the source or destination.</param>
        protected FileImportException(System.Runtime.Serialization.SerializationInfo info, 
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }
    }
}
