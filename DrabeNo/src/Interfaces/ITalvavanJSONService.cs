/*
 * Declares three POST endpoints, Service, Reports and Objects, each taking the raw request body as
 * a stream and answering with a stream marked as JSON. Parsing the body and writing the reply are
 * left to the implementing class.
 */
using DrabeNo.Enums;
using DrabeNo.Models;
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;

namespace DrabeNo.Interfaces
{
    [ServiceContract(Namespace = "http://localhost/DrabeNo/")]
    public interface ITalvavanJSONService
    {
        [OperationContract(Name = "Service")]
        [WebInvoke(Method = "POST",
        RequestFormat = WebMessageFormat.Json,
        ResponseFormat = WebMessageFormat.Json,
        UriTemplate = "Service")]
        System.IO.Stream Service(System.IO.Stream JSONdata);


        /// <summary>
        /// Unlike Service, this operation and Objects set no RequestFormat, only the JSON response
        /// format.
        /// </summary>
        [OperationContract(Name = "Reports")]
        [WebInvoke(Method = "POST",
        ResponseFormat = WebMessageFormat.Json,
        UriTemplate = "Reports")]
        System.IO.Stream Reports(System.IO.Stream JSONdata);

        [OperationContract(Name = "Objects")]
        [WebInvoke(Method = "POST",
        ResponseFormat = WebMessageFormat.Json,
        UriTemplate = "Objects")]
        System.IO.Stream Objects(System.IO.Stream JSONdata);        
    }
}
