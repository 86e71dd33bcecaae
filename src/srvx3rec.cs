// Reference Web du Web Service X3 CAdxWebServiceXmlCC (SOAP 1.1 rpc/encoded), reduite aux membres appeles
using System.Configuration;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Dorvatro.srvx3rec
{
    /// <summary>
    /// Requests go out as SOAP 1.1 rpc calls under this binding. The binding name and namespace
    /// have to match what the X3 server expects.
    /// </summary>
    [WebServiceBinding(Name = "CAdxWebServiceXmlCCSoapBinding", Namespace = "http://www.adonix.com/WSS")]
    public class CAdxWebServiceXmlCCService : SoapHttpClientProtocol
    {
        public CAdxWebServiceXmlCCService()
        {
            // The endpoint is not fixed in code: each new instance reads it from the
            // X3WebServiceUrl app setting.
            Url = ConfigurationManager.AppSettings["X3WebServiceUrl"];
        }

        /// <summary>
        /// The SOAPAction header is sent empty. In rpc style the method name becomes the request
        /// element, placed in the WSS namespace.
        /// </summary>
        [SoapRpcMethod("", RequestNamespace = "http://www.adonix.com/WSS", ResponseNamespace = "http://www.adonix.com/WSS")]
        [return: SoapElement("saveReturn")]
        public CAdxResultXml save(CAdxCallContext callContext, string publicName, string objectXml)
        {
            // Invoke returns the return value and any out values as an array. Item 0 is the return
            // value, which is cast to the result type.
            return (CAdxResultXml)Invoke("save", new object[] { callContext, publicName, objectXml })[0];
        }

        [SoapRpcMethod("", RequestNamespace = "http://www.adonix.com/WSS", ResponseNamespace = "http://www.adonix.com/WSS")]
        [return: SoapElement("modifyReturn")]
        public CAdxResultXml modify(CAdxCallContext callContext, string publicName, CAdxParamKeyValue[] objectKeys, string objectXml)
        {
            return (CAdxResultXml)Invoke("modify", new object[] { callContext, publicName, objectKeys, objectXml })[0];
        }

        [SoapRpcMethod("", RequestNamespace = "http://www.adonix.com/WSS", ResponseNamespace = "http://www.adonix.com/WSS")]
        [return: SoapElement("runReturn")]
        public CAdxResultXml run(CAdxCallContext callContext, string publicName, string inputXml)
        {
            // inputXml is passed as a string, and the reply comes back in the same result shape as
            // save and modify.
            return (CAdxResultXml)Invoke("run", new object[] { callContext, publicName, inputXml })[0];
        }
    }

    /// <summary>
    /// Field names are serialized as element names, so renaming a field here changes what the
    /// server receives.
    /// </summary>
    [SoapType(Namespace = "http://www.adonix.com/WSS")]
    public class CAdxCallContext
    {
        public string codeLang;
        public string poolAlias;
        public string requestConfig;
    }

    [SoapType(Namespace = "http://www.adonix.com/WSS")]
    public class CAdxParamKeyValue
    {
        public string key;
        public string value;
    }

    [SoapType(Namespace = "http://www.adonix.com/WSS")]
    public class CAdxMessage
    {
        public string message;
    }

    [SoapType(Namespace = "http://www.adonix.com/WSS")]
    public class CAdxResultXml
    {
        public CAdxMessage[] messages;
        public string resultXml;
        public int status;
    }
}
