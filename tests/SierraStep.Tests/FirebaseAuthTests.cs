/*
 * Runs FirebaseAuth against the local web host. It checks the sign-in result for a correct
 * password, a wrong password and a disabled account. It then checks that a subscription reads as
 * not active until the subscription server marks that email paid, and that only the marked email
 * changes.
 */
using SierraStep.Services.Firebase;
using System.Threading.Tasks;
using Xunit;

namespace SierraStep.Tests
{
    public class FirebaseAuthTests
    {
        [Fact]
        public async Task SignIn_ReportsSuccessWrongPasswordAndDisabledUser()
        {
            // The property is read and its value discarded, only so that the shared web host is in
            // place before the sign-in calls.
            _ = TestServices.Web;

            Assert.Equal(FirebaseLoginResult.SUCCESS, await FirebaseAuth.SignInEmailPassword("trader@example.com", "trader-password"));
            Assert.Equal(FirebaseLoginResult.INVALID_LOGIN_CREDENTIALS, await FirebaseAuth.SignInEmailPassword("trader@example.com", "wrong"));
            Assert.Equal(FirebaseLoginResult.USER_DISABLED, await FirebaseAuth.SignInEmailPassword("disabled@example.com", "disabled-password"));
        }

        [Fact]
        public async Task Subscription_IsUnpaidUnlessMarkedPaid()
        {
            // The subscription server starts with no paid emails, so any email reads as not active
            // at first.
            Assert.NotEqual("active", (await FirebaseAuth.VerifySubscription("trader@example.com")).status);

            TestServices.Web.Subscriptions.MarkPaid("trader@example.com");
            Assert.Equal("active", (await FirebaseAuth.VerifySubscription("trader@example.com")).status);
            // Paid marks are kept per email, compared without regard to case, so marking one
            // address leaves every other address inactive.
            Assert.NotEqual("active", (await FirebaseAuth.VerifySubscription("other@example.com")).status);
        }
    }
}
