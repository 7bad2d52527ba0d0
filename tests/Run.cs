using System;
using System.IO;
using com.landalio.samples;
using Xunit;

// The commands share Console.Out and the sample's static counters, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace isotest.Tests
{
public static class Run
{
    /// <summary>Runs the sample's Main with these arguments and returns what it wrote to Console.Out.</summary>
    public static string main(params string[] args)
    {
        TextWriter old = Console.Out;
        StringWriter w = new StringWriter();
        Console.SetOut(TextWriter.Synchronized(w));
        try
        {
            Test.Main(args);
        }
        finally
        {
            Console.SetOut(old);
        }
        return w.ToString();
    }
}
}
