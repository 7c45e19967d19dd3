using System;
using System.Collections.Generic;
using System.Threading;
using ContactCenter;

namespace DrabeNo.Helpers
{
    /// <summary>
    /// The connection to TALVAVAN. Each query gets an id from 1 upwards, sent after the command;
    /// the first field of an answer is the id of the request it answers.
    /// </summary>
    public class TalvavanSocket : AsyncSocketEx
    {
        public bool created;
        public bool StartsReceived;
        public Configuration Configuration = new Configuration();

        private static long lastId = 0;
        private List<TalvavanRequest> requests = new List<TalvavanRequest>();
        private HashSet<string> handled = new HashSet<string>();

        public TalvavanSocket()
        {
            AddTextCommandHandler("STARTS", VerifyParametersType.none, new int[0], OnStarts);
        }

        /// <summary>
        /// A copy, so callers may walk it while answers arrive.
        /// </summary>
        public List<TalvavanRequest> Requests
        {
            get { lock (requests) return new List<TalvavanRequest>(requests); }
        }

        public void removeRequest(TalvavanRequest req)
        {
            lock (requests) requests.Remove(req);
        }

        /// <summary>
        /// pCount lists the answer's parameter counts (-1: any); cmdType 2 is an answer whose bytes
        /// follow it. With waitfor the request is returned once answered, or null after tmout ms;
        /// without, at once, and its answer fills it later.
        /// </summary>
        public TalvavanRequest SendQuery(string command, string[] pars, int[] pCount, short cmdType, bool waitfor, int tmout, string oType = "", long fid = -1)
        {
            TalvavanRequest req = new TalvavanRequest() { Command = command, args = pars, Parent = fid };
            bool register;
            lock (handled) register = handled.Add(command);
            if (register)
            {
                VerifyParametersType verify = Array.IndexOf(pCount, -1) >= 0 ? VerifyParametersType.none : VerifyParametersType.counts;
                if (cmdType == 2)
                    AddDataCommandHandler(command, verify, pCount, OnData);
                else
                    AddTextCommandHandler(command, verify, pCount, OnText);
            }
            lock (requests)
            {
                req.Id = Interlocked.Increment(ref lastId);
                requests.Add(req);
            }
            string text = "0\t" + command + "\t" + req.Id;
            foreach (string par in pars)
                text += "\t" + par;
            SendText("{0}", text + "\n");
            if (!waitfor)
                return req;
            lock (req)
            {
                long end = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond + tmout;
                while (!req.Answered && DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond < end)
                    Monitor.Wait(req, (int)Math.Max(1, end - DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond));
            }
            if (!req.Answered)
            {
                removeRequest(req);
                return null;
            }
            return req;
        }

        private void OnStarts(string[] Parameters)
        {
            StartsReceived = true;
        }

        private void OnText(string[] Parameters)
        {
            Answer(Parameters, null);
        }

        private void OnData(string[] Parameters, int nBytesReceived, ref bool bDataFollows)
        {
            byte[] bytes = GetCurrentData();
            RemoveCommandFromBuffer(0);
            Answer(Parameters, bytes ?? new byte[0]);
        }

        private void Answer(string[] Parameters, byte[] bytes)
        {
            TalvavanRequest req = Requests.Find(r => Parameters.Length > 0 && r.Id.ToString() == Parameters[0]);
            if (req == null)
                return;
            lock (req)
            {
                int code;
                if (Parameters.Length > 1 && Int32.TryParse(Parameters[1], out code))
                    req.ReturnCode = code;
                req.Bytes = bytes;
                req.Answer = Parameters;
                req.Progress = 100;
                req.Answered = true;
                Monitor.PulseAll(req);
            }
        }
    }

    public static class SafeStringExtensions
    {
        public static string GetSafeString(this string text)
        {
            return AsyncSocketEx.GetSafeString(text);
        }
    }
}
