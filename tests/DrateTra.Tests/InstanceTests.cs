/*
 * Checks Instance against a freshly started test server: password login, activation that loads
 * models, set instructions and workview functions, and syncing the local model list with the
 * server's.
 */
using System.Linq;
using DrateTra.Utility;
using DrateTra.Workviews;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DrateTra.Tests
{
    public class InstanceTests
    {
        [Fact]
        public void LoginIfRequiredSucceedsOnlyWithTheRightPassword()
        {
            using (var server = ElrobexServer.Server.Start())
            {
                // The wrong password must leave IsAuthed false. The right one is read from the
                // server's own user data, and that user's role is expected to be Modeller.
                var wrong = TestHost.NewInstance(server, "not-the-password");
                Assert.False(wrong.LoginIfRequired());
                Assert.False(wrong.IsAuthed);

                var right = TestHost.NewInstance(server, (string)server.Data["user"]["password"]);
                Assert.True(right.LoginIfRequired());
                Assert.True(right.IsAuthed);
                Assert.Equal(UserRole.Modeller, right.Role);
            }
        }

        [Fact]
        public void ActivateAsyncLoadsHomeModelsSetInstructionsAndWorkviewFunctions()
        {
            using (TestHost.Connect(out var instance))
            {
                // The instance TestHost.Connect hands back is expected to be activated already, so
                // names and IDs resolve from loaded data with no further call.
                Assert.Equal("Budget Planning", instance.GetActivityName("app-budget"));
                Assert.Equal("Finance", instance.Models["mdl-finance"].Name);
                Assert.Equal("dim-time", instance.DimensionIDFromName("mdl-finance", "Time"));
                Assert.Contains(instance.SetInstructions.Groups, group => group.GetTitleName == "Hierarchy Functions");
                Assert.Contains(WorkviewFunctions.Functions, function => function.Function == "ROUND(value, decimals)");
            }
        }

        [Fact]
        public void ActivateLoadsHomeModelsAndSetInstructions()
        {
            using (var server = ElrobexServer.Server.Start())
            {
                var instance = TestHost.NewInstance(server, (string)server.Data["user"]["password"]);
                instance.Activate();
                Assert.Equal("Finance", instance.Models["mdl-finance"].Name);
                Assert.Contains(instance.SetInstructions.Groups, group => group.GetTitleName == "Hierarchy Functions");
            }
        }

        [Fact]
        public void FetchModelListAddsNewModelsAndDropsGoneOnes()
        {
            using (var server = TestHost.Connect(out var instance))
            {
                var people = server.Data["models"][0].DeepClone();
                people["id"] = "mdl-hr";
                ((JArray)server.Data["models"]).Add(people);
                // Server and local lists now differ both ways: mdl-hr exists only on the server,
                // mdl-finance was dropped locally, and mdl-gone exists only locally. After the
                // fetch, the keys must equal the server's.
                instance.Models.Remove("mdl-finance");
                instance.Models.Add("mdl-gone", new Elrobex.API.Data.Model.Model { ID = "mdl-gone", Name = "Gone" });

                Assert.True(TestHost.Pump(instance.FetchModelList()));
                Assert.Equal(new[] { "mdl-finance", "mdl-hr" }, instance.Models.Keys.OrderBy(id => id));
            }
        }
    }
}
