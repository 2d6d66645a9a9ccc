using System;
using System.Collections;
using K3CloudAssistant.Common;

namespace K3CloudAssistant.Example
{
    /// <summary>
    /// A caller's part: list this machine's network addresses as the assistant sees them.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            foreach (Hashtable tInfo in CLanScanHelper.GetLocalNetInfo())
            {
                foreach (DictionaryEntry tEntry in tInfo)
                {
                    Console.WriteLine("{0}: {1}", tEntry.Key, tEntry.Value);
                }
            }
        }
    }
}
