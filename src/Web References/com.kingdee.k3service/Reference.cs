/*
 * Calls two operations of a SOAP web service through the .NET SoapHttpClientProtocol proxy base
 * class. The endpoint is read from configuration when the proxy is constructed. Each method sends
 * its arguments as a wrapped, literal document request and reads the reply as a bool.
 */
using System.Configuration;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;

namespace K3CloudAssistant.Common.com.kingdee.k3service
{
    /// <summary>
    /// 云平台服务的Web引用代理（地址取自.config的appSettings中的CloudServiceUrl）
    /// </summary>
    [WebServiceBinding(Name = "KingdeeCloudServiceSoap", Namespace = "http://tempuri.org/")]
    public partial class KingdeeCloudService : SoapHttpClientProtocol
    {
        public KingdeeCloudService()
        {
            // This is read once per instance. When the CloudServiceUrl key is absent, AppSettings
            // yields null.
            this.Url = ConfigurationManager.AppSettings["CloudServiceUrl"];
        }

        [SoapDocumentMethod("http://tempuri.org/SaveAdvServiceUseInfo", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool SaveAdvServiceUseInfo(string appId, string type, string mac, string ip, string operType, string sign)
        {
            object[] results = this.Invoke("SaveAdvServiceUseInfo", new object[] { appId, type, mac, ip, operType, sign });
            // Invoke returns the deserialized reply parts in order, so the single return value is
            // at index 0. The unboxing cast throws if that part is null or is not a bool.
            return (bool)results[0];
        }

        [SoapDocumentMethod("http://tempuri.org/CollectionInformation", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        public bool CollectionInformation(string json)
        {
            object[] results = this.Invoke("CollectionInformation", new object[] { json });
            return (bool)results[0];
        }
    }
}
