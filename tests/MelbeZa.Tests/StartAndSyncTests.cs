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
    }
}
