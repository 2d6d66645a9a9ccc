/*
 * Checks and repairs a set of services grouped by server role. For a web server it runs two
 * detectors, and for an application server three, each given a one-element role list. Check merges
 * the messages of failing sub-checks only. Repair first runs Check on each detector and calls its
 * Repair only when the check fails. It reports failure only when that repair also fails. An
 * exception from any sub-detector stops the remaining ones and clears all collected messages.
 */
using System;
using System.Collections.Generic;

using System.Windows.Forms;
using System.Management;
using System.DirectoryServices;

namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 服务环境初始化
    /// </summary>
    public class ServiceEnvDetector : AbstractEnvDetector
    {
          public override    void setDefaultVal()
        {
            base.setDefaultVal();
            sImg = "AppPool";
        }
 
     
       /// <summary>
       /// If neither WEBServer nor AppServer is in the list, no sub-check runs and the result is a
       /// success with no messages.
       /// </summary>
       public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
           
            WorkResult rs = new WorkResult();
            try
            {

                rs.IsSuccessful = true;
                if (deteClass.Contains(EnvDetectorClass.WEBServer))
                {
                    List<EnvDetectorClass> 

deteclassList = new List<EnvDetectorClass>();
                    deteclassList.Add(EnvDetectorClass.WEBServer);
                    WorkResult rs1 = new WorkResult();
                    // The sub-check order is fixed: the web pair runs before the application trio,
                    // each group in the order shown here.
                    rs1 = new KDHRHostEnvDector().Check(deteclassList);
                    if (!rs1.IsSuccessful)
                    {
                        rs.IsSuccessful = false;
                        rs.Message.AddRange(rs1.Message);
                    }
                    rs1 = new IISADMINEnvDetector().Check(deteclassList);
                    if (!rs1.IsSuccessful)
                    {
                        rs.IsSuccessful = false;
                        rs.Message.AddRange(rs1.Message);
                    }

                }
                if (deteClass.Contains(EnvDetectorClass.AppServer))
                {
                    List<EnvDetectorClass> 
deteclassList = new List<EnvDetectorClass>();
                    deteclassList.Add(EnvDetectorClass.AppServer);
                    WorkResult rs1 = new WorkResult();
                    rs1 = new KDSvrMgrEnvDetector().Check(deteclassList);
                    if (!rs1.IsSuccessful)
                    {
                        rs.IsSuccessful = false;
                        rs.Message.AddRange(rs1.Message);
                    }
                    rs1 = new KDSvrMgrServiceEnvDetector().Check(deteclassList);
                    if (!rs1.IsSuccessful)
                    {
                        rs.IsSuccessful = false;
                        rs.Message.AddRange(rs1.Message);
                    }
                    rs1 = new KDBackgroundServiceEnvDetector().Check(deteclassList);
                    if (!rs1.IsSuccessful)
                    {
                        rs.IsSuccessful = false;
                        rs.Message.AddRange(rs1.Message);
                    }
                }

                // Set only after every requested sub-check has returned. A thrown exception leaves
                // WorkStatus false.
                rs.WorkStatus = true;

            }
            catch (Exception ex)
            {
                LogHelper.Error("ServiceEnvDetector->Check", ex);
                rs.Message.Clear();
                rs.IsSuccessful = false;
                rs.WorkStatus = false;
                rs.ErrorMessage = "检查服务发生错误:" + ex;
            }
            return rs;
            
        }
        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {
            WorkResult rs = new WorkResult();
            try
            {
                rs.Message.Clear();
                // The result starts as a success. Only a sub-detector whose repair fails turns it
                // false.
                rs.IsSuccessful = true;
                if (deteClass.Contains(EnvDetectorClass.WEBServer))
                {
                    List<EnvDetectorClass> 

deteclassList = new List<EnvDetectorClass>();
                    deteclassList.Add(EnvDetectorClass.WEBServer);
                    // The same instance runs Check and then Repair, so any state Check stores on
                    // the object is still there for Repair.
                    KDHRHostEnvDector hrhostobj = new KDHRHostEnvDector();
                    WorkResult rs1 = new WorkResult();
                    rs1 = hrhostobj.Check(deteclassList);
                    // Detectors that already pass are left untouched and add no message.
                    if (!rs1.IsSuccessful)
                    {
                        rs1 = hrhostobj.Repair(deteclassList);
                        // Only the repair's messages are copied. The failing check's messages are
                        // dropped once a repair is attempted, and a successful repair adds
                        // nothing.
                        if (!rs1.IsSuccessful)
                        {
                            rs.IsSuccessful = false;
                            rs.Message.AddRange(rs1.Message);
                        }
                    }
                    IISADMINEnvDetector iisobj = new IISADMINEnvDetector();
                    rs1 = iisobj.Check(deteclassList);
                    if (!rs1.IsSuccessful)
                    {
                        rs1 = iisobj.Repair(deteclassList);
                        if (!rs1.IsSuccessful)
                        {
                            rs.IsSuccessful = false;
                            rs.Message.AddRange(rs1.Message);
                        }
                    }
                }
              
                if (deteClass.Contains(EnvDetectorClass.AppServer))
                {
                    List<EnvDetectorClass> deteclassList = new List<EnvDetectorClass>();
                    deteclassList.Add(EnvDetectorClass.AppServer);
                    // The three application-server detectors follow the same check-then-repair
                    // pattern as the web pair above.
                    KDSvrMgrEnvDetector svrmgr = new KDSvrMgrEnvDetector();
                    WorkResult rs1 = new WorkResult();
                    rs1 = svrmgr.Check(deteclassList);
                    if (!rs1.IsSuccessful)
                    {
                        rs1 = svrmgr.Repair(deteclassList);
                        if (!rs1.IsSuccessful)
                        {
                            rs.IsSuccessful = false;
                            rs.Message.AddRange(rs1.Message);
                        }
                    }
                    KDSvrMgrServiceEnvDetector svrmgrservice = new KDSvrMgrServiceEnvDetector();
                    rs1 = svrmgrservice.Check(deteclassList);
                    if (!rs1.IsSuccessful)
                    {
                        rs1 = svrmgrservice.Repair(deteclassList);
                        if (!rs1.IsSuccessful)
                        {
                            rs.IsSuccessful = false;
                            rs.Message.AddRange(rs1.Message);
                        }
                    }
                    KDBackgroundServiceEnvDetector backservice = new KDBackgroundServiceEnvDetector();
                    rs1 = backservice.Check(deteclassList);
                    if (!rs1.IsSuccessful)
                    {
                        rs1 = backservice.Repair(deteclassList);
                        if (!rs1.IsSuccessful)
                        {
                            rs.IsSuccessful = false;
                            rs.Message.AddRange(rs1.Message);
                        }
                    }
                }

                // True means every requested detector was processed without an exception, whether
                // or not the repairs succeeded.
                rs.WorkStatus = true;

            }
            catch (Exception ex)
            {
                LogHelper.Error("ServiceEnvDetector->Repair:", ex);
                rs.Message.Clear();
                rs.IsSuccessful = false;
                rs.WorkStatus = false;
                rs.ErrorMessage = "修复服务发生错误:" + ex;
            }
            return rs;

        }
    }
}
