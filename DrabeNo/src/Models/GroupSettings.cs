/*
 * Declares seven settings types that derive from BaseSettings and add no members, so each carries
 * only what BaseSettings defines.
 */
namespace DrabeNo.Models
{
    public class CapiGroupSettings : BaseSettings
    {
    }

    public class CodingGroupSettings : BaseSettings
    {
    }

    public class InboundGroupSettings : BaseSettings
    {
    }

    public class OutboundGroupSettings : BaseSettings
    {
    }

    public class CTScriptSettings : BaseSettings
    {
    }

    public class SLASettings : BaseSettings
    {
    }

    public class ReportSettings : BaseSettings
    {
    }
}
