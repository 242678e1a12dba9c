/*
 * Groups launcher items under a named page, starting with an empty list.
 */
using System.Collections.Generic;

namespace ManaRing.Models
{
    public class LauncherPage
    {
        public string Name { get; set; }

        public List<LauncherItem> Items { get; set; } = new List<LauncherItem>();
    }
}
