/*
 * Collects notification events for one Telegram channel and delivers them as batched messages to
 * the channel's active users. Process pushes each event onto a stack and starts a background flush
 * once ten are waiting. SendByTimer also flushes. A flush drains the stack under a one-slot
 * semaphore and builds one text summary plus images. It sends the result to every active user
 * through a retry policy wrapped around a shared circuit breaker. After a successful send, the
 * flush waits ten seconds before releasing the semaphore, which spaces out consecutive batches.
 */
using NotificationService.Core;
using NotificationService.Core.Contracts;
using NotificationService.Core.Models;
using Microsoft.Extensions.Logging;
using Polly;
using Polly.CircuitBreaker;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Telegram.Bot.Exceptions;
using Telegram.Bot.Types;

namespace NotificationService.TelegramConsumer
{
    internal class TelegramConsumer : BaseConsumer
    {
        /// <summary>
        /// Caps both the number of events rendered per message and the waiting-stack size that
        /// triggers an early flush.
        /// </summary>
        private const int MaxChannelMessage = 10;
        /// <summary>
        /// Awaited while the semaphore is still held, so the next batch cannot start sooner than
        /// this after a successful send.
        /// </summary>
        private const int DelayBetweenSendingMilliseconds = 10000;
        private readonly string _name;
        private readonly ITelegramClient _bot;
        private readonly TelegramUser[] _telegramUsers;
        private readonly ILogger _logger;
        private readonly IAnalyticsInfo _analyticsInfo;
        private readonly AsyncCircuitBreakerPolicy _breaker;
        /// <summary>
        /// One slot, so only one flush runs at a time, whether Process or the timer started it.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreProcess;

        /// <summary>
        /// A stack, so a flush pops the newest event first and the message lists events from newest
        /// to oldest.
        /// </summary>
        private readonly ConcurrentStack<INotificationsEvent> _messageStack = new ConcurrentStack<INotificationsEvent>();
        /// <summary>
        /// Number of retries per batch. The wait before retry i is 5·i seconds, so 100 retries can
        /// wait 25,250 seconds in total.
        /// </summary>
        internal int RepeatCount { get; set; } = 100;

        private TelegramConsumer(string id, string name, TimeInterval timeInterval, IAnalyticsInfo analyticsInfo, ITelegramClient bot, TelegramUser[] telegramUsers, ILogger logger)
            : base(id, timeInterval.TimeSpan, logger)
        {
            _name = name;
            _bot = bot;
            _telegramUsers = telegramUsers;
            _logger = logger;
            _analyticsInfo = analyticsInfo;
            // Built once and shared by every batch. Three consecutive failures open it for 60
            // seconds, and during that time calls fail at once without reaching the API.
            _breaker = Policy.Handle<Exception>()
                .CircuitBreakerAsync(3, TimeSpan.FromSeconds(60), OnBreak, OnReset);
            _semaphoreProcess = new SemaphoreSlim(1);
        }

        /// <summary>
        /// Takes the id, name, interval and user list from the channel and its settings.
        /// </summary>
        internal TelegramConsumer(ILogger logger, IAnalyticsInfo analyticsInfo, ITelegramClient bot, TelegramChannel channel)
            : this(channel.Id, channel.Name, channel.TimeInterval, analyticsInfo, bot, channel.Settings.TelegramUsers, logger)
        { }

        private void OnReset()
        {
            _logger.LogWarning("Problems in the work of api telegram have been eliminated.");
        }

        private void OnBreak(Exception exception, TimeSpan duration)
        {
            _logger.LogWarning("There is a problem in the work of the api telegram.");
        }

        private void OnRetry(Exception ex, TimeSpan duration)
        {
            _logger.LogWarning($"Retry send message by reason: {ex.Message} after {duration.TotalSeconds} s.");
        }

        private async Task<TelegramMessage> CreateMessageAsync(IReadOnlyList<INotificationsEvent> messages)
        {
            var sourcesInfo = await _analyticsInfo.GetSourcesInfoFromNotificationEvents(messages);

            var imageList = new List<Image>();
            // At most ten events are rendered, and images of later events are left out too. For
            // example, 13 events give ten lines and the tail "И еще 3 события".
            var countMessages = messages.Count > MaxChannelMessage ? MaxChannelMessage : messages.Count;
            var stringBuilder = new StringBuilder();
            for (int i = 0; i < countMessages; i++)
            {
                var msg = messages[i];
                if (msg.Image != null)
                {
                    imageList.Add(new Image(CreateImageCaption(msg, sourcesInfo), msg.ImageType, msg.Image));
                }
                var line = CreateLineMessage(msg, sourcesInfo);
                stringBuilder.Append(line);
            }

            if (messages.Count > MaxChannelMessage)
            {
                var restEvents = messages.Count - MaxChannelMessage;
                stringBuilder.Append($"И еще {restEvents} {GetEventTextByNumber(restEvents)}");
            }

            var message = new TelegramMessage()
            {
                Images = imageList,
                TextMessage = stringBuilder.ToString()
            };

            return message;
        }

        private string GetEventTextByNumber(int count)
        {
            if (count <= 0)
            {
                // CreateMessageAsync only calls this with a positive remainder.
                throw new ArgumentException(nameof(count));
            }

            // Russian noun forms: 5–20 of each hundred always take "событий". Otherwise the last
            // digit picks the form: 1 gives "событие" and 2–4 give "события". For example, 21 →
            // событие, 23 → события, 12 → событий, 111 → событий.
            if (count % 100 >= 5 && count % 100 < 21)
            {
                return "событий";
            }

            var mod = count % 10;

            if (mod == 1)
            {
                return "событие";
            }

            if (mod > 1 && mod < 5)
            {
                return "события";
            }

            return "событий";
        }

        private string CreateImageCaption(INotificationsEvent msg, IReadOnlyList<SourceModel> sourcesInfo)
        {
            // The caption is the event's summary line. SendMessageAsync relies on this equality to
            // detect a lone image that already carries the whole text.
            return CreateLineMessage(msg, sourcesInfo);
        }

        private async Task SendMessageAsync(TelegramMessage message, HashSet<long> servedUsers)
        {
            // When a single image's caption already holds the whole text (one event), the separate
            // text message is skipped. Otherwise the text summary is sent.
            var captionHoldsText = message.Images?.Count == 1 && message.Images[0].Name == message.TextMessage;

            // Users served by an earlier attempt of the same batch are skipped on a retry.
            foreach (var user in _telegramUsers.Where(x=>x.IsActive && !servedUsers.Contains(x.Id)))
            {
                if (!captionHoldsText)
                {
                    await _bot.SendTextMessageAsync(user.Id, message.TextMessage);
                }

                if (message.Images != null && message.Images.Any())
                {
                    try
                    {
                        // An album needs 2-10 items, so a single image goes as a photo.
                        if (message.Images.Count == 1)
                        {
                            await _bot.SendPhotoAsync(user.Id, message.Images[0].Data, message.Images[0].Name);
                        }
                        else
                        {
                            await _bot.SendMediaGroupAsync(user.Id, message.Images);
                        }
                    }
                    catch (ApiRequestException ex) when (ex.ErrorCode == 400 && ex.Message == "Bad Request: media not found")
                    {
                        _logger.LogError(ex, "TelegramConsumer.SendMessageAsync");
                        // The text skipped for the lone photo is sent instead.
                        if (captionHoldsText)
                        {
                            await _bot.SendTextMessageAsync(user.Id, message.TextMessage);
                        }
                    }
                }

                // A user is recorded only after all sends for them succeed. If one throws, that
                // user gets the full set again on the next attempt.
                servedUsers.Add(user.Id);
            }
        }

        public override string Descriptor => TelegramConsumerDefinition.TelegramDescriptor;
        public override Task Process(INotificationsEvent notify)
        {
            // With no active user the event is discarded, not stored.
            if (!_telegramUsers.Any(x => x.IsActive))
            {
                return Task.CompletedTask;
            }

            // The check runs before the push, so a flush starts when an event arrives with ten
            // already waiting. The flush runs concurrently, so the new event may join this batch
            // or the next.
            if (_messageStack.Count >= MaxChannelMessage)
            {
                // Not awaited, so Process returns at once. InternalProcess catches its own
                // exceptions and sets Status.
                Task.Run(InternalProcess);
                ResetTimer();
            }

            _messageStack.Push(notify);
            return Task.CompletedTask;
        }

        private async Task InternalProcess()
        {
            try
            {
                await _semaphoreProcess.WaitAsync();

                var messages = new List<INotificationsEvent>();

                // Drains what is present now. Events pushed later stay on the stack for the next
                // flush.
                while (true)
                {
                    INotificationsEvent msg;
                    if (!_messageStack.TryPop(out msg))
                    {
                        break;
                    }

                    messages.Add(msg);
                }

                if (messages.Any())
                {
                    // With no active user the drained events are dropped.
                    if (_telegramUsers.Any(x => x.IsActive))
                    {
                        var message = await CreateMessageAsync(messages);

                        // Retries any non-API exception, including the open-circuit exception the
                        // breaker throws, and API errors with code 400. Other API error codes
                        // propagate at once and mark the consumer Failed.
                        var retryPolicy = Policy.Handle<Exception>(ExceptionFilter)
                            .WaitAndRetryAsync(RepeatCount, i => TimeSpan.FromSeconds(i * 5), OnRetry);

                        // Retry is outer and breaker inner, so every attempt counts toward the
                        // breaker's consecutive-failure total.
                        var resultPolicy = retryPolicy.WrapAsync(_breaker);
                        // Shared across attempts so that a retry resumes with the users not yet
                        // served.
                        var servedUsers = new HashSet<long>();

                        _logger.LogDebug($"Trying to send message to the telegram ({Id}).");
                        await resultPolicy.ExecuteAsync(() => SendMessageAsync(message, servedUsers));
                        _logger.LogDebug($"Sent message to the telegram ({Id}).");

                        Status = ComponentStatus.From(ComponentState.Ok);

                        _logger.LogDebug($"Delay {DelayBetweenSendingMilliseconds} ms before next send.");

                        await Task.Delay(DelayBetweenSendingMilliseconds);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Can't send telegram message (Exception)");
                // Reached when retries run out or a non-retried error occurs. The batch was
                // already popped, so its events are not sent again.
                Status = ComponentStatus.From(ComponentState.Failed, ex);
            }
            finally
            {
                _semaphoreProcess.Release();
            }
        }
        protected override async Task SendByTimer()
        {
            // Goes through the same semaphore, so a timer flush waits while a batch send or its
            // delay is in progress.
            await InternalProcess();
        }

        protected override async Task FinalActionsAsync()
        {
        }

        private bool ExceptionFilter(Exception exception)
        {
            // True means retry: any exception that is not an ApiRequestException, or one whose
            // ErrorCode is 400.
            return !(exception is ApiRequestException ex) || ex.ErrorCode == 400;
        }

        public async Task<long> GetChatId(string username)
        {
            // Null and empty both throw. Otherwise a missing "@" is prepended, so "news" becomes
            // "@news", and the client's result is returned as the chat id.
            if (string.IsNullOrEmpty(username))
            {
                throw new ArgumentNullException(nameof(username));
            }

            if (!username.StartsWith("@"))
            {
                username = "@" + username;
            }

            return await _bot.GetChatAsync(username);
        }
    }
}
