using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using CommonServiceLocator;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.Stubs.LannoliaServer;
using Lannolia.Stubs.OutlookHost;
using Xunit;

namespace Lannolia.OutlookDesktopAddIn.Tests
{
    /// <summary>
    /// Starts the server replacement and the add-in the way the Outlook host does, once for all tests,
    /// with the add-in's files in a folder of its own.
    /// </summary>
    public sealed class AddInFixture : IDisposable
    {
        public const string Organization = "acme";

        public AddInFixture()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "lannolia-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", DataFolder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            Server = new LannoliaServer();
            Server.Start();
            Host = AddInHost.Start(Server.Url);
        }

        public string DataFolder { get; }

        public LannoliaServer Server { get; }

        public AddInHost Host { get; private set; }

        public ThisAddIn AddIn => Host.AddIn;

        public T Resolve<T>() => ServiceLocator.Current.GetInstance<T>();

        /// <summary>
        /// Signs in the way a user with a stored session is signed in: the authorization code the sign-in page
        /// redirects with is redeemed through the add-in's logic service, the step the login view model takes before
        /// its licence check (which the add-in does not make again for a stored session).
        /// </summary>
        public async Task SignInAsync()
        {
            await Resolve<ILannoliaApiLogicService>().LoginAsync((await SignInRedirectAsync()).ExtractLoginCredentials());
        }

        /// <summary>The address the organisation's sign-in page redirects the login window to.</summary>
        public async Task<Uri> SignInRedirectAsync()
        {
            var logic = Resolve<ILannoliaApiLogicService>();
            logic.Organization = Organization;
            logic.SetEnvironment();
            using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
            {
                return (await client.GetAsync(logic.GetAuthorizationLink())).Headers.Location;
            }
        }

        /// <summary>Outlook quits and starts again with the add-in, as when the user restarts it (with the server at another address when given).</summary>
        public void Restart(string serverUrl = null)
        {
            Host.Quit();
            Host = AddInHost.Start(serverUrl ?? Server.Url);
        }

        public void Dispose()
        {
            Host.Quit();
            Host.Dispose();
            Server.Dispose();
        }
    }

    [CollectionDefinition("AddIn")]
    public class AddInCollection : ICollectionFixture<AddInFixture>
    {
    }
}
