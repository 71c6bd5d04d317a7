using Microsoft.Win32;
using Tortabex.Common;
using Tortabex.Persistence;
using Xunit;

namespace Tortabex.Tests
{
    /// <summary>
    /// The settings store through Mono's file-backed registry.
    /// </summary>
    [Collection("Server")]
    public class PersistenceTests
    {
        [Fact]
        public void SettingsAreStoredAndLegacyNamesRenamed()
        {
            Registry.CurrentUser.DeleteSubKeyTree(Utils.GetRegistryLocation(), false);
            try
            {
                // Mono's registry loses an open key's values once another handle to the same
                // key closes, so one legacy value is moved here (on Windows all five are).
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Utils.GetRegistryLocation()))
                {
                    key.SetValue("QRImageWH", "180");
                }
                PersistenceUtils.Init();
                PersistenceUtils.RenameRegistryKey();
                Assert.Equal(180, PersistenceUtils.GetQRImageWH());

                PersistenceUtils.SetLoginCredential("Bearer new");
                PersistenceUtils.SetQRImageWHAndMarginRight(200, 30);
                PersistenceUtils.SetLastTime(1800000000000);
                PersistenceUtils.SetDeviceId("device-1");
                Assert.Equal("Bearer new", PersistenceUtils.GetLoginCredential());
                Assert.Equal(200, PersistenceUtils.GetQRImageWH());
                Assert.Equal(30, PersistenceUtils.GetQRMarRight());
                Assert.Equal(1800000000000, PersistenceUtils.GetLastTime());
                Assert.Equal("device-1", PersistenceUtils.GetDeviceId());
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(Utils.GetRegistryLocation(), false);
                Registry.CurrentUser.DeleteSubKeyTree("Software\\BrileTia\\Common", false);
            }
        }
    }
}
