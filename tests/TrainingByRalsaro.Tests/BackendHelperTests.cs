using System.Threading.Tasks;
using TrainingByRalsaro.Helpers;
using Xunit;

namespace TrainingByRalsaro.Tests
{
    public class BackendHelperTests : IClassFixture<BackendFixture>
    {
        private readonly BackendFixture backend;

        public BackendHelperTests(BackendFixture backend)
        {
            this.backend = backend;
        }

        [Fact]
        public async Task IsReachable_answers_from_the_backend_and_false_without_it()
        {
            Assert.True(await BackendHelper.IsReachable(null, true, false));
            Assert.False(await BackendHelper.IsReachable("http://127.0.0.1:9/ws/MyControlTowerService.svc/rest/LionelRichie", false, false));
        }
    }
}
