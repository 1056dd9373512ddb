using Communication.Interfaces;
using Communication.Server.HTTP;
using Xunit;

namespace DRATAVELHostProgram.Tests.Communication
{
    /// <summary>
    /// A web session's life cycle through the project's session manager and session layers:
    /// created blank, persisted to ready by its first item, upgraded to an authenticated user and
    /// downgraded again.
    /// </summary>
    public class WebSessionTests
    {
        private class Manager : BasicWebSessionManager
        {
            protected override IWebBrowserSession CreateSession(byte[] id) => new BasicWebSession(this, id);
        }

        [Fact]
        public void SessionLivesThroughUpgradeAndDowngrade()
        {
            using (var manager = new Manager())
            {
                var session = manager.CreateAnonymous(null);
                Assert.False(session.IsActive);

                session.SetItem("color", "blue");
                Assert.True(session.IsActive);
                Assert.Equal("blue", session.GetItem("color"));
                Assert.Same(session, manager.Lookup(session.ID));

                session.Upgrade("alice", new SessionAuthenticationData { UPN = "alice@example.org" });
                Assert.Equal("alice@example.org", session.UPN);
                Assert.False(session.IsAnonymous);

                session.Downgrade();
                Assert.True(session.IsAnonymous);
                Assert.Null(session.UPN);
                Assert.Null(session.GetItem("color"));
            }
        }
    }
}
