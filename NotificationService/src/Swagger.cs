/*
 * Configures Swagger generation and its UI. The generated "v1" document includes the assembly's
 * XML documentation comments. It declares an HTTP bearer scheme named "Bearer" and requires that
 * scheme on every operation, so the UI can send a JWT with each request.
 */
using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.Swagger;
using Swashbuckle.AspNetCore.SwaggerGen;
using Swashbuckle.AspNetCore.SwaggerUI;
using System;
using System.IO;
using System.Reflection;

namespace NotificationService
{
    internal static class Swagger
    {
        private const string SwaggerApiName = "NotificationServiceApi";

        internal static void ConfigureGenSwagger(SwaggerGenOptions options)
        {
            // Expects the build to write the documentation file, named after the assembly, into
            // the application's base directory.
            var xmlFile = Assembly.GetExecutingAssembly().GetName().Name + ".xml";
            var xmlPath = Path.Combine(AppContext.BaseDirectory, xmlFile);
            options.IncludeXmlComments(xmlPath);

            options.SwaggerDoc("v1", new OpenApiInfo
            {
                Title = "Notification Service",
                License = new OpenApiLicense
                {
                    Name = "(c) 2020 Example Vendor LLC. All right reserved.",
                    Url = new Uri("https://product.example/")
                },
                Version = "v1",
                TermsOfService = new Uri("https://product.example/")
            });

            // With type Http and scheme "bearer", the UI asks only for the token and adds the
            // "Bearer " prefix itself.
            var securityScheme = new OpenApiSecurityScheme()
            {
                Name = "Authorization",
                BearerFormat = "JWT",
                Scheme = "bearer",
                Description = "JWT Authorization header using the Bearer scheme. Example: \"Authorization: Bearer {token}\"",
                In = ParameterLocation.Header,
                Type = SecuritySchemeType.Http,
            };

            options.AddSecurityDefinition("Bearer", securityScheme);

            options.AddSecurityRequirement(new OpenApiSecurityRequirement
            {
                {
                    new OpenApiSecurityScheme
                    {
                        // The reference id must equal the name given to AddSecurityDefinition, or
                        // the requirement points at no scheme.
                        Reference = new OpenApiReference
                        {
                            Type = ReferenceType.SecurityScheme,
                            Id = "Bearer"
                        }
                    },
                    System.Array.Empty<string>()
                }
            });
        }

        internal static void ConfigureSwagger(SwaggerOptions options)
        {
        }

        internal static void ConfigureSwaggerUI(SwaggerUIOptions options)
        {
            // The path follows the default route for the "v1" document; SwaggerApiName is only the
            // label shown in the UI.
            options.SwaggerEndpoint("/swagger/v1/swagger.json", SwaggerApiName);
        }
    }
}
