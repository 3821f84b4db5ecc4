/*
 * Tree item types: a connection with a provider type, a connection string and a production flag,
 * plus a node tag that records the node type and whether it still needs populating.
 */
using MisaZo.Types;
using MisaZo.Win.Forms.Types;

namespace TELLAVEL.GoodSql
{
    public class Connection : TreeItemBase
    {
        public Connection()
        {
            Type = "SqlServer";
        }

        public Connection(Connection source) : base(source)
        {
            Type = source.Type;
            // Builds a new ConnectionString from the source's, so the copy does not hold the same
            // ConnectionString reference.
            String = new ConnectionString(source.String); 
            Production = source.Production;
        }

        public string Type { get; set; }

        public ConnectionString String { get; set; }

        public bool Production { get; set; }

        public override object Clone()
        {
            return new Connection(this);
        }
    }

    public class NodeTag : NodeTagBase
    {
        public NodeTag()
        {
        }

        public bool NeedsPopulation { get; set; }

        public NodeType Type { get; set; }
    }
}
