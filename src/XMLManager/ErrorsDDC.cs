/*
 * Holds classification errors as one list, each entry naming the file, agents, message, time,
 * criticality and owning profile.
 */
using System.Collections.Generic;

namespace XMLManager
{
    public class ErrorsDDC
    {
        public List<ErrorDDC> ErrorList { get; set; } = new List<ErrorDDC>();
    }

    public class ErrorDDC
    {
        public string ClassifierType { get; set; }

        public string AgentServer { get; set; }

        public string FilePath { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// The time stays text and is never parsed here.
        /// </summary>
        public string ErrorTime { get; set; }

        public string Criticality { get; set; }

        public string FileServer { get; set; }

        public int ProfileId { get; set; }
    }
}
