/*
 * Plain serializable data classes with public get/set properties and no logic: LocalMark carries a
 * status snapshot whose replicationStatus nests three separately typed counter groups, and
 * LocalMarkResponse wraps an array of MarkRequestResponse.
 */
using System;

namespace PeltaFen.Model
{
    [Serializable]
    public class LocalMark
    {
        public string version { get; set; }
        public string status { get; set; }
        public string serviceUrl { get; set; }
        public bool requiresDownload { get; set; }
        /// <summary>
        /// Holds three parallel groups (cis, blocked_gtin, blocked_cis) with identical field sets,
        /// each its own class.
        /// </summary>
        public Replicationstatus replicationStatus { get; set; }
        public string operationMode { get; set; }
        public string name { get; set; }
        public long lastUpdate { get; set; }
        public long lastSync { get; set; }
        public string inst { get; set; }
        public string inn { get; set; }
        public string dbVersion { get; set; }
    }
    [Serializable]
    public class Replicationstatus
    {
        public Cis cis { get; set; }
        public Blocked_Gtin blocked_gtin { get; set; }
        public Blocked_Cis blocked_cis { get; set; }
    }

    [Serializable]
    public class Cis
    {
        /// <summary>
        /// The lag and both counts are strings, so callers must parse them before comparing server
        /// and local counts.
        /// </summary>
        public string timeLag { get; set; }
        public string serverDocCount { get; set; }
        public string localDocCount { get; set; }
    }

    [Serializable]
    public class Blocked_Gtin
    {
        public string timeLag { get; set; }
        public string serverDocCount { get; set; }
        public string localDocCount { get; set; }
    }

    [Serializable]
    public class Blocked_Cis
    {
        public string timeLag { get; set; }
        public string serverDocCount { get; set; }
        public string localDocCount { get; set; }
    }

    [Serializable]
    public class LocalMarkResponse
    {
        /// <summary>
        /// Stays null until assigned, so check it before iterating.
        /// </summary>
        public MarkRequestResponse[] results { get; set; }
    }
}
