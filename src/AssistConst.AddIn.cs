/*
 * Two placeholder detectors whose Check and Setup each return a new WorkResult that carries only a
 * fixed message, with no detection or repair performed.
 */
using System.Management;
using System.Management.Automation;
namespace K3CloudAssistant.Common
{
    internal class test2ResDetector : AbstractResDetector
    {
        //测试
        public override WorkResult Check()
        {
            // The result keeps WorkResult's default flags; only a message is added.
            WorkResult wkResult = new WorkResult();
            wkResult.Message.Add("测试检测2");
            return wkResult;
        }

        public override WorkResult Setup()
        {
            WorkResult wkResult = new WorkResult();
            wkResult.Message.Add("测试修复2");
            return wkResult;
        }
    }

    /// <summary>
    /// This is a public counterpart of test2ResDetector that differs only in its message text.
    /// </summary>
    public class testResDetector : AbstractResDetector
    {
        //测试
        public override WorkResult Check()
        {
            WorkResult wkResult = new WorkResult();
            wkResult.Message.Add("测试检测");
            return wkResult;
        }

        public override WorkResult Setup()
        {
            WorkResult wkResult = new WorkResult();
            wkResult.Message.Add("测试修复");
            return wkResult;
        }
    }
}
