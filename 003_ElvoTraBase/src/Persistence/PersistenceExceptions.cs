/*
 * Defines the exception hierarchy for persistence. A common base keeps a message and an optional
 * inner exception. Three subclasses for load, save and tree errors only pass both on, so callers
 * can catch one kind or all of them through the base.
 */
using System;

namespace ElvoTra.Base.Persistence
{
    /// <summary>
    /// Base of the persistence errors; the XML loader wraps these with the file name.
    /// </summary>
    public class PersistenceException : Exception
    {
        /// <summary>
        /// The inner exception defaults to null, so the same constructor serves both wrapping a
        /// caught error and raising a plain message.
        /// </summary>
        public PersistenceException(string aMessage, Exception aInnerException = null) : base(aMessage, aInnerException)
        {
        }
    }

    public class PersistenceLoadException : PersistenceException
    {
        public PersistenceLoadException(string aMessage, Exception aInnerException = null) : base(aMessage, aInnerException)
        {
        }
    }

    public class PersistenceSaveException : PersistenceException
    {
        public PersistenceSaveException(string aMessage, Exception aInnerException = null) : base(aMessage, aInnerException)
        {
        }
    }

    public class PersistenceTreeException : PersistenceException
    {
        public PersistenceTreeException(string aMessage, Exception aInnerException = null) : base(aMessage, aInnerException)
        {
        }
    }
}
