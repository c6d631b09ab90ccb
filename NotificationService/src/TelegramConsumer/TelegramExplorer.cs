/*
 * Routes each Telegram query, by its runtime type, to a handler, and runs that handler through
 * Request. Request gets a bot client from TelegramBotClientFactory using the query's token and the
 * configuration service, then awaits the handler. The handlers call the Bot API through
 * Telegram.Bot (getMe, getUpdates, sendMessage, or one getChat per requested chat) and shape the
 * answers into response objects. Apart from the injected configuration service, no state is kept
 * between queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NotificationService.Core;
using NotificationService.Core.Configuration;
using Telegram.Bot;
using Telegram.Bot.Exceptions;
using Telegram.Bot.Types.Enums;

namespace NotificationService.TelegramConsumer
{
    /// <summary>
    /// Answers the Telegram queries with a bot client for the query's token. A token the client or
    /// the Bot API refuses raises IncorrectTelegramTokenException.
    /// </summary>
    internal class TelegramExplorer : IExplorer
    {
        private readonly IConfigurationService _configService;

        public TelegramExplorer(IConfigurationService configService)
        {
            _configService = configService;
        }

        public Type GetQueryType()
        {
            return typeof(TelegramQueryBase);
        }

        public Task<object> QueryRequest(object query, CancellationToken token)
        {
            switch (query)
            {
                case WhoAmIQuery whoAmI:
                    // The lambdas capture the caller's cancellation token, so Request needs only
                    // the bot token while each handler still observes cancellation.
                    return Request(whoAmI.Token, bot => WhoAmI(bot, token));
                case GetStartingChannelsQuery startedChannels:
                    return Request(startedChannels.Token, bot => GetStartedChannels(bot, token));
                case SendMessageTelegramQuery sendMessage:
                    return Request(sendMessage.Token, async bot =>
                    {
                        await bot.SendMessage(sendMessage.Channel, sendMessage.Message, cancellationToken: token);
                        // The boxed true fits the Task<object> result. A failed send surfaces as
                        // an exception instead of false.
                        return true;
                    });
                case GetChannelsInfoQuery channelsInfo:
                    return Request(channelsInfo.Token, bot => GetChannelsInfo(bot, channelsInfo.Chats, token));
                default:
                    // Type patterns never match null, so a null query also lands in this branch.
                    throw new ArgumentOutOfRangeException(nameof(query));
            }
        }

        private async Task<object> Request(string botToken, Func<ITelegramBotClient, Task<object>> request)
        {
            ITelegramBotClient bot;
            try
            {
                // Only an ArgumentException whose ParamName is "token" becomes
                // IncorrectTelegramTokenException; any other exception from the factory propagates
                // unchanged.
                bot = TelegramBotClientFactory.Create(botToken, _configService);
            }
            catch (ArgumentException ex) when (ex.ParamName == "token")
            {
                throw new IncorrectTelegramTokenException(botToken);
            }

            try
            {
                // Only 401 and 404 are mapped. Any other Bot API error code propagates as
                // ApiRequestException, and exceptions of other types are not caught here.
                return await request(bot);
            }
            // Real Telegram answers 404 for a malformed token.
            catch (ApiRequestException ex) when (ex.ErrorCode == 401 || ex.ErrorCode == 404)
            {
                throw new IncorrectTelegramTokenException(botToken);
            }
        }

        private static async Task<object> WhoAmI(ITelegramBotClient bot, CancellationToken token)
        {
            var me = await bot.GetMe(token);
            // Interpolating a null part gives an empty string, and Trim drops the leftover space:
            // FirstName "Ann" with no LastName gives "Ann" rather than "Ann ".
            return new WhoAmIResponse { Username = me.Username, Name = $"{me.FirstName} {me.LastName}".Trim() };
        }

        /// <summary>
        /// One entry per chat that has sent the bot a message or posted in a channel of the bot.
        /// The updates are not confirmed, so they stay available to the next query.
        /// </summary>
        private static async Task<object> GetStartedChannels(ITelegramBotClient bot, CancellationToken token)
        {
            var updates = await bot.GetUpdates(allowedUpdates: new[] { UpdateType.Message, UpdateType.ChannelPost }, cancellationToken: token);
            // The Where drops any other update type the batch may hold. DistinctBy keeps the first
            // update for each Chat value, so a chat that wrote three times yields one entry, built
            // from its earliest update in the batch.
            return updates
                .Where(update => update.Type == UpdateType.Message || update.Type == UpdateType.ChannelPost)
                .Select(IncomingMessage.Create)
                .DistinctBy(message => message.Chat)
                .Select(TelegramChannelInfo.Create)
                .ToArray();
        }

        private static async Task<object> GetChannelsInfo(ITelegramBotClient bot, IEnumerable<TelegramUser> chats, CancellationToken token)
        {
            var result = new List<TelegramChannelInfo>();
            // Chats are fetched one after another. A failing getChat aborts the whole query with
            // no partial result, and an empty input gives an empty array.
            foreach (var user in chats)
            {
                var chat = await bot.GetChat(user.Id, token);
                result.Add(TelegramChannelInfo.Create(chat.GetFullName(), chat.Id, chat.Type, null));
            }
            return result.ToArray();
        }
    }
}
