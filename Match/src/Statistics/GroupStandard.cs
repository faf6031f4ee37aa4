/*
 * Tags the group with the server config version, an environment label and the tracking version.
 */
using System.Collections.Generic;

namespace Match.Statistics
{
    internal class GroupStandard : StatGroup
    {
        public GroupStandard()
            : base("standard")
        {
            Json["server"] = CfgManager.GetCurrentVersion();
            // Stage is labelled "dev"; an environment missing from this table makes the lookup
            // throw KeyNotFoundException.
            var dict = new Dictionary<ExecutionEnvironment, string>
                {
                    {ExecutionEnvironment.QA, "qa"},
                    {ExecutionEnvironment.Stage, "dev"},
                    {ExecutionEnvironment.Production, "prod"}
                };
            Json["env"] = dict[Toolbox.GetExecutionEnvironment()];
            Json["tv"] = Kontagent.Version;
        }
    }
}
