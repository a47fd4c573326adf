/*
 * Shows the two steps of use: given a directory argument, Main runs the generator for
 * ExampleConfig to write a registry source file there and exits with 0; given none, it registers
 * services through DiscoverServices<ExampleConfig>, resolves them and prints their results.
 * ExampleConfig.Initialize names the service types to search for and the lifetime of each.
 */
using System;
using Eltavo.Ioc.SourceGeneratorHelper;
using Eltavo.Ioc.SourceGeneratorHelper.Extents;
using Microsoft.Extensions.DependencyInjection;

namespace Example
{
    public interface IGreeter { string Greet(string name); }
    public class Greeter : IGreeter
    {
        public string Greet(string name) => $"Hello, {name}!";
    }

    public interface ICalculator { int Add(int a, int b); }
    public class Calculator : ICalculator
    {
        public int Add(int a, int b) => a + b;
    }

    public class ExampleConfig : ServiceDiscoveryConfig
    {
        public override void Initialize(ServiceDiscoverer context)
        {
            context.DiscoverSingletonServices(typeof(IGreeter), typeof(ExampleConfig).Assembly);
            context.DiscoverTransientServices(typeof(ICalculator), typeof(ExampleConfig).Assembly);
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length > 0)
            {
                // args[0] is the directory written to; any further arguments are ignored.
                new ServiceDiscovererGenerator<ExampleConfig>(new ExampleConfig()).Execute(args[0]);
                return 0;
            }
            try
            {
                var provider = new ServiceCollection().DiscoverServices<ExampleConfig>().BuildServiceProvider();
                Console.WriteLine(provider.GetRequiredService<IGreeter>().Greet("world"));
                Console.WriteLine($"2 + 3 = {provider.GetRequiredService<ICalculator>().Add(2, 3)}");
                return 0;
            }
            catch (Exception e)
            {
                // Any failure, such as a missing generated registry, ends here with exit code 1.
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
