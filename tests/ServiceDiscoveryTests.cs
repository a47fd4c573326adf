/*
 * Exercises the discovery and generation path against classes declared here: an abstract base, a
 * class with two closed forms of a generic interface, an open generic, a nested class and a hosted
 * service. TestConfig searches the whole test assembly, so the generator's output changes whenever
 * a class here implements a searched type; that output is checked byte for byte against a registry
 * file kept beside this source. Further tests check that DiscoverServices honours each lifetime
 * and that a config without a generated registry throws.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Eltavo.Ioc.SourceGeneratorHelper;
using Eltavo.Ioc.SourceGeneratorHelper.Extents;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Eltavo.Ioc.SourceGeneratorHelper.Tests
{
    public interface ICounter { }
    // Abstract: skipped by the search, only Counter is registered.
    public abstract class CounterBase : ICounter { }
    public class Counter : CounterBase { }

    public interface IRepository<T> { }
    public class NumberAndTextRepository : IRepository<int>, IRepository<string> { }
    // Open generic: skipped, a generated line cannot name it.
    public class OpenRepository<T> : IRepository<T> { }
    // Nested: the generated line names it Repositories.LongRepository.
    public static class Repositories
    {
        public class LongRepository : IRepository<long> { }
    }

    /// <summary>
    /// A no-op hosted service. The last assertion expects exactly one IHostedService, so another
    /// implementing class in this assembly would fail it.
    /// </summary>
    public class Heartbeat : IHostedService
    {
        public Task StartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }

    public class TestConfig : ServiceDiscoveryConfig
    {
        public override void Initialize(ServiceDiscoverer context)
        {
            var assembly = typeof(TestConfig).Assembly;
            context.DiscoverSingletonServices(typeof(ICounter), assembly);
            context.DiscoverScopedServices(typeof(IRepository<>), assembly);
            context.DiscoverHostedServices(typeof(IHostedService), assembly);
        }
    }

    /// <summary>
    /// Has no generated registry in this assembly, which the exception test relies on.
    /// </summary>
    public class UngeneratedConfig : ServiceDiscoveryConfig
    {
        public override void Initialize(ServiceDiscoverer context) { }
    }

    public class ServiceDiscoveryTests
    {
        [Fact]
        public void GeneratorWritesTheCheckedInRegistry()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            new ServiceDiscovererGenerator<TestConfig>(new TestConfig()).Execute(dir);

            // SourceDirectory gives the folder of this source file as recorded at compile time, so
            // the expected file is read from the source tree, not the build output. Any change in
            // generated text, even whitespace or line endings, fails the comparison.
            var expected = File.ReadAllBytes(Path.Combine(SourceDirectory(), "TestConfigGeneratedRegistry.g.cs"));
            Assert.Equal(expected, File.ReadAllBytes(Path.Combine(dir, "TestConfigGeneratedRegistry.g.cs")));
        }

        [Fact]
        public void DiscoverServicesRegistersTheGeneratedRegistry()
        {
            var provider = new ServiceCollection().DiscoverServices<TestConfig>().BuildServiceProvider();

            Assert.Same(provider.GetRequiredService<ICounter>(), provider.GetRequiredService<ICounter>());
            using var scope = provider.CreateScope();
            using var otherScope = provider.CreateScope();
            var repository = scope.ServiceProvider.GetRequiredService<IRepository<int>>();
            // Scoped: one instance within a scope, another in a second scope.
            Assert.Same(repository, scope.ServiceProvider.GetRequiredService<IRepository<int>>());
            Assert.NotSame(repository, otherScope.ServiceProvider.GetRequiredService<IRepository<int>>());
            Assert.IsType<NumberAndTextRepository>(scope.ServiceProvider.GetRequiredService<IRepository<string>>());
            Assert.IsType<Heartbeat>(Assert.Single(provider.GetServices<IHostedService>()));
        }

        [Fact]
        public void DiscoverServicesWithoutGeneratedRegistryThrows()
        {
            var error = Assert.ThrowsAny<Exception>(() => new ServiceCollection().DiscoverServices<UngeneratedConfig>());

            Assert.Equal("ServiceDiscoverExeption", error.GetType().Name);
            Assert.StartsWith("UngeneratedConfigGeneratedRegistry not found in Eltavo.Ioc.SourceGeneratorHelper.Tests.", error.Message);
        }

        private static string SourceDirectory([CallerFilePath] string path = "") => Path.GetDirectoryName(path)!;
    }
}
