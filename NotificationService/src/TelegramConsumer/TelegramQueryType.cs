namespace NotificationService.TelegramConsumer
{
    /// <summary>
    /// Kinds of Telegram queries; the "Type" member of a query names one of them.
    /// </summary>
    public enum TelegramQueryType
    {
        WhoAmI,
        GetStartedChannels,
        SendMessage,
        GetChannelsInfo
    }
}
