/*
 * Declares the report contract: listing reports and their details, listing one report's
 * parameters, starting a run that hands back a long qid, stopping that run by passing the same qid
 * to StopReport, and fetching a file by path as bytes. Every call takes the session token first
 * and may return a Fault.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using DrabeNo.Helpers;
using DrabeNo.Models;

namespace DrabeNo.Interfaces
{
    [ServiceContract(Namespace = "http://localhost/DrabeNo/")]
    public interface ITalvavanReports
    {
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short LstReports(string token, ref List<Report> rptLst);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short GetReports(string token, int[] ids, string[] properties, ReportSettings settings, ref List<Report> objLst);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short LstReportParameters(string token, int id, ref List<ReportParam> parLst);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short RunReport(string token, int id, List<ReportParam> prms, ref long qid);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short StopReport(string token, long qid);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short DownloadReport(string token, string path, ref byte[] bytes);
    }
}
