/*
 * Defines an exception type that adds no state or behavior of its own: each of its four
 * constructors calls the matching Exception constructor, so code can throw it with or without a
 * message and an inner cause.
 */
namespace ElvoTra.ParticleScout.Persistence
{
    using System;

    [Serializable()]
    public class BinaryTypeSaverMatExcpetion : Exception
    {
        //
        // For guidelines regarding the creation of new exception types, see
        //    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpgenref/html/cpconerrorraisinghandlingguidelines.asp
        // and
        //    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dncscol/html/csharp07192001.asp
        //

        public BinaryTypeSaverMatExcpetion()
        {
        }

        public BinaryTypeSaverMatExcpetion(string message) : base(message)
        {
        }

        public BinaryTypeSaverMatExcpetion(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data; with the Serializable attribute, this lets
        /// the type pass through runtime serialization.
        /// </summary>
        protected BinaryTypeSaverMatExcpetion(System.Runtime.Serialization.SerializationInfo info,
                                              System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
    }
}
