/*
 * Combines the per-port detectors into one port check, chosen by the server roles passed in. Port
 * 135 is checked for every caller. Port 1433 is checked for a database server, 5159 for an
 * application server, and 80 once for an application or web server. Sub-results are merged only
 * when they fail, so a passing run carries no messages. Repair is manual and returns null.
 */
using System;
using System.Collections.Generic;


namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 端口环境初始化
    /// </summary>
    public class PortEnvDetector : AbstractEnvDetector
    {
         public override void setDefaultVal()
        {
            base.setDefaultVal();
            sImg = "InstWiz3";
            m_repairMode = EnuEnvRepairMode.Manual;
            //手工修复时的描述
            sManualDesc = "端口未开放或者已占用，请手动修复！";
            
        }
         public override WorkResult Check(List<EnvDetectorClass> deteClass)
         {
             
             WorkResult rs = new WorkResult();
             try
             {
                 //首次假设成功
                 rs.IsSuccessful = true;
                 LogHelper.Debug("端口扫描开始！");

                 WorkResult rs1 = new WorkResult();
                 // A fixed list of all four roles is handed to each port detector. The roles the
                 // caller passed only decide which detectors run.
                 List<EnvDetectorClass> deteclassList = new List<EnvDetectorClass>();
                 deteclassList.Add(EnvDetectorClass.AppServer);
                 deteclassList.Add(EnvDetectorClass.WEBServer);
                 deteclassList.Add(EnvDetectorClass.DBServer);
                 deteclassList.Add(EnvDetectorClass.Client);

                 rs1 = new Port135EnvDetector().Check(deteclassList);
                 LogHelper.Debug("Port135检查结果为： " + rs1.IsSuccessful);
                 // Only failing sub-checks add messages. Their false verdict sticks, because
                 // nothing here sets IsSuccessful back to true.
                 if (!rs1.IsSuccessful)
                 {
                     rs.IsSuccessful = false;
                     rs.Message.AddRange(rs1.Message);
                 }
                 // A null deteClass makes Contains throw here, after the port 135 check has
                 // already run. The catch then clears every collected message.
                 if (deteClass.Contains(EnvDetectorClass.DBServer))
                 {
                     rs1 = new Port1433EnvDetector().Check(deteclassList);
                     if (!rs1.IsSuccessful)
                     {
                         rs.IsSuccessful = false;
                         rs.Message.AddRange(rs1.Message);
                     }
                 }
                 if (deteClass.Contains(EnvDetectorClass.AppServer))
                 {
                     rs1 = new Port5159EnvDetector().Check(deteclassList);
                     if (!rs1.IsSuccessful)
                     {
                         rs.IsSuccessful = false;
                         rs.Message.AddRange(rs1.Message);
                     }
                 }
                 // Both branches run the same check. Because of the else if, port 80 is checked
                 // once even when both AppServer and WEBServer are requested.
                 if ((deteClass.Contains(EnvDetectorClass.AppServer)))
                 {
                     rs1 = new Port80EnvDetector().Check(deteclassList);
                     if (!rs1.IsSuccessful)
                     {
                         rs.IsSuccessful = false;
                         rs.Message.AddRange(rs1.Message);
                     }
                 }
                 else if (deteClass.Contains(EnvDetectorClass.WEBServer))
                 {
                     rs1 = new Port80EnvDetector().Check(deteclassList);
                     if (!rs1.IsSuccessful)
                     {
                         rs.IsSuccessful = false;
                         rs.Message.AddRange(rs1.Message);
                     }
                 }
               
                 rs.WorkStatus = true;
                 // The mode is set back to Manual after every run, matching the per-port
                 // detectors.
                 m_repairMode = EnuEnvRepairMode.Manual;
             }
             catch (Exception ex)
             {
                 LogHelper.Error("PortEnvDetector->Check", ex);
                 rs.Message.Clear();
                 rs.IsSuccessful = false;
                 rs.WorkStatus = false;
                 rs.ErrorMessage = "检查端口发生错误:" + ex;
                 //手工修复,不允许修复
                 m_repairMode = EnuEnvRepairMode.Manual;
             }
             return rs;
         
         }
         public override WorkResult Repair(List<EnvDetectorClass> deteClass)
         {
             return null;
         }
    }
}
