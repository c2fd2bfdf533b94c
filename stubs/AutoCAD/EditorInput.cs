// Stand-in for AutoCAD's .NET API (not served here): the editor's prompts, selection and jig,
// answered on the console.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    /// <summary>
    /// This stub has only three prompt statuses, while AutoCAD also has None, Keyword, Other and
    /// Modeless, so a bare Enter cannot be reported as None here.
    /// </summary>
    public enum PromptStatus { OK, Cancel, Error }
    public enum SamplerStatus { OK, NoChange }
    [Flags]
    public enum UserInputControls { GovernedByOrthoMode = 1, NullResponseAccepted = 2 }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status) { Status = status; }
        public PromptStatus Status { get; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value) : base(status) { Value = value; }
        public Point3d Value { get; }
    }

    public class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, double value) : base(status) { Value = value; }
        public double Value { get; }
    }

    public class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public class SelectedObject
    {
        internal SelectedObject(ObjectId id) { ObjectId = id; }
        public ObjectId ObjectId { get; }
    }

    public class SelectionSet : IEnumerable
    {
        internal readonly List<SelectedObject> Items = new List<SelectedObject>();
        public int Count { get { return Items.Count; } }
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    /// <summary>Every start code and block-name pattern (with *) must match; operators only group.</summary>
    public class SelectionFilter
    {
        readonly TypedValue[] values;
        public SelectionFilter(TypedValue[] value) { values = value; }

        internal bool Accepts(Entity entity)
        {
            BlockReference br = entity as BlockReference;
            return values.All(tv => tv.TypeCode == (int)DxfCode.Start ? Matches(entity.DxfName, tv.Value)
                : tv.TypeCode == (int)DxfCode.BlockName ? br != null && Matches(br.Name, tv.Value) : true);
        }

        static bool Matches(string name, object pattern)
        {
            return Regex.IsMatch(name, "^" + Regex.Escape((string)pattern).Replace(@"\*", ".*") + "$", RegexOptions.IgnoreCase);
        }
    }

    public class Editor
    {
        readonly Database database;
        internal Editor(Database db) { database = db; }

        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;

        public void WriteMessage(string message) { Console.Write(message); }

        /// <summary>Reads x,y or x,y,z; an empty line or the end of input cancels.</summary>
        public PromptPointResult GetPoint(string message)
        {
            WriteMessage(message);
            string line = Console.ReadLine();
            if (string.IsNullOrWhiteSpace(line))
                return new PromptPointResult(PromptStatus.Cancel, new Point3d());
            double[] c = line.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
            return new PromptPointResult(PromptStatus.OK, new Point3d(c[0], c[1], c.Length > 2 ? c[2] : 0.0));
        }

        /// <summary>Selects the model-space entities that pass the filter.</summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            WriteMessage(options.MessageForAdding);
            SelectionSet ss = new SelectionSet();
            foreach (ObjectId id in database.ModelSpace)
                if (filter.Accepts((Entity)id.Object))
                    ss.Items.Add(new SelectedObject(id));
            WriteMessage(ss.Count + " found\n");
            return new PromptSelectionResult(ss.Count > 0 ? PromptStatus.OK : PromptStatus.Error, ss);
        }

        /// <summary>One sample from the console, then Update when the sample changed.</summary>
        public PromptResult Drag(Jig jig)
        {
            JigPrompts prompts = new JigPrompts();
            // AutoCAD calls Sampler and Update again and again as the cursor moves until the user
            // ends input; this stub samples once and ignores what Update returns.
            if (jig.Sampler(prompts) == SamplerStatus.OK)
                jig.Update();
            return new PromptResult(prompts.Status);
        }
    }

    public abstract class Jig
    {
        protected internal abstract SamplerStatus Sampler(JigPrompts prompts);
        protected internal abstract bool Update();
    }

    public abstract class EntityJig : Jig
    {
        protected EntityJig(Entity entity) { Entity = entity; }
        protected Entity Entity { get; }
    }

    public class JigPromptAngleOptions
    {
        public JigPromptAngleOptions(string messageAndKeywords) { Message = messageAndKeywords; }
        internal string Message;
        public double DefaultValue { get; set; }
        public bool UseBasePoint { get; set; }
        public Point3d BasePoint { get; set; }
        public UserInputControls UserInputControls { get; set; }
    }

    public class JigPrompts
    {
        internal PromptStatus Status = PromptStatus.OK;
        internal JigPrompts() { }

        /// <summary>Reads an angle in degrees (empty: the default) and returns it in radians; the
        /// end of input cancels.</summary>
        public PromptDoubleResult AcquireAngle(JigPromptAngleOptions options)
        {
            // UseBasePoint, BasePoint and UserInputControls are not read in this stub, so no
            // rubber band is drawn from the base point and ortho mode has no effect, unlike
            // AutoCAD.
            Console.Write(options.Message);
            string line = Console.ReadLine();
            Status = line == null ? PromptStatus.Cancel : PromptStatus.OK;
            double value = string.IsNullOrWhiteSpace(line) ? options.DefaultValue : double.Parse(line, CultureInfo.InvariantCulture) * Math.PI / 180.0;
            return new PromptDoubleResult(Status, value);
        }
    }
}
