/*
 * Exposes report, object, login, messaging and application-download operations from one service
 * instance that takes calls concurrently, plus three JSON stream endpoints that route a few
 * commands to the same methods. Most operations call checkThread so the thread running sckHndl is
 * alive. They then send a command name and string arguments through sckHndl.sendQuery, read a code
 * and data from the answer's fields, and hand the answer to removeRequest. Objects travel as XML.
 * Downloads arrive in growing parts checked by CRC32, and background downloads are tracked in
 * dwnRequests so GetFileProgress can be polled by id.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceModel.Activation;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml;
using System.Xml.Serialization;
using System.Linq;
using System.Text;
using System.Xml.XPath;
using System.Threading;
using System.Net.Sockets;
using System.Diagnostics;
using System.Runtime.Serialization.Json;
using System.Collections;
using System.IO;
using DrabeNo.Interfaces;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using DrabeNo.Models;
using System.Data;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using ContactCenter;
using System.Text.RegularExpressions;
using DrabeNo.Helpers;
using DrabeNo.Enums;
using DrabeNo.JSONHelpers;

namespace DrabeNo
{
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, Namespace = "http://localhost", AddressFilterMode = AddressFilterMode.Any)]
    public class TalvavanService : ITalvavanReports, ITalvavanObjects, ITalvavanJSONService, ITalvavanService
    {
        #region global
        /// <summary>
        /// The communication thread is created in the constructor but started only by checkThread,
        /// which replaces it with a new Thread once a previous run has ended.
        /// </summary>
        private static Thread thread = null;

        /// <summary>
        /// Shared socket wrapper used by every command; checkThread also locks on it so two callers
        /// cannot start the thread at the same time.
        /// </summary>
        private static SocketHandler sckHndl = null;
        private static TraceSource ts;

        /// <summary>
        /// Per-command integer arrays passed as the third argument of sendQuery. Indexing with a
        /// command that has no entry throws KeyNotFoundException, so ListObjects works only with
        /// commands listed here. Several methods pass an inline array instead.
        /// </summary>
        private static Dictionary<string, int[]> CommandArgs = new Dictionary<string, int[]>()
            {
                {"NEWAGE"    , new int[] { 2 } },
                {"DWNFLE"    , new int[] { -1 } },
                {"GETAPP"    , new int[] { -1 } },
                {"REPSTP"    , new int[] { -1 } },
                {"LSTOAG"    , new int[] { -1 } },
                {"LSTOBJ"    , new int[] { -1 } },
                {"REPPAR"    , new int[] { -1 } },
                {"REPRUN"    , new int[] { -1 } },
                {"REPOBJ"    , new int[] { -1 } },
                {"CRESUR"    , new int[] { -1 } },
                {"RQLOCK"    , new int[] { -1 } },
                {"RGOBSV"    , new int[] { -1 } },
                {"UNOBSV"    , new int[] { -1 } },
                {"UPDOBJ"    , new int[] { -1 } },
                {"SURVEY"    , new int[] { 2 } },
                {"CODPROJECT", new int[] { 5 } },
                {"INTERVIEW" , new int[] { 2 } },
                {"RESPONSE"  , new int[] { 2, 3, 4, 5, 6 } }
            };

        /// <summary>
        /// Fills the static fields that every call uses: the trace source, the unstarted
        /// communication thread, the socket handler and an empty download list. A new activity id
        /// is assigned only when the correlation manager still holds Guid.Empty, so an id that is
        /// already set is kept.
        /// </summary>
        private TalvavanService()
        {
            ts = new TraceSource("myUserTraceSource");

            if (Trace.CorrelationManager.ActivityId == Guid.Empty)
            {
                Trace.CorrelationManager.ActivityId = Guid.NewGuid();
            }

            thread = new Thread(startCommunication);

            sckHndl = new SocketHandler(ts);
            dwnRequests = new List<FileRequest>();
        }
        ~TalvavanService()
        {

        }
        #endregion

        #region misc methods

        /// <summary>
        /// Lists reports without id, property or settings filters; how the nulls become a query is
        /// decided by BaseObject.getRequest.
        /// </summary>
        public short LstReports(string token, ref List<Report> rptLst)
        {
            return GetReports(token, null, null, null, ref rptLst);
        }

        /// <summary>
        /// Reports are fetched like any other object type, with Report serving as the request type
        /// name, the XML element name and the model class.
        /// </summary>
        public short GetReports(string token, int[] ids, string[] properties, ReportSettings settings, ref List<Report> objLst)
        {
            return GetTypedObjects<Report>(token, ids, properties, settings, ref objLst);
        }

        /// <summary>
        /// Returns the local clock shifted by the server time offset that the socket reports,
        /// formatted as year-month-day hour:minute:second.
        /// </summary>
        public short GetServerTime(ref string datetime)
        {
            short ret = 0;
            checkThread();

            int offset = sckHndl.socket.GetTimeOffset();

            // Int32.MinValue is treated as no known offset, so the local time is used unchanged.
            if (offset == Int32.MinValue)
            {
                offset = 0;
            }

            DateTime dtm = DateTime.Now.AddSeconds(offset);

            // Each part below 10 gets one leading zero and larger values are used as they are. For
            // example, hour 7 and minute 5 give "07:05", while minute 42 stays "42".
            datetime = String.Format("{0}-{1}-{2} {3}:{4}:{5}", new string[] { ((dtm.Year > 9) ? dtm.Year.ToString() : "0" + dtm.Year), ((dtm.Month > 9) ? dtm.Month.ToString() : "0" + dtm.Month), ((dtm.Day > 9) ? dtm.Day.ToString() : "0" + dtm.Day), ((dtm.Hour > 9) ? dtm.Hour.ToString() : "0" + dtm.Hour), ((dtm.Minute > 9) ? dtm.Minute.ToString() : "0" + dtm.Minute), ((dtm.Second > 9) ? dtm.Second.ToString() : "0" + dtm.Second) });

            return ret;
        }

        /// <summary>
        /// Sends a text message to the listed recipient ids. The message object is flattened by
        /// objectToPL into name = "value" pairs, and the ids are joined with semicolons. Any
        /// exception, including one from a null recipients array, reaches the client as a
        /// FaultException&lt;Fault&gt;.
        /// </summary>
        public short SendMessage(string token, string message, int[] recipients)
        {
            checkThread();
            try
            {
                short ret = 0;
                // The time field is fourteen digits in ddMMyyyyHHmmss order, taken from the local
                // clock.
                Message msg = new Message() { text = message, rep = false, sid = 0, time = DateTime.Now.ToString("ddMMyyyyHHmmss") };
                String msgpl = objectToPL(msg);

                String recpl = "";
                int i = 0;
                // Ids are joined with ';' and no trailing separator, so { 3, 7, 12 } gives
                // "3;7;12"; an empty array gives an empty string.
                foreach (int ag in recipients)
                {
                    recpl += ((i > 0) ? ";" : "") + Convert.ToString(ag);
                    i++;
                }

                TalvavanRequest answer = sckHndl.sendQuery("SNDMSG", new[]{
                token,
                 msgpl.GetSafeString(),
                 recpl,
                 "0"}, new int[] { -1 }, 0, true, sckHndl.socket.Configuration.Timeout);
                // The return value stays 0 whether or not an answer came back; the answer is only
                // released from the socket's request list.
                if (answer != null)
                {
                    sckHndl.socket.removeRequest(answer);
                }
                return ret;

            }
            catch (Exception e)
            {
                throw new FaultException<Fault>(new Fault("", e.ToString()), e.ToString());
            }

        }

        #endregion

        #region application download

        #region global
        /// <summary>
        /// Hands out download ids. It is read and incremented only inside lock (dwnRequests), so
        /// concurrent calls get distinct ids.
        /// </summary>
        private static long dwnCnt = 0;
        /// <summary>
        /// Background downloads started by GetApplicationFile. Entries are searched by Id under a
        /// lock on the list itself, then updated by the download code and read by GetFileProgress.
        /// </summary>
        private static List<FileRequest> dwnRequests;

        /// <summary>
        /// Server-side settings for one downloadable application; Name and ClickAndGo are the
        /// values sent with FILVER and GETAPP requests.
        /// </summary>
        private class AppFileParameters
        {
            public string Name;
            public short Update;
            public short ClickAndGo;

            public AppFileParameters(string Name, short Update, short ClickAndGo)
            {
                this.Name = Name;
                this.Update = Update;
                this.ClickAndGo = ClickAndGo;
            }
        }

        /// <summary>
        /// Maps each AppFileName to its server name and flags. Setup and Update variants share a
        /// Name and differ only in Update, and only the two ClickAndGo entries set ClickAndGo to 1.
        /// </summary>
        static Dictionary<AppFileName, AppFileParameters> AppParameters = new Dictionary<AppFileName, AppFileParameters>()
            { 
                {AppFileName.CatiSetup          , new AppFileParameters("Cati"             , 0 , 0 ) }, 
                {AppFileName.CatiUpdate         , new AppFileParameters("Cati"             , 1 , 0 ) }, 
                {AppFileName.SyvonixFaceSetup     , new AppFileParameters("SyvonixFace"        , 0 , 0 ) }, 
                {AppFileName.SyvonixFaceUpdate    , new AppFileParameters("SyvonixFace"        , 1 , 0 ) }, 
                {AppFileName.FaceForCESetup     , new AppFileParameters("FaceForCE"        , 0 , 0 ) }, 
                {AppFileName.FaceForCEUpdate    , new AppFileParameters("FaceForCE"        , 1 , 0 ) }, 
                {AppFileName.ReportingServiceSetup
                    , new AppFileParameters("ReportingService" , 0 , 0 ) }, 
                {AppFileName.ReportingServiceUpdate
                                                , new AppFileParameters("ReportingService" , 1 , 0 ) }, 
                {AppFileName.SupervisorClickAndGo, new AppFileParameters("Supervisor"      , 0 , 1 ) }, 
                {AppFileName.SupervisorSetup    , new AppFileParameters("Supervisor"       , 0 , 0 ) }, 
                {AppFileName.SupervisorUpdate   , new AppFileParameters("Supervisor"       , 1 , 0 ) }, 
                {AppFileName.WebProdSetup       , new AppFileParameters("WebProd"          , 0 , 0 ) }, 
                {AppFileName.CatiClickAndGo     , new AppFileParameters("Cati"             , 0 , 1 ) }
            };

        /// <summary>
        /// Translates the file string a client sends into an AppFileName, matching
        /// case-sensitively. Callers check ContainsKey first, so an unknown string is refused
        /// before AppParameters is indexed.
        /// </summary>
        static Dictionary<string, AppFileName> AppFileNames = new Dictionary<string, AppFileName>(){
            {"CatiSetup"             , AppFileName.CatiSetup },
            {"CatiUpdate"            , AppFileName.CatiUpdate },
            {"SyvonixFaceSetup"        , AppFileName.SyvonixFaceSetup },
            {"SyvonixFaceUpdate"       , AppFileName.SyvonixFaceUpdate },
            {"FaceForCESetup"        , AppFileName.FaceForCESetup },
            {"FaceForCEUpdate"       , AppFileName.FaceForCEUpdate },
            {"ReportingServiceSetup" , AppFileName.ReportingServiceSetup},
            {"ReportingServiceUpdate", AppFileName.ReportingServiceUpdate},
            {"SupervisorClickAndGo"  , AppFileName.SupervisorClickAndGo },
            {"SupervisorSetup"       , AppFileName.SupervisorSetup },
            {"SupervisorUpdate"      , AppFileName.SupervisorUpdate },
            {"WebProdSetup"          , AppFileName.WebProdSetup },
            {"CatiClickAndGo"        , AppFileName.CatiClickAndGo },
        };

        #endregion
        #region methods

        /// <summary>
        /// Starts a download of a named application file on a new thread and returns its id at
        /// once, so the caller can poll GetFileProgress with that id. Ids start at 0 and grow by
        /// one per call.
        /// </summary>
        public long GetApplicationFile(string file, string destination, string agent, string pass)
        {
            FileRequest dwnRequest = new FileRequest();
            dwnRequest.File = file;
            dwnRequest.Progress = 0;

            // Assigning the id and adding the entry under one lock keeps ids unique and puts the
            // entry in the list before the thread can look it up.
            lock (dwnRequests)
            {
                dwnRequest.Id = dwnCnt;
                dwnRequests.Add(dwnRequest);
                dwnCnt++;
            }

            Thread trd = new Thread(ThreadDownload);
            // The five values travel as one '|'-separated string, which ThreadDownload splits
            // again in this order: file, destination, id, agent, pass.
            trd.Start(file + "|" + destination + "|" + dwnRequest.Id + "|" + agent + "|" + pass);

            return dwnRequest.Id;
        }

        /// <summary>
        /// Runs on its own thread. It fetches the setup file into memory, records the result code
        /// on the matching dwnRequests entry and marks that entry Answered. It writes the bytes to
        /// destination only when the code is 0.
        /// </summary>
        private void ThreadDownload(object param)
        {
            string args = (string)param;
            string download = args.Split('|')[0];
            string destination = args.Split('|')[1];
            long rqstid = -1;
            Int64.TryParse(args.Split('|')[2], out rqstid);
            string agent = args.Split('|')[3];
            string pass = args.Split('|')[4];
            byte[] content = new byte[0];

            // Starts as ACCESS_DENIED, so a destination outside the download folder is reported
            // with that code and nothing is fetched or written.
            short ret = (short)ReturnType.ACCESS_DENIED;
            try
            {
                // Only a destination inside the DownloadFolder setting is written.
                string folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, System.Configuration.ConfigurationManager.AppSettings["DownloadFolder"])) + Path.DirectorySeparatorChar;
                // Both sides go through GetFullPath, so relative parts and ".." are resolved
                // before the prefix test. The separator appended to folder keeps a sibling folder
                // whose name merely starts with the same text from matching.
                if (Path.GetFullPath(destination).StartsWith(folder))
                    ret = DownloadSetupFile(download, rqstid, ref content);
            }
            catch (Exception)
            {
                // Any failure while resolving paths or downloading ends as NO_DATA, including the
                // ArgumentNullException from Path.Combine when the DownloadFolder setting is
                // missing.
                ret = (short)ReturnType.NO_DATA;
            }

            // Every entry with this id gets the final code, which GetFileProgress returns through
            // returncode, and is marked Answered.
            lock (dwnRequests) foreach (FileRequest fl in dwnRequests)
            {
                if (fl.Id == rqstid)
                {
                    fl.ReturnCode = ret;
                    fl.Answered = true;
                }
            }

            // FileMode.Create replaces any existing file at destination.
            if (ret == 0)
            {
                FileStream st = new FileStream(destination, FileMode.Create);
                st.Write(content, 0, content.Length);
                st.Flush();
                st.Close();
            }
            content = new byte[0];
        }

        /// <summary>
        /// Copies the progress fields of the download with the given id into the ref arguments. An
        /// unknown id returns NO_DATA and leaves them unchanged. Entries stay in the list after
        /// reading, so the call can be repeated while the download runs and after it ends.
        /// </summary>
        public short GetFileProgress(long rqst, ref int returncode, ref int progress, ref int received, ref int total)
        {
            #region function definition
            short ret = 0;
            bool flag = false;
            lock (dwnRequests) foreach (FileRequest fl in dwnRequests)
            {
                if (fl.Id == rqst)
                {
                    progress = fl.Progress;
                    received = fl.Received;
                    total = fl.Total;
                    returncode = fl.ReturnCode;
                    flag = true;
                }
            }
            if (!flag)
                ret = (short)ReturnType.NO_DATA;
            return ret;
            #endregion
        }

        /// <summary>
        /// Fetches a server file in parts with DWNFLE and appends each part to bytes. bytes must be
        /// non-null on entry because Combine enumerates it. When dwnrqst is 0 or more, progress is
        /// copied to that dwnRequests entry after each part. Returns 0 on success, otherwise the
        /// first nonzero code.
        /// </summary>
        private short DownloadFile(string token, string path, long dwnrqst, ref byte[] bytes)
        {
            #region function definition
            checkThread();
            FileRequest fRqst = null;
            if (dwnrqst >= 0)
            {
                lock (dwnRequests) foreach (FileRequest dwn in dwnRequests)
                {
                    if (dwn.Id == dwnrqst)
                    {
                        fRqst = dwn;
                    }
                }
            }

            // length starts at 1 and size at 100, so the first pass always runs and asks for a
            // small part; the real length comes back with that first answer.
            long length = 1;
            long offset = 0;
            long size = 100;
            short ret = 0;

            while (offset < length && ret == 0)
            {
                TalvavanRequest answer = DownloadPart(token, path, offset, size);

                if (answer != null)
                {
                    if (answer.Answer != null)
                    {
                        // Answer[1] is the part's status. Answer[2] is the total length used as
                        // the loop bound, Answer[3] is the amount added to offset, and Answer[4]
                        // is the CRC32 of the part's bytes.
                        if (Convert.ToInt16(answer.Answer[1]) == 0)
                        {
                            long checksum = 0;
                            Int64.TryParse(answer.Answer[4], out checksum);

                            long start = 0;
                            Int64.TryParse(answer.Answer[3], out start);
                            offset += start;

                            // If Answer[2] does not parse, TryParse sets length to 0 and the loop
                            // ends after this part.
                            Int64.TryParse(answer.Answer[2], out length);

                            Crc32 crc32 = new Crc32();

                            crc32.ComputeHash(answer.Bytes);
                            UInt32 bt = crc32.CrcValue;

                            // A CRC mismatch sets BAD_CRC, which stops the loop after this part;
                            // the part is still appended below.
                            if (bt != checksum)
                            {
                                ret = (short)ReturnType.BAD_CRC;
                            }


                            // Percentage received so far; offset 256,000 of length 1,024,000 gives
                            // 25.
                            double progress = ((double)offset / length) * 100;

                            if (fRqst != null)
                            {
                                fRqst.Progress = Convert.ToInt32(progress);
                                fRqst.Received = (int)offset;
                                fRqst.Total = (int)length;
                            }

                            // The next part is 1,024,000 bytes, or a tenth of the file when that
                            // is larger, capped at 5,120,000, then cut to what remains. For length
                            // 30,000,000 the size becomes 3,000,000. For 80,000,000 the tenth is
                            // 8,000,000 and is capped to 5,120,000. For 500,000 after the first
                            // 100 bytes it is cut to 499,900.
                            size = 1024000;

                            if (length / 10 > size)
                            {
                                size = (length / 10);

                                if (size > 5120000)
                                    size = 5120000;
                            }

                            if (size > (length - offset))
                                size = (length - offset);

                            // Combine copies all earlier bytes plus the new part into a fresh
                            // array, so each part costs a copy of everything received so far.
                            bytes = Combine(bytes, answer.Bytes).ToArray();
                        }
                        else
                        {
                            // A nonzero status in Answer[1] becomes the return code and ends the
                            // loop.
                            ret = Convert.ToInt16(answer.Answer[1]);
                        }

                    }
                    else if (answer.ReturnCode != 0)
                    {
                        // Without answer fields, a nonzero ReturnCode on the request is returned
                        // as it is; otherwise the part counts as NO_DATA.
                        ret = (short)answer.ReturnCode;
                    }
                    else
                    {
                        ret = (short)ReturnType.NO_DATA;
                    }
                    // Each part's request is released from the socket's list whatever its outcome.
                    sckHndl.socket.removeRequest(answer);
                }
                else
                {
                    // No answer at all ends the loop with NO_DATA.
                    ret = (short)ReturnType.NO_DATA;
                }

            }

            // The final code is stored on the tracked entry, so progress polling also sees a loop
            // that stopped early.
            if (fRqst != null)
            {
                fRqst.ReturnCode = ret;
            }

            return ret;
            #endregion
        }


        /// <summary>
        /// Requests one part of a server file, sending the token, path, offset and size as strings.
        /// Exceptions from sendQuery reach the client as a FaultException&lt;Fault&gt;.
        /// </summary>
        private TalvavanRequest DownloadPart(string token, string path, long offset, long size)
        {
            try
            {
                return sckHndl.sendQuery("DWNFLE", new[] { token, path, offset.ToString(), size.ToString() }, CommandArgs["DWNFLE"], 2, true, sckHndl.socket.Configuration.Timeout, "Report");
            }
            catch (Exception e)
            {
                throw new FaultException<Fault>(new Fault("", e.ToString()), e.ToString());
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Asks the server with KALIVE whether the token is still valid. Returns the server's code
        /// from Answer[1], or -2 when no answer came back.
        /// </summary>
        public short CheckToken(string token)
        {
            checkThread();
            TalvavanRequest answer = sckHndl.sendQuery("KALIVE", new[] { token }, new int[] { 2 }, 0, true, sckHndl.socket.Configuration.Timeout);
            short ret = 0;
            if (answer != null)
            {
                ret = Convert.ToInt16(answer.Answer[1]);
                sckHndl.socket.removeRequest(answer);
            }
            else
            {
                ret = -2;
            }
            return ret;
        }

        /// <summary>
        /// Sends LISAGE for the given agent and location and returns the request's Id, or -1 when
        /// no request object came back. Unlike most calls here, the request is not passed to
        /// removeRequest; its Id is the value GetRequestProgress and GetTalvavanRequest match
        /// against.
        /// </summary>
        public long ListenIn(string token, long agentid, long location)
        {
            checkThread();

            TalvavanRequest answer = sckHndl.sendQuery("LISAGE", new[] { token, agentid.ToString(), location.ToString() }, new int[] { -1 }, 0, false, sckHndl.socket.Configuration.Timeout);

            long ret = -1;
            if (answer != null)
            {
                ret = answer.Id;
            }

            return ret; 
        }

        /// <summary>
        /// Requests connection details for watching an agent, with iswebsocket sent as "1" or "0".
        /// Host, port and pass are set from Answer[3], [4] and [5] only when the answer has more
        /// than five fields; otherwise they keep the caller's values. No answer returns -2.
        /// </summary>
        public short SeeIn(string token, long agentid, bool iswebsocket, ref string host, ref int port, ref long pass)
        {
            checkThread();

            TalvavanRequest answer = sckHndl.sendQuery("SEE-IN", new[] { token, agentid.ToString(), iswebsocket ? "1" : "0" }, new int[] { -1 }, 0, true, sckHndl.socket.Configuration.Timeout);
            
            short ret = 0;
            if (answer != null)
            {
                ret  = Convert.ToInt16(answer.Answer[1]);
                if (answer.Answer.Length > 5)
                {
                    host = answer.Answer[3];
                    port = Convert.ToInt32(answer.Answer[4]);
                    pass = Convert.ToInt64(answer.Answer[5]);
                }
                sckHndl.socket.removeRequest(answer);
            }
            else
            {
                ret = -2;
            }
            return ret;
        }

        /// <summary>
        /// Returns the server's version string for a known application file from Answer[1]. Returns
        /// null when the name is unknown or no answer came back.
        /// </summary>
        public string GetApplicationFileVersion(string file)
        {
            checkThread();
            if (!AppFileNames.ContainsKey(file))
            {
                return null;
            }
            AppFileParameters filePars = AppParameters[AppFileNames[file]];
            TalvavanRequest answer = sckHndl.sendQuery("FILVER", new[] { filePars.Name, filePars.ClickAndGo.ToString() }, new int[] { 2 }, 0, true, sckHndl.socket.Configuration.Timeout);
            if (answer == null)
            {
                return null;
            }
            // Answer is read after removeRequest; the local reference still holds its fields.
            sckHndl.socket.removeRequest(answer);
            return answer.Answer[1];
        }

        public string GetIPAddress()
        {
            checkThread();
            return sckHndl.socket.Configuration.TalvavanAddress;
        }

        /// <summary>
        /// Fetches an application setup file in parts with GETAPP, using the same part sizing, CRC
        /// check and progress updates as DownloadFile. An unknown file name returns
        /// UNKNOWN_RESOURCE before anything is sent. bytes must be non-null on entry. When dwnrqst
        /// is 0 or more, the final code is also stored on that dwnRequests entry.
        /// </summary>
        public short DownloadSetupFile(string file, long dwnrqst, ref byte[] bytes)
        {
            checkThread();
            short ret = 0;

            if(!AppFileNames.ContainsKey(file))
            {
                ret = (short)ReturnType.UNKNOWN_RESOURCE;
                return ret;
            }

            AppFileParameters par = AppParameters[AppFileNames[file]];

            FileRequest fRqst = null;
            if (dwnrqst >= 0)
            {
                lock (dwnRequests) foreach (FileRequest dwn in dwnRequests)
                {
                    if (dwn.Id == dwnrqst)
                    {
                        fRqst = dwn;
                    }
                }
            }

            // Same start values as DownloadFile: one short first part whose answer gives the real
            // length.
            long length = 1;
            long offset = 0;
            long size = 100;

            while (offset < length && ret == 0)
            {
                TalvavanRequest answer = DownloadSetupPart(par.Name, par.ClickAndGo.ToString(), offset, size, dwnrqst);
                
                if (answer != null)
                {
                    if (Convert.ToInt16(answer.Answer[1]) == 0)
                    {
                        long checksum = 0;
                        Int64.TryParse(answer.Answer[4], out checksum);

                        long start = 0;
                        Int64.TryParse(answer.Answer[3], out start);
                        // As in DownloadFile, Answer[3] advances offset, Answer[2] gives the total
                        // length and Answer[4] the CRC32 of the part.
                        offset += start;

                        Int64.TryParse(answer.Answer[2], out length);

                        Crc32 crc32 = new Crc32();
                        crc32.ComputeHash(answer.Bytes);
                        UInt32 bt = crc32.CrcValue;

                        if (bt != checksum)
                        {
                            ret = (short)ReturnType.BAD_CRC;
                        }

                        double progress = ((double)offset / length) * 100;

                        if (fRqst != null)
                        {
                            fRqst.Progress = Convert.ToInt32(progress);
                            fRqst.Received = (int)offset;
                            fRqst.Total = (int)length;
                        }

                        // Same sizing as DownloadFile: 1,024,000, or length/10 capped at 5,120,000
                        // when that is larger, then cut to the remaining bytes. For example,
                        // 20,000,000 gives 2,000,000.
                        size = 1024000;

                        if (length / 10 > size)
                        {
                            size = (length / 10);

                            if (size > 5120000)
                                size = 5120000;
                        }

                        if (size > (length - offset))
                            size = (length - offset);

                        bytes = Combine(bytes, answer.Bytes).ToArray();
                        // Release the part's buffer right away to avoid running out of memory on large files.
                        answer.Bytes = new byte[0];
                    }
                    else
                    {
                        ret = Convert.ToInt16(answer.Answer[1]);
                    }
                    sckHndl.socket.removeRequest(answer);
                    answer = null;

                }
                else
                {
                    ret = (short)ReturnType.NO_DATA;
                }
                
            }
            if (fRqst != null)
            {
                fRqst.ReturnCode = ret;
            }

            return ret;
        }

        /// <summary>
        /// Requests one part of an application file by its server name and ClickAndGo flag, passing
        /// the download id on to sendQuery. Exceptions become a FaultException&lt;Fault&gt;.
        /// </summary>
        private TalvavanRequest DownloadSetupPart(string file, string clickgo, long offset, long size, long dwnrqst)
        {
            try
            {
                return sckHndl.sendQuery("GETAPP", new[] { file, clickgo, "\u0008", offset.ToString(), size.ToString() }, CommandArgs["GETAPP"], 2, true, sckHndl.socket.Configuration.Timeout, "", dwnrqst);
            }
            catch (Exception e)
            {
                throw new FaultException<Fault>(new Fault("", e.ToString()), e.ToString());
            }


        }

        /// <summary>
        /// Returns sckHndl.socket.Configuration once the communication thread is running.
        /// </summary>
        public Configuration GetTalvavanConfiguration()
        {
            checkThread();
            return sckHndl.socket.Configuration;
        }

        /// <summary>
        /// Asks how long the token's session has left. seconds is set from Answer[2] with quotes
        /// trimmed, and only when that field exists; a value that does not parse sets it to 0.
        /// Returns the server code, or -1 with no answer.
        /// </summary>
        public short GetRemainingSession(string token, ref long seconds)
        {

            #region function code
            checkThread();
            try
            {
                short ret = 0;
                TalvavanRequest answer = sckHndl.sendQuery("SESREM", new[] { token }, new int[] { -1 }, 0, true, sckHndl.socket.Configuration.Timeout);
                if (answer != null)
                {
                    if (answer.Answer.Length > 2)
                    {
                        Int64.TryParse(answer.Answer[2].Trim(new char[] { '\"' }), out seconds);
                    }
                    ret = Convert.ToInt16(answer.Answer[1]);
                    sckHndl.socket.removeRequest(answer);
                }
                else
                {
                    ret = -1;
                }
                return ret;
            }
            catch (Exception e)
            {
                throw new FaultException<Fault>(new Fault("", e.ToString()), e.ToString());
            }
            #endregion

        }

        /// <summary>
        /// Logs a user in. The password is encrypted by the socket before sending, and the user
        /// name goes through GetSafeString. On an answer, token gets Answer[2] without surrounding
        /// quotes, or an empty string when there are only two fields. Returns the code from
        /// Answer[1], or -1 with no answer.
        /// </summary>
        public short UserLogIn(string username, string password, ref string token)
        {
            checkThread();
            try
            {
                short ret = 0;
                string encPass = sckHndl.socket.EncryptString(password);
                TalvavanRequest answer = sckHndl.sendQuery("ULOGIN", new[] { username.GetSafeString(), encPass, "1" }, new int[] { 2, 3 }, 0, true, sckHndl.socket.Configuration.Timeout);
                if (answer != null)
                {
                    if (answer.Answer.Length > 2)
                    {
                        token = answer.Answer[2].Trim(new char[] { '\"' });
                    }
                    else
                    { 
                        token = "";
                    }
                    ret = Convert.ToInt16(answer.Answer[1]);
                    sckHndl.socket.removeRequest(answer);
                }
                else
                {
                    ret = -1;
                }
                return ret;
            }
            catch (Exception e)
            {
                throw new FaultException<Fault>(new Fault("", e.ToString()), e.ToString());
            }
        }

        /// <summary>
        /// Agent login with the same steps as UserLogIn, except that the agent id is sent without
        /// GetSafeString and the wait is a fixed 10000 where the other calls pass
        /// Configuration.Timeout.
        /// </summary>
        public short LogIn(string AgentID, string Password, ref string Token)
        {
            checkThread();
            try
            {
                short ret = 0;
                string encPass = sckHndl.socket.EncryptString(Password);
                TalvavanRequest answer = sckHndl.sendQuery("ALOGIN", new[] { AgentID, encPass, "1" }, new int[] { 2, 3 }, 0, true, 10000);
                if (answer != null)
                {
                    if (answer.Answer.Length > 2)
                    {
                        Token = answer.Answer[2].Trim(new char[] { '\"' });
                    }
                    else
                    {
                        Token = "";
                    }
                    ret = Convert.ToInt16(answer.Answer[1]);
                    sckHndl.socket.removeRequest(answer);
                }
                else
                {
                    ret = -1;
                }
                return ret;
            }
            catch (Exception e)
            {
                throw new FaultException<Fault>(new Fault("", e.ToString()), e.ToString());
            }
        }

        /// <summary>
        /// Ends the session for Token with ALOGOF and returns the server code, or -1 when no answer
        /// came back.
        /// </summary>
        public short LogOut(string Token)
        {
            checkThread();
            TalvavanRequest answer = sckHndl.sendQuery("ALOGOF", new[] { Token }, new int[] { 2 }, 0, true, sckHndl.socket.Configuration.Timeout);
            if (answer != null)
            {
                short ret = Convert.ToInt16(answer.Answer[1]);
                sckHndl.socket.removeRequest(answer);
                return ret;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Reports the Progress of the socket request with the given id; NO_DATA when no request
        /// matches, leaving progress unchanged. This is how requests left in place, such as those
        /// from RunReport and ListenIn, are polled.
        /// </summary>
        public short GetRequestProgress(long qid, ref int progress)
        {
            #region function code
            checkThread();
            short ret = 0;
            bool flag = false;
            foreach (TalvavanRequest rq in sckHndl.socket.Requests)
            {
                if (rq.Id == qid)
                {
                    progress = rq.Progress;
                    flag = true;
                }
            }
            if (!flag)
                ret = (short)ReturnType.NO_DATA;
            return ret;
            #endregion
        }
        /// <summary>
        /// Retrieves a TALVAVAN request 
        /// </summary>
        /// <param name="qid">Request ID</param>
        public short GetTalvavanRequest(long qid, bool destroy, ref TalvavanRequest req)
        {
            // If several requests share the id, the last one found is returned in req.
            checkThread();
            bool flag = false;
            short ret = 0;
            foreach (TalvavanRequest rq in sckHndl.socket.Requests)
            {
                if (rq.Id == qid)
                {
                    req = rq;
                    flag = true;
                }
            }
            if (!flag)
            {
                ret = (short)ReturnType.NO_DATA;
            }
            else if (destroy)
            { 
                // With destroy set, the found request is removed from the socket's list; req still
                // holds the reference.
                sckHndl.socket.removeRequest(req);
            }
            return ret;
        }

        #region reports

        /// <summary>
        /// Fetches the parameter list of report id with REPPAR and deserializes it from XML under a
        /// Parameters node. A zero code with empty XML returns 0 and leaves parLst as the caller
        /// passed it. No answer returns NO_DATA.
        /// </summary>
        public short LstReportParameters(string token, int id, ref List<ReportParam> parLst)
        {
            #region function code
            checkThread();
            try
            {
                short ret = 0;
                TalvavanRequest answer = sckHndl.sendQuery("REPPAR", new[] { token, "-1", id.ToString(), "-1" }, CommandArgs["REPPAR"], 0, true, sckHndl.socket.Configuration.Timeout, "ReportParam");
                if (answer != null)
                {
                    // Dropping the first field shifts the fields down, so Answer[0] holds the code
                    // and Answer[1] the XML.
                    answer.Answer = answer.Answer.Skip(1).ToArray();
                    if (Convert.ToInt16(answer.Answer[0]) == 0 && !String.IsNullOrEmpty(answer.Answer[1]))
                    {
                        List<object> Params = DeserializeObjects(answer.Answer[1], "ReportParam", "Parameters");
                        parLst = Params.Select<object, ReportParam>(s => (ReportParam)s).ToList();
                    }
                    else
                    {
                        ret = Convert.ToInt16(answer.Answer[0]);
                    }
                    sckHndl.socket.removeRequest(answer);
                }
                else
                {
                    ret = (short)ReturnType.NO_DATA;
                }

                return ret;
            }
            catch (Exception e)
            {
                throw new FaultException<Fault>(new Fault("", e.ToString()), e.ToString());
            }
            #endregion
        }

        /// <summary>
        /// Sends REPSTP for query qid without reading any answer and returns 0. Failure is reported
        /// only through exceptions, as a FaultException&lt;Fault&gt;.
        /// </summary>
        public short StopReport(string token, long qid)
        {
            checkThread();
            try
            {
                short ret = 0;
                sckHndl.sendQuery("REPSTP", new[] { token, "".GetSafeString(), "".GetSafeString(), qid.ToString() }, CommandArgs["REPSTP"], 0, false, sckHndl.socket.Configuration.Timeout, "Report");
                return ret;
            }
            catch (Exception e)
            {
                throw new FaultException<Fault>(new Fault("", e.ToString()), e.ToString());
            }
        }

        /// <summary>
        /// Starts report id with its parameters flattened by ReportParam.ReportParamsToPL and
        /// returns the request's Id in qid. The request is not removed, so a later
        /// GetTalvavanRequest with qid can find its result. A null prms throws and reaches the
        /// client as a FaultException&lt;Fault&gt;.
        /// </summary>
        public short RunReport(string token, int id, List<ReportParam> prms, ref long qid)
        {
            #region function code
            checkThread();
            try
            {
                short ret = 0;
                String pl = ReportParam.ReportParamsToPL(prms.ToArray());
                TalvavanRequest answer = sckHndl.sendQuery("REPRUN", new[] { token, "-1", id.ToString(), "-1", pl }, CommandArgs["REPRUN"], 0, false, sckHndl.socket.Configuration.Timeout, "Report");
                if (answer != null)
                {
                    qid = answer.Id;
                    // A request without answer fields yet counts as started and returns 0;
                    // otherwise the first field is dropped and Answer[0] is the code.
                    if (answer.Answer != null)
                    {
                        answer.Answer = answer.Answer.Skip(1).ToArray();
                        if (Convert.ToInt16(answer.Answer[0]) == 0)
                        {
                            ret = 0;
                        }
                        else
                        {
                            ret = Convert.ToInt16(answer.Answer[0]);
                        }
                    }
                    else
                    {
                        ret = 0;
                    }
                }
                else
                {
                    ret = (short)ReturnType.NO_DATA;
                }
                return ret;
            }
            catch (Exception e)
            {
                throw new FaultException<Fault>(new Fault("", e.ToString()), e.ToString());
            }
            #endregion
        }

        /// <summary>
        /// Downloads a server file without progress tracking by passing -1 as the download id.
        /// </summary>
        public short DownloadReport(string token, string path, ref byte[] bytes)
        {
            checkThread();
            try
            {
                return DownloadFile(token, path, -1, ref bytes);
            }
            catch (Exception e)
            {
                throw new FaultException<Fault>(new Fault("", e.ToString()), e.ToString());
            }
        }

        private List<Report> objToReport(List<object> objlst)
        {
            List<Report> ret = new List<Report>();

            foreach (Report obj in objlst)
            {
                ret.Add(obj);
            }

            return ret;
        }

        #endregion

        #region object methods

        #region agent
        /// <summary>
        /// Each Get method in this region lists objects of one model type through GetTypedObjects,
        /// and each Set method sends one object through SetObject.
        /// </summary>
        public short GetAgents(string token, int[] ids, string[] properties, AgentSettings settings, ref List<Agent> objLst)
        {
            return GetTypedObjects(token, ids, properties, settings, ref objLst);
        }

        

        /// <summary>
        /// When encrpwd is true, EncryptedPassword is taken as plain text and replaced on the
        /// caller's object by its encrypted form before sending.
        /// </summary>
        public short SetAgent(string token, Agent obj, string[] props, ref long objid, bool encrpwd = false)
        {
            if (encrpwd)
            {
                obj.EncryptedPassword = sckHndl.socket.EncryptString(obj.EncryptedPassword);
            }
            return SetObject(token, obj, props, ref objid);
        }
        #endregion

        #region capigroup
        public short GetCapiGroups(string token, int[] ids, string[] properties, CapiGroupSettings settings, ref List<CapiGroup> objLst)
        {
            return GetTypedObjects(token, ids, properties, settings, ref objLst);
        }

        public short SetCapiGroup(string token, CapiGroup obj, string[] props, ref long objid)
        {
            return SetObject(token, obj, props, ref objid);
        }
        #endregion

        #region codinggroup
        public short GetCodingGroups(string token, int[] ids, string[] properties, CodingGroupSettings settings, ref List<CodingGroup> objLst)
        {
            return GetTypedObjects(token, ids, properties, settings, ref objLst);
        }

        public short SetCodingGroup(string token, CodingGroup obj, string[] props, ref long objid)
        {
            return SetObject(token, obj, props, ref objid);
        }
        #endregion

        #region inboundgroup
        public short GetInboundGroups(string token, int[] ids, string[] properties, InboundGroupSettings settings, ref List<InboundGroup> objLst)
        {
            return GetTypedObjects(token, ids, properties, settings, ref objLst);
        }

        public short SetInboundGroup(string token, InboundGroup obj, string[] props, ref long objid)
        {
            return SetObject(token, obj, props, ref objid);
        }
        #endregion

        #region outboundgroup
        public short GetOutboundGroups(string token, int[] ids, string[] properties, OutboundGroupSettings settings, ref List<OutboundGroup> objLst)
        {
            return GetTypedObjects(token, ids, properties, settings, ref objLst);
        }

        public short SetOutboundGroup(string token, OutboundGroup obj, string[] props, ref long objid)
        {
            return SetObject(token, obj, props, ref objid);
        }
        #endregion

        #region ctscript
        public short GetCTScripts(string token, int[] ids, string[] properties, CTScriptSettings settings, ref List<CTScript> objLst)
        {
            return GetTypedObjects(token, ids, properties, settings, ref objLst);
        }

        public short SetCTScript(string token, CTScript obj, string[] props, ref long objid)
        {
            return SetObject(token, obj, props, ref objid);
        }
        #endregion

        #region vbscript
        public short GetVBScripts(string token, int[] ids, string[] properties, VBScriptSettings settings, ref List<VBScript> objLst)
        {
            return GetTypedObjects(token, ids, properties, settings, ref objLst);
        }

        public short SetVBScript(string token, VBScript obj, string[] props, ref long objid)
        {
            return SetObject(token, obj, props, ref objid);
        }
        #endregion

        #region survey
        public short GetSurveys(string token, int[] ids, string[] properties, SurveySettings settings, ref List<Survey> objLst)
        {
            return GetTypedObjects(token, ids, properties, settings, ref objLst);
        }

        public short SetSurvey(string token, Survey obj, string[] props, ref long objid)
        {
            return SetObject(token, obj, props, ref objid);
        }
        #endregion

        #region emailbox
        public short GetEmailBoxes(string token, int[] ids, string[] properties, EmailBoxSettings settings, ref List<EmailBox> objLst)
        {
            return GetTypedObjects(token, ids, properties, settings, ref objLst);
        }

        public short SetEmailBox(string token, EmailBox obj, string[] props, ref long objid)
        {
            return SetObject(token, obj, props, ref objid);
        }
        #endregion

        #region inboundnumber
        public short GetInboundNumbers(string token, int[] ids, string[] properties, InboundNumberSettings settings, ref List<InboundNumber> objLst)
        {
            return GetTypedObjects(token, ids, properties, settings, ref objLst);
        }

        public short SetInboundNumber(string token, InboundNumber obj, string[] props, ref long objid)
        {
            return SetObject(token, obj, props, ref objid);
        }
        #endregion

        #region list
        public short GetLists(string token, int[] ids, string[] properties, ListSettings settings, ref List<List> objLst)
        {
            return GetTypedObjects(token, ids, properties, settings, ref objLst);
        }

        public short SetList(string token, List obj, string[] props, ref long objid)
        {
            return SetObject(token, obj, props, ref objid);
        }
        #endregion

        #region location
        public short GetLocations(string token, int[] ids, string[] properties, LocationSettings settings, ref List<Location> objLst)
        {
            return GetTypedObjects(token, ids, properties, settings, ref objLst);
        }

        public short SetLocation(string token, Location obj, string[] props, ref long objid)
        {
            return SetObject(token, obj, props, ref objid);
        }
        #endregion

        #region pause
        public short GetPauses(string token, int[] ids, string[] properties, PauseSettings settings, ref List<Pause> objLst)
        {
            return GetTypedObjects(token, ids, properties, settings, ref objLst);
        }

        public short SetPause(string token, Pause obj, string[] props, ref long objid)
        {
            return SetObject(token, obj, props, ref objid);
        }
        #endregion

        #region project
        public short GetProjects(string token, int[] ids, string[] properties, ProjectSettings settings, ref List<Project> objLst)
        {
            return GetTypedObjects(token, ids, properties, settings, ref objLst);
        }

        public short SetProject(string token, Project obj, string[] props, ref long objid)
        {
            return SetObject(token, obj, props, ref objid);
        }
        #endregion

        #region restriction
        public short GetRestrictions(string token, int[] ids, string[] properties, RestrictionSettings settings, ref List<Restriction> objLst)
        {
            return GetTypedObjects(token, ids, properties, settings, ref objLst);
        }

        public short SetRestriction(string token, Restriction obj, string[] props, ref long objid)
        {
            return SetObject(token, obj, props, ref objid);
        }
        #endregion

        #region route
        public short GetRoutes(string token, int[] ids, string[] properties, RouteSettings settings, ref List<Route> objLst)
        {
            return GetTypedObjects(token, ids, properties, settings, ref objLst);
        }

        public short SetRoute(string token, Route obj, string[] props, ref long objid)
        {
            return SetObject(token, obj, props, ref objid);
        }
        #endregion

        #region skill
        public short GetSkills(string token, int[] ids, string[] properties, SkillSettings settings, ref List<Skill> objLst)
        {
            return GetTypedObjects(token, ids, properties, settings, ref objLst);
        }

        public short SetSkill(string token, Skill obj, string[] props, ref long objid)
        {
            return SetObject(token, obj, props, ref objid);
        }
        #endregion

        #region sla
        public short GetSlas(string token, int[] ids, string[] properties, SLASettings settings, ref List<Sla> objLst)
        {
            return GetTypedObjects(token, ids, properties, settings, ref objLst);
        }

        public short SetSla(string token, Sla obj, string[] props, ref long objid)
        {
            return SetObject(token, obj, props, ref objid);
        }
        #endregion

        #region web
        public short GetWebs(string token, int[] ids, string[] properties, WebSettings settings, ref List<Web> objLst)
        {
            return GetTypedObjects(token, ids, properties, settings, ref objLst);
        }

        public short SetWeb(string token, Web obj, string[] props, ref long objid)
        {
            return SetObject(token, obj, props, ref objid);
        }
        #endregion

        #region lock
        /// <summary>
        /// Asks the server to lock an object, sending the type, id and lock type as strings.
        /// Returns the code from Answer[1], or -1 with no answer.
        /// </summary>
        public short RequestLock(string token, string objType, string objId, string lockType)
        {
            checkThread();
            try
            {
                short ret = 0;
                TalvavanRequest answer = sckHndl.sendQuery("RQLOCK", new[] { token, objType, objId, lockType }, CommandArgs["RQLOCK"], 0, true, sckHndl.socket.Configuration.Timeout);
                if (answer != null)
                {
                    ret = Convert.ToInt16(answer.Answer[1]);
                    sckHndl.socket.removeRequest(answer);
                }
                else
                {
                    ret = -1;
                }
                return ret;

            }
            catch (Exception e)
            {
                throw new FaultException<Fault>(new Fault("", e.ToString()), e.ToString());
            }
        }
        /// <summary>
        /// Releases a lock with UNLOCK. CommandArgs has no UNLOCK entry, so the RQLOCK array is
        /// passed. Returns the code from Answer[1], or -1 with no answer.
        /// </summary>
        public short UnlockObj(string token, string objType, string objId)
        {
            checkThread();
            try
            {
                short ret = 0;
                TalvavanRequest answer = sckHndl.sendQuery("UNLOCK", new[] { token, objType, objId }, CommandArgs["RQLOCK"], 0, true, sckHndl.socket.Configuration.Timeout);
                if (answer != null)
                {
                    ret = Convert.ToInt16(answer.Answer[1]);
                    sckHndl.socket.removeRequest(answer);
                }
                else
                {
                    ret = -1;
                }
                return ret;

            }
            catch (Exception e)
            {
                throw new FaultException<Fault>(new Fault("", e.ToString()), e.ToString());
            }
        }
        #endregion

        #region event observer
        /// <summary>
        /// Registers an observer for a notification id at the given interval with RGOBSV. Returns
        /// the server code, or -1 with no answer.
        /// </summary>
        public short RegisterEvent(string token, string notifId, string interval)
        {
            checkThread();
            try
            {
                short ret = 0;
                TalvavanRequest answer = sckHndl.sendQuery("RGOBSV", new[] { token, notifId, interval }, CommandArgs["RGOBSV"], 0, true, sckHndl.socket.Configuration.Timeout);
                if (answer != null)
                {
                    ret = Convert.ToInt16(answer.Answer[1]);
                    sckHndl.socket.removeRequest(answer);
                }
                else
                {
                    ret = -1;
                }
                return ret;

            }
            catch (Exception e)
            {
                throw new FaultException<Fault>(new Fault("", e.ToString()), e.ToString());
            }
        }

        /// <summary>
        /// Removes the observer for notifId with UNOBSV, with the same return rules as
        /// RegisterEvent.
        /// </summary>
        public short UnregisterEvent(string token, string notifId)
        {
            checkThread();
            try
            {
                short ret = 0;
                TalvavanRequest answer = sckHndl.sendQuery("UNOBSV", new[] { token, notifId }, CommandArgs["UNOBSV"], 0, true, sckHndl.socket.Configuration.Timeout);
                if (answer != null)
                {
                    ret = Convert.ToInt16(answer.Answer[1]);
                    sckHndl.socket.removeRequest(answer);
                }
                else
                {
                    ret = -1;
                }
                return ret;

            }
            catch (Exception e)
            {
                throw new FaultException<Fault>(new Fault("", e.ToString()), e.ToString());
            }
        }
        #endregion

        #endregion

        #region add survey
        /// <summary>
        /// Creates a survey from name and value pairs flattened by ccapropertyToPL. surveyid is set
        /// from Answer[2] without quotes when that field exists, and becomes 0 if it does not
        /// parse. Returns the server code, or -1 with no answer.
        /// </summary>
        public short AddSurvey(string token, List<TalvavanProperty> parameters, ref long surveyid)
        {
            checkThread();
            try
            {
                short ret = 0;
                string props = ccapropertyToPL(parameters).GetSafeString();
                TalvavanRequest answer = sckHndl.sendQuery("CRESUR", new[] { token, props }, CommandArgs["CRESUR"], 0, true, sckHndl.socket.Configuration.Timeout);
                if (answer != null)
                {
                    if (answer.Answer.Length > 2)
                    {
                        Int64.TryParse(answer.Answer[2].Trim(new char[] { '\"' }), out surveyid);
                    }
                    ret = Convert.ToInt16(answer.Answer[1]);
                    sckHndl.socket.removeRequest(answer);
                }
                else
                {
                    ret = -1;
                }
                return ret;
            }
            catch (Exception e)
            {
                throw new FaultException<Fault>(new Fault("", e.ToString()), e.ToString());
            }

        }
        #endregion

        #region objects

        #region set
        /// <summary>
        /// XmlSerializer instances keyed by type name and property list, shared by all calls and
        /// guarded by locking the dictionary itself.
        /// </summary>
        private static Dictionary<string, XmlSerializer> Serializers = new Dictionary<string, XmlSerializer>();

        /// <summary>
        /// Serializes obj to XML, leaving out every public property not named in properties, and
        /// sends it with UPDOBJ. A null properties array serializes them all. On code 0 in
        /// Answer[2], objid gets the id from Answer[1]; no answer returns -1.
        /// </summary>
        private short SetObject(string token, BaseObject obj, string[] properties, ref long objid)
        {
            checkThread();

            #region SERIALIZATION of object

            XmlAttributeOverrides attrOverrides = new XmlAttributeOverrides();
            if (properties != null)
            {
                // Each property of the object's type whose name is not in the list, compared
                // case-sensitively, gets an XmlIgnore override.
                foreach (System.Reflection.PropertyInfo prop in obj.GetType().GetProperties())
                {
                    if (!properties.Contains(prop.Name))
                    {
                        XmlAttributes attrs = new XmlAttributes();
                        attrs.XmlIgnore = true;
                        attrOverrides.Add(obj.GetType(), prop.Name, attrs);
                    }
                }
            }

            // XmlSerializer builds a new assembly for every set of overrides, so each one is made once.
            string key = obj.GetType().FullName + ":" + (properties == null ? "*" : String.Join(",", properties));
            XmlSerializer xsSubmit;
            // Key example: properties { "Name", "Id" } give "<type full name>:Name,Id", and null
            // gives "<type full name>:*". The same names in another order get their own entry.
            lock (Serializers)
            {
                if (!Serializers.TryGetValue(key, out xsSubmit))
                {
                    xsSubmit = new XmlSerializer(obj.GetType(), attrOverrides);
                    Serializers[key] = xsSubmit;
                }
            }
            StringWriter sww = new StringWriter();
            xsSubmit.Serialize(sww, obj);
            string xml = sww.ToString();
            // Line breaks are removed so the XML travels as one line.
            xml = xml.Replace("\r\n", "");
            #endregion

            #region function code

            try
            {
                short ret = -1;
                TalvavanRequest answer = sckHndl.sendQuery("UPDOBJ", new[] { token, xml.GetSafeString() }, CommandArgs["UPDOBJ"], 0, true, sckHndl.socket.Configuration.Timeout, "BaseObject");
                if (answer != null)
                {
                    // UPDOBJ answers with the object id in Answer[1] and the code in Answer[2],
                    // the reverse of most commands here.
                    ret = Convert.ToInt16(answer.Answer[2]);
                    if (ret == 0)
                    {
                        objid = Convert.ToInt64(answer.Answer[1]);
                    }
                    sckHndl.socket.removeRequest(answer);
                }
                else
                {
                    ret = -1;
                }
                return ret;
            }
            catch (Exception e)
            {
                throw new FaultException<Fault>(new Fault("", e.ToString()), e.ToString());
            }
            #endregion

        }

        #endregion
        #region get

        /// <summary>
        /// Uses the type's short name, such as "Agent", both to build the LSTOBJ request and to
        /// choose the XML element and model class, then casts each result to T. When the server
        /// code is nonzero, objLst becomes an empty list.
        /// </summary>
        private short GetTypedObjects<T>(string token, int[] ids, string[] properties, BaseSettings settings, ref List<T> objLst)
        {
            List<object> objs = new List<object>();
            string otype = typeof(T).Name;

            short ret = GetObjects(token, otype, BaseObject.getRequest(otype, ids, properties, settings), ref objs);

            objLst = objs.Select<object, T>(obj => (T)obj).ToList<T>();

            return ret;
        }

        /// <summary>
        /// Sends the request with LSTOBJ. On code 0 in Answer[1], Answer[2] holds XML whose
        /// &lt;otype&gt;s element contains the objects. Returns the code, or -1 with no answer.
        /// </summary>
        private short GetObjects(string token, string otype, string request, ref List<object> objLst)
        {
            checkThread();
            try
            {
                short ret = 0;
                TalvavanRequest answer = sckHndl.sendQuery("LSTOBJ", new[] { token, request.GetSafeString() }, CommandArgs["LSTOBJ"], 0, true, sckHndl.socket.Configuration.Timeout, "BaseObject");
                if (answer != null)
                {
                    ret = Convert.ToInt16(answer.Answer[1]);
                    if (ret == 0)
                    {
                        objLst = DeserializeObjects(answer.Answer[2], otype);
                    }
                    sckHndl.socket.removeRequest(answer);
                }
                else
                {
                    ret = -1;
                }
                return ret;
            }
            catch (Exception e)
            {

                throw new FaultException<Fault>(new Fault("", e.ToString()), e.ToString());

            }
        }
        #endregion

        /// <summary>
        /// Lists agents with LSTOAG, which is sent with no arguments, not even a token; the objects
        /// are read from under an Agents node.
        /// </summary>
        public short LstAgents(ref List<Agent> agtLst)
        {
            List<object> objs = new List<object>();
            short ret = ListObjects("LSTOAG", new string[0], "Agent", "Agents", ref objs);
            agtLst = objs.Cast<Agent>().ToList();
            return ret;
        }

        /// <summary>
        /// Lists base objects of one kind with REPOBJ, sending the enum member's name as text.
        /// </summary>
        public short LstBaseObjects(string token, ObjectType objtype, ref List<BaseObject> objLst)
        {
            List<object> objs = new List<object>();
            short ret = ListObjects("REPOBJ", new[] { token, objtype.ToString() }, "BaseObject", "BaseObjects", ref objs);
            objLst = objs.Cast<BaseObject>().ToList();
            return ret;
        }

        /// <summary>
        /// Sends a command answered by a code and a list of objects of one type.
        /// </summary>
        private short ListObjects(string command, string[] args, string otype, string parentnode, ref List<object> objLst)
        {
            checkThread();
            try
            {
                // Stays -1 when no answer comes back, since only an answer sets the code.
                short ret = -1;
                TalvavanRequest answer = sckHndl.sendQuery(command, args, CommandArgs[command], 0, true, sckHndl.socket.Configuration.Timeout, otype);
                if (answer != null)
                {
                    ret = Convert.ToInt16(answer.Answer[1]);
                    if (ret == 0)
                    {
                        objLst = DeserializeObjects(answer.Answer[2], otype, parentnode);
                    }
                    sckHndl.socket.removeRequest(answer);
                }
                return ret;
            }
            catch (Exception e)
            {
                throw new FaultException<Fault>(new Fault("", e.ToString()), e.ToString());
            }
        }

        #region deserialization
        /// <summary>
        /// Parses xmlobj after prefixing an XML declaration and turns each child of the first
        /// matching list element into an instance of DrabeNo.Models.&lt;otype&gt;. With no
        /// parentnode the element is otype plus "s", with EmailBox mapped to EmailBoxes. No
        /// matching element gives an empty list.
        /// </summary>
        public List<object> DeserializeObjects(string xmlobj, string otype, string parentnode = "")
        {
            #region function definition
            List<object> objLst = new List<object>();

            string oXml = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n" + xmlobj;

            XmlDocument doc = new XmlDocument();
            // With a null XmlResolver, LoadXml does not fetch external resources such as DTDs
            // referenced by the text.
            doc.XmlResolver = null;
            doc.LoadXml(oXml);
            string node = otype + "s";
            if (node == "EmailBoxs")
            {
                node = "EmailBoxes";
            }
            XmlNodeList nlist = String.IsNullOrEmpty(parentnode) ? doc.GetElementsByTagName(node) : doc.GetElementsByTagName(parentnode);
            if (nlist.Count > 0)
            {
                // Only the first matching element is read. Each child is turned back into UTF-8
                // bytes so XmlSerializer can read it as a document of its own.
                foreach (XmlNode ax in nlist[0])
                {
                    byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(ax.OuterXml);
                    MemoryStream stream = new MemoryStream(byteArray);

                    // Type.GetType with a namespace-qualified name finds only types in the calling
                    // assembly or mscorlib. An otype it cannot find gives null, and the
                    // XmlSerializer constructor then throws.
                    XmlSerializer xs = new XmlSerializer(Type.GetType("DrabeNo.Models." + otype));
                    object obj = xs.Deserialize(stream);
                    objLst.Add(obj);
                }
            }

            return objLst;
            #endregion
        }

        /// <summary>
        /// Removes the xsi:type="xs:typeName" in case an object is detected.
        /// </summary>
        /// <param name="xml">the xml to be checked</param>
        /// <returns>the xml without the type attributes</returns>
        private string RemoveTypeTagFromXml(string xml)
        {
            if (!String.IsNullOrEmpty(xml))
            {
                if (xml.Contains("xsi:type"))
                {
                    xml = Regex.Replace(xml, "\\s+xsi:type=\"\\w+\"", "");
                }
            }
            return xml;
        }
        #endregion

        #endregion

        #region json communication
        /// <summary>
        /// Lets BinaryFormatter read only the types that a DataTable is written with.
        /// </summary>
        private class DataTableBinder : SerializationBinder
        {
            /// <summary>
            /// Type names the formatter may read; each must also come from an assembly whose name
            /// starts with "System.Data," or "mscorlib,".
            /// </summary>
            private static readonly string[] Types = { "System.Data.DataTable", "System.Data.SerializationFormat", "System.Data.MappingType", "System.Data.DataSetDateTime", "System.Data.PropertyCollection", "System.Version", "System.UnitySerializationHolder", "System.Collections.ArrayList", "System.Collections.BitArray", "System.Collections.Hashtable" };

            public override Type BindToType(string assemblyName, string typeName)
            {
                // Any other type throws a SerializationException naming it. Returning null for a
                // listed type lets BinaryFormatter resolve it in its usual way.
                if (!Types.Contains(typeName) || !(assemblyName.StartsWith("System.Data,") || assemblyName.StartsWith("mscorlib,")))
                {
                    throw new SerializationException(typeName);
                }
                return null;
            }
        }

        /// <summary>
        /// JSON endpoint for login and token checks. It reads the whole body, strips a leading
        /// "data=" so a body sent as a form field also parses, and dispatches on Command. UserLogin
        /// returns the token in Response, while CheckToken returns only a code. Any parse or call
        /// failure sets Result to UNKNOWN, and a command that matches neither name returns no
        /// Result and no Response, only the echoed request.
        /// </summary>
        public Stream Service(Stream JSONdataStream)
        {

            JSONResponse rsp = new JSONResponse();


            try
            {


                StreamReader dataInputStream = new StreamReader(JSONdataStream);
                string jsondata = dataInputStream.ReadToEnd();

                if (jsondata.StartsWith("data="))
                {

                    jsondata = jsondata.Substring(5);

                }

                // A body that is not valid JSON for JSONRequest throws here and ends as UNKNOWN.
                JSONRequest request = JsonConvert.DeserializeObject<JSONRequest>(jsondata);

                if (request.Command == "UserLogin")
                {

                    string token = "";

                    rsp.Result = UserLogIn((string)request.Arguments["UserName"], (string)request.Arguments["Password"], ref token);
                    rsp.Response = new { token = token };

                }


                if (request.Command == "CheckToken")
                {

                    rsp.Result = CheckToken((string)request.Arguments["Token"]);

                }

                // The request is echoed only when no exception occurred; after one, Request stays
                // unset.
                rsp.Request = request;
            }
            catch (Exception)
            {
                rsp.Result = (short)ReturnType.UNKNOWN;
            }


            // Whatever happened above, the response is written as UTF-8 JSON into a new
            // MemoryStream.
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(rsp));

            return new MemoryStream(bytes);
        }

        /// <summary>
        /// JSON endpoint for reports. LstReports lists reports by ids and properties, RunReport
        /// starts a report and returns its query id, and GetProgress checks that query and returns
        /// the result rows once it is answered. Failures set Result to UNKNOWN.
        /// </summary>
        public Stream Reports(Stream JSONdataStream)
        {
            JSONResponse rsp = new JSONResponse();
            try
            {
                StreamReader dataInputStream = new StreamReader(JSONdataStream);
                string jsondata = dataInputStream.ReadToEnd();
                if (jsondata.StartsWith("data="))
                {
                    jsondata = jsondata.Substring(5);
                }
                JSONRequest request = JsonConvert.DeserializeObject<JSONRequest>(jsondata);
                rsp.Request = request;

                
                if (request.Command == "LstReports")
                {
                    string token = (string)request.Arguments["Token"];
                    List<int> ids = new List<int>();
                    // Ids and Properties must both be present as arrays; a missing one throws and
                    // the call reports UNKNOWN.
                    foreach (JToken val in request.Arguments["Ids"])
	                {
                        ids.Add((int)val);
	                }
                    
                    List<string> props = new List<string>();
                    foreach (JToken val in request.Arguments["Properties"])
                    {
                        props.Add((string)val);
                    }

                    List<Report> objLst = new List<Report>();

                    rsp.Result = GetReports(token, ids.ToArray(), props.ToArray(), null, ref objLst);
                    rsp.Response = objLst;
                }

                if (request.Command == "RunReport")
                {
                    string token = (string)request.Arguments["Token"];
                    int id = (int)request.Arguments["Id"];
                    string pars = request.Arguments["Parameters"].ToString();
                    List<ReportParam> Parameters = JsonConvert.DeserializeObject<List<ReportParam>>(pars);
                    long qid = 0;
                    // A non-positive id skips the call, so Result keeps its default and the
                    // returned Id is 0.
                    if (id > 0)
                    {
                        rsp.Result = RunReport(token, id, Parameters, ref qid);
                    }

                    // The query id goes back through the echoed request, with Finished false, so
                    // the client can send it with GetProgress.
                    rsp.Request.Id = Convert.ToInt32(qid);
                    rsp.Request.Finished = false;
                }
                
                
                if (request.Command == "GetProgress") 
                {
                    string token = (string)request.Arguments["Token"];
                    // GetTalvavanRequest is called with destroy false, so the request stays in
                    // place and can be polled again, even after it is answered.
                    long qid = (long)request.Arguments["Id"];
                    TalvavanRequest talvavanRequest = new TalvavanRequest();
                    rsp.Result = GetTalvavanRequest(qid, false, ref talvavanRequest);

                    rsp.Request.Id = Convert.ToInt32(qid);
                    rsp.Request.Finished = false;

                    // Once answered, Answer[2] names a file holding a DataTable written by
                    // BinaryFormatter. The file is read whole into memory and deserialized with
                    // DataTableBinder.
                    if (talvavanRequest.Answered)
                    {
                        rsp.Request.Finished = true;
                        BinaryFormatter bf = new BinaryFormatter() { Binder = new DataTableBinder() };
                        MemoryStream ms = new MemoryStream();
                        FileStream fs = new FileStream(talvavanRequest.Answer[2], FileMode.Open, FileAccess.Read);
                        byte[] data = new byte[fs.Length];
                        fs.Read(data, 0, (int)fs.Length);
                        ms.Write(data, 0, (int)fs.Length);
                        ms.Position = 0;
                        fs.Close();
                        DataTable dt = (DataTable)bf.Deserialize(ms);
                        ms.Close();
                        // Each row becomes a dictionary from column name to the value's string;
                        // columns Id and Name give entries such as { "Id": "4", "Name": "North" }.
                        // An empty table leaves Response unset.
                        if (dt.Rows.Count > 0)
                        {
                            List <Dictionary <string,string>> lw = new List <Dictionary <string,string>>(); 
                            foreach (DataRow row in dt.Rows)
                            {
                                Dictionary <string,string> d = new Dictionary <string,string> ();
                                foreach (DataColumn col in dt.Columns)
                                {
                                    d.Add(col.ColumnName, row[col].ToString());
                                }
                                lw.Add(d);
                            }
                            rsp.Response = lw;
                        }
                    }
                }
            }
            catch (Exception)
            {
                rsp.Result = (short)ReturnType.UNKNOWN;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(rsp));
            return new MemoryStream(bytes);
        }

        /// <summary>
        /// JSON endpoint for objects; it handles only LstAgents, whose Ids and Properties are
        /// converted to arrays by ToObject and which passes no settings.
        /// </summary>
        public Stream Objects(Stream JSONdataStream)
        {
            JSONResponse rsp = new JSONResponse();
            try
            {
                StreamReader dataInputStream = new StreamReader(JSONdataStream);
                string jsondata = dataInputStream.ReadToEnd();
                if (jsondata.StartsWith("data="))
                {
                    jsondata = jsondata.Substring(5);
                }
                JSONRequest request = JsonConvert.DeserializeObject<JSONRequest>(jsondata);
                rsp.Request = request;

                if (request.Command == "LstAgents")
                {
                    string token = (string)request.Arguments["Token"];
                    List<Agent> objLst = new List<Agent>();
                    rsp.Result = GetAgents(token, request.Arguments["Ids"].ToObject<int[]>(), request.Arguments["Properties"].ToObject<string[]>(), null, ref objLst);
                    rsp.Response = objLst;
                }
            }
            catch (Exception)
            {
                rsp.Result = (short)ReturnType.UNKNOWN;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(rsp));
            return new MemoryStream(bytes);
        }
        #endregion

        #region session management code
        
        /// <summary>
        /// Turns each public property into name = "value" followed by a space, as in text = "hi"
        /// rep = "False". A null value gives empty quotes, and the order follows GetProperties,
        /// which is not guaranteed.
        /// </summary>
        public string objectToPL(object obj)
        {
            string pl = "";
            foreach (System.Reflection.PropertyInfo prop in obj.GetType().GetProperties())
            {
                pl = pl + prop.Name + " = \"" + prop.GetValue(obj, null) + "\" ";
            }
            return pl;
        }

        /// <summary>
        /// Same format as objectToPL, built from each entry's Field and Val in list order.
        /// </summary>
        public string ccapropertyToPL(List<TalvavanProperty> obj)
        {
            string pl = "";
            foreach (TalvavanProperty prop in obj)
            {
                pl = pl + prop.Field + " = \"" + prop.Val + "\" ";
            }
            return pl;
        }

        private List<object> stringToObjects(string str, string objType)
        {
            int stage = 0, stCount = 0, objCount = 0;
            string oldPropName = "";
            List<string> propNames = new List<string>();
            List<object> objList = new List<object>();
            char[] deleteChars = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

            foreach (string element in str.Split('"'))
            {
                if (string.IsNullOrEmpty(element) && stage != 1)
                    break;
                switch (stage)
                {
                    //Stage 0 deletes any numbers + "=" signs and any white spaces
                    case 0:
                        {
                            string propName = element.Replace("=","").Trim().TrimEnd(deleteChars);
                            stage++;
                            stCount++;

                            if (propName != oldPropName)
                            {
                                oldPropName = propName;
                                objCount++;
                                propNames.Add(propName);
                                stCount = 1;
                            }

                            //Objects Creation
                            if (objCount == 1)
                            {
                                Type instanceType = Type.GetType(objType);
                                object d = Activator.CreateInstance(instanceType);
                                objList.Add(d);
                            }

                            break;
                        }
                    case 1:
                        {
                            string propNam = propNames.Last();
                            string propType = objList.First().GetType().GetProperty(propNam).PropertyType.ToString();
                            object val = element;
                            if (propType == "System.Int32")
                                val = Convert.ToInt32(element);

                            objList.First().GetType().GetProperty(propNam).SetValue(objList[stCount-1], val, null);
 
                            stage = 0;
                            break;
                        }
                }
            }

            return objList;
        }
        
        private List<object> stringToIdName(string ids, string names, string objType)
        {
            List<object> objList = new List<object>();
            string[] oID = ids.Split('\u000b');
            string[] oName = names.Split('\u000b');

            int i = 0;

            foreach (string ID in oID)
            {
                Type instanceType = Type.GetType(objType);
                object d = Activator.CreateInstance(instanceType);
                objList.Add(d);

                objList.First().GetType().GetProperty("Id").SetValue(objList[i], ID, null);
                objList.First().GetType().GetProperty("Name").SetValue(objList[i], oName[i], null);
                i++;
            }

            return objList;
            
        }

        private List<object> stringToObjectsO(string[] str, string objType)
        {
            int stage = 0, stCount = 0, objCount = 0;
            string oldPropName = "";
            List<string> propNames = new List<string>();
            List<object> objList = new List<object>();
            char[] deleteChars = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

            foreach (string element in str)
            {
                try
                {
                    if (string.IsNullOrEmpty(element) && stage != 1)
                        break;
                    switch (stage)
                    {
                        //Stage 0 deletes any numbers + "=" signs and any white spaces
                        case 0:
                            {
                                string propName = element.Replace("=", "").Trim().TrimEnd(deleteChars);
                                
                                stage++;
                                stCount++;

                                if (propName != oldPropName)
                                {
                                    oldPropName = propName;
                                    objCount++;
                                    propNames.Add(propName);
                                    stCount = 1;
                                }

                                //Objects Creation
                                if (objCount == 1)
                                {
                                    Type instanceType = Type.GetType(objType);
                                    object d = Activator.CreateInstance(instanceType);
                                    objList.Add(d);
                                }
                                break;
                            }
                        //Stage 1 is used to discard the empty string when call within an Array
                        case 1:
                            {
                                stage++;
                                break;
                            }
                        case 2:
                            {

                                string propNam = propNames.Last();
                                string propType = objList.First().GetType().GetProperty(propNam).PropertyType.ToString();
                                string val = element.Substring(1, element.Length - 1);
                                val = val.Substring(0, val.Length - 1);
                                object gval = val;

                                if (propType == "System.Int32")
                                    gval = Convert.ToInt32(val);
                                

                                objList.First().GetType().GetProperty(propNam).SetValue(objList[stCount - 1], gval, null);

                                stage = 0;
                                break;
                            }
                    }
                }
                catch (Exception)
                {
                }
            }
            return objList;
        }

        /// <summary>
        /// Starts the communication thread if it is not running. A Thread that has already run
        /// cannot be started again, so a finished one is replaced, while the unstarted one left by
        /// the constructor is started as it is. The lock on sckHndl keeps two callers from starting
        /// it together, and the caller then waits one second before continuing.
        /// </summary>
        private void checkThread()
        {
            lock (sckHndl)
            {
                if (!thread.IsAlive)
                {
                    if (thread.ThreadState != System.Threading.ThreadState.Unstarted)
                        thread = new Thread(startCommunication);
                    thread.Start();
                    Thread.Sleep(1000);
                }
            }
        }

        /// <summary>
        /// Thread body: opens the socket and then listens on it. The thread is alive only while
        /// these calls run; once they return, the next checkThread starts a new thread.
        /// </summary>
        public void startCommunication()
        {
            sckHndl.startSocket();
            sckHndl.startListening();
        }

        /// <summary>
        /// Concatenates several byte arrays lazily.
        /// </summary>
        private IEnumerable<byte> Combine(params byte[][] arrays)
        {
            // Yields each array's bytes in order, only as the result is enumerated; a null array
            // throws when enumeration reaches it.
            foreach (byte[] array in arrays)
            {
                foreach (byte arr in array)
                {
                    yield return arr;
                }
            }

        }

        #endregion
    }
}
