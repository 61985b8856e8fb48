// Stands in for the generated service reference "SmsEntWb" (the SOAP web service of SmsEnt's SMS
// gateway, an outside server). Only the operations SmsEnt calls; the address comes from the
// appSettings key "SmsEntWbUrl".
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace MELVABEX.Utility.SmsEntWb
{
    [ServiceContract(Namespace = "http://tempuri.org/")]
    public interface WebServiceSoap
    {
        [OperationContract(Action = "http://tempuri.org/mdsmssend")]
        string mdsmssend(string sn, string pwd, string mobile, string content, string ext, string stime, string rrid, string msgfmt);

        [OperationContract(Action = "http://tempuri.org/mdgxsend")]
        string mdgxsend(string sn, string pwd, string mobile, string content, string ext, string stime, string rrid, string msgfmt);

        [OperationContract(Action = "http://tempuri.org/mdgetSninfo")]
        string mdgetSninfo(string sn, string pwd);
    }

    public class WebServiceSoapClient : ClientBase<WebServiceSoap>, WebServiceSoap
    {
        public WebServiceSoapClient()
            : this(new BasicHttpBinding(), new EndpointAddress(ConfigurationManager.AppSettings["SmsEntWbUrl"]))
        {
        }

        public WebServiceSoapClient(Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        public string mdsmssend(string sn, string pwd, string mobile, string content, string ext, string stime, string rrid, string msgfmt)
        {
            return Channel.mdsmssend(sn, pwd, mobile, content, ext, stime, rrid, msgfmt);
        }

        public string mdgxsend(string sn, string pwd, string mobile, string content, string ext, string stime, string rrid, string msgfmt)
        {
            return Channel.mdgxsend(sn, pwd, mobile, content, ext, stime, rrid, msgfmt);
        }

        public string mdgetSninfo(string sn, string pwd)
        {
            return Channel.mdgetSninfo(sn, pwd);
        }
    }
}
