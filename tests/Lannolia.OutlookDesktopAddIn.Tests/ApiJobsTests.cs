/*
 * Most tests sign in through the shared fixture, then use the add-in's logic service and view
 * models, resolved from the fixture's service locator, against the fixture's in-process server.
 * They check both the service's answers and the session the add-in keeps. All classes in the
 * "AddIn" collection share one fixture, one host and one server. So any test that changes the
 * server's address, running state or tokens, or the service's organisation, puts it back in a
 * finally block or a later step. The session is reached by reflection on an internal type:
 * CurrentSession reads its static property and StoredSession calls its static GetSession, so a
 * test can check both copies after a logout.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using GalaSoft.MvvmLight.Messaging;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Enums;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Errors;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.MvvmLightMessages;
using Lannolia.OutlookDesktopAddIn.Properties;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.ViewModel;
using Xunit;

namespace Lannolia.OutlookDesktopAddIn.Tests
{
    /// <summary>
    /// Sign-in, session and start-data jobs (J13-J20, J36, J37) through the add-in's services and view models,
    /// against the server replacement the fixture starts.
    /// </summary>
    [Collection("AddIn")]
    public class ApiJobsTests
    {
        /// <summary>
        /// The single fixture xUnit hands to every class in the collection; anything changed
        /// through it is seen by the tests that run after.
        /// </summary>
        private readonly AddInFixture _fixture;

        /// <summary>
        /// xUnit builds a new instance of this class for each test but passes the same fixture
        /// every time.
        /// </summary>
        public ApiJobsTests(AddInFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Resolved afresh on each use instead of held in a field, so it follows whatever
        /// ServiceLocator.Current is at that moment, including after a restart.
        /// </summary>
        private ILannoliaApiLogicService Logic => _fixture.Resolve<ILannoliaApiLogicService>();

        // The add-in keeps its session in the internal SessionRepository: in memory, and in Session.xml.
        private static readonly Type SessionRepository = typeof(ISessionRepository).Assembly.GetType("Lannolia.OutlookDesktopAddIn.Services.Implementations.SessionRepository");

        /// <summary>
        /// GetValue(null) reads a static property; the cast passes a null value through, so callers
        /// that may see no session use ?. on the result.
        /// </summary>
        private static Session CurrentSession => (Session)SessionRepository.GetProperty("CurrentSession").GetValue(null);

        /// <summary>
        /// Invoke(null, null) calls the static, parameterless GetSession; the result can be null
        /// after a logout, which is why the tests read it with ?. .
        /// </summary>
        private static Session StoredSession => (Session)SessionRepository.GetMethod("GetSession").Invoke(null, null);

        [Fact]
        public async Task OrganisationCheckAndEnvironment()
        {
            // The organisation may come alone or followed by an environment: "staging" passes with
            // a known organisation, while an unknown organisation, or a known one with the unknown
            // environment "qa", fails.
            Assert.True(await Logic.ValidateOrganization(new[] { "acme" }));
            Assert.True(await Logic.ValidateOrganization(new[] { "acme", "staging" }));
            Assert.False(await Logic.ValidateOrganization(new[] { "nobody" }));
            Assert.False(await Logic.ValidateOrganization(new[] { "acme", "qa" }));

            // The fixture sets only the organisation before SetEnvironment, and that yields the
            // "production" environment in the settings.
            await _fixture.SignInAsync();
            Assert.Equal("production", Settings.Default.Environment);
            Assert.True(await Logic.ApiService.CheckNetworkConnectivityAsync());
        }

        /// <summary>
        /// A new user's sign-in is refused without the organisation's e-mail sharing licence: no session is stored, and
        /// when the login window closes the banner says why until it is closed; a cancelled sign-in says it did not happen.
        /// </summary>
        [Fact]
        public async Task ASignInWithoutTheEmailSharingLicenceIsRefused()
        {
            // Resolved before any close message is sent, so the view model exists to react to both
            // messages below.
            var view = _fixture.Resolve<OrganizationViewModel>();
            // Clears any session left by an earlier test; otherwise IsLoggedIn could be true
            // whatever the licence check decides.
            Logic.LogOut();

            // Login with the redirect address takes the login window's full path, including the
            // licence check that the fixture's SignInAsync leaves out; the server's data for this
            // organisation makes that check fail.
            await _fixture.Resolve<LoginViewModel>().Login(await _fixture.SignInRedirectAsync());

            Assert.False(Logic.IsLoggedIn);
            Assert.Null(StoredSession?.AccessToken);
            // Even with the AccessApproved reason, the banner shows the licence error, because no
            // session came out of the refused sign-in.
            Messenger.Default.Send(new LoginFormAlreadyClosedMessage { CloseReason = CloseLoginFormReason.AccessApproved });
            Assert.IsType<NoEmailSharingLicenseErrorMessage>(view.ErrorMessage);
            Assert.True(view.IsErrorMessageVisible);
            view.CloseErrorCommand.Execute(null);
            Assert.False(view.IsErrorMessageVisible);

            // A cancelled login replaces the licence error with the not-logged-in message on the
            // same view model.
            Messenger.Default.Send(new LoginFormAlreadyClosedMessage { CloseReason = CloseLoginFormReason.CancelLogin });
            Assert.IsType<UserNotLoggedInErrorMessage>(view.ErrorMessage);
        }

        /// <summary>J01: Outlook started while the server does not answer keeps the stored session for when it answers again.</summary>
        [Fact]
        public async Task AStartWithoutTheServerKeepsTheStoredSession()
        {
            await _fixture.SignInAsync();
            // Port 0 lets the system pick a free port; the listener is stopped straight away, so
            // the address built from it has nothing listening.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var nothingListens = $"http://localhost:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();

            _fixture.Restart(nothingListens);
            try
            {
                // The stored session alone keeps the add-in logged in, though the new host cannot
                // reach any server.
                Assert.True(Logic.IsLoggedIn);
                Assert.NotNull(StoredSession?.RefreshToken);
            }
            finally
            {
                // Restarting with no address goes back to Server.Url; this runs in finally so
                // later tests get a working host even when an assertion fails.
                _fixture.Restart();
            }
        }

        [Fact]
        public async Task SignInWithAnApiKeyAndSignOut()
        {
            await _fixture.SignInAsync();
            Logic.LogOut();
            Assert.False(Logic.IsLoggedIn);
            // LogOut clears the stored copy of the session too, not only the one in memory.
            Assert.Null(StoredSession?.AccessToken);

            // Set as SignInRedirectAsync sets them, so that RedirectUri and the environment match
            // the organisation before the login address is built.
            Logic.Organization = AddInFixture.Organization;
            Logic.SetEnvironment();
            // An API-key redirect carries the key, a user name and a service URL in the query in
            // place of an authorization code; the %40 and %2F are percent-encoded '@' and '/',
            // which ExtractLoginCredentials has to decode.
            await Logic.LoginAsync(new Uri(Logic.RedirectUri + "?apiKey=acme-api-key-0001&salesforce_username=alex%40acme.example&serviceUrl=https%3A%2F%2Fcrm.example").ExtractLoginCredentials());

            Assert.True(Logic.IsLoggedIn);
            // The e-mail comes from the server's user record and differs from the user name in the
            // query, so this checks a real server call made with the new session.
            Assert.Equal("alex.sales@acme.example", (await Logic.GetUserModel()).Email);
            Assert.NotNull(StoredSession?.RefreshToken);
        }

        [Fact]
        public async Task A401IsRefreshedAndRetriedOnceAndAFailedRefreshLogsOut()
        {
            await _fixture.SignInAsync();
            var oldToken = CurrentSession.AccessToken;

            // Only access tokens are revoked: the next call gets a 401, the service refreshes with
            // the refresh token and retries once. So GetThemes still returns both themes, and the
            // session now holds a new access token.
            _fixture.Server.RevokeAccessTokens();
            Assert.Equal(2, (await Logic.GetThemes()).Count);
            Assert.NotEqual(oldToken, CurrentSession.AccessToken);
            Assert.True(Logic.IsLoggedIn);

            // With refresh tokens revoked too, the refresh itself fails: GetThemes gives null, and
            // the service logs out and clears the stored session.
            _fixture.Server.RevokeAccessTokens(alsoRefreshTokens: true);
            Assert.Null(await Logic.GetThemes());
            Assert.False(Logic.IsLoggedIn);
            Assert.Null(StoredSession?.AccessToken);
        }

        /// <summary>When users/me gives nothing, the pane's start asks again only while the user is logged in and the start is not cancelled, three times at most.</summary>
        [Fact]
        public async Task PaneStartStopsAskingForTheUserWhenCancelledOrLoggedOut()
        {
            await _fixture.SignInAsync();
            // An organisation the server does not know makes the user request give nothing, so the
            // pane's start takes its asking-again path.
            Logic.Organization = "nobody";
            try
            {
                // An already cancelled token must end the start without more asking; with no token
                // the start must still end, after its limited number of tries.
                await StartPaneAsync(new CancellationToken(true));
                await StartPaneAsync(CancellationToken.None);
            }
            finally
            {
                // Put back in finally, since the logic service is shared with every later test.
                Logic.Organization = AddInFixture.Organization;
            }

            // With every token revoked, the refresh fails while the start is asking for the user,
            // which logs out and must end the start as well.
            _fixture.Server.RevokeAccessTokens(alsoRefreshTokens: true);
            await StartPaneAsync(CancellationToken.None);
            Assert.False(Logic.IsLoggedIn);
        }

        private async Task StartPaneAsync(CancellationToken token)
        {
            // A child scope gives this start its own MainViewModel, as a mail window would get,
            // and disposes it when the start is done.
            using (var scope = _fixture.Resolve<ILifetimeScope>().BeginLifetimeScope())
            {
                var start = scope.Resolve<MainViewModel>().Initialize(token);
                // WhenAny returns whichever task ends first; requiring the start itself turns a
                // start that never stops asking into a failure after 30 seconds instead of a hung
                // run.
                Assert.Same(start, await Task.WhenAny(start, Task.Delay(30000)));
            }
        }

        [Fact]
        public async Task PrivacyConsentIsStoredOnTheServer()
        {
            await _fixture.SignInAsync();
            // The flag is set straight in the server's store, so the next user request reports
            // that consent is needed.
            _fixture.Server.Store.User.ConsentRequired = true;
            Assert.True((await Logic.GetUserModel()).ConsentRequired);

            await Logic.GiveConsentForPrivateData();

            // Checked both in the store and through a fresh user request, so the call must have
            // changed the server and not only a copy kept by the add-in.
            Assert.False(_fixture.Server.Store.User.ConsentRequired);
            Assert.False((await Logic.GetUserModel()).ConsentRequired);
        }

        [Fact]
        public async Task MainViewStartDataAndTheNewVersionBanner()
        {
            await _fixture.SignInAsync();

            var user = await Logic.GetUserModel();
            Assert.Equal("201", user.UserId);
            Assert.Equal("701", user.MyUploadsCollectionId);
            // The session holds the same user id the user request returns.
            Assert.Equal("201", CurrentSession.UserId);

            var algorithms = await Logic.GetSearchAlgorithm();
            Assert.False(string.IsNullOrEmpty(algorithms.SelectedAlgorithm));
            // The chosen search algorithm is kept in the session as well as returned.
            Assert.Equal(algorithms.SelectedAlgorithm, CurrentSession.SearchAlgorithm);

            var organisation = await Logic.GetOrganizationModelAsync();
            Assert.Equal(organisation.Id, Logic.OrganizationId);

            var themes = await Logic.GetThemes();
            // Titles are sorted before comparing, so the test does not depend on the order the
            // server lists themes in.
            Assert.Equal(new[] { "Acme", "Acme dark" }, themes.Select(t => t.Title).OrderBy(t => t));
            Assert.Single(themes, t => t.IsDefault);
            // LoadImage returns the path of the downloaded copy on disk, so File.Exists checks
            // that the logo really was saved.
            Assert.True(File.Exists(await Logic.LoadImage(themes.First(t => t.IsDefault).LogoAssetDownloadLink)));

            var chooser = _fixture.Resolve<IChangeThemeViewModel>();
            await chooser.InitializeThemes();
            Assert.Equal("Acme", chooser.SelectedTheme.Title);
            // Choosing a theme stores its id ("802" for "Acme dark") as the last theme; the next
            // InitializeThemes then prefers it over the server's default.
            chooser.SelectTheme("Acme dark");
            Assert.Equal("802", _fixture.Resolve<ILannoliaDataRepository>().GetLastThemeId());
            await chooser.InitializeThemes();
            Assert.Equal("Acme dark", chooser.SelectedTheme.Title);
            // Puts the default theme back for the tests that share the repository.
            chooser.SelectTheme("Acme");

            var released = await Logic.GetAvailablePluginVersionAsync();
            Assert.Equal("1.4.0.0", released.Version);
            var banner = _fixture.Resolve<INewVersionCheckViewModel>();
            await banner.Initialize();
            var installed = _fixture.Resolve<IAssemblyVersionService>().GetCurrentVersion();
            // The banner's flag must equal the comparison of the released version with the
            // installed one, so the test holds whatever version is installed.
            Assert.Equal(new Version(released.Version) > installed, ((NewVersionCheckViewModel)banner).IsNewVersionAvailable);
        }

        [Fact]
        public async Task ConnectivityGoneServesTheCacheAndRestoredRaisesItsEvent()
        {
            await _fixture.SignInAsync();
            // Kept in a local so the handlers are added to, and later removed from, this same
            // service object.
            var api = Logic.ApiService;
            // These online calls fill the cache that the offline part reads from: themes, the
            // collection list, the first page of three for 702 and 703, and two assets.
            var online = await Logic.GetThemes();
            Assert.Equal(2, online.Count);
            var collections = (await Logic.GetMyCollectionsAsync(CancellationToken.None)).Select(c => c.Id).ToList();
            var pitch = (await Logic.GetCollectionAssetsAsync("702", CancellationToken.None, new PagingParam(0u, 3u))).Select(i => i.Id).ToList();
            await Logic.GetCollectionAssetsAsync("703", CancellationToken.None, new PagingParam(0u, 3u));
            await Logic.GetAsset("1001");
            await Logic.GetAsset("1003");

            var gone = 0;
            var restored = 0;
            EventHandler onGone = (s, e) => gone++;
            EventHandler onRestored = (s, e) => restored++;
            api.NetworkConnectivityGone += onGone;
            api.NetworkConnectivityRestored += onRestored;
            try
            {
                // With the server stopped, the next request cannot connect and the service
                // switches to its cached answers.
                _fixture.Server.Stop();
                var offline = await Logic.GetThemes();
                Assert.False(api.IsNetworkConnectivityAvailable);
                // The gone event is raised once on the switch, not once for each failed request.
                Assert.Equal(1, gone);
                Assert.Equal(online.Select(t => t.Id), offline.Select(t => t.Id));

                // The cache keeps each collection page, collection and asset apart; what was never loaded is not there.
                Assert.Equal(collections, (await Logic.GetMyCollectionsAsync(CancellationToken.None)).Select(c => c.Id));
                Assert.Equal(pitch, (await Logic.GetCollectionAssetsAsync("702", CancellationToken.None, new PagingParam(0u, 3u))).Select(i => i.Id));
                Assert.Equal("1001", (await Logic.GetAsset("1001")).Id);
                Assert.Null(await api.GetCollectionItemsCountsAsync("703", CancellationToken.None));
                // Reset empties the cache: after it, an offline list call gives an empty list, and
                // a call never made online gives null.
                api.Reset();
                Assert.Empty(await Logic.GetMyCollectionsAsync(CancellationToken.None));
                Assert.Null(await Logic.GetUrlForExperiencesChannel("303"));
                // The check keeps reporting no connectivity while the server is down; the events
                // counted above are not raised again.
                Assert.False(await api.CheckNetworkConnectivityAsync());
            }
            finally
            {
                // Started again in finally, so later tests have a server even if an assertion
                // above fails.
                _fixture.Server.Start();
            }

            Assert.True(await api.CheckNetworkConnectivityAsync());
            // The first successful check after the outage raises the restored event exactly once.
            Assert.Equal(1, restored);
            // The API service lives on for the other tests, so the handlers and their counters are
            // taken off it.
            api.NetworkConnectivityGone -= onGone;
            api.NetworkConnectivityRestored -= onRestored;
        }
    }
}
