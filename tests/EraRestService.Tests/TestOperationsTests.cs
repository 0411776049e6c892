/*
 * Calls the service's test routes through the default host and checks their fixed answers, and
 * checks that a protected route called with no Authorization header answers a JSON null.
 */
using Xunit;

namespace EraRestService.Tests
{
    public class TestOperationsTests
    {
        [Fact]
        public void TestOperationsAnswerThroughTheHost()
        {
            Assert.Equal("Valid", (string)Service.Send("GET", "Test", null, null));
            Assert.Equal("test", (string)Service.Send("GET", "Test2/x", null, null));
            Assert.Equal("overlaptest (7) ", (string)Service.Send("GET", "OverlapTest/7", null, null));
            Assert.Equal(99, (int)Service.Send("PUT", "Test", new { TestId = 1 }, null)["TestId"]);
        }

        [Fact]
        public void JobWithoutAuthorizationAnswersNull()
        {
            Assert.Equal(Newtonsoft.Json.Linq.JTokenType.Null, Service.Send("GET", "Locations", null, null).Type);
        }
    }
}
