/*
 * Configures a resource detector that checks a registry value under the HKLM fonts key and names
 * the hkscs2001 executable as its resource, with automatic repair mode.
 */
using Newtonsoft.Json.Linq;

namespace K3CloudAssistant.Common.ResDetectPlugIn.SpecDetect
{
  public  class hkscs2001ResDetector:AbstractResDetector
    {
      /// <summary>
      /// 默认参数
      /// </summary>        
      public override void setDefaultVal()
      {
          // Runs first so the assignments below override any value the base sets for the same
          // members.
          base.setDefaultVal();
          NameEx = "hkscs2001";
          sFilePath = "hkscs2001\\hkscs2001.exe";           //检查资源地址          
          DetectType = EnuResDetectType.REGVALUE;           //检查类型
          RepairMode = EnuResRepairMode.Auto;               //修复模式
          sRegCheckRoot = "HKEY_LOCAL_MACHINE";
          sRegCheckSub =
              "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Fonts\\";
          sRegCheckKey = "細明體_HKSCS (TrueType)";
          sRegCheckValue = null;
      }
    }
}
