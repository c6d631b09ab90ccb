/*
 * Declares the request and response shapes that controllers exchange. These cover adding, updating
 * and removing consumers and other components, linking a provider to a consumer, removing a link,
 * describing providers and consumers, and reporting errors. Component settings arrive as raw JSON
 * elements, so these classes fix no settings schema. Generic add, remove and update requests nest
 * their type, id and settings under a separate Data object next to the descriptor.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using NotificationService.Core;

namespace NotificationService.Models
{  
    // Consumers Requests
    public class AddConsumerRequest : ConsumerConfigurationModelBase
    {
        public string Descriptor { get; set; }
        /// <summary>
        /// Kept as a JsonElement, so any JSON value is accepted here and interpreting it is left to
        /// the code that receives the request.
        /// </summary>
        public JsonElement Settings { get; set; }
    }

    public class ConsumerDescriptionResponse
    {
        /// <summary>
        /// Every member is nullable, so a description may carry only some of descriptor, id and
        /// name.
        /// </summary>
        public string? Descriptor { get; set; }
        public string? Id { get; set; }
        public string? Name { get; set; }
    }

    public class RemoveConsumerRequest
    {
        /// <summary>
        /// Both parts are nullable, so a request body may omit either the descriptor or the id.
        /// </summary>
        public string? Descriptor { get; set; }
        public string? Id { get; set; }
    }

    public class UpdateConsumerRequest : ConsumerConfigurationModelBase
    {
        public string Descriptor { get; set; }
        public JsonElement Settings { get; set; }
    }



    /// <summary>
    /// Both constructors are private, so instances come only from the two Create factories.
    /// </summary>
    class ErrorResponse
    {
        ErrorResponse(string message)
        {
            Message = message;
        }

        ErrorResponse(Exception ex)
        {
            Message = ex.Message;
            // ToString includes the exception type, message, stack trace and inner exceptions,
            // while the message-only constructor leaves Detail null.
            Detail = ex.ToString();
        }

        public static ErrorResponse Create(Exception ex)
        {
            return new ErrorResponse(ex);
        }

        public static ErrorResponse Create(string message)
        {
            return new ErrorResponse(message);
        }

        public string Message { get; set; }
        public string Detail { get; set; }
    }

    

    public class GetSourcesResponse
    {
        /// <summary>
        /// The setter is internal, so only code in this assembly can fill the provider list.
        /// </summary>
        public string[] Providers { get; internal set; }
    }

    /// <summary>
    /// Identifies both ends of a link by a descriptor plus an id, one pair for the provider and one
    /// for the consumer.
    /// </summary>
    public class LinkRequest
    {
        public string ProviderDescriptor { get; set; }
        public string ProviderId { get; set; }
        public string ConsumerDescriptor { get; set; }
        public string ConsumerId { get; set; }
    }

    public class UnlinkRequest
    {
        /// <summary>
        /// A link is removed by its own id alone, with no provider or consumer fields.
        /// </summary>
        public string LinkId { get; set; }
    }

    public class PasswordRequest
    {
        public string Password { get; set; }
    }

    public class AddRequest
    {
        public string Descriptor { get; set; }
        public AddRequestData Data { get; set; }
    }

    public class AddRequestData
    {
        public string Type { get; set; }
        public JsonElement Settings { get; set; }
    }

    public class ProviderDescriptionResponse
    {
        public string? Descriptor { get; set; }
        public string? Id { get; set; }
        public string? Name { get; set; }
        public List<string>? Icons { get;set; }
    }

    public class RemoveRequest
    {
        public string Descriptor { get; set; }
        public RemoveRequestData Data { get; set; }
    }

    public class RemoveRequestData
    {
        public string Type { get; set; }
        public string Id { get; set; }
    }

    public class UpdateRequest
    {
        public string Descriptor { get; set; }
        public UpdateRequestData Data { get; set; }
    }

    public class UpdateRequestData
    {
        public string Type { get; set; }
        public string Id { get; set; }
        /// <summary>
        /// Update carries both the Id of the component to change and its new Settings, while
        /// removal needs only Type and Id.
        /// </summary>
        public JsonElement Settings { get; set; }
    }
}
