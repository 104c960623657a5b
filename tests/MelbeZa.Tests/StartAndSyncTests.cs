using System;
using System.Linq;
using System.Reflection;
using MelbeZa.Model.db;
using MelbeZa.RestResult;
using Newtonsoft.Json;
using Xunit;

namespace MelbeZa.Tests
{
    public class StartAndSyncTests
    {
        [Fact]
        public void TheSignInWindowFindsTheTillsCopyrightAndVersion()
        {
            var till = typeof(MelbeZa.Data.DataAccess).Assembly;
            Assert.False(string.IsNullOrEmpty(((AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(till, typeof(AssemblyCopyrightAttribute), false)).Copyright));
            Assert.NotEqual("0.0.0.0", till.GetName().Version.ToString());
        }

        [Fact]
        public void AccountSyncKeepsUserAndErrorThroughTheStoreDefaults()
        {
            // MainWindowViewModel.SyncAccount's round trip: read with the store's optional flags, written, read again.
            var answer = "{\"user\":{\"id\":7,\"name\":\"Ani\"},\"store\":{\"id\":3,\"name\":\"Kedai\"},\"error\":\"expired\"}";
            var result = JsonConvert.DeserializeObject<SyncAccountResult>(JsonConvert.SerializeObject(JsonConvert.DeserializeObject<SyncAccountDebug>(answer)));
            Assert.Equal("Ani", result.User.Name);
            Assert.Equal(3, result.Store.Id);
            Assert.Equal("expired", result.Error);
        }
    }
}
