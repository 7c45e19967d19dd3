/*
 * Declares the session and utility contract. LogIn or UserLogIn hands back a token through ref,
 * which GetRemainingSession, CheckToken, ListenIn, SeeIn, SendMessage and LogOut then take.
 * GetFileProgress takes a long rqst, the type GetApplicationFile returns, and reports its counts
 * through ref integers. Only LogIn, UserLogIn, GetRemainingSession and SendMessage declare a typed
 * Fault.
 */
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using DrabeNo.Helpers;
using DrabeNo.Models;

namespace DrabeNo.Interfaces
{
    [ServiceContract(Namespace = "http://localhost/DrabeNo/")]
    public interface ITalvavanService
    {

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short LogIn(string AgentID, string Password, ref string Token);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short UserLogIn(string username, string password, ref string token);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short GetRemainingSession(string token, ref long seconds);

        [OperationContract]
        short LogOut(string Token);
                
        [OperationContract]
        string GetIPAddress();

        [OperationContract]
        string GetApplicationFileVersion(string file);
        
        [OperationContract]
        long GetApplicationFile(string file, string destination, string agent, string pass);
        
        /// <summary>
        /// The message name of the received parameter is spelled recieved; clients match that name,
        /// so changing either spelling changes the message contract.
        /// </summary>
        [OperationContract]
        short GetFileProgress(long rqst, ref int returncode, ref int progress, [MessageParameter(Name = "recieved")] ref int received, ref int total);

        [OperationContract]
        short CheckToken(string token);

        [OperationContract]
        long ListenIn(string token, long agentid, long location);

        /// <summary>
        /// host, port and pass all come back through ref; iswebsocket is the only flag the caller
        /// sends.
        /// </summary>
        [OperationContract]
        short SeeIn(string token, long agentid, bool iswebsocket, ref string host, ref int port, ref long pass);

        [OperationContract]
        Configuration GetTalvavanConfiguration();

        [OperationContract]
        short GetTalvavanRequest(long qid, bool destroy, ref TalvavanRequest req);
        
        [OperationContract]
        short GetRequestProgress(long qid, ref int progress);

        [OperationContract]
        short GetServerTime(ref string time);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short SendMessage(string token, string message, int[] recipients);
    }
}
