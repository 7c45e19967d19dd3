/*
 * Survey is a BaseObject contract; SurveySettings adds nothing to BaseSettings.
 */
using System.Runtime.Serialization;

namespace DrabeNo.Models
{
    [DataContract]
    public class Survey : BaseObject
    {
    }

    public class SurveySettings : BaseSettings
    {
    }
}
