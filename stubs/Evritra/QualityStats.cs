// Stand-in for the vendor's Evritra.QualityStats metrics agent, which is not available. It keeps
// nothing and sends nothing.
namespace Evritra.QualityStats
{
    public enum EventPriority
    {
        LOW,
        NORMAL,
        HIGH
    }

    public class eVarElement
    {
        public eVarElement(int id, string value)
        {
            Id = id;
            Value = value;
        }

        public int Id { get; private set; }

        public string Value { get; private set; }
    }

    public class EvritraQualityStats
    {
        public void LogEvent(int eventId, eVarElement[] vars, EventPriority priority)
        {
        }
    }
}
