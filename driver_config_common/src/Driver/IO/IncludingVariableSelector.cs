/*
 * Matches every id except the one given at construction, by exact string equality; a null id
 * excludes only null.
 */
namespace driver_config_common.src.Driver.IO
{
    public class IncludingVariableSelector : IInternalVariableSelector
    {
        private readonly string disallowed_id;

        public IncludingVariableSelector(string disallowed_id_)
        {
            disallowed_id = disallowed_id_;
        }

        public bool Matches(string id_to_match)
        {
            return disallowed_id != id_to_match;
        }
    }
}
