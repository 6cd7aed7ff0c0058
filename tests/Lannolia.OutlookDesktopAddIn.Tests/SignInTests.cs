using System.Threading.Tasks;
using Lannolia.OutlookDesktopAddIn.Services.Interfaces;
using Xunit;

namespace Lannolia.OutlookDesktopAddIn.Tests
{
    [Collection("AddIn")]
    public class SignInTests
    {
        private readonly AddInFixture _fixture;

        public SignInTests(AddInFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task SignInWithTheAuthorizationCodeGrantsTokens()
        {
            await _fixture.SignInAsync();

            var logic = _fixture.Resolve<ILannoliaApiLogicService>();
            Assert.True(logic.IsLoggedIn);
            Assert.Equal("alex.sales@acme.example", (await logic.GetUserModel()).Email);
        }
    }
}
