using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Tortabex.Common;
using Tortabex.Models;
using Tortabex.Service;
using TortabexServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tortabex.Tests
{
    /// <summary>
    /// The server stand-in on a free loopback port, with the client pointed at it and logged in
    /// as the data file's account. Tests that share the client's static state run in this one
    /// collection, one after another.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        public StubServer Server { get; }

        public ServerFixture()
        {
            int port = FreePort();
            Server = new StubServer($"http://127.0.0.1:{port}/");
            Server.Start();
            Config.kDomain = $"http://127.0.0.1:{port}";
            Login();
        }

        /// <summary>
        /// A loopback port that nothing listens on now.
        /// </summary>
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Logs in through the client's own call, as LoginViewModel does.
        /// </summary>
        public void Login(string username = "tester", string password = "tortabex")
        {
            var par = new Dictionary<string, object> { { "username", username }, { "password", password } };
            UserInfoModel user = NetworkApi<UserInfoModel>.Instance.RequestData(Config.kDomain + Config.kLoginURL, par).Result.result;
            GlobalValues.TokenStr = user.token_type + " " + user.access_token;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    [CollectionDefinition("Server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
