using System.Collections.Generic;
using Tortabex.Common;
using Tortabex.Models;
using Tortabex.Service;
using Xunit;

namespace Tortabex.Tests
{
    /// <summary>
    /// Login, device registration, merchant info and the session rules of NetworkApi.
    /// </summary>
    [Collection("Server")]
    public class SessionTests
    {
        private readonly ServerFixture mFixture;

        public SessionTests(ServerFixture fixture)
        {
            mFixture = fixture;
        }

        [Fact]
        public void LoginWithRightAndWrongPassword()
        {
            var wrong = new Dictionary<string, object> { { "username", "tester" }, { "password", "nope" } };
            // A wrong password gives a non-200 code, no result and a message to show.
            WebResponse<UserInfoModel> failed = NetworkApi<UserInfoModel>.Instance.RequestData(Config.kDomain + Config.kLoginURL, wrong).Result;
            Assert.NotEqual(200, failed.code);
            Assert.Null(failed.result);
            Assert.False(string.IsNullOrEmpty(failed.msg));

            var right = new Dictionary<string, object> { { "username", "tester" }, { "password", "tortabex" } };
            UserInfoModel user = NetworkApi<UserInfoModel>.Instance.RequestData(Config.kDomain + Config.kLoginURL, right).Result.result;
            Assert.Equal("Bearer", user.token_type);
            Assert.False(string.IsNullOrEmpty(user.access_token));
            // Keeps the shared global token in step with this fresh login for the tests after it.
            GlobalValues.TokenStr = user.token_type + " " + user.access_token;
        }

        [Fact]
        public void DeviceIdThenMerchantInfoFillsTheGlobals()
        {
            DeviceModel device = NetworkApi<DeviceModel>.Instance.RequestData(Config.kDomain + Config.kGetDeviceIDUrl).Result.result;
            Assert.False(string.IsNullOrEmpty(device.deviceId));

            // At launch with a stored session no domain is chosen: a dead first candidate is
            // passed over and the one that answers is kept.
            string domain = Config.kDomain;
            // The first candidate is a port nothing listens on, so connecting to it fails.
            Config.kUrlDomains = new[] { $"http://127.0.0.1:{ServerFixture.FreePort()}", domain };
            Config.kDomain = "";
            MerchantResult merchant = Utils.LoadMerchantInfo();
            Assert.Equal(domain, Config.kDomain);
            Assert.Equal("P001", merchant.pharmacy_id);
            Assert.Same(merchant, GlobalValues.MerchantModel);
            // A null path_source is stored as an empty string.
            Assert.Equal(merchant.setting.path_source ?? "", GlobalValues.InputDirPath);
            Assert.Equal(merchant.setting.jahis_output, GlobalValues.JahisOutput);
        }
    }
}
