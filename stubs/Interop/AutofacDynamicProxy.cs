// Stand-in for Autofac.Extras.DynamicProxy (not served by the registry): working EnableInterfaceInterceptors
// and InterceptedBy. Each activated instance is replaced by a Castle.Core interface proxy of every interface
// service its registration exposes, so the interceptors (resolved from the container by their service types)
// run on every call made through those interfaces.
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac.Builder;
using Autofac.Core;
using Castle.DynamicProxy;

namespace Autofac.Extras.DynamicProxy
{
    public static class RegistrationExtensions
    {
        // Metadata key under which InterceptedBy keeps the interceptor services of a registration.
        private const string InterceptorsPropertyName = "Autofac.Extras.DynamicProxy.RegistrationExtensions.InterceptorsPropertyName";

        private static readonly ProxyGenerator ProxyGenerator = new ProxyGenerator();

        public static IRegistrationBuilder<TLimit, TActivatorData, TStyle> EnableInterfaceInterceptors<TLimit, TActivatorData, TStyle>(
            this IRegistrationBuilder<TLimit, TActivatorData, TStyle> registration)
        {
            if (registration == null)
            {
                throw new ArgumentNullException(nameof(registration));
            }

            // The untyped activating handlers (not OnActivating, whose ReplaceInstance needs a TLimit) let the
            // proxy replace the instance.
            registration.RegistrationData.ActivatingHandlers.Add((sender, e) =>
            {
                var interfaces = e.Component.Services.OfType<IServiceWithType>()
                    .Select(s => s.ServiceType)
                    .Where(t => t.IsInterface)
                    .Distinct()
                    .ToArray();
                if (interfaces.Length == 0 || !e.Component.Metadata.TryGetValue(InterceptorsPropertyName, out var services))
                {
                    return;
                }

                var interceptors = ((IEnumerable<Service>)services)
                    .Select(s => (IInterceptor)e.Context.ResolveService(s))
                    .ToArray();
                e.ReplaceInstance(ProxyGenerator.CreateInterfaceProxyWithTargetInterface(
                    interfaces[0], interfaces.Skip(1).ToArray(), e.Instance, interceptors));
            });
            return registration;
        }

        public static IRegistrationBuilder<TLimit, TActivatorData, TStyle> InterceptedBy<TLimit, TActivatorData, TStyle>(
            this IRegistrationBuilder<TLimit, TActivatorData, TStyle> builder, params Type[] interceptorServiceTypes)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            var metadata = builder.RegistrationData.Metadata;
            var existing = metadata.TryGetValue(InterceptorsPropertyName, out var value) ? (IEnumerable<Service>)value : Enumerable.Empty<Service>();
            metadata[InterceptorsPropertyName] = existing.Concat(interceptorServiceTypes.Select(t => (Service)new TypedService(t))).ToArray();
            return builder;
        }
    }
}
