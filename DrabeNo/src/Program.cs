using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text;
using System.Xml;
using DrabeNo.Interfaces;

namespace DrabeNo
{
    /// <summary>
    /// Self-hosts TalvavanService at the BaseAddress of App.config: the three SOAP contracts and
    /// the metadata exchange endpoint on one address and one binding, the JSON contract under json/.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// SOAP 1.2 with WS-Addressing over HTTP, with room for reports and installers.
        /// </summary>
        public static CustomBinding Binding()
        {
            TextMessageEncodingBindingElement encoding = new TextMessageEncodingBindingElement(MessageVersion.Soap12WSAddressing10, Encoding.UTF8);
            encoding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
            HttpTransportBindingElement transport = new HttpTransportBindingElement();
            transport.MaxReceivedMessageSize = Int32.MaxValue;
            transport.MaxBufferSize = Int32.MaxValue;
            return new CustomBinding(encoding, transport);
        }

        public static ServiceHost Start()
        {
            Uri baseAddress = new Uri(ConfigurationManager.AppSettings["BaseAddress"]);
            // The one instance of the InstanceContextMode.Single service serves every contract.
            ServiceHost host = new ServiceHost(Activator.CreateInstance(typeof(TalvavanService), true), baseAddress);
            CustomBinding binding = Binding();

            // Added first: on Mono, the endpoint opened first takes the requests that match it.
            WebHttpBinding web = new WebHttpBinding();
            web.MaxReceivedMessageSize = Int32.MaxValue;
            host.AddServiceEndpoint(typeof(ITalvavanJSONService), web, "json").Behaviors.Add(new WebHttpBehavior());

            host.AddServiceEndpoint(typeof(ITalvavanService), binding, "");
            host.AddServiceEndpoint(typeof(ITalvavanObjects), binding, "");
            host.AddServiceEndpoint(typeof(ITalvavanReports), binding, "");
            host.Description.Behaviors.Add(new ServiceMetadataBehavior());
            host.AddServiceEndpoint(typeof(IMetadataExchange), binding, "");

            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            ServiceHost host = Start();
            Console.WriteLine("DrabeNo listening at {0}", host.BaseAddresses[0]);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
