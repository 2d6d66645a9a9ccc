/*
 * Bundles the database-server checks into one. Check runs six detectors in a fixed order:
 * installation, the MSSQLSERVER service, shared memory, named pipes, TCP/IP and database file
 * permissions. Repair runs the same sequence except the installation check, and repairs only the
 * items that fail. Neither method reads deteClass. Each sub-detector gets a list holding only
 * DBServer. Failures merge their messages into one result. An exception in any step stops the rest
 * and clears the messages.
 */
using System;
using System.Collections.Generic;

using Microsoft.Win32;


namespace K3CloudAssistant.Common
{
    /// <summary>
    /// 数据库环境初始化
    /// </summary>
    public class SqlServerEnvDetector : AbstractEnvDetector
    {
         public override   void setDefaultVal()
        {
            base.setDefaultVal();
            sImg = "SQL";
        }
         public override   WorkResult Check(List<EnvDetectorClass> deteClass)
         {
             
             WorkResult rs = new WorkResult();
             try
             {
                 //首次假设成功
                 rs.IsSuccessful = true;
                 // The caller's deteClass is ignored, so every sub-detector sees DBServer alone.
                 List<EnvDetectorClass> deteclassList = new List<EnvDetectorClass>();
                 deteclassList.Add(EnvDetectorClass.DBServer);


                 #region 检查Sqlservera是否安装
                 WorkResult rs1 = new WorkResult();
                 rs1 = new SqlServerExistEnvDetector().Check(deteclassList);
                 // All six checks run even after an earlier one fails. For example, a missing
                 // installation still lets the service and protocol checks add their own messages.
                 if (!rs1.IsSuccessful)
                 {
                     rs.IsSuccessful = false;
                     rs.Message.AddRange(rs1.Message);
                 }
                 #endregion
                 #region 检查MSSQLSERVER服务
                 // MSSQLServerEnvDetector reports a stopped or missing service as a failure, so
                 // either case adds a message here.
                 rs1 = new MSSQLServerEnvDetector().Check(deteclassList);
                 if (!rs1.IsSuccessful)
                 {
                     rs.IsSuccessful = false;
                     rs.Message.AddRange(rs1.Message);
                 }
                 #endregion
                 #region 共享内存检查
                 rs1 = new SqlServerSmEnvDetector().Check(deteclassList);
                 if (!rs1.IsSuccessful)
                 {
                     rs.IsSuccessful = false;
                     rs.Message.AddRange(rs1.Message);
                 }
                 #endregion
                 #region 命名管道检查
                 rs1 = new SqlServerNpEnvDetector().Check(deteclassList);
                 if (!rs1.IsSuccessful)
                 {
                     rs.IsSuccessful = false;
                     rs.Message.AddRange(rs1.Message);
                 }
                 #endregion
                 #region tcp/ip检查
                 rs1 = new SqlServerTcpEnvDetector().Check(deteclassList);
                 if (!rs1.IsSuccessful)
                 {
                     rs.IsSuccessful = false;
                     rs.Message.AddRange(rs1.Message);
                 }
                 #endregion
                 #region 数据库文件权限检查
                 rs1 = new DbFilePermissionEnvDetector().Check(deteclassList);
                 if (!rs1.IsSuccessful)
                 {
                     rs.IsSuccessful = false;
                     rs.Message.AddRange(rs1.Message);
                 }
                 #endregion
                 // Set only when all six sub-checks returned. An exception in any of them lands in
                 // the catch with WorkStatus false.
                 rs.WorkStatus = true;
             }
             catch (Exception ex)
             {
                 LogHelper.Error("SqlServerEnvDetector->Check", ex);
                 rs.Message.Clear();
                 rs.IsSuccessful = false;
                 rs.WorkStatus = false;
                 rs.ErrorMessage = "检查SQL Server发生错误:" + ex;
             }
             return rs;
          
         
         }
         public override WorkResult Repair(List<EnvDetectorClass> deteClass)
         {
             WorkResult rs = new WorkResult();
             try
             {
                 rs.Message.Clear();
                 // The result starts as a success. Only a repair that fails after a failed check
                 // turns it false.
                 rs.IsSuccessful = true;
                 List<EnvDetectorClass> deteclassList = new List<EnvDetectorClass>();
                 deteclassList.Add(EnvDetectorClass.DBServer);
                 #region 检查MSSQLSERVER服务
                 // The installation detector is not part of this sequence. Its Repair returns
                 // null, so there is nothing to run for it.
                 MSSQLServerEnvDetector msserverobj = new MSSQLServerEnvDetector();
                 WorkResult rs1 = new WorkResult();
                 // Check and Repair run on the same instance. MSSQLServerEnvDetector fetches the
                 // service again in Repair, so the Check result here only decides whether to
                 // repair.
                 rs1 = msserverobj.Check(deteclassList);
                 if (!rs1.IsSuccessful)
                 {
                     // When MSSQLSERVER does not exist, this Repair returns a result with no
                     // message, so nothing explanatory is added for that case.
                     rs1 = msserverobj.Repair(deteclassList);
                     // Only the repair's messages are kept. A failing check followed by a
                     // successful repair leaves no trace in the result.
                     if (!rs1.IsSuccessful)
                     {
                         rs.IsSuccessful = false;
                         rs.Message.AddRange(rs1.Message);
                     }
                 }
                 #endregion
              
                 #region 共享内存检查
                 SqlServerSmEnvDetector smobj = new SqlServerSmEnvDetector();
                 rs1 = smobj.Check(deteclassList);
                 if (!rs1.IsSuccessful)
                 {
                     rs1 = smobj.Repair(deteclassList);
                     if (!rs1.IsSuccessful)
                     {
                         rs.IsSuccessful = false;
                         rs.Message.AddRange(rs1.Message);
                     }
                 }
                 #endregion
                 #region 命名管道检查
                 SqlServerNpEnvDetector npobj = new SqlServerNpEnvDetector();
                 rs1 = npobj.Check(deteclassList);
                 if (!rs1.IsSuccessful)
                 {
                     rs1 = npobj.Repair(deteclassList);
                     if (!rs1.IsSuccessful)
                     {
                         rs.IsSuccessful = false;
                         rs.Message.AddRange(rs1.Message);
                     }
                 }
                 #endregion
                 #region tcp/ip检查
                 SqlServerTcpEnvDetector tcpobj = new SqlServerTcpEnvDetector();
                 rs1 = tcpobj.Check(deteclassList);
                 if (!rs1.IsSuccessful)
                 {
                     rs1 = tcpobj.Repair(deteclassList);
                     if (!rs1.IsSuccessful)
                     {
                         rs.IsSuccessful = false;
                         rs.Message.AddRange(rs1.Message);
                     }
                 }
                 #endregion
                 #region 数据库文件权限检查
                 DbFilePermissionEnvDetector dbfileobj = new DbFilePermissionEnvDetector();
                 rs1 = dbfileobj.Check(deteclassList);
                 if (!rs1.IsSuccessful)
                 {
                     rs1 = dbfileobj.Repair(deteclassList);
                     if (!rs1.IsSuccessful)
                     {
                         rs.IsSuccessful = false;
                         rs.Message.AddRange(rs1.Message);
                     }
                 }
                 #endregion
                 // True means every step was processed without an exception, whether or not the
                 // repairs succeeded.
                 rs.WorkStatus = true;
             }
             catch (Exception ex)
             {
                 LogHelper.Error("SqlServerEnvDetector->Repair:", ex);
                 rs.Message.Clear();
                 rs.IsSuccessful = false;
                 rs.WorkStatus = false;
                 rs.ErrorMessage = "修复SQL Server发生错误:" + ex;
             }
             return rs;
                     
         }
    }
}
