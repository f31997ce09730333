/*
 * Matches only the one id given at construction, by exact string equality, so every other internal
 * variable id is rejected.
 */
namespace driver_config_common.src.Driver.IO
{
    public class ExcludingVariableSelector : IInternalVariableSelector
    {
        private readonly string allowed_id;

        public ExcludingVariableSelector(string allowed_id_)
        {
            allowed_id = allowed_id_;
        }

        public bool Matches(string id_to_match)
        {
            return allowed_id == id_to_match;
        }
    }
}
