/*
 * Checks that the ribbon's buttons follow the login state: Logout disables the commands that need
 * an instance, and Instances waits for a cloud login.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace DrateTra.Tests
{
    public class RibbonTests
    {
        /// <summary>
        /// Looks for a Button by exact caption among the ribbon's controls and their children,
        /// three levels deep; Single fails the test when no button matches.
        /// </summary>
        static Button Button(Control ribbon, string caption) =>
            ribbon.Controls.Cast<Control>().SelectMany(control => new[] { control }.Concat(control.Controls.Cast<Control>()))
                .SelectMany(control => new[] { control }.Concat(control.Controls.Cast<Control>())).OfType<Button>().Single(b => b.Text == caption);

        [Fact]
        public void LogoutFromTheRibbonDisablesTheCommandsThatNeedAnInstance()
        {
            using (TestHost.Connect(out _))
            using (var ribbon = AddinModule.CurrentInstance.CreateRibbonWindow())
            {
                ribbon.Show();
                // The test calls UpdateInterfaceForLive to set the enabled states before checking
                // them.
                AddinModule.CurrentInstance.UpdateInterfaceForLive();
                Assert.True(Button(ribbon, "Variables").Enabled);

                Button(ribbon, "Logout").PerformClick();

                Assert.False(Manager.IsAuthenticated());
                Assert.False(Button(ribbon, "Variables").Enabled);
                Assert.True(Button(ribbon, "Login").Enabled);
            }
        }

        [Fact]
        public void InstancesIsOnlyEnabledAfterACloudLogin()
        {
            using (TestHost.Connect(out _))
            using (var ribbon = AddinModule.CurrentInstance.CreateRibbonWindow())
            {
                ribbon.Show();
                AddinModule.CurrentInstance.UpdateInterfaceForLive();
                // After a login through an instance, Instances stays disabled while Explore is
                // enabled.
                Assert.False(Button(ribbon, "Instances").Enabled);
                Assert.True(Button(ribbon, "Explore").Enabled);

                AddinModule.LoggedInViaInstance = false; // as Manager.Login does for a cloud account
                AddinModule.CurrentInstance.UpdateInterfaceForLive();
                Assert.True(Button(ribbon, "Instances").Enabled);
            }
        }
    }
}
