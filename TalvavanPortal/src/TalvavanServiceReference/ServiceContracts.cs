namespace TalvavanPortal.TalvavanServiceReference {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ObjectType", Namespace="http://schemas.datacontract.org/2004/07/DrabeNo.Enums")]
    public enum ObjectType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        OUTBOUNDGROUP = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        INBOUNDGROUP = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        AGENT = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LOCATION = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RESTRICTION = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PROJECT = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ROUTE = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        TASK = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SURVEY = 71,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        VBSCRIPT = 72,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CTSCRIPT = 73,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EMAILBOX = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WEB = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CHAT = 91,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CALLME = 92,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LIST = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SKILL = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ALARM = 12,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        RECORDING = 13,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        INBOUNDNUMBER = 14,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GENERALALARM = 16,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PAUSE = 17,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EXTERNALNUMBER = 20,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LEGEND = 21,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        EXIT = 22,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        VERTICAL_LINE = 23,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        GENERALSETTING = 24,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BLACKLIST = 25,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SLA = 26,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PREDEFINEDMESSAGE = 27,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MAILINGOPTIONS = 28,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CAPIGROUP = 29,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        REPORT = 30,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        REPORT_FIELDTYPE = 31,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LOGFILE = 32,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CODINGGROUP = 33,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ReportDataType", Namespace="http://schemas.datacontract.org/2004/07/DrabeNo.Enums")]
    public enum ReportDataType : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unspecified = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DateTime = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        task = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        agent = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        String = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DateRange = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        list = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        survey = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        vbscript = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ctscript = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        inboundgroup = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        datetimeinterval = 11,
    }
    
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://localhost/DrabeNo/", ConfigurationName="TalvavanServiceReference.ITalvavanObjects")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ITalvavanObjects {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/DrabeNo/ITalvavanObjects/LstAgents", ReplyAction="http://localhost/DrabeNo/ITalvavanObjects/LstAgentsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TalvavanPortal.TalvavanServiceReference.Fault), Action="http://localhost/DrabeNo/ITalvavanObjects/LstAgentsFaultFault", Name="Fault", Namespace="http://schemas.datacontract.org/2004/07/DrabeNo.Models")]
        short LstAgents(ref TalvavanPortal.TalvavanServiceReference.Agent[] agtLst);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/DrabeNo/ITalvavanObjects/LstBaseObjects", ReplyAction="http://localhost/DrabeNo/ITalvavanObjects/LstBaseObjectsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TalvavanPortal.TalvavanServiceReference.Fault), Action="http://localhost/DrabeNo/ITalvavanObjects/LstBaseObjectsFaultFault", Name="Fault", Namespace="http://schemas.datacontract.org/2004/07/DrabeNo.Models")]
        short LstBaseObjects(string token, TalvavanPortal.TalvavanServiceReference.ObjectType objtype, ref TalvavanPortal.TalvavanServiceReference.BaseObject[] objLst);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/DrabeNo/ITalvavanObjects/LstBaseObjectsExt", ReplyAction="http://localhost/DrabeNo/ITalvavanObjects/LstBaseObjectsExtResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TalvavanPortal.TalvavanServiceReference.Fault), Action="http://localhost/DrabeNo/ITalvavanObjects/LstBaseObjectsExtFaultFault", Name="Fault", Namespace="http://schemas.datacontract.org/2004/07/DrabeNo.Models")]
        short LstBaseObjectsExt(string token, TalvavanPortal.TalvavanServiceReference.ObjectType objtype, ref TalvavanPortal.TalvavanServiceReference.BaseObject[] objLst);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/DrabeNo/ITalvavanObjects/AddAgent", ReplyAction="http://localhost/DrabeNo/ITalvavanObjects/AddAgentResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TalvavanPortal.TalvavanServiceReference.Fault), Action="http://localhost/DrabeNo/ITalvavanObjects/AddAgentFaultFault", Name="Fault", Namespace="http://schemas.datacontract.org/2004/07/DrabeNo.Models")]
        short AddAgent(string token, TalvavanPortal.TalvavanServiceReference.Agent agt);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/DrabeNo/ITalvavanObjects/AddSurvey", ReplyAction="http://localhost/DrabeNo/ITalvavanObjects/AddSurveyResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TalvavanPortal.TalvavanServiceReference.Fault), Action="http://localhost/DrabeNo/ITalvavanObjects/AddSurveyFaultFault", Name="Fault", Namespace="http://schemas.datacontract.org/2004/07/DrabeNo.Models")]
        short AddSurvey(string token, TalvavanPortal.TalvavanServiceReference.TalvavanProperty[] parameters, ref long surveyid);
    }
    
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://localhost/DrabeNo/", ConfigurationName="TalvavanServiceReference.ITalvavanReports")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ITalvavanReports {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/DrabeNo/ITalvavanReports/LstReports", ReplyAction="http://localhost/DrabeNo/ITalvavanReports/LstReportsResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TalvavanPortal.TalvavanServiceReference.Fault), Action="http://localhost/DrabeNo/ITalvavanReports/LstReportsFaultFault", Name="Fault", Namespace="http://schemas.datacontract.org/2004/07/DrabeNo.Models")]
        short LstReports(string token, ref TalvavanPortal.TalvavanServiceReference.Report[] rptLst);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/DrabeNo/ITalvavanReports/LstReportParameters", ReplyAction="http://localhost/DrabeNo/ITalvavanReports/LstReportParametersResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TalvavanPortal.TalvavanServiceReference.Fault), Action="http://localhost/DrabeNo/ITalvavanReports/LstReportParametersFaultFault", Name="Fault", Namespace="http://schemas.datacontract.org/2004/07/DrabeNo.Models")]
        short LstReportParameters(string token, int id, ref TalvavanPortal.TalvavanServiceReference.ReportParam[] parLst);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/DrabeNo/ITalvavanReports/RunReport", ReplyAction="http://localhost/DrabeNo/ITalvavanReports/RunReportResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TalvavanPortal.TalvavanServiceReference.Fault), Action="http://localhost/DrabeNo/ITalvavanReports/RunReportFaultFault", Name="Fault", Namespace="http://schemas.datacontract.org/2004/07/DrabeNo.Models")]
        short RunReport(string token, int id, TalvavanPortal.TalvavanServiceReference.ReportParam[] prms, ref long qid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/DrabeNo/ITalvavanReports/StopReport", ReplyAction="http://localhost/DrabeNo/ITalvavanReports/StopReportResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TalvavanPortal.TalvavanServiceReference.Fault), Action="http://localhost/DrabeNo/ITalvavanReports/StopReportFaultFault", Name="Fault", Namespace="http://schemas.datacontract.org/2004/07/DrabeNo.Models")]
        short StopReport(string token, long qid);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/DrabeNo/ITalvavanReports/DownloadReport", ReplyAction="http://localhost/DrabeNo/ITalvavanReports/DownloadReportResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TalvavanPortal.TalvavanServiceReference.Fault), Action="http://localhost/DrabeNo/ITalvavanReports/DownloadReportFaultFault", Name="Fault", Namespace="http://schemas.datacontract.org/2004/07/DrabeNo.Models")]
        short DownloadReport(string token, string path, ref byte[] bytes);
    }
    
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://localhost/DrabeNo/", ConfigurationName="TalvavanServiceReference.ITalvavanService")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface ITalvavanService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/DrabeNo/ITalvavanService/LogIn", ReplyAction="http://localhost/DrabeNo/ITalvavanService/LogInResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TalvavanPortal.TalvavanServiceReference.Fault), Action="http://localhost/DrabeNo/ITalvavanService/LogInFaultFault", Name="Fault", Namespace="http://schemas.datacontract.org/2004/07/DrabeNo.Models")]
        short LogIn(string AgentID, string Password, ref string Token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/DrabeNo/ITalvavanService/UserLogIn", ReplyAction="http://localhost/DrabeNo/ITalvavanService/UserLogInResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TalvavanPortal.TalvavanServiceReference.Fault), Action="http://localhost/DrabeNo/ITalvavanService/UserLogInFaultFault", Name="Fault", Namespace="http://schemas.datacontract.org/2004/07/DrabeNo.Models")]
        short UserLogIn(string username, string password, ref string token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/DrabeNo/ITalvavanService/getRemainingSession", ReplyAction="http://localhost/DrabeNo/ITalvavanService/getRemainingSessionResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TalvavanPortal.TalvavanServiceReference.Fault), Action="http://localhost/DrabeNo/ITalvavanService/getRemainingSessionFaultFault", Name="Fault", Namespace="http://schemas.datacontract.org/2004/07/DrabeNo.Models")]
        short getRemainingSession(string token, ref long seconds);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/DrabeNo/ITalvavanService/LogOut", ReplyAction="http://localhost/DrabeNo/ITalvavanService/LogOutResponse")]
        short LogOut(string Token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/DrabeNo/ITalvavanService/GetIPAddress", ReplyAction="http://localhost/DrabeNo/ITalvavanService/GetIPAddressResponse")]
        string GetIPAddress();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/DrabeNo/ITalvavanService/GetApplicationFileVersion", ReplyAction="http://localhost/DrabeNo/ITalvavanService/GetApplicationFileVersionResponse")]
        string GetApplicationFileVersion(string file);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/DrabeNo/ITalvavanService/GetApplicationFile", ReplyAction="http://localhost/DrabeNo/ITalvavanService/GetApplicationFileResponse")]
        long GetApplicationFile(string file, string destination, string agent, string pass);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/DrabeNo/ITalvavanService/GetFileProgress", ReplyAction="http://localhost/DrabeNo/ITalvavanService/GetFileProgressResponse")]
        short GetFileProgress(long rqst, ref int returncode, ref int progress, ref int recieved, ref int total);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/DrabeNo/ITalvavanService/CheckToken", ReplyAction="http://localhost/DrabeNo/ITalvavanService/CheckTokenResponse")]
        short CheckToken(string token);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/DrabeNo/ITalvavanService/GetTalvavanConfiguration", ReplyAction="http://localhost/DrabeNo/ITalvavanService/GetTalvavanConfigurationResponse")]
        TalvavanPortal.TalvavanServiceReference.Configuration GetTalvavanConfiguration();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/DrabeNo/ITalvavanService/GetTalvavanRequest", ReplyAction="http://localhost/DrabeNo/ITalvavanService/GetTalvavanRequestResponse")]
        short GetTalvavanRequest(long qid, bool destroy, ref TalvavanPortal.TalvavanServiceReference.TalvavanRequest req);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/DrabeNo/ITalvavanService/GetRequestProgress", ReplyAction="http://localhost/DrabeNo/ITalvavanService/GetRequestProgressResponse")]
        short GetRequestProgress(long qid, ref int progress);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://localhost/DrabeNo/ITalvavanService/SendMessage", ReplyAction="http://localhost/DrabeNo/ITalvavanService/SendMessageResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(TalvavanPortal.TalvavanServiceReference.Fault), Action="http://localhost/DrabeNo/ITalvavanService/SendMessageFaultFault", Name="Fault", Namespace="http://schemas.datacontract.org/2004/07/DrabeNo.Models")]
        short SendMessage(string token, long agentid, string message, int[] recipients);
    }
}
