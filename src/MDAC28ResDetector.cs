namespace K3CloudAssistant.Common
{
    public class MDAC28ResDetector : AbstractResDetector
    {
    }
}
