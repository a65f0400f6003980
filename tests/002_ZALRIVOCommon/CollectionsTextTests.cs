/*
 * Tests for the shared ZALRIVO.Common helpers: a blocking queue drained by several threads, a
 * dictionary sorted by value, an edit accumulator, round trips through CSV files and XML attribute
 * escaping, an indenting string builder, and an initializer for assemblies loaded later. Every
 * test is self-contained. The last one compiles a small assembly at run time whose Initialize
 * method calls back into InitializerProbe; InitializerProbe lives in this assembly, so the
 * compiled code must reference it.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.CSharp;
using ZALRIVO.Common.Collections;
using ZALRIVO.Common.Editing.Accumulators;
using ZALRIVO.Common.FileFormats.Csv;
using ZALRIVO.Common.FileFormats.Xml;
using ZALRIVO.Common.Text;
using ZALRIVO.Common.Threading;
using Xunit;

namespace ZALRIVO.Common.Tests
{
    public class CollectionsTextTests
    {
        [Fact]
        public void BlockingQueueDisposesAfterConcurrentReaders()
        {
            var queue = new BlockingQueue<int>();
            // 8 readers taking 200,000 items each make 1,600,000, so the readers below empty the
            // queue exactly.
            for (var i = 0; i < 1600000; i++)
            {
                queue.Enqueue(i);
            }
            var readers = Enumerable.Range(0, 8).Select(_ => new Thread(() =>
            {
                for (var i = 0; i < 200000; i++)
                {
                    queue.Dequeue();
                }
            })).ToList();
            readers.ForEach(reader => reader.Start());
            readers.ForEach(reader => reader.Join());

            // Dispose runs on a background thread so that a Dispose which never returns cannot
            // keep the test process alive. The 5-second Join turns such a hang into a failed
            // assertion.
            var disposing = new Thread(queue.Dispose) { IsBackground = true };
            disposing.Start();
            Assert.True(disposing.Join(5000), "Dispose did not return");
        }

        [Fact]
        public void ValueSortedDictionaryKeepsKeysWithEqualValues()
        {
            var dictionary = new ValueSortedDictionary<int, string>(null, null);

            // Keys 1 and 3 share the value "b". Both must be kept and listed in value order, and
            // removing key 1 must drop only one of the two "b" entries.
            Assert.True(dictionary.Add(1, "b"));
            Assert.True(dictionary.Add(2, "a"));
            Assert.True(dictionary.Add(3, "b"));
            Assert.Equal(new[] { "a", "b", "b" }, dictionary.Enumerate());

            Assert.True(dictionary.Remove(1));
            Assert.Equal(new[] { "a", "b" }, dictionary.Enumerate());
        }

        [Fact]
        public void AccumulatorForgetsAKeyAddedAndRemovedInTheSameEdits()
        {
            var accumulator = new AddedUpdatedRemovedAccumulator<string, int>();
            accumulator.OnAdded("key", 1);
            accumulator.OnRemoved("key", 1);

            // An add and a remove of the same key in one set of edits cancel out, so the key is
            // not marked removed.
            Assert.False(accumulator.IsRemoved("key"));

            accumulator.OnAdded("key", 2);
            // Adding the key again counts as a fresh add, not an update.
            Assert.True(accumulator.IsAdded("key"));
            Assert.False(accumulator.IsUpdated("key"));
        }

        [Fact]
        public void CsvCellsReadBackAsWritten()
        {
            var path = Path.GetTempFileName();
            try
            {
                // Each cell holds something the file format must cope with: a semicolon,
                // backslashes before letters, and a CRLF inside the cell.
                var cells = new[] { "a;b", @"C:\new\table", "line\r\nbreak" };
                using (var file = CsvFile.OpenWrite(path, Encoding.UTF8))
                {
                    file.Write(cells);
                }
                using (var file = CsvFile.OpenRead(path, Encoding.UTF8))
                {
                    Assert.Equal(cells, file.Read());
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void XmlAttributeValueWithBackslashesReadsBackAsWritten()
        {
            // Backslashes before letters and a doubled backslash must all survive escaping and
            // unescaping unchanged.
            var value = @"C:\new\table\\server";

            Assert.Equal(value, XmlSerializationHelper.UnescapeAttributeValue(XmlSerializationHelper.EscapeAttributeValue(value)));
        }

        [Fact]
        public void IndentedStringBuilderKeepsALineGoingAfterEmptyText()
        {
            var builder = new IndentedStringBuilder();
            builder.EnterIndentationLevel();
            builder.Append("a");
            builder.Append("");
            builder.Append("b");

            // One indentation level puts a single tab at the start of the line. The empty Append
            // must neither end the line nor indent b again, so the text is a tab followed by ab.
            Assert.Equal("\tab", builder.ToString());
        }

        [Fact]
        public void AssemblyInitializerQueuesAnAssemblyLoadedLater()
        {
            // The name starts with InitializerProbe so that the filter given to the
            // AssemblyInitializer below accepts it; the GUID makes each run write a new file.
            var path = Path.Combine(Path.GetTempPath(), "InitializerProbe" + Guid.NewGuid().ToString("N") + ".dll");
            // The probe references the common library for the AssemblyInitializer attribute and
            // this test assembly for InitializerProbe.
            var parameters = new CompilerParameters(new[] { typeof(AssemblyInitializer).Assembly.Location, typeof(CollectionsTextTests).Assembly.Location }, path);
            var results = new CSharpCodeProvider().CompileAssemblyFromSource(parameters,
                "[ZALRIVO.Common.AssemblyInitializer] public static class Probe { public static void Initialize() { ZALRIVO.Common.Tests.InitializerProbe.OnInitialize(); } }");
            Assert.Empty(results.Errors);

            using (var workerManager = new WorkerManager("initializer", 1))
            using (var initializer = new AssemblyInitializer(assembly => assembly.GetName().Name.StartsWith("InitializerProbe")))
            {
                initializer.EnableThreadedProcessing(workerManager);
                // The assembly is loaded only after threaded processing was enabled, so Initialize
                // has to be run by the initializer reacting to the load. The test waits up to 10
                // seconds for it and then checks that it ran on a thread other than this one.
                Assembly.LoadFrom(path);

                Assert.True(InitializerProbe.Called.Wait(10000), "Initialize was not called");
                Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, InitializerProbe.ThreadId);
            }
        }
    }

    /// <summary>
    /// Called by the Initialize method of the assembly that AssemblyInitializerQueuesAnAssemblyLoadedLater compiles.
    /// </summary>
    public static class InitializerProbe
    {
        public static readonly ManualResetEventSlim Called = new ManualResetEventSlim();
        public static int ThreadId;

        public static void OnInitialize()
        {
            // ThreadId is written before Called is set, so the test, which reads it only after
            // Wait returns, sees the thread that ran Initialize.
            ThreadId = Thread.CurrentThread.ManagedThreadId;
            Called.Set();
        }
    }
}
