/*
 * Holds a section and row position; Adjust returns a new position offset by the given amounts and
 * leaves this one unchanged.
 */
namespace Paprika.Shared.Database
{
    public class IndexPath
    {
        public int Row { get; set; }

        public int Section { get; set; }

        public IndexPath(int section, int row)
        {
            Section = section;
            Row = row;
        }

        public IndexPath Adjust(int section = 0, int row = 0)
        {
            return new IndexPath(Section + section, Row + row);
        }
    }
}
