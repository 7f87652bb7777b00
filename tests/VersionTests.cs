/*
 * Checks that the minimum client and server version lookups match a name in any letter case and
 * return null for an unknown name.
 */
using System;
using Xunit;

namespace PrilaTro.Tests
{
    public class VersionTests
    {
        [Fact]
        public void Versions_KnownNameInAnyCaseUnknownNameNull()
        {
            Assert.Equal(new Version("2.1.8.0"), SelbeLorCommonVersion.GetMinClientVersion("SelbeLorWeb"));
            Assert.Equal(new Version("6.3.9.0"), SelbeLorCommonVersion.GetMinServerVersion("selbeLORweb"));
            // The RFID client's minimum is its own assembly version constant.
            Assert.Equal(new Version(SelbeLorCommonVersion.SelbeLorRFID_AssemblyVersion), SelbeLorCommonVersion.GetMinClientVersion("selbelorrfid"));
            Assert.Null(SelbeLorCommonVersion.GetMinClientVersion("NoSuchClient"));
            Assert.Null(SelbeLorCommonVersion.GetMinServerVersion("NoSuchClient"));
        }
    }
}
