using System.Runtime.Serialization;

namespace DrabeNo.Models
{
    /// <summary>
    /// The related lists and states of an agent, asked for through AgentSettings.
    /// </summary>
    [DataContract]
    public class AgentPause
    {
    }

    [DataContract]
    public class AgentAlarm
    {
    }

    [DataContract]
    public class AgentSkill
    {
    }

    [DataContract]
    public class AgentState
    {
    }

    [DataContract]
    public class SupervisorState
    {
    }

    [DataContract]
    public class Membership
    {
    }
}
