/*
 * Converts a share announcement to and from a comma-separated string made of the share flag, the
 * share type and a dash-joined list of excluded player ids. Example: bshare true, type 2 and ids 7
 * and 9 give "1,2,7-9", which parses back to the same values.
 */
using System.Collections.Generic;

namespace HotFix_Project
{
    public class AgoraShareParam
    {
        public bool bshare;
        public int type;
        public List<string> excludePlayerIds;

        public static string ParseToString(AgoraShareParam param)
        {
            string param_s = string.Format("{0},{1}", param.bshare ? 1 : 0, param.type);
            string playerids = "";
            // A null or empty list leaves the third field empty, as in "1,2,".
            if (param.excludePlayerIds != null && param.excludePlayerIds.Count > 0)
            {
                for (int i = 0; i < param.excludePlayerIds.Count; i++)
                {
                    playerids += string.Format("{0}", param.excludePlayerIds[i]);
                    if (i < param.excludePlayerIds.Count - 1)
                    {
                        playerids += "-";
                    }
                }
            }
            param_s = param_s + "," + playerids;
            return param_s;
        }
        public static AgoraShareParam ParseToShareParam(string param)
        {
            AgoraShareParam ret = null;
            string[] pms = param.Split(',');
            // Fewer than three fields returns null; non-numeric first or second fields make
            // int.Parse throw.
            if (pms.Length >= 3)
            {
                int bshare = int.Parse(pms[0]);
                int type = int.Parse(pms[1]);
                List<string> excludePlayerIds = null;
                string[] pids = pms[2].Split('-');
                // Split always returns at least one item, so the list is never null; an empty
                // third field gives a list holding one empty string.
                if (pids.Length > 0)
                {
                    excludePlayerIds = new List<string>();
                    excludePlayerIds.AddRange(pids);
                }
                ret = new AgoraShareParam
                {
                    bshare = bshare > 0,
                    type = type,
                    excludePlayerIds = excludePlayerIds,
                };
            }
            return ret;
        }
    }
}
