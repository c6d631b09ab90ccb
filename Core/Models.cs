using System;

namespace NotificationService.Core.Models
{
    public enum ComponentState
    {
        Undefined,
        Off,
        Ok,
        Failed
    }

    /// <summary>
    /// The state of a provider or consumer; the error is kept as text so the status serializes.
    /// </summary>
    public class ComponentStatus
    {
        public ComponentState State { get; set; }
        public string Error { get; set; }

        public static ComponentStatus From(ComponentState state, Exception error = null)
        {
            return new ComponentStatus { State = state, Error = error?.Message };
        }
    }

    public class ProviderStatusModel
    {
        public string Descriptor { get; set; }
        public string Id { get; set; }
        public ComponentStatus Status { get; set; }
    }

    public class ConsumerStatusModel
    {
        public string Descriptor { get; set; }
        public string Id { get; set; }
        public ComponentStatus Status { get; set; }
    }
}
