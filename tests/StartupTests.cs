using System;
using System.IO;
using Xunit;

namespace MILEDEX.DatabaseAdminCe.Tests
{
    public class StartupTests : Device
    {
        [Fact]
        public void FirstStartCreatesClassicDefaults()
        {
            Assert.True(Start());
            Assert.Equal(new[] { "New database: Which hardware is the new database for?" }, Dialogs);
            Assert.Equal("1", Admin.GetMachineParameter(Serial, "Hardware"));
            Assert.Equal("8", Admin.GetMachineParameter(Serial, "DBRevision"));
        }
    }
}
