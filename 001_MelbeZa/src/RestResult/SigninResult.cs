using MelbeZa.Model;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelbeZa.RestResult
{
    /// <summary>
    /// The answer of account/login and account/switchuser: the user, its token and the stores it
    /// may open, or an error.
    /// </summary>
    public class SigninResult
    {
        [JsonProperty("user")]
        public User User { get; set; }

        [JsonProperty("token")]
        public UserToken Token { get; set; }

        [JsonProperty("stores")]
        public List<Store> Stores { get; set; }

        [JsonProperty("error")]
        public string Error { get; set; }
    }
}
