/*
 * Collects notification events and sends them in batches, one e-mail per destination. Process only
 * pushes events onto a concurrent stack. When the base class timer fires (SendByTimer) or final
 * actions run, InternalProcess drains the stack, builds the text from analytics source info,
 * attaches images up to a size and count limit, and sends through IEmailService. The send runs
 * inside a retry policy wrapped around a circuit breaker that is shared across batches, and the
 * result is reflected in Status. Failures that escape the policies are logged, and that batch is
 * dropped.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using NotificationService.Core;
using NotificationService.Core.Contracts;
using NotificationService.Core.Models;
using NotificationService.EmailConsumer.Configuration;
using Polly;
using Polly.CircuitBreaker;


namespace NotificationService.EmailConsumer
{
    /// <summary>
    /// формирует сообщение, добавляет изображения и все отправляет
    /// </summary>
    internal class EmailConsumer : BaseConsumer
    {
        /// <summary>
        /// Upper bound on the number of image attachments in one e-mail.
        /// </summary>
        private const int LimitNumberAttachment = 100;
        private readonly EmailDestination _destination;
        private readonly IEmailService _service;
        private readonly IAnalyticsInfo _analyticsInfo;
        private readonly IPasswordProtectionService _protector;
        private readonly ILogger _logger;
        /// <summary>
        /// The breaker lives as long as the consumer, so failures count across batches. After 3
        /// consecutive InvalidOperationException failures it opens for 60 seconds, and calls during
        /// that time throw BrokenCircuitException.
        /// </summary>
        private readonly AsyncCircuitBreakerPolicy _breaker;
        private readonly int _maxSizeAttachment;

        /// <summary>
        /// Number of retries per batch. Delays grow by i*5 seconds, so at the default of 100 the
        /// waits alone can add up to 5+10+…+500 = 25,250 seconds.
        /// </summary>
        internal int RepeatCount { get; set; } = 100;
        /// <summary>
        /// Events come out last-in first-out, so a drained batch lists the newest event first. Its
        /// text and image selection follow that order.
        /// </summary>
        private readonly ConcurrentStack<INotificationsEvent> _messageStack = new();

        internal EmailConsumer(ILogger logger, IEmailService service, IAnalyticsInfo analyticsInfo, IPasswordProtectionService protector, EmailDestination settings) : base(settings.Id, settings.TimeInterval.TimeSpan, logger)
        {
            _logger = logger;
            _service = service;
            _analyticsInfo = analyticsInfo;
            _protector = protector;
            _destination = settings;
            _maxSizeAttachment = settings.MaxSizeAttachment;
            _breaker = Policy
                .Handle<InvalidOperationException>()
                .CircuitBreakerAsync(3, TimeSpan.FromSeconds(60), OnBreak, OnReset);
        }

        public override string Descriptor => EmailConsumerDefinition.EmailDescriptor;

        private void OnReset()
        {
        }
        private void OnBreak(Exception exception, TimeSpan duration)
        {
        }

        private void OnRetry(Exception exception, TimeSpan timeSpan)
        {
        }
        /// <summary>
        /// формирует предупредительное сообщение
        /// </summary>
        private async Task<EmailMessage> CreateEmailMessageAsync(IReadOnlyList<INotificationsEvent> messages)
        {
            var destination = _destination.Settings;
            // Copies stays null when none are configured, which SetCc treats as no Cc recipients.
            // The text is built by awaiting the analytics lookup before the images are selected.
            var msg = new EmailMessage
            {
                From = new EmailAddress {Address = destination.From.Email, DisplayName = destination.From.Name},
                To = new EmailAddress {Address = destination.To.Email, DisplayName = destination.To.Name},
                Copies = destination.Copies?.Select(p => new EmailAddress
                {
                    Address = p.Email,
                    DisplayName =p.Name
                }).ToArray(),
                Subject = destination.Subject,
                TextMessage = await CreateTextMessageAsync(messages),
                Images = GetImagesLimited(messages, _maxSizeAttachment, LimitNumberAttachment)
            };

            return msg;
        }

        private async Task<string> CreateTextMessageAsync(IReadOnlyList<INotificationsEvent> notificationsEvents)
        {
            // Source info is fetched once for the whole batch and passed to every line.
            var sources = await _analyticsInfo.GetSourcesInfoFromNotificationEvents(notificationsEvents).ConfigureAwait(false);
            var sb = new StringBuilder();
            foreach (var item in notificationsEvents)
            {
                // Each event's line is appended in batch order. Nothing is inserted between lines
                // here.
                var msg = CreateLineMessage(item, sources);
                sb.Append(msg);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Walks the events in order and skips those without an image. It stops at the first image
        /// that pushes the running byte total over maxTotalSize, or once limitNumberAttachment
        /// images are taken. Example: with maxTotalSize 1000 and images of 400, 500 and 300 bytes,
        /// the totals are 400, 900 and 1200, so only the first two are attached.
        /// </summary>
        private static List<Image> GetImagesLimited(IReadOnlyList<INotificationsEvent> notificationsEvents, long maxTotalSize, int limitNumberAttachment)
        {
            var result = new List<Image>();
            var totalSize = 0;
            foreach (var notificationsEvent in notificationsEvents)
            {
                if (notificationsEvent.Image == null) continue;
                totalSize += notificationsEvent.Image.Length;
                if (totalSize > maxTotalSize) break; // отправляем первые 
                if (result.Count >= limitNumberAttachment) break; // ограничения сервера и разумные ограничения

                // The file name is the event timestamp formatted as yyyy-MM-dd HH:mm:ss, followed
                // by the extension Image.GetExtension returns for the image type.
                var item = new Image($"{notificationsEvent.Timestamp:yyyy-MM-dd HH:mm:ss}{Image.GetExtension(notificationsEvent.ImageType)}",
                    notificationsEvent.ImageType, notificationsEvent.Image);
                result.Add(item);
            }
            return result;
        }


        /// <summary>
        /// Builds the server settings from configuration on every call, decoding the stored
        /// password, then sends and sets Status to Ok. Any exception sets Status to Failed and is
        /// rethrown, so the retry and breaker policies see it.
        /// </summary>
        private async Task SendEmailAsync(EmailMessage email)
        {
            try
            {
                var destination = _destination.Settings;
                var serverDest = destination.Server;
                var server =new SmtpServer
                {
                    Address = serverDest.SmtpServer,
                    Port = serverDest.SmtpPort,
                    UseSSL = serverDest.UseSSL,
                    Credentials = new NetworkCredential(serverDest.Login, _protector.Decode(serverDest.Password)),
                };

                await _service.SendMessageAsync(server, email);

                _logger.LogDebug(
                    $"Sent message to the {Id} ({serverDest.SmtpServer}:{serverDest.SmtpPort} from {destination.From.Email}) to {destination.To.Email})");
                _logger.LogDebug(
                    $"Attachment size {email.Images.Sum(x => x.Data.Length)}");
                Status = ComponentStatus.From(ComponentState.Ok);
            }
            catch (Exception ex)
            {
                Status = ComponentStatus.From(ComponentState.Failed, ex);
                throw;
            }

        }

        /// <summary>
        /// Only queues the event. Nothing is sent until the timer or final actions drain the stack.
        /// </summary>
        public override Task Process(INotificationsEvent message)
        {
            _messageStack.Push(message);
            return Task.CompletedTask;
        }

        protected override async Task FinalActionsAsync()
        {
            await InternalProcess();
        }

        private async Task InternalProcess()
        {

            EmailMessage email;
            try
            {
                // TryPop drains everything pushed so far. Events pushed while this batch is being
                // sent wait for the next run.
                var messages = new List<INotificationsEvent>();
                while (_messageStack.TryPop(out var msg)) messages.Add(msg);

                // An empty stack sends nothing and leaves Status unchanged.
                if (messages.Count > 0)
                {
                    email = await CreateEmailMessageAsync(messages);
                    // The retry policy is outermost and is rebuilt for each batch.
                    // HttpRequestException or an open circuit triggers a retry after i*5 seconds
                    // (5, 10, 15…), up to RepeatCount times. InvalidOperationException is counted
                    // by the breaker but not retried here, so it reaches the catch below.
                    await Policy
                        .Handle<HttpRequestException>()
                        .Or<BrokenCircuitException>()
                        .WaitAndRetryAsync(RepeatCount, i => TimeSpan.FromSeconds(i * 5), OnRetry)
                        .WrapAsync(_breaker).ExecuteAsync(() => SendEmailAsync(email));
                }
            }
            catch (Exception ex)
            {
                // Whatever escapes the policies is logged. The drained events are not pushed back,
                // so that batch is not sent.
                _logger.LogError(ex, "An error occurred while sending email");
            }
        }
        /// <summary>
        /// Timer sends and final actions share the same drain-and-send path.
        /// </summary>
        protected override async Task SendByTimer()
        {
            await InternalProcess();
        }
    }
}
