/*
 * Holds, for one attribute reference, its position and alignment point in block coordinates and
 * whether it is aligned, so the rotate jig can place the attribute again each time the block
 * turns.
 */
using Autodesk.AutoCAD.DatabaseServices;

namespace ZendeNia
{
    class JigAttInfo
    {
        Autodesk.AutoCAD.Geometry.Point3d _pos;
        Autodesk.AutoCAD.Geometry.Point3d _aln;
        bool _aligned;

        public JigAttInfo(Autodesk.AutoCAD.Geometry.Point3d pos, Autodesk.AutoCAD.Geometry.Point3d aln, bool aligned)
        {
            _pos = pos;
            _aln = aln;
            _aligned = aligned;
        }

        public Autodesk.AutoCAD.Geometry.Point3d Position
        {
            get { return _pos; }
            set { _pos = value; }
        }

        public Autodesk.AutoCAD.Geometry.Point3d Alignment
        {
            get { return _aln; }
            set { _aln = value; }
        }

        public bool IsAligned
        {
            get { return _aligned; }
            set { _aligned = value; }
        }
    }
}
