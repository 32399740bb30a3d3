/*
 * Checks that IisHelper.GetHandler picks a handler from the MajorVersion value under
 * HKLM\SOFTWARE\Microsoft\InetStp. It also checks that the version 6 handler rejects incomplete
 * web information, tells auto app pools by name, and answers empty when no metabase is reachable.
 * The helper GetHandler writes that registry value, asks IisHelper for a handler, and then deletes
 * the whole key tree in a finally block. As a result, no InetStp key is left behind after any
 * call.
 */
using System;
using Drarador.ApplicationCenter.IIS;
using Microsoft.Win32;
using Xunit;

namespace Drarador.ApplicationCenter.Tests
{
    public class IisTests
    {
        /// <summary>
        /// The handler is built while the key exists, so its type reflects the value just written.
        /// The delete in finally runs even when GetHandler throws, so a failed lookup cannot leak a
        /// version into later calls.
        /// </summary>
        private static IIisHandler GetHandler(int majorVersion)
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\InetStp"))
            {
                key.SetValue("MajorVersion", majorVersion);
            }
            try
            {
                return IisHelper.GetHandler();
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\InetStp");
            }
        }

        [Fact]
        public void GetHandlerPicksTheHandlerByTheRegistrysMajorVersion()
        {
            Assert.Equal(IisType.IIS5, GetHandler(5).Type);
            Assert.Equal(IisType.IIS6, GetHandler(6).Type);
            // Both earlier calls removed the InetStp key, so the helper finds no version and must
            // throw NotSupportedException.
            Assert.Throws<NotSupportedException>(() => IisHelper.GetHandler());
        }

        [Fact]
        public void InstallRefusesAWebInformationThatFailsCheckBeforeTouchingTheMetabase()
        {
            IIisHandler handler = GetHandler(6);
            ApplicationWebInformation site = new ApplicationWebInformation();
            site.PhysicalPath = TestEnvironment.NewDirectory();
            Assert.Equal("站点说明不允许为空。", Assert.Throws<ArgumentException>(() => handler.Install(site)).Message);

            // The clone still has an empty SiteComment. Setting VirtualDirectory changes which
            // rule fails, so the test expects the missing-owning-site message instead of the
            // empty-comment one.
            ApplicationWebInformation virtualDirectory = site.Clone();
            virtualDirectory.VirtualDirectory = "crm";
            Assert.Equal("未指定虚拟目录的所属站点。", Assert.Throws<ArgumentException>(() => handler.Install(virtualDirectory)).Message);

            // With a comment now set, the null physical path is the only remaining fault, so its
            // message is the one expected.
            site.SiteComment = "crm";
            site.PhysicalPath = null;
            Assert.Equal("物理路径不允许为空。", Assert.Throws<ArgumentException>(() => handler.Install(site)).Message);
            // AppPoolId staying null shows that Install stopped before assigning a pool.
            Assert.Null(site.AppPoolId);
        }

        [Fact]
        public void AppPoolsAreToldByPrefixAndAnUnreachableMetabaseAnswersEmpty()
        {
            IIisHandler handler = GetHandler(6);
            // Auto pools are told apart by their name prefix alone. A prefixed name counts as
            // auto, and DefaultAppPool does not.
            Assert.True(handler.IsAutoAppPool("InfoSeries_v25_3"));
            Assert.False(handler.IsAutoAppPool("DefaultAppPool"));
            // No metabase answers in the test environment, so the lists come back empty rather
            // than throwing.
            Assert.Empty(handler.GetSites());
            Assert.Empty(handler.GetAppPools());
            Assert.False(handler.IsAppPoolIdentityTypeLocalSystem("InfoSeries_v25_3"));
        }
    }
}
