/*
 * Starts the host. It can run as a Windows service, logs through Serilog, runs the notification
 * worker in the background and serves the web app configured in Startup.
 */
using System;
using System.IO;
using System.Reflection;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;

namespace NotificationService
{
    public class Program
    {
        public static void Main(string[] args)
        {
            // Makes relative paths resolve against the executable's folder; a process started as a
            // Windows service does not otherwise begin there.
            Environment.CurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(string[] args)
        {
            return Host.CreateDefaultBuilder(args)
                .ConfigureAppConfiguration(p =>
                {
                    p.Build();
                })
                .UseWindowsService()
                .UseSerilog(Configuration.SeriLog.Configure)
                .ConfigureServices((hostContext, services) =>
                {
                    // The worker is registered once as a singleton, and the hosted service factory
                    // returns that same instance. Code that injects INotificationServiceWorker and
                    // the host that starts it therefore share one worker.
                    services.AddSingleton<INotificationServiceWorker, NotificationServiceWorker>();
                    services.AddHostedService<INotificationServiceWorker>(p =>
                    {
                        return p.GetService<INotificationServiceWorker>();
                    });
                })
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseStartup<Startup>();
                });
        }
    }
}
