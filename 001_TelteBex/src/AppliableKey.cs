/*
 * Splits a line on tabs, spaces or full-width spaces; the first two tokens become key1 and key2,
 * and absent ones stay null.
 */
using System;

namespace TelteBex {
    public class AppliableKey {
        public string key1 { get; set; }
        public string key2 { get; set; }
        public AppliableKey(string line) {
            string[] splt = line.Trim().Split(new char[] { '\t', ' ', '　' }, StringSplitOptions.RemoveEmptyEntries);
            if (splt.Length >= 1)
                key1 = splt[0].Trim();
            if (splt.Length > 1)
                key2 = splt[1].Trim();
        }
    }
}
