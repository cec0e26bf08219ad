/*
 * Node record laid out for unmanaged marshalling; coord is marshalled as exactly three inline
 * doubles, and have_rotation is an integer flag.
 */
using System.Runtime.InteropServices;

namespace BATS
{
    [System.Serializable]
    public struct NodeParser
    {
        public int node_id;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public double[] coord;
        public int have_rotation;

        public NodeParser(int node_id, double[] coord, int have_rotation)
        {
            this.node_id = node_id;
            this.coord = coord;
            this.have_rotation = have_rotation;
        }
    }
}
