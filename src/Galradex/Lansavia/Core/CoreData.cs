/*
 * Keeps one process-wide user identifier in a static property that anyone can read or set.
 */
using System;

namespace Galradex.Lansavia.Core {
    public static class CoreData  {
        public static String UserId { get; set; }
    }
}
