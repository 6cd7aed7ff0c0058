/*
 * Drives the mail window's CRM panel against the fixture's server. Each test signs in, opens a
 * fresh Autofac lifetime scope the way a mail window does, resolves the CRM view model and loads
 * its instance data before acting. Selection rules are exercised by setting IsSelected and then
 * calling ApplyRuleset, in that order. A helper repeats the recipient pre-selection: it splits
 * recipients into inside and outside the user's domain and sends only the outside ones to the
 * search and suggestion calls. Results are checked on the view models and on the searches and
 * tasks the server store records.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Autofac;
using Lannolia.OutlookDesktopAddIn.Infrastructure;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Extensions;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models;
using Lannolia.OutlookDesktopAddIn.Infrastructure.Models.CrmModels;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Lannolia.OutlookDesktopAddIn.ViewModel.Crm;
using Microsoft.Office.Interop.Outlook;
using Xunit;

namespace Lannolia.OutlookDesktopAddIn.Tests
{
    /// <summary>
    /// Sharing the "AddIn" collection means one fixture and one server store serve every test in
    /// it, and the store's lists keep growing from test to test, which is why counts are read
    /// before acting and compared after.
    /// </summary>
    [Collection("AddIn")]
    public class CrmTests
    {
        /// <summary>
        /// Supplies the container, the fake server with its store, and the Outlook host.
        /// </summary>
        private readonly AddInFixture _fixture;

        public CrmTests(AddInFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>J32: the panel reads the instance, its ruleset and the connection; typing in the search box searches after the pause, once.</summary>
        [Fact]
        public async Task PanelLoadsTheInstanceAndTypingSearchesContacts()
        {
            // Disposing the scope at the end releases the services that belong to this window.
            using (var scope = await NewMailScopeAsync())
            {
                var crm = scope.Resolve<ICrmViewModel>();
                // Must run first: the instance, ruleset and connection it loads are what the
                // asserts and the popups below read.
                await crm.GetCrmData();

                Assert.Equal("901", crm.CurrentCrmInstance.Id);
                Assert.True(crm.IsLoggedIn);
                Assert.True(crm.PersonObjectsEnabled && crm.RelatedObjectsEnabled);
                Assert.Equal("Log to Salesforce", crm.CrmCheckboxLabel);

                crm.OpenPersonObjectsPopup();
                var persons = (CrmObjectsBaseViewModel)crm.CrmPersonsViewModel;
                // The search does not run at once but after a pause, so the results are polled for
                // instead of asserted straight away.
                persons.SearchTextChanged("Jane");
                await WaitUntil(() => persons.CrmObjects.Any());

                Assert.Equal("003A00000001", persons.CrmObjects.Single().Entity.Id);

                // Cancelled and opened again, the popup searches once a pause.
                persons.CancelCommand.Execute(null);
                crm.OpenPersonObjectsPopup();
                // The count is taken after the popup is reopened, so only searches started by the
                // typing below are counted.
                var searches = _fixture.Server.Store.Crm.Searches;
                var before = searches.Count;
                persons.SearchTextChanged("Jane");
                await WaitUntil(() => searches.Count > before);
                // The extra half second gives a second delayed search time to arrive, so the
                // equality below shows exactly one search was made.
                await Task.Delay(500);
                Assert.Equal(before + 1, searches.Count);
            }
        }

        /// <summary>The ruleset: one lead or contacts up to the maximum, mutually exclusive types, and the "None" choice.</summary>
        [Theory]
        [InlineData("contact1,contact2,lead", "contact1,contact2", "You cannot select a lead together with contact.")]
        [InlineData("lead,contact1", "contact1", null)]
        [InlineData("contact1,contact2,contact3,contact4,contact5,contact6,contact7,contact8,contact9,contact10,contact11",
            "contact1,contact2,contact3,contact4,contact5,contact6,contact7,contact8,contact9,contact10", "You can select up to 10 Contacts.")]
        [InlineData("account,opportunity", "opportunity", null)]
        [InlineData("opportunity,none", "none", null)]
        [InlineData("none,account", "account", null)]
        public async Task RulesetDecidesWhatStaysSelected(string picks, string expectedSelected, string expectedError)
        {
            using (var scope = await NewMailScopeAsync())
            {
                var crm = scope.Resolve<ICrmViewModel>();
                await crm.GetCrmData();
                var persons = crm.CrmPersonsViewModel;
                var related = crm.CrmRelatedObjectsViewModel;
                // One lead and eleven contacts: one contact more than the ten the ruleset allows.
                persons.CrmObjects = new ObservableCollection<CrmCheckedModel>(
                    new[] { Model("lead", "lead") }.Concat(Enumerable.Range(1, 11).Select(i => Model("contact" + i, "contact"))));
                // Picks are matched by id, or by type where an entry has no id, and that is how
                // the "none" pick finds the None entry.
                related.CrmObjects = new ObservableCollection<CrmCheckedModel>
                {
                    Model("account", "account"), Model("opportunity", "opportunity"), CrmCheckedModel.None
                };

                // Picks are applied in order and each ruleset call sees the earlier choices. For
                // example, "lead,contact1" ends with only contact1 and no error, while contacts
                // followed by a lead keep the contacts and report an error.
                foreach (var pick in picks.Split(','))
                {
                    // A pick that is not a person id goes to the related-objects popup.
                    var isPerson = persons.CrmObjects.Any(m => m.Entity.Id == pick);
                    var popup = isPerson ? (ICrmObjectsBaseViewModel)persons : related;
                    var model = popup.CrmObjects.Single(m => (m.Entity.Id ?? m.Entity.Type) == pick);
                    model.IsSelected = true;
                    popup.ApplyRuleset(model);
                }

                // The order is list order, persons before related objects, and not the order of
                // the picks.
                var selected = persons.CrmObjects.Concat(related.CrmObjects).Where(m => m.IsSelected).Select(m => m.Entity.Id ?? m.Entity.Type);
                Assert.Equal(expectedSelected.Split(','), selected);
                // A null ErrorMessage means that popup has no error, so at most one message is
                // expected across both popups.
                var errors = new[] { persons.ErrorMessage, related.ErrorMessage }.Where(e => e != null).Select(e => e.Message);
                Assert.Equal(expectedError == null ? new string[0] : new[] { expectedError }, errors);
            }
        }

        /// <summary>J11: a recipient outside the user's domain ticks "log to CRM", is looked up and pre-selected with the suggested related object.</summary>
        [Fact]
        public async Task OutsideRecipientIsSearchedAndPreSelected()
        {
            using (var scope = await NewMailScopeAsync())
            {
                var crm = scope.Resolve<ICrmViewModel>();
                await crm.GetCrmData();
                // Cleared first so that the later assert proves the recipients ticked the box.
                crm.IsCrmChecked = false;

                // The acme.example recipient shares the user's domain, so it is neither searched
                // nor selected. Only the other recipient is.
                await PreSelectFromRecipientsAsync(scope, crm, "jane.doe@customer.example; bob@acme.example");

                Assert.True(crm.IsCrmChecked);
                var person = crm.CrmPersonsViewModel.CrmObjects.Single(m => m.IsSelected);
                Assert.Equal(("003A00000001", "jane.doe@customer.example"), (person.Entity.Id, person.Entity.EmailAddress));
                Assert.Equal("Jane Doe", crm.CrmPersonsViewModel.SelectionText);
                // The related object selected here is the one the suggestion call returned for the
                // matched contact.
                Assert.Equal("001C00000001", crm.CrmRelatedObjectsViewModel.CrmObjects.Single(m => m.IsSelected).Entity.Id);
            }
        }

        /// <summary>A recipient at a domain that only ends like the user's (bigacme.example for acme.example) is outside: it ticks "log to CRM" and is looked up.</summary>
        [Fact]
        public async Task LookalikeDomainIsOutside()
        {
            using (var scope = await NewMailScopeAsync())
            {
                var crm = scope.Resolve<ICrmViewModel>();
                await crm.GetCrmData();
                crm.IsCrmChecked = false;

                await PreSelectFromRecipientsAsync(scope, crm, "bea@bigacme.example");

                Assert.True(crm.IsCrmChecked);
                Assert.Equal("Bea Big", crm.CrmPersonsViewModel.SelectionText);
            }
        }

        /// <summary>J09 (CRM part): the task logged at send carries the chosen records, which of them were recipients, and the catalog id.</summary>
        [Fact]
        public async Task TaskSentAtSendCarriesChosenRecordsAndCatalogId()
        {
            using (var scope = await NewMailScopeAsync())
            {
                var crm = scope.Resolve<ICrmViewModel>();
                await crm.GetCrmData();
                var mail = await PreSelectFromRecipientsAsync(scope, crm, "jane.doe@customer.example");
                mail.Subject = "Our offer";
                var recipients = scope.Resolve<IMailInteractionService>().GetRecipientModelsFromMail(mail).ToCrmRecipients();
                var chosen = crm.CrmPersonsViewModel.CrmObjects.Concat(crm.CrmRelatedObjectsViewModel.CrmObjects).Where(m => m.IsSelected).ToList();
                // Tasks from earlier tests stay in the store, so only the entries added after this
                // count are inspected.
                var tasksBefore = _fixture.Server.Store.CrmTasks.Count;

                await scope.Resolve<ICrmServiceWrapper>().CreateCrmTask(mail.Subject, "See the links.", recipients, chosen, "cat-42");

                // Single() also checks that the call created exactly one task.
                var task = _fixture.Server.Store.CrmTasks.Skip(tasksBefore).Single();
                Assert.Equal(("Our offer", "cat-42"), (task.Subject, task.CatalogId));
                // Each object is written as type:id:isEmailRecipient. The contact was a recipient
                // of the mail; the suggested account was not.
                Assert.Equal(new[] { "contact:003A00000001:True", "account:001C00000001:False" },
                    task.Objects.Select(o => $"{o["type"]}:{o["id"]}:{o["isEmailRecipient"]}"));
                Assert.Equal("jane.doe@customer.example", (string)task.Recipients.Single()["emailAddress"]);
            }
        }

        /// <summary>J07 (CRM part): the records chosen in a saved draft come back when it is reopened, and the draft's related object is kept over the suggestion.</summary>
        [Fact]
        public async Task ReopenedDraftRestoresTheChosenRecords()
        {
            using (var scope = await NewMailScopeAsync())
            {
                var crm = scope.Resolve<ICrmViewModel>();
                var jane = new CrmEntity { Id = "003A00000001", Type = "contact", Name = "Jane Doe", EmailAddress = "jane.doe@customer.example" };
                var draft = new MailDraft
                {
                    DraftId = "draft-1",
                    IsCrmChecked = true,
                    PersonObjects = new List<CrmCheckedModel> { new CrmCheckedModel { Entity = jane, IsSelected = true } },
                    RelatedObjects = new List<CrmCheckedModel> { new CrmCheckedModel { Entity = new CrmEntity { Id = "006D00000001", Type = "opportunity", Name = "Customer Inc - Renewal" }, IsSelected = true } }
                };

                // Handing over the draft restores its choices, but the selection text updates
                // later, so it is waited for.
                await crm.GetCrmData(draft);
                await WaitUntil(() => crm.CrmPersonsViewModel.SelectionText == "Jane Doe");

                Assert.Equal("jane.doe@customer.example", crm.CrmPersonsViewModel.CrmObjects.Single(m => m.IsSelected).Entity.EmailAddress);
                // The draft's opportunity wins over the account the recipient search suggests in
                // the other tests.
                Assert.Equal("006D00000001", crm.CrmRelatedObjectsViewModel.CrmObjects.Single(m => m.IsSelected).Entity.Id);
            }
        }

        /// <summary>Ticking the box with a lapsed CRM connection opens the CRM login and, once it succeeds there, counts as logged in.</summary>
        [Fact]
        public async Task LapsedConnectionIsRenewedThroughTheCrmLogin()
        {
            var store = _fixture.Server.Store;
            var browser = new CrmLoginBrowser();
            await _fixture.SignInAsync();
            // Only this window's scope gets the test browser as its navigation service. The rest
            // of the container is untouched.
            using (var scope = _fixture.Resolve<ILifetimeScope>().BeginLifetimeScope(b => b.RegisterInstance<INavigationService>(browser)))
            {
                var crm = scope.Resolve<ICrmViewModel>();
                // Set after the scope is built and reset in finally, so later tests that share the
                // store see a valid connection again.
                store.Crm.AuthenticationStatus = "invalid";
                try
                {
                    await crm.GetCrmData();
                    Assert.False(crm.IsLoggedIn);

                    // With the connection lapsed, this goes through the navigation service's login
                    // view, which is the test browser here.
                    await crm.RefreshTokenIfExpired();

                    Assert.EndsWith("/crm/v1/auth/login", browser.OpenedUrl);
                    Assert.True(crm.IsLoggedIn);
                }
                finally
                {
                    store.Crm.AuthenticationStatus = "valid";
                }
            }
        }

        /// <summary>
        /// The user model is loaded before any window scope exists. The helper below reads
        /// UserEmail from it to find the user's domain.
        /// </summary>
        private async Task<ILifetimeScope> NewMailScopeAsync()
        {
            await _fixture.SignInAsync();
            await _fixture.Resolve<ILannoliaApiLogicService>().GetUserModel();
            return _fixture.Resolve<ILifetimeScope>().BeginLifetimeScope();
        }

        /// <summary>
        /// What MailItemWrapper.CheckRecipientsForCrm does with the mail window's CRM view model once the recipients
        /// settle (it reaches that view model through ViewModelLocator.Resolve, which needs WPF's dispatcher).
        /// </summary>
        private async Task<MailItem> PreSelectFromRecipientsAsync(ILifetimeScope scope, ICrmViewModel crm, string to)
        {
            // The mail item comes from the fixture's Outlook host, so recipients are resolved as
            // they are for a real message.
            var mail = (MailItem)_fixture.Host.Outlook.CreateItem(OlItemType.olMailItem);
            mail.To = to;
            var userEmail = _fixture.Resolve<ILannoliaApiLogicService>().UserEmail;
            var domain = userEmail.Substring(userEmail.LastIndexOf("@", StringComparison.Ordinal) + 1);
            var wrapper = scope.Resolve<ICrmServiceWrapper>();

            var mailRecipients = scope.Resolve<IMailInteractionService>().GetRecipientModelsFromMail(mail);
            // This is the step that ticks "log to CRM" when a recipient is outside the domain.
            crm.ModifyCrmStateBasedOnRecipients(mailRecipients, domain);
            // The suffix includes "@", so "bigacme.example" does not count as inside
            // "acme.example". Outside addresses are URL-escaped and joined with commas for the
            // search.
            var outside = mailRecipients.Where(i => !i.EmailAddress.EndsWith("@" + domain, StringComparison.OrdinalIgnoreCase)).Select(i => Uri.EscapeDataString(i.EmailAddress));
            var matches = await wrapper.SearchForObjectsBasedOnRecipients(string.Join(",", outside));
            // Every match is marked selected before it goes into the popup, and the suggestions
            // are then applied on top.
            matches.ForEach(i => i.IsSelected = true);
            crm.CrmPopupViewModel.CrmObjects = new ObservableCollection<CrmCheckedModel>(matches);
            crm.CrmPopupViewModel.ApplySelections(false, await wrapper.GetSuggestions(matches));
            return mail;
        }

        /// <summary>
        /// The display name is the id itself, which keeps the pick names and the expected lists in
        /// the theory aligned.
        /// </summary>
        private static CrmCheckedModel Model(string id, string type) =>
            new CrmCheckedModel { Entity = new CrmEntity { Id = id, Type = type, Name = id } };

        /// <summary>
        /// Polls up to 100 times at 50 ms, about five seconds. On timeout it returns without
        /// throwing, so the assert that follows is what fails.
        /// </summary>
        private static async Task WaitUntil(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
            {
                await Task.Delay(50);
            }
        }

        /// <summary>The CRM login window's part: it loads the instance's login page, whose sign-in ends at the web app's callback.</summary>
        private sealed class CrmLoginBrowser : INavigationService
        {
            public string OpenedUrl { get; private set; }

            /// <summary>
            /// Records the URL and then makes one blocking GET without following redirects. That
            /// request is what the server sees as the login reaching it, and the response is
            /// discarded.
            /// </summary>
            public void OpenLoginView(string organization, string salesForceUri, bool isCrmLogin = false)
            {
                OpenedUrl = salesForceUri;
                using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }))
                {
                    client.GetAsync(salesForceUri).GetAwaiter().GetResult();
                }
            }

            /// <summary>
            /// The other views throw, so any navigation besides the login fails the test.
            /// </summary>
            public void OpenLandingView() => throw new NotSupportedException();

            public void OpenMainView(Guid scopeId, bool isInlineMode) => throw new NotSupportedException();

            public void OpenOrganizationView() => throw new NotSupportedException();
        }
    }
}
