/*
 * Mutable struct pairing a channel number with an index; From fills both properties in one call.
 */
namespace NotificationService.AnalyticsEventProvider
{
    public struct ChannelIndexedObject
    {
        public static ChannelIndexedObject From(int channel, int index) => new ChannelIndexedObject
        {
            Channel = channel,
            Index = index
        };
        public int Channel { get; set; }

        public int Index { get; set; }
    }
}
