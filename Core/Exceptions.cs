/*
 * Exception types for the service. NotificationServiceException wraps an inner cause, and the
 * three others build their message from the value that failed; for example, new
 * IdentifierNotFoundException("42", "Link") has the message "Link '42' not found".
 */
using System;

namespace NotificationService.Core
{
    public class NotificationServiceException : Exception
    {
        public NotificationServiceException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}

namespace NotificationService.Core.Exceptions
{
    public class IdentifierNotFoundException : Exception
    {
        public IdentifierNotFoundException(string id, string objectName) : base($"{objectName} '{id}' not found")
        {
        }
    }

    public class DescriptorNotFoundException : Exception
    {
        public DescriptorNotFoundException(string descriptor) : base($"Descriptor '{descriptor}' not found")
        {
        }
    }

    public class ObjectTypeNotSpecifiedException : Exception
    {
        public ObjectTypeNotSpecifiedException(string objectType) : base($"Object type '{objectType}' is not specified")
        {
        }
    }
}
