namespace K3CloudAssistant.Common
{
    public class JAVAVMResDetector : AbstractResDetector
    {
    }
}
