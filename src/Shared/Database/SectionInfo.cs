/*
 * Groups objects under a name. Copy makes a new list holding the same object references, so adding
 * or removing items in the copy leaves the original list unchanged.
 */
using System.Collections.Generic;

namespace Paprika.Shared.Database
{
    public class SectionInfo
    {
        public List<object> Objects { get; set; }

        public string Name { get; set; }

        public SectionInfo(string name)
        {
            Name = name;
            Objects = new List<object>();
        }

        public SectionInfo Copy()
        {
            return new SectionInfo(Name)
            {
                Objects = new List<object>(Objects)
            };
        }
    }
}
