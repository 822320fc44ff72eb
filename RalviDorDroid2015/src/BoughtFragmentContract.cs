/*
 * Carries the online-shops flag and the preloaded first page that BoughtWhereFragment lists and
 * pages from.
 */
using System.Collections.Generic;
using RalviDor.Core;

namespace RalviDor.Droid2015
{
    public class BoughtFragmentContract
    {
        public bool OnlineShops { get; set; }

        public IEnumerable<AuthenticateLocationModel> FirstPageItems { get; set; }
    }
}
