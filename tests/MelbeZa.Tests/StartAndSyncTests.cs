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

        [Fact]
        public void LocationSyncAnswersAreSavedAndListed()
        {
            using (var till = new Till())
            {
                var db = till.Db;
                SyncResult<T> Answer<T>(string data) => JsonConvert.DeserializeObject<SyncResult<T>>("{\"data\":[" + data + "],\"last_sync\":\"2024-05-01 10:00:00\"}");
                var countries = Answer<Country>("{\"id\":\"ID\",\"name\":\"Indonesia\",\"view_order\":1,\"active\":true}");
                db.SaveCountries(1, countries.Data, countries.LastSync);
                db.SaveStates(1, Answer<State>("{\"id\":31,\"country_id\":\"ID\",\"name\":\"DKI Jakarta\",\"active\":true}").Data, "s1");
                db.SaveCities(1, Answer<City>("{\"id\":3171,\"state_id\":31,\"name\":\"Jakarta Selatan\",\"active\":true}").Data, "c1");
                db.SaveSubdistricts(1, Answer<Subdistrict>("{\"id\":317101,\"city_id\":3171,\"name\":\"Tebet\",\"active\":true}").Data, "d1");
                db.SaveCountries(1, Answer<Country>("{\"id\":\"ID\",\"name\":\"Republik Indonesia\",\"active\":true}").Data, "2024-05-02");

                Assert.Equal("Republik Indonesia", db.GetActiveCountries().Single().Name);
                Assert.Equal("Tebet", db.GetActiveSubdistricts(db.GetActiveCities(db.GetActiveStates("ID").Single().Id).Single().Id).Single().Name);
                Assert.Equal(new[] { "2024-05-02", "s1", "c1", "d1" },
                    new[] { db.GetCountrySyncTime(1), db.GetStateSyncTime(1), db.GetCitySyncTime(1), db.GetSubdistrictSyncTime(1) });
            }
        }
    }
}
