/*
 * Declares the library's exception types, one per failure kind: configuration, internal error,
 * required field, unique field, refused delete and database error. All but the last take only a
 * message.
 */
using System;

namespace com.evrivo.lib.parametrages.Commons.Exceptions
{
    public class ParametrableConfigurationException : Exception
    {
        public ParametrableConfigurationException(string message) : base(message)
        {
        }
    }

    public class ParametrableInternalException : Exception
    {
        public ParametrableInternalException(string message) : base(message)
        {
        }
    }

    public class ParametrableRequiredException : Exception
    {
        public ParametrableRequiredException(string message) : base(message)
        {
        }
    }

    public class ParametrableUniqueFieldException : Exception
    {
        public ParametrableUniqueFieldException(string message) : base(message)
        {
        }
    }

    public class ParametrableDeleteException : Exception
    {
        public ParametrableDeleteException(string message) : base(message)
        {
        }
    }

    public class ParametrableDatabaseException : Exception
    {
        /// <summary>
        /// The inner exception's message becomes this one's, and the inner exception is kept as
        /// InnerException for its details.
        /// </summary>
        public ParametrableDatabaseException(Exception innerException) : base(innerException.Message, innerException)
        {
        }
    }
}
