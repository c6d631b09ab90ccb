/*
 * Wires up the web host and runs the background worker that owns the notification message bus.
 * Startup registers services, authentication, JSON, localization, Swagger and the SPA, then orders
 * the HTTP middleware. The worker builds the bus from every provider factory, every consumer
 * factory and every configured link. It rebuilds the bus whenever the event bus service raises
 * RebuildEventBus. It also merges the bus's live component statuses with the configured
 * components, so that components with no live status are reported as off. One semaphore guards the
 * shared bus reference, and a second one serializes restarts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Localization;
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;
using Microsoft.AspNetCore.SpaServices.AngularCli;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.Tokens;
using Microsoft.AspNetCore.Authorization;
using NotificationService.Core;
using NotificationService.Core.Contracts;
using NotificationService.Services;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Extensions.Logging;
using System.Collections.Concurrent;

namespace NotificationService
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        /// <summary>
        /// Registrations here are read by the DI container when the host is built, so their order
        /// matters only between registrations of the same service type.
        /// </summary>
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllersWithViews();
            services.AddRazorPages();
            // RootPath is relative to the content root, and it must match the SourcePath folder
            // that UseSpa uses below.
            services.AddSpaStaticFiles(configuration => { configuration.RootPath = "clientApp"; });

            // The default scheme name "Bearer" is also the scheme that AddJwtBearer registers by
            // default, so requests that need authentication are validated by JwtBearer.Configure's
            // options.
            services
                .AddAuthentication("Bearer")
                .AddJwtBearer(JwtBearer.Configure);

            // The same Json.Configure delegate is applied again to the MVC builder further down,
            // and both calls edit the same MVC JSON options.
            services.AddControllers().AddJsonOptions(Json.Configure);

            services.AddMemoryCache(NotificationService.Configuration.MemoryCache.Configure);
            services.AddDataProtection(DataProtection.Configure);

            // Transient registrations yield a new instance for each resolution, so these two
            // services must not rely on per-instance state across requests.
            services.AddTransient<IPasswordProtectionService, PasswordProtectionService>();
            services.AddTransient<IEmailService, NotificationService.EmailConsumer.AuthSmtpService>();

            services.AddSingleton<Core.Configuration.IConfigurationService, Core.Services.ConfigurationService>();
            services.AddSingleton<IAnalyticsInfo, Helpers.AnalyticsInfo>();

            // Several IConsumerDefinition registrations coexist. Resolving
            // IEnumerable<IConsumerDefinition> yields all four in this order, while resolving a
            // single IConsumerDefinition yields only the last one registered.
            services.AddSingleton<IProviderDefinition, AnalyticsEventProvider.AnalyticsProviderDefinition>();
            services.AddSingleton<IConsumerDefinition, TelegramConsumer.TelegramConsumerDefinition>();
            services.AddSingleton<IConsumerDefinition, ConsoleConsumer.ConsoleConsumerDefinition>();
            services.AddSingleton<IConsumerDefinition, EmailConsumer.EmailConsumerDefinition>();
            services.AddSingleton<IConsumerDefinition, LogsConsumer.LogsConsumerDefinition>();
            
            // These are singletons, so the worker's subscription to RebuildEventBus is made on the
            // same event bus instance that the rest of the app signals.
            services.AddSingleton<ILinkService, LinkService>();
            services.AddSingleton<IProvidersService, ProvidersService>();
            services.AddSingleton<IConsumersService, ConsumersService>();
            services.AddSingleton<IEventBusService, EventBusService>();

            services.AddLocalization(Localization.Configure);
            
            services.AddMvc().AddJsonOptions(Json.Configure);
            services.AddSwaggerGen(Swagger.ConfigureGenSwagger);
        }

        /// <summary>
        /// Middleware runs in the order it is added here, and requests pass through it top to
        /// bottom.
        /// </summary>
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env, ILoggerFactory loggerFactory)
        {
            // Logging is set up before any middleware, so later pipeline setup can already log.
            Core.Logging.Configure(loggerFactory);

            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                // Outside development, unhandled exceptions re-execute the request at /Error
                // instead of showing the developer page.
                app.UseExceptionHandler("/Error");
                // The default HSTS value is 30 days.
                // You may want to change this for production scenarios, see https://aka.ms/aspnetcore-hsts.
                app.UseHsts();
                // HTTPS redirection is enabled only outside development, so local HTTP requests
                // are not redirected.
                app.UseHttpsRedirection();
            }

            // Culture is resolved before static files and endpoints, so later handlers see the
            // request culture.
            app.UseRequestLocalization(Localization.RequestLocalizationOptions);
            app.UseStaticFiles();

            // Enable middleware to serve generated Swagger as a JSON endpoint.
            app.UseSwagger(Swagger.ConfigureSwagger);

            // Enable middleware to serve swagger-ui (HTML, JS, CSS, etc.),
            // specifying the Swagger JSON endpoint.
            app.UseSwaggerUI(Swagger.ConfigureSwaggerUI);

            
            app.UseSpaStaticFiles();

            // Authentication and authorization must sit between UseRouting and UseEndpoints, so
            // authorization can read the metadata of the matched endpoint.
            app.UseRouting();

            app.UseAuthentication();
            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
                // Conventional route, for example api/Links/Add maps to the Add action of
                // LinksController.
                endpoints.MapControllerRoute(name: "default", pattern: "api/{controller}/{action}");
                endpoints.MapRazorPages();
            });

            // UseSpa comes last, as a catch-all that serves the client app for any request that no
            // earlier middleware or endpoint handled.
            app.UseSpa(spa =>
            {
                spa.Options.SourcePath = System.IO.Path.Join(env.ContentRootPath, "clientApp");
            });
        }
    }


    /// <summary>
    /// Hosted worker that owns the message bus. StartAsync builds the bus and then lets the base
    /// class call ExecuteAsync, which starts it running. StopAsync completes and disposes it. The
    /// status queries read it under the same lock.
    /// </summary>
    internal class NotificationServiceWorker
        : BackgroundService
        , INotificationServiceWorker
    {
        readonly ILogger<NotificationServiceWorker> _logger;
        readonly ILogger<Core.IMessageBus> _messageBusLogger;
        readonly Core.Configuration.IConfigurationService _configService;
        readonly IConsumersService _consumerService;
        readonly IProvidersService _providerService;
        readonly IEventBusService _eventBusService;

        /// <summary>
        /// Guards _messageBus: every read, build or teardown of it holds this semaphore.
        /// </summary>
        SemaphoreSlim _msgBusSync = new SemaphoreSlim(1);
        /// <summary>
        /// Serializes whole restarts, so two configuration-change events cannot interleave their
        /// stop and start steps.
        /// </summary>
        SemaphoreSlim _rootSync = new SemaphoreSlim(1);
        /// <summary>
        /// Null before the first start, after a stop, and in the window of a restart between stop
        /// and start.
        /// </summary>
        Core.IMessageBus? _messageBus;

        public NotificationServiceWorker(
            IConsumersService consumerService,
            IProvidersService providerService,
            IEventBusService eventBusService,
            ILogger<NotificationServiceWorker> logger,
            ILogger<Core.IMessageBus> messageBusLogger,
            Core.Configuration.IConfigurationService configService)
        {
            _logger = logger;
            _messageBusLogger = messageBusLogger;

            _consumerService = consumerService;
            _providerService = providerService;
            _configService = configService;
            _eventBusService = eventBusService;

            // Subscribes at construction, so each RebuildEventBus raised from then on triggers one
            // restart.
            _eventBusService.RebuildEventBus += OnConfigurationChanged;
        }

        void OnConfigurationChanged(object sender, EventArgs e)
        {
            // The restart task is not awaited, so the event raiser returns at once, and
            // RestartInternal logs its own failures.
            RestartInternal().ConfigureAwait(false);
        }

        async Task RestartInternal()
        {
            try
            {
                await _rootSync.WaitAsync();

                _logger.LogInformation("Restarting Service");
                // Stop then start: the old bus is completed and disposed before a new one is built
                // from the current provider, consumer and link configuration.
                await StopAsync(CancellationToken.None);
                await StartAsync(CancellationToken.None);
                _logger.LogInformation("Service restarted");
            }
            catch (Exception ex)
            {
                // A failed restart is only logged, so the bus may stay null until the next
                // configuration change.
                _logger.LogCritical(ex, "System restart failed!");
            }
            finally
            {
                _rootSync.Release();
            }
        }

        /// <summary>
        /// Returns the current reference under the lock, which is null when no bus is running.
        /// </summary>
        public async Task<Core.IMessageBus?> GetActiveMessageBus(CancellationToken token)
        {
            await _msgBusSync.WaitAsync(token);
            try
            {
                return _messageBus;
            }
            finally
            {
                _msgBusSync.Release();
            }
        }

        /// <summary>
        /// The base StartAsync calls this after StartAsync below has set _messageBus. RunAsync is
        /// started without being awaited, and the method reports completion at once.
        /// </summary>
        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _messageBus!.RunAsync();
            return Task.CompletedTask;
        }

        public override async Task StartAsync(CancellationToken token)
        {
            await _msgBusSync.WaitAsync(token);
            try
            {
                // The lock is held while the bus is built, so status queries and
                // GetActiveMessageBus wait until the new bus is assigned.
                _messageBus = await Core.MessageBusFactory.Create(_messageBusLogger, BuildMessageBus);
            }            
            finally
            {
                _msgBusSync.Release();
            }

            // Called after the lock is released, and it is what invokes ExecuteAsync.
            await base.StartAsync(token);
        }

        public override async Task StopAsync(CancellationToken cancellationToken)
        {
            await _msgBusSync.WaitAsync(cancellationToken);
            try
            {

                // Complete is awaited before disposal so the bus can finish its work first.
                if (_messageBus != null)
                    await _messageBus.Complete();
            }            
            finally
            {
                // Runs even if Complete throws, so a failed stop still disposes the bus and clears
                // the reference.
                _messageBus?.Dispose();
                _messageBus = null;

                _msgBusSync.Release();
            }
        }

        /// <summary>
        /// Registers every provider factory first, then every consumer factory, then each
        /// configured link, in that order.
        /// </summary>
        async Task BuildMessageBus(Core.IMessageBusBuilder builder)
        {          
            foreach(var descriptor in _providerService.GetProvidersDescriptors())
            {
                var factory = _providerService.GetFactory(descriptor);
                await builder.AddProviderFactory(factory);
            }

            foreach(var descriptor in _consumerService.GetConsumersDescriptors())
            {
                var factory = _consumerService.GetFactory(descriptor);
                await builder.AddConsumersFactory(factory);
            }

            var config = await _configService.GetSection<Core.Configuration.NotificationsConfiguration>();
            
            // A configuration with no Links section just builds a bus with no links.
            if(config.Links != null)
            {
                foreach(var item in config.Links)
                {
                    builder.Link(item.Source, item.Target);
                }
            }
        }

        /// <summary>
        /// Lists one status for each configured provider source. For example, if a descriptor has
        /// sources A and B and only A has a live status, the result is A's live status followed by
        /// B marked Off. Live statuses that match no configured source are left out, and with no
        /// bus the list is empty.
        /// </summary>
        public async Task<IReadOnlyList<Core.Models.ProviderStatusModel>> GetProvidersStatuses(CancellationToken token)
        {
            await _msgBusSync.WaitAsync(token);
            try
            {
                
                var result = new List<Core.Models.ProviderStatusModel>();

                if (_messageBus == null)
                    return result;

                var actives = _messageBus!.GetActiveProvidersStatuses();

                foreach(var descriptor in _providerService.GetProvidersDescriptors())
                {
                    var settings = await _providerService.GetSettings(descriptor, "Source");
                    foreach(var item in settings)
                    {
                        // Every setting returned under "Source" for every provider descriptor must
                        // be an EventSource, or this cast throws.
                        var setting = (AnalyticsEventProvider.EventSource)item;
                        // A match requires both the descriptor and the setting Id to be equal.
                        var active = actives.FirstOrDefault(p => p.Descriptor == descriptor && p.Id == setting.Id);

                        if (active != null)
                        {
                            result.Add(active);
                            continue;
                        }

                        result
                            .Add(
                                new Core.Models.ProviderStatusModel
                                {
                                    Descriptor = descriptor,
                                    Id = setting.Id,
                                    Status = Core.Models.ComponentStatus.From(Core.Models.ComponentState.Off)
                                });
                    }
                }
                return result;
            }
            finally
            {
                _msgBusSync.Release();
            }
        }

        /// <summary>
        /// Works like the provider query, but takes consumer settings from each descriptor's
        /// configurator. It returns the live status when one matches the descriptor and Id, and
        /// otherwise marks the consumer Off.
        /// </summary>
        public async Task<IReadOnlyList<Core.Models.ConsumerStatusModel>> GetConsumersStatuses(CancellationToken token)
        {
            await _msgBusSync.WaitAsync(token);
            try
            {

                var result = new List<Core.Models.ConsumerStatusModel>();

                if (_messageBus == null)
                    return result;


                var actives = _messageBus.GetActiveConsumersStatuses();

                foreach (var descriptor in _consumerService.GetConsumersDescriptors())
                {
                    IReadOnlyList<Core.ConsumerConfigurationModel> configuration = await _consumerService
                        .GetConfigurator(descriptor)
                        .GetSettings();

                    foreach (var stg in configuration)
                    {
                        var active = actives.FirstOrDefault(p => p.Descriptor == descriptor && p.Id == stg.Id);

                        if (active != null)
                        {
                            result.Add(active);
                            continue;
                        }

                        result
                            .Add(
                                new Core.Models.ConsumerStatusModel
                                {
                                    Descriptor = descriptor,
                                    Id = stg.Id,
                                    Status = Core.Models.ComponentStatus.From(Core.Models.ComponentState.Off)
                                });
                    }
                }
                return result;

            }
            finally
            {
                _msgBusSync.Release();
            }
        }
    }
}
