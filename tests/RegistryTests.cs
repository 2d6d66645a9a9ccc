using K3CloudAssistant.Common;
using Microsoft.Win32;
using Xunit;

namespace K3CloudAssistant.Common.Tests
{
    public class RegistryTests
    {
        [Fact]
        public void RegisterOperateCreatesModifiesAndFindsWinlogonValues()
        {
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion").Close();
            var tReg = new RegisterOperate();
            Assert.False(tReg.IsExist("K3TestShell"));
            tReg.ModifyRegEditData("K3TestShell", "0");
            tReg.SetRegEditData("K3TestShell", "1");
            Assert.True(tReg.IsExist("K3TestShell"));
            tReg.ModifyRegEditData("K3TestShell", "2");
            Assert.Equal("2", Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon").GetValue("K3TestShell"));
        }
    }
}
