/*
 * Folds several link sets into one with MergeTwo. It starts from a new ParameterLinks, merges the
 * intra-group sets in order and then merges the inter-group set last. Null sets are skipped, so
 * empty or all-null input returns the fresh instance.
 */
using System.Collections.Generic;

namespace driver_config_common.src.Driver.Parameters
{
    public static class ParameterLinkCombiner
    {
        public static ParameterLinks CombineLinks(ParameterLinks
            instance_inter_group_links,
            IEnumerable<ParameterLinks> instance_intra_group_links)
        {
            var result = new ParameterLinks();
            foreach (var links in instance_intra_group_links)
            {
                if (links != null)
                {
                    result = result.MergeTwo(links);
                }
            }
            if (instance_inter_group_links != null)
            {
                result = result.MergeTwo(instance_inter_group_links);
            }
            return result;
        }
    }
}
