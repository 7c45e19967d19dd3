/*
 * Declares the SOAP contract for reading and changing configuration objects. Each operation
 * returns a short status and passes its real output through ref parameters, which WCF sends with
 * the request and overwrites from the reply. Every object kind has a Get and a Set: Get takes a
 * token, ids, property names and a settings object of the same kind and fills a typed list, while
 * Set takes one object, a props array and a ref id. LstBaseObjects can supply the ids a Get method
 * takes. Every operation may return a typed Fault instead of its result.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;
using DrabeNo.Helpers;
using DrabeNo.Models;
using DrabeNo.Enums;


namespace DrabeNo.Interfaces
{
    /// <summary>
    /// Uses the same namespace string as the other three contracts, so all of their messages share
    /// one XML namespace.
    /// </summary>
    [ServiceContract(Namespace = "http://localhost/DrabeNo/")]
    public interface ITalvavanObjects
    {        
        /// <summary>
        /// Needs no token: the portal lists the supervisors before anyone has logged on.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short LstAgents(ref List<Agent> agtLst);

        /// <summary>
        /// The id and name of every object of a type.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short LstBaseObjects(string token, ObjectType objtype, ref List<BaseObject> objLst);

        /// <summary>
        /// AgentSettings carries one bool per related part of an Agent: AgentState,
        /// SupervisorState, Skills, Pauses, Alarms and Memberships. Get methods take ids as int
        /// while Set methods hand ids back as long, so an id must be at most 2147483647 to be
        /// passed back in here.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short GetAgents(string token, int[] ids, string[] properties, AgentSettings settings, ref List<Agent> objLst);        

        /// <summary>
        /// The false default for encrpwd is filled in at compile time by C# callers of this
        /// interface and is not part of the message contract; Agent itself carries
        /// EncryptedPassword.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short SetAgent(string token, Agent obj, string[] props, ref long objid, bool encrpwd = false);

        /// <summary>
        /// CapiGroup ids are the ones LstBaseObjects returns for ObjectType.CAPIGROUP, value 29.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short GetCapiGroups(string token, int[] ids, string[] properties, CapiGroupSettings settings, ref List<CapiGroup> objLst);        

        /// <summary>
        /// objid goes out with the request and is overwritten by the value in the reply, as in
        /// every Set method here.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short SetCapiGroup(string token, CapiGroup obj, string[] props, ref long objid);        

        /// <summary>
        /// Listed under ObjectType.CODINGGROUP, value 33.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short GetCodingGroups(string token, int[] ids, string[] properties, CodingGroupSettings settings, ref List<CodingGroup> objLst);        

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short SetCodingGroup(string token, CodingGroup obj, string[] props, ref long objid);        

        /// <summary>
        /// Listed under ObjectType.INBOUNDGROUP, value 1.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short GetInboundGroups(string token, int[] ids, string[] properties, InboundGroupSettings settings, ref List<InboundGroup> objLst);        

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short SetInboundGroup(string token, InboundGroup obj, string[] props, ref long objid);        

        /// <summary>
        /// Listed under ObjectType.OUTBOUNDGROUP, value 0, the default value of that enum.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short GetOutboundGroups(string token, int[] ids, string[] properties, OutboundGroupSettings settings, ref List<OutboundGroup> objLst);        

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short SetOutboundGroup(string token, OutboundGroup obj, string[] props, ref long objid);
        
        /// <summary>
        /// Listed under ObjectType.CTSCRIPT, value 73.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short GetCTScripts(string token, int[] ids, string[] properties, CTScriptSettings settings, ref List<CTScript> objLst);        

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short SetCTScript(string token, CTScript obj, string[] props, ref long objid);        

        /// <summary>
        /// Listed under ObjectType.VBSCRIPT, value 72.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short GetVBScripts(string token, int[] ids, string[] properties, VBScriptSettings settings, ref List<VBScript> objLst);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short SetVBScript(string token, VBScript obj, string[] props, ref long objid);

        /// <summary>
        /// Listed under ObjectType.SURVEY, value 71.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short GetSurveys(string token, int[] ids, string[] properties, SurveySettings settings, ref List<Survey> objLst);

        /// <summary>
        /// Takes a whole Survey object, whereas AddSurvey at the end takes TalvavanProperty pairs.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short SetSurvey(string token, Survey obj, string[] props, ref long objid);

        /// <summary>
        /// Listed under ObjectType.EMAILBOX, value 8.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short GetEmailBoxes(string token, int[] ids, string[] properties, EmailBoxSettings settings, ref List<EmailBox> objLst);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short SetEmailBox(string token, EmailBox obj, string[] props, ref long objid);

        /// <summary>
        /// Listed under ObjectType.INBOUNDNUMBER, value 14.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short GetInboundNumbers(string token, int[] ids, string[] properties, InboundNumberSettings settings, ref List<InboundNumber> objLst);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short SetInboundNumber(string token, InboundNumber obj, string[] props, ref long objid);

        /// <summary>
        /// List here is the model class, so List&lt;List&gt; is a generic list of List objects;
        /// listed under ObjectType.LIST, value 10.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short GetLists(string token, int[] ids, string[] properties, ListSettings settings, ref List<List> objLst);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short SetList(string token, List obj, string[] props, ref long objid);

        /// <summary>
        /// LocationSettings adds no members to BaseSettings; listed under ObjectType.LOCATION,
        /// value 3.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short GetLocations(string token, int[] ids, string[] properties, LocationSettings settings, ref List<Location> objLst);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short SetLocation(string token, Location obj, string[] props, ref long objid);

        /// <summary>
        /// Listed under ObjectType.PAUSE, value 17; Agent.Pauses holds AgentPause items, a separate
        /// type from Pause.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short GetPauses(string token, int[] ids, string[] properties, PauseSettings settings, ref List<Pause> objLst);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short SetPause(string token, Pause obj, string[] props, ref long objid);

        /// <summary>
        /// Listed under ObjectType.PROJECT, value 5.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short GetProjects(string token, int[] ids, string[] properties, ProjectSettings settings, ref List<Project> objLst);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short SetProject(string token, Project obj, string[] props, ref long objid);

        /// <summary>
        /// Listed under ObjectType.RESTRICTION, value 4; Agent.RestrictionId holds one such id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short GetRestrictions(string token, int[] ids, string[] properties, RestrictionSettings settings, ref List<Restriction> objLst);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short SetRestriction(string token, Restriction obj, string[] props, ref long objid);

        /// <summary>
        /// Listed under ObjectType.ROUTE, value 6; Agent.CoverageRouteId holds one such id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short GetRoutes(string token, int[] ids, string[] properties, RouteSettings settings, ref List<Route> objLst);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short SetRoute(string token, Route obj, string[] props, ref long objid);

        /// <summary>
        /// Listed under ObjectType.SKILL, value 11.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short GetSkills(string token, int[] ids, string[] properties, SkillSettings settings, ref List<Skill> objLst);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short SetSkill(string token, Skill obj, string[] props, ref long objid);

        /// <summary>
        /// The settings type is spelled SLASettings while the model is Sla; listed under
        /// ObjectType.SLA, value 26.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short GetSlas(string token, int[] ids, string[] properties, SLASettings settings, ref List<Sla> objLst);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short SetSla(string token, Sla obj, string[] props, ref long objid);

        /// <summary>
        /// Listed under ObjectType.WEB, value 9.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short GetWebs(string token, int[] ids, string[] properties, WebSettings settings, ref List<Web> objLst);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short SetWeb(string token, Web obj, string[] props, ref long objid);

        /// <summary>
        /// Object type, id and lock type all travel as strings rather than as ObjectType and
        /// numbers, so callers convert them first.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short RequestLock(string token, string objType, string objId, string lockType);
        
        /// <summary>
        /// Takes the same objType and objId strings as RequestLock, without a lock type.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short UnlockObj(string token, string objType, string objId);

        /// <summary>
        /// notifId and interval are both strings; UnregisterEvent takes the same notifId to undo
        /// this.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short RegisterEvent(string token, string notifId, string interval);

        [OperationContract]
        [FaultContract(typeof(Fault))]
        short UnregisterEvent(string token, string notifId);

        /// <summary>
        /// Creates a survey from the field and value pairs and hands back its id.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(Fault))]
        short AddSurvey(string token, List<TalvavanProperty> parameters, ref long surveyid);
    }
}
