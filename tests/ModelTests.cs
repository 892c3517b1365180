/*
 * Checks the model layer in isolation: how mark calls change a resource's subscription flags, how
 * those flags and the server state decide a sync action, how list sync sets are computed, and how
 * small value types store, compare and report. Most tests build objects directly and assert on
 * return values. The dummy progress test runs on its own thread and pumps a dispatcher frame until
 * the run reports it is finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using System.Xml;
using Dazzle.Model;
using Examples;
using Xunit;

namespace Tests
{
    public class ModelTests
    {
        [Fact]
        public void ResourceSubscriptionMarksAndSyncFollowTheServer()
        {
            var r = new AppResource();
            // Right after a subscription request the state is in transition, so a server state of
            // Subscribed is not reported as out of sync.
            r.MarkRequestedSubscription();
            Assert.Equal(TestSubscriptionState.RequestedSubscription, r.State);
            Assert.True(r.State.IsSubscribing());
            r.ServerState = ServerSubscriptionState.Subscribed;
            Assert.False(r.IsStateOutOfSync());  // in transition: nothing changes

            // MarkSubscriptionSucceeded(true) followed by MarkNotAddingOrRemoving leaves
            // SubscribedAndUpdateSelected, which is ready to update but does not count as
            // installed with no update.
            r.MarkSubscriptionSucceeded(true);
            r.MarkNotAddingOrRemoving();
            Assert.Equal(TestSubscriptionState.SubscribedAndUpdateSelected, r.State);
            Assert.True(r.State.ReadyToUpdate());
            Assert.False(r.State.InstalledAndNoUpdate());
            Assert.False(r.IsStateOutOfSync());

            // The server dropping a subscription that is still held locally is out of sync and
            // resolves to RemoveFromHost.
            r.ServerState = ServerSubscriptionState.NotSubscribed;
            Assert.True(r.IsStateOutOfSync());
            Assert.Equal(SyncAction.RemoveFromHost, SyncLogic.ResolveRequiredSync(r.State, r.ServerState));

            // Once an unsubscription is requested, the pending change wins and sync returns
            // NoChange.
            r.MarkRequestedUnsubscription();
            Assert.Equal(SyncAction.NoChange, SyncLogic.ResolveRequiredSync(r.State, r.ServerState));
            r.MarkSubscriptionFailed();
            r.MarkNotSubscribed();
            Assert.Equal(SubscriptionState.UpdateAvailable, r.State);  // only the subscription flags go
            // The remaining UpdateAvailable against a server that says Subscribed resolves to
            // AddToHost, while LogicallyGot against Revoked is left alone.
            Assert.Equal(SyncAction.AddToHost, SyncLogic.ResolveRequiredSync(r.State, ServerSubscriptionState.Subscribed));
            Assert.Equal(SyncAction.NoChange, SyncLogic.ResolveRequiredSync(SubscriptionState.LogicallyGot, ServerSubscriptionState.Revoked));

            r.State = SubscriptionState.LogicallyGot | SubscriptionState.RequestUpdate | SubscriptionState.RemovedFromProvider;
            // Requesting a subscription with a plugin replaces all three earlier flags with Adding
            // alone.
            r.MarkRequestedSubscriptionWithPlugin();
            Assert.Equal(SubscriptionState.Adding, r.State);
            // Starting from Adding, this call clears Adding and sets NoPlugin, leaving NoPlugin
            // alone.
            r.AdjustFlags(SubscriptionState.NoPlugin, SubscriptionState.Adding | SubscriptionState.NoPlugin);
            Assert.Equal(SubscriptionState.NoPlugin, r.State);
            r.ClearFlag(SubscriptionState.NoPlugin);
            // LogicallyGot with DisabledProvider counts as installed but not
            // installed-and-enabled, and as disabled; it can be unsubscribed but not subscribed.
            r.SetFlag(SubscriptionState.LogicallyGot | SubscriptionState.DisabledProvider);
            Assert.True(r.State.LocallyInstalled());
            Assert.False(r.State.LocallyInstalledAndEnabled());
            Assert.True(r.State.IsDisabled());
            Assert.True(r.State.CanUnsubscribe());
            Assert.False(r.State.CanSubscribe());
            r.MarkSubscriptionSucceededWithNoPlugin();
            Assert.True(r.State.IsSubscribedButNoPlugin());
        }

        [Fact]
        public void SyncLogicDecidesItemListsAndPlaylists()
        {
            var local = new[] { "a", "b", "c" };
            var server = new[] { "b", "d", "e" };
            var backup = new[] { "c", "e" };
            // Worked example: a is only local, so it goes to the server. e is on the server and in
            // the backup but no longer local, so it comes off the server. c is local and in the
            // backup but gone from the server, so it is not re-added.
            Assert.Equal(new[] { "a" }, SyncLogic.GetItemsToAddToServer(local, server, backup));
            Assert.Equal(new[] { "e" }, SyncLogic.GetItemsToRemoveFromServer(local, server, backup));
            // The local add and remove sets are plain differences that ignore the backup: server
            // minus local gives d, e, and local minus server gives a, c.
            Assert.Equal(new[] { "d", "e" }, SyncLogic.GetItemsToAddLocally(local, server));
            Assert.Equal(new[] { "a", "c" }, SyncLogic.GetItemsToRemoveLocally(local, server));
            // The playlist keeps b from both sides, adds local-only a and server-only d, and drops
            // c and e, which are in the backup but missing on one side.
            Assert.Equal(new[] { "b", "a", "d" }, SyncLogic.ResolvePlaylists(local, server, backup));

            var list = new List<string> { "x" };
            // The two-argument form returns a copy, so adding y afterwards doesn't show up in it,
            // and a null list yields an empty result.
            var copy = SyncLogic.ResolvePlaylists(local, list);
            list.Add("y");
            Assert.Equal(new[] { "x" }, copy);
            Assert.Empty(SyncLogic.ResolvePlaylists(local, null));
        }

        [Fact]
        public void ServerSubscriptionStateQueries()
        {
            var s = ServerSubscriptionState.Approved;
            // Approved counts as approved, approved-or-pending, subscribable and unsubscribable,
            // but as neither subscribed nor launchable.
            Assert.True(s.IsApproved() && s.IsApprovedOrPending() && s.IsSubscribable() && s.IsUnsubscribable());
            Assert.False(s.IsSubscribed() || s.IsLaunchable());
            Assert.True(ServerSubscriptionState.Unknown.IsSubscribable());
            Assert.True(ServerSubscriptionState.Pending.IsSubscribedOrPending());
            Assert.True(ServerSubscriptionState.Revoked.IsDeniedOrRevoked());
            Assert.True(ServerSubscriptionState.Denied.IsApprovedPendingDeniedOrRevoked());
            // NotSpecified falls outside the approved, pending, denied or revoked group, and
            // NotSubscribed cannot be unsubscribed.
            Assert.False(ServerSubscriptionState.NotSpecified.IsApprovedPendingDeniedOrRevoked());
            Assert.False(ServerSubscriptionState.NotSubscribed.IsUnsubscribable());
        }

        [Fact]
        public void SubscriptionDataKeepsValuesAndLists()
        {
            var data = new SubscriptionData();
            data.SetValue("one", "1");
            // A null value is still stored as an item, which is why the copy below has three
            // items; reading it and reading an absent key both give null.
            data.SetValue("none", null);
            var source = new List<string> { "a" };
            // SetList copies its input, so adding b afterwards is not seen; GetValue on a list key
            // returns the first element.
            data.SetList("list", source);
            source.Add("b");
            Assert.Equal("1", data.GetValue("one"));
            Assert.Null(data.GetValue("none"));
            Assert.Null(data.GetValue("missing"));
            Assert.Equal(new[] { "a" }, data.GetList("list"));
            Assert.Equal("a", data.GetValue("list"));
            // Setting an existing key again throws ArgumentException instead of replacing the
            // value.
            Assert.Throws<ArgumentException>(() => data.SetValue("one", "2"));

            var copy = new SubscriptionData(data);
            Assert.Equal(3, copy.Items.Count());
            Assert.Equal("1", copy.GetValue("one"));
        }

        [Fact]
        public void CommsErrorFlagsAndSite()
        {
            var provider = new AppProvider("store", "http://127.0.0.1/");
            var creds = new CommsError(provider, "m", CredentialsFailure.BadCredentials);
            // Site is set when the first argument is an AppProvider; the string below leaves it
            // null.
            Assert.Same(provider, creds.Site);
            // BadCredentials asks to update credentials and retry, while Cancelled only marks the
            // error as cancelled.
            Assert.True(creds.UpdateCredentialsAndRetry);
            Assert.False(creds.WasCancelled);

            var cancelled = new CommsError("not a provider", "m", CredentialsFailure.Cancelled);
            Assert.Null(cancelled.Site);
            Assert.True(cancelled.WasCancelled);
            Assert.False(cancelled.UpdateCredentialsAndRetry);

            // Each overload sets one flag: true as the third argument marks a certificate error,
            // true before the CredentialsFailure marks the session limit, a trailing true marks
            // could-not-contact-store, and a string third argument becomes ErrorId.
            Assert.True(new CommsError(null, "m", true).WasCertificateError);
            Assert.True(new CommsError(null, "m", true, CredentialsFailure.None).IsSessionLimitExceeded);
            Assert.True(new CommsError(null, "m", CredentialsFailure.None, null, true).ShowAsCouldNotContactStore);
            Assert.Equal("E1", new CommsError(null, "m", "E1").ErrorId);
        }

        [Fact]
        public void FileExtensionsAndTypesCompare()
        {
            // FileExtension adds a missing leading dot and compares case-sensitively, so .DOC and
            // .doc differ; an empty name stays empty, with no dot added.
            Assert.Equal(".doc", new FileExtension("doc").Name);
            Assert.Equal(new FileExtension(".doc"), new FileExtension("doc"));
            Assert.NotEqual(new FileExtension(".DOC"), new FileExtension(".doc"));
            Assert.Equal("", new FileExtension("").Name);

            // Two FileTypes with the same first argument are equal and hash alike even when the
            // other arguments differ; an all-null FileType hashes to 0.
            var a = new FileType("Word", "one", "/p");
            var b = new FileType("Word", "two", null);
            Assert.True(a.Equals(b));
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            Assert.False(a.Equals(new FileType("Excel", "one", "/p")));
            Assert.Equal(0, new FileType(null, null, null).GetHashCode());
        }

        [Fact]
        public void NullProgressInfoDumpsItself()
        {
            var doc = new XmlDocument();
            var root = doc.AppendChild(doc.CreateElement("Dump")) as XmlElement;
            // Appends a single element named NullProgressInfo with Job None, InProgress False and
            // no children.
            NullProgressInfo.Singleton.DbDumpChild(root, "");
            var e = (XmlElement)root.FirstChild;
            Assert.Equal("NullProgressInfo", e.Name);
            Assert.Equal("None", e.GetAttribute("Job"));
            Assert.Equal("False", e.GetAttribute("InProgress"));
            Assert.False(e.HasChildNodes);
        }

        [Fact]
        public void DummyProgressInfoRunsToOneHundredOnTheDispatcher()
        {
            // The lists are filled on the worker thread and read only after Join returns.
            var seen = new List<string>();
            var percentages = new List<double>();
            var thread = new Thread(() =>
            {
                var info = DummyProgressInfo.Singleton;
                // The handler ends the frame once a Percentage change finds InProgress false, so
                // PushFrame pumps the dispatcher until the run finishes.
                var frame = new DispatcherFrame();
                info.PropertyChanged += (s, e) =>
                {
                    seen.Add(e.PropertyName);
                    if (e.PropertyName == "Percentage")
                    {
                        percentages.Add(info.Percentage);
                        if (!info.InProgress)
                        {
                            frame.Continue = false;
                        }
                    }
                };
                info.Run();
                Dispatcher.PushFrame(frame);
            });
            thread.Start();
            Assert.True(thread.Join(20000));
            // Percentage is reported 21 times, from 1 up to 100, and InProgress changes twice
            // during the run.
            Assert.Equal(1, percentages.First());
            Assert.Equal(100, percentages.Last());
            Assert.Equal(21, percentages.Count);
            Assert.Equal(2, seen.Count(n => n == "InProgress"));
        }

        [Fact]
        public void EnumRulesAndExceptionMessages()
        {
            Assert.False(ProgressErrorType.None.IsError());
            Assert.True(ProgressErrorType.Temporary.IsError());
            Assert.False(UserIntent.LogoffTimer.IsForeground());
            Assert.False(UserIntent.Background.IsForeground());
            Assert.True(UserIntent.Launch.IsForeground());

            var retry = new RetryException { retrySpan = TimeSpan.FromSeconds(2), retryKey = "k" };
            // Message combines the span in TimeSpan's default format with the key.
            Assert.Equal("RetryException retrySpan=00:00:02, retryKey=k", retry.Message);
        }

        [Fact]
        public void CurrentDispatcherWrapperChecksItsThread()
        {
            var wrapper = CurrentDispatcherWrapper.Instance;
            // CheckAccess is true exactly when it is called on the wrapper's Thread; from a new
            // thread it is false.
            Assert.Equal(wrapper.Thread == Thread.CurrentThread, wrapper.CheckAccess());
            bool other = true;
            var t = new Thread(() => other = wrapper.CheckAccess());
            t.Start();
            t.Join();
            Assert.False(other);
        }
    }
}
