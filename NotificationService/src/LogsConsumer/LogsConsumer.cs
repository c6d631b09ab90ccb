/*
 * Saves each notification's image as a JPEG in this consumer's repository folder, then logs the
 * message text with the saved file name. The log goes to a size-limited messages.log in that
 * folder and also to the global Serilog logger. Process drives this: SaveImageToRepository creates
 * the folder if needed, checks the target path and writes the bytes. Any failure becomes a Failed
 * status rather than an exception for the caller.
 */
using Microsoft.Extensions.Logging;
using NotificationService.Core;
using NotificationService.Core.Exceptions;
using NotificationService.Core.Models;
using Serilog;
using System;
using System.IO;
using System.Threading.Tasks;

namespace NotificationService.LogsConsumer
{
    public class LogsConsumer : BaseConsumer
    {
        private readonly Serilog.ILogger _internalLogger;
        private readonly string _repository;

        internal LogsConsumer(string id, string repository)
            : base(id, TimeSpan.Zero, null)
        {
            _repository = repository;

            // Log.Logger is read once here, so events go to whichever global logger is set when
            // the consumer is built. The file is capped at 1073741824 bytes (1 GiB) with a limit
            // of 31 retained files.
            _internalLogger = new LoggerConfiguration()
                .WriteTo.File(
                    Path.Combine(_repository, "messages.log"),
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss} {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 1073741824,
                    retainedFileCountLimit: 31
                )
                .WriteTo.Logger(Log.Logger)
                .MinimumLevel.Information()
                .CreateLogger();
        }

        public override string Descriptor => LogsConsumerDefinition.LogsDescriptor;

        public override async Task Process(INotificationsEvent message)
        {
            try
            {
                // The image is saved first so the log line can name its file; if saving throws,
                // nothing is logged.
                string imageFile = await SaveImageToRepository(message);

                _internalLogger.Information("{0} (image file: {1})", message.Message, imageFile);

                Status = ComponentStatus.From(ComponentState.Ok);
            }
            catch (Exception ex)
            {
                Status = ComponentStatus.From(ComponentState.Failed, ex);
            }
        }

        private async Task<string> SaveImageToRepository(INotificationsEvent message)
        {
            string filename = string.Format("{0:yyyyMMddHHmmss}_{1}.jpg", message.Timestamp, message.Event);

            if (!Directory.Exists(_repository))
            {
                Directory.CreateDirectory(_repository);
            }

            string filePath = Path.Combine(_repository, filename);
            // The trailing separator keeps a sibling folder from passing. With repository
            // C:\data\cam the root is C:\data\cam\, so a name that resolves into C:\data\camera\
            // fails the prefix test.
            string repositoryRoot = Path.GetFullPath(_repository).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                                    + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(filePath).StartsWith(repositoryRoot, StringComparison.Ordinal))
            {
                throw new ArgumentException("Image file name does not resolve to a location inside the repository folder.");
            }

            using (FileStream file = File.Create(filePath))
            {
                await file.WriteAsync(message.Image);
            }

            return filename;
        }
    }
}
