// Stand-in for the Evritra metric collection SDK (an analytics service that is not served):
// only the members that 004's Helper/MetricsCollection calls. Events are accepted and sent nowhere.
namespace Evritra.MetricCollectionSDK
{
    public enum eActions
    {
        Action1 = 1,
        Action4 = 4,
        Action5 = 5
    }

    public enum eVars
    {
        eVar20 = 20,
        eVar30 = 30,
        eVar31 = 31,
        eVar34 = 34,
        eVar35 = 35,
        eVar36 = 36
    }

    public class eVarElement
    {
        public eVarElement(eVars var, string value)
        {
            Var = var;
            Value = value;
        }

        public eVars Var { get; private set; }

        public string Value { get; private set; }
    }

    public class EvritraMetricCollectionCSharp
    {
        public EvritraMetricCollectionCSharp(string appName, string appVersion, string mtm, string systemBrand,
            string systemSubBrand, string systemFamily, string language, string country, string appId, bool externalMode)
        {
        }

        public void LogEvent(eActions action, eVarElement[] vars)
        {
        }
    }
}
