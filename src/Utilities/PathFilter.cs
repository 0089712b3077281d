using SyncLib.Node;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SyncLib.Utilities
{
    /// <summary>
    /// Name patterns, with * as a wildcard, that exclude a path when any of its names matches one.
    /// </summary>
    public class PathFilter
    {
        private readonly List<Regex> _patterns;

        public PathFilter(params string[] pPatterns)
        {
            _patterns = pPatterns.Select(p => new Regex("^" + Regex.Escape(p).Replace("\\*", ".*") + "$")).ToList();
        }

        public bool IsExcluded(string pPath)
        {
            return pPath.Split('/').Any(name => _patterns.Any(p => p.IsMatch(name)));
        }

        public List<INodeInfo> Filter(List<INodeInfo> pNodes)
        {
            return pNodes.Where(n => !IsExcluded(n.Path)).ToList();
        }
    }
}
