/*
 * Reports whether Guest is missing from the deny-local-logon privilege list, and takes it off on
 * repair. Check reads SeDenyInteractiveLogonRight from the [Privilege Rights] section of a fresh
 * secedit export in lsa.ini. Repair runs the ntrights tool in the application directory to revoke
 * that right from guest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace K3CloudAssistant.Common
{
    public class LsaDenyIntLogonEnvDetector : AbstractEnvDetector
    {
        public override void setDefaultVal()
        {
            base.setDefaultVal();
            sImg = "LocalPolicy";

        }
        public override WorkResult Check(List<EnvDetectorClass> deteClass)
        {
            WorkResult workResult = new WorkResult();
            try
            {
                string config = AppDomain.CurrentDomain.BaseDirectory + "lsa.ini";
                // Deleting the old export first keeps a failed secedit run from leaving stale data
                // behind; the file path is shared with the other secedit-based detectors.
                if (File.Exists(config))
                {
                    File.Delete(config);
                }
                WindowsHelper.RunCmd("secedit /export /CFG \"" + config + "\" /quiet");
                IniFileFunc ini = new IniFileFunc(config);

                // Contains is an ordinal, case-sensitive substring test on the whole entry, so
                // "Guest" or "Guests" anywhere in it fails the check, while an entry listing only
                // SID strings does not match.
                if (ini.IniReadValue("Privilege Rights", "SeDenyInteractiveLogonRight").Contains("Guest"))
                {
                    workResult.IsSuccessful = false;
                    workResult.Message.Add("“拒绝本地登录”，未去掉Guest用户");
                }
                else
                {
                    workResult.IsSuccessful = true;
                    workResult.Message.Add("“拒绝本地登录”，已去掉Guest用户");
                }
                // WorkStatus is set true whatever the secedit command returned, since the outcome
                // is judged from the exported file.
                workResult.WorkStatus = true;//nt.exe有的时候执行成功返回码就是失败         
            }
            catch (Exception ex)
            {
                LogHelper.Error("LsaDenyIntLogonEnvDetector->Check", ex);
                workResult.Message.Clear();
                workResult.IsSuccessful = false;
                workResult.WorkStatus = false;
                workResult.ErrorMessage = "检查拒绝本地登录发生错误:" + ex.ToString();//失败没有返回的原因啊
            }
            return workResult;
        }
        public override WorkResult Repair(List<EnvDetectorClass> deteClass)
        {
            WorkResult workResult = new WorkResult();
            try
            {
                // The tool path is quoted because BaseDirectory may contain spaces; -u names the
                // account and -r names the right to revoke.
                WindowsHelper.RunCmd("\"" + System.AppDomain.CurrentDomain.BaseDirectory + "ntrights\" -u guest -r SeDenyInteractiveLogonRight");
                workResult.IsSuccessful = true;
                workResult.WorkStatus = true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("LsaDenyIntLogonEnvDetector->Repair:", ex);
                workResult.Message.Clear();
                workResult.IsSuccessful = false;
                workResult.WorkStatus = false;
                workResult.ErrorMessage = "修复拒绝本地登录发生错误:" + ex.ToString();//失败没有返回的原因啊
            }
            return workResult;
        }
    }
}
