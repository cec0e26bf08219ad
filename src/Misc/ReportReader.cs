using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino.Geometry;
namespace BATS.Misc
{
    /// <summary>
    /// Reads a report file and converts it into a ReportReader object
    /// </summary>
    class ReportReader
    {
        /// <summary>
        /// Name of the report
        /// </summary>
        public string Name;
        /// <summary>
        /// Data from each report read from the file
        /// </summary>
        public List<ReportIteration> Iterations= new List<ReportIteration> ();

       


        /// <summary>
        /// File layout: a name line, then blocks each opened by a line reading exactly Iteration;
        /// each block holds the iteration number, a line residual,KEt,KEr and then one
        /// x,y,z,rx,ry,rz line per point.
        /// </summary>
        public ReportReader(string path)
        {

            List<string> lines = File.ReadAllLines(path).ToList();

            // An empty file throws here since there is no first line.
            Name = lines[0];   // first line is the name of the report, remove it 
            lines.RemoveAt(0);

            // split the list into new list, using "iterations" as a breakpoint
            List<List<string>> iterationBlocks = new List<List<string>>();
            foreach (string str in lines)
            {
                if (str == "Iteration")
                {
                    iterationBlocks.Add(new List<string>());
                    continue;
                }
                // Any line before the first Iteration marker throws, because Last fails on an
                // empty list.
                iterationBlocks.Last().Add(str);
            }


            foreach (List<string> it in iterationBlocks)
            {
                //read the first lines, which contain the iteration number, the residual and the kinetic energies
                int nIt = int.Parse(it[0]);

                string[] convergenceRaw = it[1].Split(',');
                // Parses with the current culture, so decimal separators in the file must match
                // the machine's settings.
                double residual = double.Parse(convergenceRaw[0]);
                double kineticTranslation = double.Parse(convergenceRaw[1]);
                double kineticRotation = double.Parse(convergenceRaw[2]);

                // now read through the remaining lines, points positions and rotations

                List<Point3d> Pos = new List<Point3d>();
                List<Vector3d> Rot = new List<Vector3d>();

                // Lines from index 2 onward are points; each must have at least six
                // comma-separated fields or the parse throws.
                for (int i = 2; i < it.Count; i++)
                {
                    string[] pointVerticesRaw = it[i].Split(',');

                    Point3d pt = new Point3d(
                        double.Parse(pointVerticesRaw[0]),
                        double.Parse(pointVerticesRaw[1]),
                        double.Parse(pointVerticesRaw[2]));

                    Vector3d vt = new Vector3d(
                        double.Parse(pointVerticesRaw[3]),
                        double.Parse(pointVerticesRaw[4]),
                        double.Parse(pointVerticesRaw[5]));

                    Pos.Add(pt);
                    Rot.Add(vt);
                }

                //add into the this.iterations
                this.Iterations.Add(new ReportIteration(residual, kineticTranslation, kineticRotation, nIt, Pos, Rot));



            }
        }
    }
}
