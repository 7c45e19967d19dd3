namespace TalvavanPortal.TalvavanServiceReference {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class TalvavanServiceClient : System.ServiceModel.ClientBase<TalvavanPortal.TalvavanServiceReference.ITalvavanService>, TalvavanPortal.TalvavanServiceReference.ITalvavanService {
        
        public TalvavanServiceClient() {
        }
        
        public TalvavanServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public TalvavanServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public TalvavanServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public TalvavanServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public short LogIn(string AgentID, string Password, ref string Token) {
            return base.Channel.LogIn(AgentID, Password, ref Token);
        }
        
        public short UserLogIn(string username, string password, ref string token) {
            return base.Channel.UserLogIn(username, password, ref token);
        }
        
        public short getRemainingSession(string token, ref long seconds) {
            return base.Channel.getRemainingSession(token, ref seconds);
        }
        
        public short LogOut(string Token) {
            return base.Channel.LogOut(Token);
        }
        
        public string GetIPAddress() {
            return base.Channel.GetIPAddress();
        }
        
        public string GetApplicationFileVersion(string file) {
            return base.Channel.GetApplicationFileVersion(file);
        }
        
        public long GetApplicationFile(string file, string destination, string agent, string pass) {
            return base.Channel.GetApplicationFile(file, destination, agent, pass);
        }
        
        public short GetFileProgress(long rqst, ref int returncode, ref int progress, ref int recieved, ref int total) {
            return base.Channel.GetFileProgress(rqst, ref returncode, ref progress, ref recieved, ref total);
        }
        
        public short CheckToken(string token) {
            return base.Channel.CheckToken(token);
        }
        
        public TalvavanPortal.TalvavanServiceReference.Configuration GetTalvavanConfiguration() {
            return base.Channel.GetTalvavanConfiguration();
        }
        
        public short GetTalvavanRequest(long qid, bool destroy, ref TalvavanPortal.TalvavanServiceReference.TalvavanRequest req) {
            return base.Channel.GetTalvavanRequest(qid, destroy, ref req);
        }
        
        public short GetRequestProgress(long qid, ref int progress) {
            return base.Channel.GetRequestProgress(qid, ref progress);
        }
        
        public short SendMessage(string token, long agentid, string message, int[] recipients) {
            return base.Channel.SendMessage(token, agentid, message, recipients);
        }
    }
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class TalvavanObjectsClient : System.ServiceModel.ClientBase<TalvavanPortal.TalvavanServiceReference.ITalvavanObjects>, TalvavanPortal.TalvavanServiceReference.ITalvavanObjects {
        
        public TalvavanObjectsClient() {
        }
        
        public TalvavanObjectsClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public TalvavanObjectsClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public TalvavanObjectsClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public TalvavanObjectsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public short LstAgents(ref TalvavanPortal.TalvavanServiceReference.Agent[] agtLst) {
            return base.Channel.LstAgents(ref agtLst);
        }
        
        public short LstBaseObjects(string token, TalvavanPortal.TalvavanServiceReference.ObjectType objtype, ref TalvavanPortal.TalvavanServiceReference.BaseObject[] objLst) {
            return base.Channel.LstBaseObjects(token, objtype, ref objLst);
        }
        
        public short LstBaseObjectsExt(string token, TalvavanPortal.TalvavanServiceReference.ObjectType objtype, ref TalvavanPortal.TalvavanServiceReference.BaseObject[] objLst) {
            return base.Channel.LstBaseObjectsExt(token, objtype, ref objLst);
        }
        
        public short AddAgent(string token, TalvavanPortal.TalvavanServiceReference.Agent agt) {
            return base.Channel.AddAgent(token, agt);
        }
        
        public short AddSurvey(string token, TalvavanPortal.TalvavanServiceReference.TalvavanProperty[] parameters, ref long surveyid) {
            return base.Channel.AddSurvey(token, parameters, ref surveyid);
        }
    }
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class TalvavanReportsClient : System.ServiceModel.ClientBase<TalvavanPortal.TalvavanServiceReference.ITalvavanReports>, TalvavanPortal.TalvavanServiceReference.ITalvavanReports {
        
        public TalvavanReportsClient() {
        }
        
        public TalvavanReportsClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public TalvavanReportsClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public TalvavanReportsClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public TalvavanReportsClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public short LstReports(string token, ref TalvavanPortal.TalvavanServiceReference.Report[] rptLst) {
            return base.Channel.LstReports(token, ref rptLst);
        }
        
        public short LstReportParameters(string token, int id, ref TalvavanPortal.TalvavanServiceReference.ReportParam[] parLst) {
            return base.Channel.LstReportParameters(token, id, ref parLst);
        }
        
        public short RunReport(string token, int id, TalvavanPortal.TalvavanServiceReference.ReportParam[] prms, ref long qid) {
            return base.Channel.RunReport(token, id, prms, ref qid);
        }
        
        public short StopReport(string token, long qid) {
            return base.Channel.StopReport(token, qid);
        }
        
        public short DownloadReport(string token, string path, ref byte[] bytes) {
            return base.Channel.DownloadReport(token, path, ref bytes);
        }
    }
}
