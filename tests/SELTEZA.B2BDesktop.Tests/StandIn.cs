using SELTEZA.B2BDesktop.Infrastructure;
using SELTEZA.B2BDesktop.Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SELTEZA.B2BDesktop.Tests
{
    /// <summary>
    /// One listener for the whole run, with mutable shared state, which is why test parallelization
    /// is disabled.
    /// </summary>
    internal static class StandIn
    {
        // The panel and the company site in one, where App.config points PanelBaseUrl.
        public static readonly StandInServer Server = new StandInServer(AppConstants.PanelBaseUrl);
    }
}
