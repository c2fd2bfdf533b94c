/*
 * Rotates a block reference interactively about its insertion point while keeping its attributes
 * placed relative to it. Sampler reads an angle from the user and stores it. Update turns that
 * angle into the block rotation and re-places every attribute from the block-space points in the
 * JigAttInfo map. Run drives the drag and applies one last Update. The caller must keep the
 * transaction open and supply a map entry for each attribute.
 */
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.GraphicsInterface;
using Autodesk.AutoCAD.GraphicsSystem;

using appServices = Autodesk.AutoCAD.ApplicationServices;

namespace ZendeNia
{
    class CRotateJig : EntityJig
    {
        /// <summary>
        /// Insertion point, used as the angle prompt's base point so the angle is measured around
        /// the block.
        /// </summary>
        Point3d _pos;
        double _deltaAngle;
        /// <summary>
        /// Keyed by attribute ObjectId; an attribute without an entry makes Update throw
        /// KeyNotFoundException.
        /// </summary>
        Dictionary<ObjectId, JigAttInfo> _attInfo;
        Transaction _tr;
        Matrix3d _ucs;
        public CRotateJig(Transaction tr, BlockReference br, Dictionary<ObjectId, JigAttInfo> attInfo, Matrix3d ucs)
            : base(br)
        {
            _pos = br.Position;
            _attInfo = attInfo;
            _tr = tr;
            _ucs = ucs;
        }

        protected override bool Update()
        {
            BlockReference br = this.Entity as BlockReference;
            // Rotation is the angle, counterclockwise about Z, from the WCS X axis to the current
            // UCS X axis plus the angle the user entered, so an input of 0 lines the block up with
            // the UCS.
            br.Rotation = (new Vector3d(1.0, 0.0, 0.0)).GetAngleTo(_ucs.CoordinateSystem3d.Xaxis, new Vector3d(0.0, 0.0, 1.0))+ _deltaAngle;
            if (br.AttributeCollection.Count > 0)
            {
                foreach (ObjectId id in br.AttributeCollection)
                {
                    AttributeReference ar = _tr.GetObject(id, OpenMode.ForRead) as AttributeReference;
                    if (ar != null)
                    {
                        // Opened for read first, so it must be upgraded before its position and
                        // rotation can be written.
                        ar.UpgradeOpen();
                        JigAttInfo jInfo = _attInfo[ar.ObjectId];
                        // Stored points are in block coordinates, and BlockTransform already
                        // includes the rotation set above, so the attribute turns with the block.
                        ar.Position = jInfo.Position.TransformBy(br.BlockTransform);
                        ar.Rotation = br.Rotation;
                        if (jInfo.IsAligned)
                        {
                            ar.AlignmentPoint = jInfo.Alignment.TransformBy(br.BlockTransform);
                        }
                    }
                }
            }
            return true;
        }

        protected override SamplerStatus Sampler(JigPrompts prompts)
        {
            JigPromptAngleOptions jigOpts = new JigPromptAngleOptions("\nEnter Rotation Angle: ");
            jigOpts.DefaultValue = 0.0;
            jigOpts.UseBasePoint = true;
            jigOpts.BasePoint = _pos;
            jigOpts.UserInputControls = UserInputControls.GovernedByOrthoMode | UserInputControls.NullResponseAccepted;
            PromptDoubleResult pdr = prompts.AcquireAngle(jigOpts);
            // NoChange when the angle is unchanged saves a redraw.
            if (_deltaAngle == pdr.Value)
                return SamplerStatus.NoChange;
            _deltaAngle = pdr.Value;
            return SamplerStatus.OK;
        }

        public PromptStatus Run()
        {
            PromptResult pr = appServices.Application.DocumentManager.MdiActiveDocument.Editor.Drag(this);
            // Runs whatever the drag status, leaving the entity at the last sampled angle; the
            // caller decides from the status whether to keep it.
            Update();
            return pr.Status;
        }
    }
}
