/*
 * Measures elapsed time of code sections with a high-resolution counter and prints totals in
 * seconds to the console. HiResTimer supplies ticks and ticks per second, using the Windows
 * performance counter when it is usable and Environment.TickCount in milliseconds otherwise.
 * PerformanceTest keeps two result tables per object, one keyed by numeric id and one by name,
 * each mapping a test to a PerformanceTestData whose Time accumulates ticks across Start/End
 * pairs. Static methods act on a shared singleton or on a passed object, and Push/Pop save and
 * restore the tables so a nested section gets fresh results that Pop can print and discard.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ZALRIVO.Common.Diagnostics
{
    /// <summary>
    /// Per-test record: StartTime holds the timer value at the latest Start, Time the ticks summed
    /// over every completed Start/End pair, and Measuring is true between a Start and its End.
    /// </summary>
    class PerformanceTestData
    {
        #region Interface

        public bool Measuring
        {
            get;
            set;
        }

        public long StartTime
        {
            get;
            set;
        }

        public long Time
        {
            get;
            set;
        }

        #endregion

        #region Initialization

        public PerformanceTestData()
        { 
        }

        #endregion
    }

    /// <summary>
    /// Supplies a tick Value and its Frequency in ticks per second, so a difference of two Values
    /// divided by Frequency gives seconds on either clock source.
    /// </summary>
    class HiResTimer
    {
        #region P/Invoke

        private static class NativeMethods
        {
            private const String LIB = "Kernel32.dll";

            /// <summary>
            /// Both imports return nonzero on success and write their result through the ref
            /// argument.
            /// </summary>
            [DllImport(LIB, EntryPoint = "QueryPerformanceCounter")]
            public static extern int QueryPerformanceCounter(ref long count);

            [DllImport(LIB, EntryPoint = "QueryPerformanceFrequency")]
            public static extern int QueryPerformanceFrequency(ref long frequency);
        }

        #endregion

        #region Fields

        /// <summary>
        /// True only when QueryPerformanceFrequency succeeded with a frequency other than 1000;
        /// Value reads the performance counter only then.
        /// </summary>
        private readonly bool isPerfCounterSupported;
        private readonly long frequency;

        #endregion

        #region Initialization

        public HiResTimer()
        {
            // Choose highest possible resolution
            if ((NativeMethods.QueryPerformanceFrequency(ref frequency) != 0)
                    && (frequency != 1000))
            {
                isPerfCounterSupported = true;
            }
            else
            {
                // A failed query or a frequency of exactly 1000 leads here; Value then uses
                // TickCount, whose millisecond unit matches this frequency of 1000.
                frequency = 1000;
            }
        }

        #endregion

        #region Interface

        public long Frequency
        {
            get
            {
                return frequency;
            }
        }

        public long Value
        {
            get
            {
                if (isPerfCounterSupported)
                {
                    long value = 0;
                    NativeMethods.QueryPerformanceCounter(ref value);
                    return value;
                }

                // Milliseconds since system start, matching the fallback frequency of 1000.
                return Environment.TickCount;
            }
        }

        #endregion
    }

    public class PerformanceTest
    {
        #region Fields

        /// <summary>
        /// Each object has its own timer, and Print divides by that timer's Frequency.
        /// </summary>
        private readonly HiResTimer timer = new HiResTimer();

        /// <summary>
        /// Saved tables of outer sections; Push and Pop always push and pop both stacks together,
        /// so their depths stay equal.
        /// </summary>
        private readonly Stack<Dictionary<uint, PerformanceTestData>> resultsStack = new Stack<Dictionary<uint, PerformanceTestData>>();
        private readonly Stack<Dictionary<string, PerformanceTestData>> namedResultsStack = new Stack<Dictionary<string, PerformanceTestData>>();

        /// <summary>
        /// Current id-keyed and name-keyed tables; Start, End, Print and Reset work only on these,
        /// never on the stacked tables.
        /// </summary>
        private Dictionary<uint, PerformanceTestData> results;

        private Dictionary<string, PerformanceTestData> namedResults;

        #endregion

        #region Interface

        public static PerformanceTest Instance
        {
            get
            {
                return instance;
            }
        }

        #region Push/Pop

        /// <summary>
        /// Saves the singleton's current tables and starts a nested section with empty ones; a Pop
        /// without an earlier Push throws InvalidOperationException from Stack.Pop.
        /// </summary>
        public static void Push()
        {
            // Push lists
            instance.resultsStack.Push(instance.results);
            instance.namedResultsStack.Push(instance.namedResults);

            // Reset
            instance.results = new Dictionary<uint, PerformanceTestData>();
            instance.namedResults = new Dictionary<string, PerformanceTestData>();
        }

        public static void Push(PerformanceTest subInstance)
        {
            // Push lists
            subInstance.resultsStack.Push(subInstance.results);
            subInstance.namedResultsStack.Push(subInstance.namedResults);

            // Reset
            subInstance.results = new Dictionary<uint, PerformanceTestData>();
            subInstance.namedResults = new Dictionary<string, PerformanceTestData>();
        }

        /// <summary>
        /// Prints the nested section first, while it is still current, then restores the outer
        /// tables, discarding the nested results. Example: Push, Start(1), End(1), Pop(true) prints
        /// id 1, and the outer tables come back without it.
        /// </summary>
        public static void Pop(bool print)
        {
            if (print)
            {
                Print();
            }

            // Pop lists
            instance.results = instance.resultsStack.Pop();
            instance.namedResults = instance.namedResultsStack.Pop();
        }

        public static void Pop(PerformanceTest subInstance, bool print)
        {
            if (print)
            {
                Print(subInstance);
            }

            // Pop lists
            subInstance.results = subInstance.resultsStack.Pop();
            subInstance.namedResults = subInstance.namedResultsStack.Pop();
        }

        #endregion

        /// <summary>
        /// Replaces both singleton tables with empty ones, dropping every result at the current
        /// level; stacked outer tables are kept.
        /// </summary>
        public static void Reset()
        {
            // Reset
            lock (instance.results)
            {
                instance.results = new Dictionary<uint, PerformanceTestData>();
                instance.namedResults = new Dictionary<string, PerformanceTestData>();
            }
        }

        public static void Reset(PerformanceTest subInstance)
        {
            lock (subInstance.results)
            {
                subInstance.results = new Dictionary<uint, PerformanceTestData>();
                subInstance.namedResults = new Dictionary<string, PerformanceTestData>();
            }
        }

        #region Identified tests

        /// <summary>
        /// Creates the entry on first use, otherwise restarts it; Time is kept, so repeated
        /// Start/End pairs on one id add up. Example: Start at 100 and End at 160 give Time 60;
        /// Start at 200 and End at 230 raise it to 90.
        /// </summary>
        public static void Start(uint testId)
        {
            lock (instance.results)
            {
                // If entry exists then get it
                PerformanceTestData data;
                if (instance.results.TryGetValue(testId, out data))
                {
                    // Start measuring
                    data.StartTime = instance.timer.Value;
                    data.Measuring = true;
                }
                else
                {
                    // Else entry doesn't exist so add new entry
                    PerformanceTestData newData = new PerformanceTestData();

                    // Start measuring
                    newData.StartTime = instance.timer.Value;
                    newData.Measuring = true;

                    // Add data to table
                    instance.results.Add(testId, newData);
                }
            }
        }

        /// <summary>
        /// Same as Start(uint), but on the given object's id table and with its timer.
        /// </summary>
        public static void Start(PerformanceTest subInstance, uint testId)
        {
            lock (subInstance.results)
            {
                // If entry exists then get it
                PerformanceTestData data;
                if (subInstance.results.TryGetValue(testId, out data))
                {
                    // Start measuring
                    data.StartTime = subInstance.timer.Value;
                    data.Measuring = true;
                }
                else
                {
                    // Else entry doesn't exist so add new entry
                    PerformanceTestData newData = new PerformanceTestData();

                    // Start measuring
                    newData.StartTime = subInstance.timer.Value;
                    newData.Measuring = true;

                    // Add data to table
                    subInstance.results.Add(testId, newData);
                }
            }
        }

        /// <summary>
        /// Adds the ticks since the latest Start to Time. A missing id makes the indexer throw
        /// KeyNotFoundException, which the empty catch swallows, so End without a Start has no
        /// effect.
        /// </summary>
        public static void End(uint testId)
        {
            try
            {
                lock (instance.results)
                {
                    // Retrieve data
                    PerformanceTestData data = instance.results[testId];

                    // Stop measuring
                    data.Time += instance.timer.Value - data.StartTime;
                    data.Measuring = false;
                }
            }
            catch
            {
                // Silent
            }
        }

        public static void End(PerformanceTest subInstance, uint testId)
        {
            try
            {
                lock (subInstance.results)
                {
                    // Retrieve data
                    PerformanceTestData data = subInstance.results[testId];

                    // Stop measuring
                    data.Time += subInstance.timer.Value - data.StartTime;
                    data.Measuring = false;
                }
            }
            catch
            {
                // Silent
            }
        }

        #endregion

        #region String tests

        /// <summary>
        /// Null or empty names are ignored; otherwise works like Start(uint) on the name-keyed
        /// table.
        /// </summary>
        public static void Start(string testName)
        {
            if (!string.IsNullOrEmpty(testName))
            {
                lock (instance.namedResults)
                {
                    // If entry exists then get it
                    PerformanceTestData data;
                    if (instance.namedResults.TryGetValue(testName, out data))
                    {
                        // Start measuring
                        data.StartTime = instance.timer.Value;
                        data.Measuring = true;
                    }
                    else
                    {
                        // Else entry doesn't exist so add new entry
                        PerformanceTestData newData = new PerformanceTestData();

                        // Start measuring
                        newData.StartTime = instance.timer.Value;
                        newData.Measuring = true;

                        // Add data to table
                        instance.namedResults.Add(testName, newData);
                    }
                }
            }
        }

        /// <summary>
        /// The parameter named instance hides the static singleton field, so every access here
        /// reaches the passed object.
        /// </summary>
        public static void Start(PerformanceTest instance, string testName)
        {
            if (!string.IsNullOrEmpty(testName))
            {
                lock (instance.namedResults)
                {
                    // If entry exists then get it
                    PerformanceTestData data;
                    if (instance.namedResults.TryGetValue(testName, out data))
                    {
                        // Start measuring
                        data.StartTime = instance.timer.Value;
                        data.Measuring = true;
                    }
                    else
                    {
                        // Else entry doesn't exist so add new entry
                        PerformanceTestData newData = new PerformanceTestData();

                        // Start measuring
                        newData.StartTime = instance.timer.Value;
                        newData.Measuring = true;

                        // Add data to table
                        instance.namedResults.Add(testName, newData);
                    }
                }
            }
        }

        /// <summary>
        /// Null or empty names are skipped before locking; an unknown name is swallowed like a
        /// missing id in End(uint).
        /// </summary>
        public static void End(string testName)
        {
            if (!string.IsNullOrEmpty(testName))
            {
                try
                {
                    lock (instance.namedResults)
                    {
                        // Retrieve data
                        PerformanceTestData data = instance.namedResults[testName];

                        // Stop measuring
                        data.Time += instance.timer.Value - data.StartTime;
                        data.Measuring = false;
                    }
                }
                catch
                {
                    // Silent
                }
            }
        }

        public static void End(PerformanceTest instance, string testName)
        {
            if (!string.IsNullOrEmpty(testName))
            {
                try
                {
                    lock (instance.namedResults)
                    {
                        // Retrieve data
                        PerformanceTestData data = instance.namedResults[testName];

                        // Stop measuring
                        data.Time += instance.timer.Value - data.StartTime;
                        data.Measuring = false;
                    }
                }
                catch
                {
                    // Silent
                }
            }
        }

        #endregion

        #region Print

        /// <summary>
        /// Prints each test as key and seconds with six decimals, numeric ids first, then names.
        /// Example: Time 2,500,000 at Frequency 10,000,000 prints "7: 0.250000" for id 7. A test
        /// still running shows only its completed intervals, since Time grows only in End.
        /// </summary>
        public static void Print()
        {
            lock (instance.results)
            {
                foreach (KeyValuePair<uint, PerformanceTestData> data in instance.results)
                {
                    // The cast to double keeps the fraction; integer division would turn any
                    // result under a second into 0.
                    double time = (double)data.Value.Time / instance.timer.Frequency;
                    Console.WriteLine("{0}: {1:0.000000}", data.Key, time);
                }
            }

            lock (instance.namedResults)
            {
                foreach (KeyValuePair<string, PerformanceTestData> data in instance.namedResults)
                {
                    double time = (double)data.Value.Time / instance.timer.Frequency;
                    Console.WriteLine("{0}: {1:0.000000}", data.Key, time);
                }
            }
        }

        /// <summary>
        /// Same output for the given object's current tables, using its own timer frequency.
        /// </summary>
        public static void Print(PerformanceTest instance)
        {
            lock (instance.results)
            {
                foreach (KeyValuePair<uint, PerformanceTestData> data in instance.results)
                {
                    double time = (double)data.Value.Time / instance.timer.Frequency;
                    Console.WriteLine("{0}: {1:0.000000}", data.Key, time);
                }
            }

            lock (instance.namedResults)
            {
                foreach (KeyValuePair<string, PerformanceTestData> data in instance.namedResults)
                {
                    double time = (double)data.Value.Time / instance.timer.Frequency;
                    Console.WriteLine("{0}: {1:0.000000}", data.Key, time);
                }
            }
        }

        #endregion

        #endregion

        #region Initialization

        /// <summary>
        /// The shared object used by every static overload without a PerformanceTest argument,
        /// created once when the type is initialized.
        /// </summary>
        private static readonly PerformanceTest instance = new PerformanceTest();

        /// <summary>
        /// Starts with empty tables and empty stacks, so the first Pop without a Push throws.
        /// </summary>
        public PerformanceTest()
        {
            results = new Dictionary<uint, PerformanceTestData>();
            namedResults = new Dictionary<string, PerformanceTestData>();
        }

        #endregion
    }
}
