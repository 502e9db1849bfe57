// Stand-in for the ActualLab.Fusion package (not served by any registry here): compute services
// created as their generated class proxies, which run every call through with no caching.
using ActualLab.Interception;
using Microsoft.Extensions.DependencyInjection;

namespace ActualLab.Fusion
{
    public interface IComputeService { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ComputeMethodAttribute : Attribute { }

    /// <summary>
    /// Marks the calls made inside a Begin() block as invalidations.
    /// </summary>
    public static class Invalidation
    {
        private static readonly AsyncLocal<bool> Active = new();

        public static bool IsActive => Active.Value;

        public static IDisposable Begin()
        {
            var previous = Active.Value;
            Active.Value = true;
            return new Scope(previous);
        }

        private sealed class Scope(bool previous) : IDisposable
        {
            public void Dispose() => Active.Value = previous;
        }
    }

    public sealed class FusionBuilder(IServiceCollection services)
    {
        public IServiceCollection Services { get; } = services;

        /// <summary>
        /// Registers TService as a singleton of the generated class proxy of TImplementation
        /// (&lt;namespace&gt;.ActualLabProxies.&lt;name&gt;Proxy), with its interceptor set.
        /// </summary>
        public FusionBuilder AddService<TService, TImplementation>() where TImplementation : class, TService
        {
            var implementation = typeof(TImplementation);
            var proxyType = implementation.Assembly.GetType($"{implementation.Namespace}.ActualLabProxies.{implementation.Name}Proxy")
                            ?? throw new InvalidOperationException($"No generated proxy for {implementation.Name}.");
            Services.AddSingleton(typeof(TService), sp =>
            {
                var proxy = (IProxy)ActivatorUtilities.CreateInstance(sp, proxyType);
                proxy.Interceptor = new Interceptor();
                return proxy;
            });
            return this;
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class FusionServiceCollectionExtensions
    {
        public static ActualLab.Fusion.FusionBuilder AddFusion(this IServiceCollection services) => new(services);
    }
}
