/*
 * Registers the connector with dependency injection. It adds options bound from the "Obnetro"
 * configuration section, singletons for the metadata serializer, content adapter, repository and
 * client, a named HTTP client, an approval service and a protected module entry. The same
 * collection is returned so calls can be chained.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer.Cms.Shell.UI.Rest.Approvals.Internal;
using EPiServer.Shell.Modules;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Obnetro.Optimizely.ApiClient;
using Obnetro.Optimizely.DamConnector.Content;
using Obnetro.Optimizely.DamConnector.Content.Metadata;
using Obnetro.Optimizely.DamConnector.Editing;
using Obnetro.Optimizely.DamConnector.Settings;

namespace Obnetro.Optimizely.DamConnector
{
    // ReSharper disable once InconsistentNaming
    public static class ObnetroServiceCollectionExtensions
    {
        public static IServiceCollection AddObnetroConnector(this IServiceCollection services, Action<ObnetroOptions> setupAction = null)
        {
            services
                .AddOptions<ObnetroOptions>()
                .Configure<IConfiguration>(
                (ObnetroOptions options, IConfiguration configuration) =>
                {
                    // Configuration is bound first and missing option groups get defaults.
                    // setupAction runs last, so values set in code win over configuration.
                    configuration.GetSection("Obnetro").Bind(options);

                    options.Api ??= new ObnetroApiOptions();
                    options.Content ??= new ObnetroContentOptions();

                    setupAction?.Invoke(options);
                });

            services
                .AddSingleton<IObnetroMetadataSerializer, ObnetroMetadataSerializer>()
                .AddSingleton<IObnetroContentAdapter, ObnetroContentAdapter>()
                .AddSingleton<IObnetroRepository, ObnetroRepository>();

            AddObnetroHttpClient(services);

            // Add Obnetro Client.
            services.AddSingleton<IObnetroClient, ObnetroClient>();

            // ObnetroApprovalService is registered under ApprovalService as transient, so each
            // resolution gets a new instance.
            services.AddTransient<ApprovalService, ObnetroApprovalService>();

            // Make available under protected modules
            services.Configure<ProtectedModuleOptions>(
                x =>
                {
                    // The name check keeps repeated configuration from adding the module twice.
                    if (!x.Items.Any(y => y.Name.Equals("Obnetro.Optimizely.DamConnector")))
                    {
                        x.Items.Add(new ModuleDetails { Name = "Obnetro.Optimizely.DamConnector" });
                    }
                });

            return services;
        }

        private static void AddObnetroHttpClient(IServiceCollection services)
        {
            // A temporary provider is built so the options registered above, including
            // setupAction, can be read now. The address and token used by the HTTP client are
            // therefore fixed at registration time.
            var obnetroOptions = services.BuildServiceProvider().GetService<IOptions<ObnetroOptions>>();

            if(obnetroOptions == null)
            {
                return;
            }

            var apiSettings = obnetroOptions.Value.Api;

            services.AddHttpClient("Obnetro", httpClient =>
            {
                // BaseApiAddress must be an absolute URI, or the Uri constructor throws when the
                // client is created. Every request sends Token as a bearer Authorization header.
                httpClient.BaseAddress = new Uri(apiSettings.BaseApiAddress);
                httpClient.DefaultRequestHeaders.Add("Authorization", new List<string> { "Bearer " + apiSettings.Token });
            });
        }
    }
}
